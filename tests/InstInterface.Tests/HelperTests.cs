using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using InstHost;
using Microsoft.Win32;
using Xunit;

namespace InstInterface.Tests
{
    public class HelperTests : TestBase
    {
        [Fact]
        public void InstructionHelpersKeepParamsOrderByTypeAndDecodeImages()
        {
            TestProduct product = NewProduct();
            product.AddCustomParam("key", "one");
            product.AddCustomParam("key", "two");
            product.AddCustomParam("", "none");
            Assert.Equal("two", product.GetCustomParam("key"));
            Assert.Null(product.GetCustomParam("other"));
            Assert.Null(product.GetCustomParam(""));

            TestProduct later = NewProduct();
            later.ProductDescription.TypeID = "Zeta";
            var list = new List<TestProduct> { later, product };
            list.Sort();
            Assert.Same(product, list[0]);
            Assert.Equal(-1, product.CompareTo("not an instruction"));

            var image = product.Base64ToImage("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            Assert.Equal(1, image.Width);
        }

        [Fact]
        public void LoggerWritesTimeProcessIdAndStatusMark()
        {
            string log = Path.Combine(Dir, "log.txt");
            Logger.LogPath = log;
            Logger.ProcessId = 42;
            try
            {
                Logger.Write("plain\nline");
                Logger.WriteW("warning");
                Logger.WriteE("error");
                Logger.ToLog("debug", Logger.MessageStatus.Debug);
            }
            finally
            {
                Logger.LogPath = null;
                Logger.ProcessId = 0;
            }

            string[] lines = File.ReadAllLines(log);
            string[] expected = { ":  plain line", "W:  warning", "E:  error", "D:  debug" };
            Assert.Equal(expected.Length, lines.Length);
            for (int i = 0; i < lines.Length; i++)
                Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d\d 42 " + Regex.Escape(expected[i]) + "$", lines[i]);
        }

        [Fact]
        public void UtilsListHelpers()
        {
            var source = new List<string> { "a", "b" };
            List<string> clones = Utils.Clones(source);
            Assert.NotSame(source, clones);
            Assert.Equal(source, clones);

            Assert.True(Utils.Compare<string>(null, null));
            Assert.False(Utils.Compare(source, null));
            Assert.False(Utils.Compare(source, new List<string> { "a" }));
            Assert.False(Utils.Compare(source, new List<string> { "a", "c" }));
            Assert.True(Utils.Compare(source, clones));

            Assert.Equal("1, 2", Utils.JoinToString(new List<int> { 1, 2 }, ", "));
            Assert.Equal(new List<string> { "a", "b" }, Utils.SplitToList("a;;b", ";"));
        }

        [Fact]
        public void UtilsReadTheSystem()
        {
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", "/x86");
            Environment.SetEnvironmentVariable("ProgramFiles", "/pf");
            Assert.Equal(Environment.Is64BitOperatingSystem ? "/x86" : "/pf", Utils.ProgramFilesx86());

            string bom = Path.Combine(Dir, "bom.txt"), plain = Path.Combine(Dir, "plain.txt");
            File.WriteAllText(bom, "text", new UTF8Encoding(true));
            File.WriteAllText(plain, "text", new UTF8Encoding(false));
            Assert.Equal(Encoding.UTF8, Utils.DetectEncodingUtf8OrAnsi(bom));
            Assert.Equal(Encoding.Default, Utils.DetectEncodingUtf8OrAnsi(plain));
        }

        [Fact]
        public void UtilsCopyIsRecursiveAndFilters()
        {
            foreach (string name in new[] { "a.txt", "b.log", "skip.txt", "sub/c.txt", "ignored/d.txt" })
            {
                string path = Path.Combine(Dir, "src", name);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, name);
            }

            Utils.Copy(Path.Combine(Dir, "src"), Path.Combine(Dir, "dst"), ".txt", "skip.txt;ignored");

            var copied = new List<string>(Directory.GetFiles(Path.Combine(Dir, "dst"), "*", SearchOption.AllDirectories));
            copied.Sort();
            Assert.Equal(new List<string> { Path.Combine(Dir, "dst/a.txt"), Path.Combine(Dir, "dst/sub/c.txt") }, copied);
        }

        [Fact]
        public void AppSettingsSavesAndLoads()
        {
            string path = Path.Combine(Dir, "setup.xml");
            Assert.True(new AppSettings { Uninstall = true, DefaultSelected = "Prod" }.Save(path));

            var loaded = new AppSettings();
            loaded.Load(path);
            Assert.True(loaded.Uninstall);
            Assert.Equal("Prod", loaded.DefaultSelected);

            var defaults = new AppSettings { Uninstall = true, DefaultSelected = "kept" };
            defaults.Load(Path.Combine(Dir, "missing.xml"));
            Assert.True(defaults.Uninstall);
            Assert.Equal("kept", defaults.DefaultSelected);
        }

        [Fact]
        public void RegistryUtilitiesDumpAndRestoreAKeyTree()
        {
            string name = @"Software\" + Manufacturer + @"\Dumped";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(name))
            {
                key.SetValue("Text", "value");
                using (RegistryKey sub = key.CreateSubKey("Sub"))
                    sub.SetValue("Number", 7, RegistryValueKind.DWord);
            }
            RegistryUtilities.RegKeyDump dump;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(name))
                dump = RegistryUtilities.DumpKey(key);
            Registry.CurrentUser.DeleteSubKeyTree(name);

            RegistryUtilities.RestoreKey(dump).Close();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(name))
                Assert.Equal("value", key.GetValue("Text"));
            using (RegistryKey sub = Registry.CurrentUser.OpenSubKey(name + @"\Sub"))
            {
                Assert.Equal(7, sub.GetValue("Number"));
                Assert.Equal(RegistryValueKind.DWord, sub.GetValueKind("Number"));
            }
        }
    }
}
