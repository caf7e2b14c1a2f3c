using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using InstInterface.InstallerActions;
using Microsoft.Win32;
using Xunit;

namespace InstInterface.Tests
{
    public class ActionTests : TestBase
    {
        private CompositeAction Composite(List<string> log, params bool[] results)
        {
            var composite = new CompositeAction { StartPercent = 20 };
            for (int i = 0; i < results.Length; i++)
            {
                int number = i;
                var child = new CustomAction { StartPercent = i * 50, UndoFunc = () => log.Add("undo " + number) };
                child.DoFunc = () =>
                {
                    log.Add(string.Format("do {0} {1}-{2}", number, child.StartPercent, child.EndPercent));
                    return results[number];
                };
                composite.Actions.Add(child);
            }
            return composite;
        }

        [Fact]
        public void CompositeActionScalesPercentsAndUndoesInReverse()
        {
            var log = new List<string>();
            var composite = Run(Composite(log, true, true));
            composite.Undo();

            Assert.Equal(new[] { "do 0 20-60", "do 1 60-100", "undo 1", "undo 0" }, log);
        }

        [Fact]
        public void CompositeActionStopsAtAFailingChildAndWhenTheUserAborts()
        {
            var log = new List<string>();
            Run(Composite(log, true, false, true), false);
            Assert.Equal(new[] { "do 0 20-60", "do 1 60-100" }, log);
            Assert.Single(Processor.Errors);

            log.Clear();
            Processor.IsAbortedByUser = true;
            Run(Composite(log, true), false);
            Assert.Empty(log);
        }

        [Fact]
        public void DebugDelayActionWaitsThirtySeconds()
        {
            Stopwatch watch = Stopwatch.StartNew();
            Run(new DebugDelayAction());
            Assert.InRange(watch.ElapsedMilliseconds, 29900, 40000);
        }

        [Fact]
        public void SetLicensesActionSavesExtractsRegistersAndDeletesTheZip()
        {
            string[] entries = { "lic/keyA.lic", "docs/readmeB.txt" };
            var licenses = new List<ILicense>();
            foreach (string entry in entries)
                licenses.Add(new License { Content = File.ReadAllBytes(MakeZip("content.zip", entry)) });
            Run(new SetLicensesAction { Licenses = licenses, LocalExtractDirectory = "lic.zip" });

            var recorded = RecordedFiles();
            foreach (string entry in entries)
            {
                Assert.Equal(entry, File.ReadAllText(Path.Combine(Dir, Path.GetFileName(entry))));
                Assert.Contains(Path.Combine(Dir, Path.GetFileName(entry)), recorded);
            }
            Assert.False(File.Exists(Path.Combine(Dir, "ru_Prod_1.0_lic.zip")));
        }

        [Fact]
        public void XmlImportSettingsActionImportsFilesNodesAndAttributes()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "old"));
            Directory.CreateDirectory(Path.Combine(Dir, "new"));
            File.WriteAllText(Path.Combine(Dir, "old/settings.xml"), "<s><name>old</name><item value=\"1\" /><keep>old</keep></s>");
            File.WriteAllText(Path.Combine(Dir, "new/settings.xml"), "<s><name>new</name><item value=\"2\" /><keep>new</keep></s>");
            File.WriteAllText(Path.Combine(Dir, "old/whole.cfg"), "old");
            File.WriteAllText(Path.Combine(Dir, "new/whole.cfg"), "new");
            var action = new XmlImportSettingsAction
            {
                SourceFiles = new List<FileSystemInfo>(new DirectoryInfo(Path.Combine(Dir, "old")).GetFiles()),
                TargetFiles = new List<FileSystemInfo>(new DirectoryInfo(Path.Combine(Dir, "new")).GetFiles())
            };
            var settings = new XmlImportSettingsAction.XmlImportConf { ConfigSearch = "settings.xml" };
            settings.ParamsList.Add(new XmlImportSettingsAction.ParamSearch("/s/name"));
            settings.ParamsList.Add(new XmlImportSettingsAction.ParamSearch("/s/item", "value"));
            action.ImportList.Add(settings);
            action.ImportList.Add(new XmlImportSettingsAction.XmlImportConf { ConfigSearch = "whole.cfg" });
            action.ImportList.Add(new XmlImportSettingsAction.XmlImportConf { ConfigSearch = "missing.xml" });

            Run(action);

            string imported = File.ReadAllText(Path.Combine(Dir, "new/settings.xml"));
            Assert.Contains("<name>old</name>", imported);
            Assert.Contains("value=\"1\"", imported);
            Assert.Contains("<keep>new</keep>", imported);
            Assert.Equal("old", File.ReadAllText(Path.Combine(Dir, "new/whole.cfg")));
        }

        [Fact]
        public void XmlImportSettingsActionThrowsOnANameFoundTwice()
        {
            var twice = new List<FileSystemInfo> { new FileInfo(Path.Combine(Dir, "a/settings.xml")), new FileInfo(Path.Combine(Dir, "b/settings.xml")) };
            var action = new XmlImportSettingsAction { SourceFiles = twice, TargetFiles = twice };
            action.ImportList.Add(new XmlImportSettingsAction.XmlImportConf { ConfigSearch = "settings.xml" });

            Assert.Throws<System.ArgumentException>(() => action.Do());
        }

        [Fact]
        public void ProductRegistrationAndItsRemovalAreUndone()
        {
            string manufacturerKey = @"Software\" + Manufacturer + @"\" + UninstallKey + @"\installshield_ru_Prod_1.0";
            string uninstallEntry = UninstallKey + @"\Prod_ru_1.0";
            // A profile without the Uninstall key: the registration creates it.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            var register = Run(new RegisterProductAction());
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(uninstallEntry))
                Assert.Equal(Manufacturer, key.GetValue("Publisher"));

            var unregister = Run(new UnregisterProductAction());
            Assert.Null(Registry.CurrentUser.OpenSubKey(manufacturerKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(uninstallEntry));

            unregister.Undo();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(uninstallEntry))
                Assert.Equal(Manufacturer, key.GetValue("Publisher"));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(manufacturerKey))
                Assert.Equal("1.0", key.GetValue("DisplayVersion"));

            register.Undo();
            Assert.Null(Registry.CurrentUser.OpenSubKey(manufacturerKey));
        }
    }
}
