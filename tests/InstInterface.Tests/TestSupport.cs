using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using InstInterface.InstallerActions;
using InstInterface.Requirements;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InstInterface.Tests
{
    internal class TestProcessor : IProductInstallInstructionProcessor
    {
        public string InstallPath { get; set; }
        public string ChosenPath { get; set; }
        public bool IsAbortedByUser { get; set; }
        public readonly List<string> Progress = new List<string>();
        public readonly List<string> Errors = new List<string>();
        public bool? Done;

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            Progress.Add(operationName);
        }

        public void InstallProcessError(string errorMessage)
        {
            Errors.Add(errorMessage);
        }

        public void InstallProcessDone(bool isSuccess)
        {
            Done = isSuccess;
        }
    }

    internal class TestProduct : SimpleInstallInstruction
    {
        private readonly ProductDescription description;
        public List<InstallerAction> CustomInstallActions, CustomUpdateActions;
        public string AppDataPath;

        public TestProduct(string manufacturer, string archive, string uninstallerResource)
        {
            description = new ProductDescription { Manufacturer = manufacturer, Name = "Prod", Version = "1.0", Locale = "ru", TypeID = "Prod" };
            SourceArchiveName = archive;
            SelfDllName = uninstallerResource;
            NeededShortcuts = NeededShortcutsEnum.Both;
            ShortcutTargetFile = "readme.txt";
        }

        public override ProductDescription ProductDescription => description;
        public override string ProductAppDataPath => AppDataPath;
        public override List<ProductRequirement> GetRequirements() => new List<ProductRequirement>();
        public override RunAfterProcessDesc GetRunAfterProcess() => null;
        protected override List<InstallerAction> InstallActions() => CustomInstallActions ?? base.InstallActions();
        protected override List<InstallerAction> UpdateActions() => CustomUpdateActions ?? base.UpdateActions();
    }

    /// <summary>
    /// A temporary folder, a manufacturer of its own in the registry, a processor and a product, removed afterwards.
    /// </summary>
    public abstract class TestBase : IDisposable
    {
        internal const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
        internal readonly string Dir = Path.Combine(Path.GetTempPath(), "InstInterfaceTests", Guid.NewGuid().ToString("N"));
        internal readonly string Manufacturer = "InstTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
        internal readonly TestProcessor Processor = new TestProcessor();

        protected TestBase()
        {
            Directory.CreateDirectory(Dir);
            Processor.InstallPath = Processor.ChosenPath = Dir;
            // Keys and folders that every Windows has, and Mono starts without.
            Registry.CurrentUser.CreateSubKey(UninstallKey).Close();
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
        }

        public virtual void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\" + Manufacturer, false);
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey + @"\Prod_ru_1.0", false);
            foreach (string folder in new[] { Dir, "/" + Manufacturer })
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
        }

        internal TestProduct NewProduct(string archive = null, string uninstallerResource = "TestArchive.zip")
        {
            return new TestProduct(Manufacturer, archive, uninstallerResource) { InstructionProcessor = Processor, Status = ProductInstructionStatusEnum.Install };
        }

        /// <summary>
        /// Sets Processor and Product as CompositeAction does, then runs the action.
        /// </summary>
        internal T Run<T>(T action, bool expected = true) where T : InstallerAction
        {
            action.Processor = Processor;
            action.Product = NewProduct();
            action.EndPercent = 100;
            Assert.Equal(expected, action.Do());
            return action;
        }

        /// <summary>
        /// Writes a zip whose entries hold their own names; names ending in '/' are folders.
        /// </summary>
        internal string MakeZip(string name, params string[] entries)
        {
            string path = Path.Combine(Dir, name);
            using (var zip = new ZipOutputStream(File.Create(path)))
                foreach (string entry in entries)
                {
                    byte[] data = Encoding.UTF8.GetBytes(entry);
                    bool folder = entry.EndsWith("/");
                    zip.PutNextEntry(new ZipEntry(entry) { Size = folder ? 0 : data.Length });
                    if (!folder)
                        zip.Write(data, 0, data.Length);
                }
            return path;
        }

        /// <summary>
        /// The record of installed files that RegisterFiles keeps: the path of its file ("" once all is unregistered),
        /// and its content read back as GetFileListAction reads it.
        /// </summary>
        internal object RecordValue()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\" + Manufacturer + @"\InstalledProducts\ru.Prod.1.0\Files"))
                return key.GetValue(null);
        }

        internal List<string> RecordedFiles()
        {
            var list = Run(new GetFileListAction()).PathList;
            return list.ConvertAll(info => info.FullName.TrimEnd('/'));
        }
    }
}
