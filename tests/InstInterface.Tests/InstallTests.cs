using System;
using System.Collections.Generic;
using System.IO;
using InstHost;
using InstInterface.InstallerActions;
using Microsoft.Win32;
using Xunit;

namespace InstInterface.Tests
{
    public class InstallTests : TestBase
    {
        private string RegistrationKey => @"Software\" + Manufacturer + @"\" + UninstallKey + @"\installshield_ru_Prod_1.0";
        private const string UninstallEntry = UninstallKey + @"\Prod_ru_1.0";

        private TestProduct Install(string uninstallerResource = "TestArchive.zip")
        {
            File.WriteAllText(Path.Combine(Dir, "ru_Prod_1.0_Debug.zip"), "debug");
            TestProduct product = NewProduct(MakeZip("product.zip", "readme.txt", "docs/", "docs/guide.txt"), uninstallerResource);
            product.DoActions();
            return product;
        }

        [Fact]
        public void InstallRegistersExtractsAndCreatesTheUninstaller()
        {
            TestProduct product = Install();

            Assert.Empty(Processor.Errors);
            Assert.True(Processor.Done);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistrationKey))
                Assert.Equal("1.0", key.GetValue("DisplayVersion"));
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(UninstallEntry));
            Assert.True(File.Exists(Path.Combine(Dir, "Prod/docs/guide.txt")));
            string uninstaller = Path.Combine(Dir, "ru_Prod_1.0");
            Assert.True(File.Exists(Path.Combine(uninstaller, "sub/b.txt")));
            Assert.Equal("debug", File.ReadAllText(Path.Combine(uninstaller, "Debug.zip")));
            var settings = new AppSettings();
            settings.Load(Path.Combine(uninstaller, "EKernel_unin.exe.settings"));
            Assert.True(settings.Uninstall);
            Assert.Equal("Prod", settings.DefaultSelected);
            List<string> recorded = RecordedFiles();
            Assert.Contains(Path.Combine(Dir, "Prod/readme.txt"), recorded);
            Assert.Contains(Path.Combine(uninstaller, "EKernel_unin.exe.settings"), recorded);
            Assert.Equal(new List<ShortcutDestinationEnum> { ShortcutDestinationEnum.Desctop, ShortcutDestinationEnum.ProgramsMenu },
                product.ProductShortcuts.ConvertAll(shortcut => shortcut.Destination));
        }

        [Fact]
        public void UninstallRemovesRecordedFilesRegistrationAndFolders()
        {
            Install();
            string programFolder = Path.Combine(Dir, "ru/Prod 1.0");
            string appData = "InstInterfaceTests" + Manufacturer;
            Directory.CreateDirectory(programFolder);
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appData));

            TestProduct product = NewProduct();
            product.Status = ProductInstructionStatusEnum.Uninstall;
            product.UninstallIsDeleteFromProgramFiles = true;
            product.UninstallIsDeleteFromAppData = true;
            product.AppDataPath = appData;
            Processor.Done = null;
            product.DoActions();

            Assert.True(Processor.Done);
            Assert.False(Directory.Exists(Path.Combine(Dir, "Prod")));
            Assert.False(Directory.Exists(Path.Combine(Dir, "ru_Prod_1.0")));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RegistrationKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallEntry));
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\" + Manufacturer + @"\InstalledProducts\ru.Prod.1.0"));
            Assert.False(Directory.Exists(programFolder));
            Assert.False(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appData)));

            Processor.Done = null;
            Install();
            Assert.Empty(Processor.Errors);
            Assert.True(Processor.Done);
        }

        [Fact]
        public void UpdateTakesTheInstallPathFromTheUpdatedProduct()
        {
            var seen = new List<string>();
            foreach (bool oldStyle in new[] { true, false })
            {
                TestProduct product = NewProduct();
                product.Status = ProductInstructionStatusEnum.Update;
                product.UpdatedProduct = new ProductDescription
                {
                    Name = "Prod", OldInstallStyle = oldStyle, InstallDir = oldStyle ? Dir + @"\Prod" : Dir + @"\ru\Prod\1.0"
                };
                product.CustomUpdateActions = new List<InstallerAction>
                {
                    new CustomAction { DoFunc = () => { seen.Add(Processor.InstallPath); return true; } }
                };
                Processor.InstallPath = "elsewhere";
                product.DoActions();
            }

            Assert.Equal(new[] { Dir, Dir }, seen);
            Assert.True(Processor.Done);
        }

        [Fact]
        public void RollbackUndoesTheDoneActions()
        {
            TestProduct product = Install("missing.zip");
            Assert.NotEmpty(Processor.Errors);
            Assert.Null(Processor.Done);
            Assert.True(File.Exists(Path.Combine(Dir, "Prod/readme.txt")));

            product.RollbackActions();

            Assert.False(Processor.Done);
            Assert.False(Directory.Exists(Path.Combine(Dir, "Prod")));
            Assert.Null(Registry.CurrentUser.OpenSubKey(RegistrationKey));
            Assert.Null(Registry.CurrentUser.OpenSubKey(UninstallEntry));
        }

        [Fact]
        public void ShortcutsAreCreatedAndRegistered()
        {
            TestProduct product = NewProduct();
            var shortcuts = new List<ProductShortcut>
            {
                new ProductShortcut { Name = Manufacturer, Destination = ShortcutDestinationEnum.Desctop, TargetPath = Dir + @"\Prod\readme.txt" },
                new ProductShortcut { Name = "Menu", Destination = ShortcutDestinationEnum.ProgramsMenu, TargetPath = Dir + @"\Prod\readme.txt" }
            };

            ProductShortcut.CreateShortcuts(product, Processor, shortcuts);

            string desktop = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Manufacturer + ".lnk");
            string menu = "/" + Manufacturer + "/Prod/Menu.lnk";
            try
            {
                Assert.Contains("TargetPath=" + Dir + @"\Prod\readme.txt", File.ReadAllLines(desktop));
                Assert.True(File.Exists(menu));
                Assert.Contains(desktop, RecordedFiles());
            }
            finally
            {
                File.Delete(desktop);
            }
        }

        [Fact]
        public void ShortcutsAreRemovedWhenTheirRegistrationFails()
        {
            File.WriteAllText(Path.Combine(Dir, "file"), "");
            Processor.InstallPath = Path.Combine(Dir, "file");
            var shortcut = new ProductShortcut { Name = Manufacturer, Destination = ShortcutDestinationEnum.Desctop, TargetPath = Dir + @"\x" };

            ProductShortcut.CreateShortcuts(NewProduct(), Processor, new List<ProductShortcut> { shortcut });

            Assert.NotEmpty(Processor.Errors);
            Assert.False(File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Manufacturer + ".lnk")));
        }

        [Fact]
        public void AFailingActionReportsAndStops()
        {
            TestProduct product = NewProduct();
            bool laterActionRan = false;
            product.CustomInstallActions = new List<InstallerAction>
            {
                new DebugErrorAction(),
                new CustomAction { DoFunc = () => laterActionRan = true }
            };

            product.DoActions();

            Assert.Equal(new[] { "DebugErrorAction", "Ошибка в действии DebugErrorAction. " }, Processor.Errors);
            Assert.False(laterActionRan);
            Assert.Null(Processor.Done);
        }

        [Fact]
        public void AMissingArchiveIsReported()
        {
            TestProduct product = NewProduct(Path.Combine(Dir, "missing.zip"));

            product.DoActions();

            Assert.StartsWith("Ошибка в установке: ", Assert.Single(Processor.Errors));
            Assert.False(File.Exists(Path.Combine(Dir, "Prod/readme.txt")));
        }

        [Fact]
        public void TheUsersAbortStopsTheInstall()
        {
            TestProduct product = NewProduct(MakeZip("product.zip", "readme.txt"));
            Processor.IsAbortedByUser = true;

            product.DoActions();

            Assert.Equal(new[] { "Отмена установки" }, Processor.Errors);
            Assert.Null(Processor.Done);
        }
    }
}
