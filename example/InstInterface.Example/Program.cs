// A short console host for InstInterface: it hands in a processor and the product's instruction,
// then installs or uninstalls the example product.
//   install <folder> <archive.zip>
//   uninstall <folder>
using System;
using System.Collections.Generic;
using System.IO;
using InstInterface.Requirements;
using Microsoft.Win32;

namespace InstInterface.Example
{
    internal class ConsoleProcessor : IProductInstallInstructionProcessor
    {
        public string InstallPath { get; set; }
        public string ChosenPath { get; set; }
        public bool IsAbortedByUser { get; set; }
        public bool Failed { get; private set; }

        public void ReportProgress(string operationName, int progressState, bool writeToLog = true)
        {
            Console.WriteLine("[{0,3}%] {1}", progressState, operationName);
        }

        public void InstallProcessError(string errorMessage)
        {
            Failed = true;
            Console.WriteLine("Error: " + errorMessage);
        }

        public void InstallProcessDone(bool isSuccess)
        {
            Console.WriteLine(isSuccess ? "Done." : "Rolled back.");
        }
    }

    internal class DemoInstruction : SimpleInstallInstruction
    {
        private readonly ProductDescription description = new ProductDescription
        {
            Manufacturer = "ExampleSoft", Name = "Demo", Version = "1.0", Locale = "en", TypeID = "Demo"
        };

        public DemoInstruction(string archive)
        {
            SourceArchiveName = archive;
            SelfDllName = "Demo_uninstaller.zip";
            NeededShortcuts = NeededShortcutsEnum.Desctop;
            ShortcutTargetFile = "readme.txt";
        }

        public override ProductDescription ProductDescription => description;

        public override string ProductAppDataPath => null;

        public override List<ProductRequirement> GetRequirements()
        {
            return new List<ProductRequirement>
            {
                new AmountOfFreeMemoryRequirement { NeedFreeMemory = 10 },
                new MinOSVersionRequirement { Version = MinOSVersionRequirement.OSNamesEnum.WindowsXP }
            };
        }

        public override RunAfterProcessDesc GetRunAfterProcess() => null;
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2 || (args[0] == "install" ? args.Length < 3 : args[0] != "uninstall"))
            {
                Console.WriteLine("Usage: install <folder> <archive.zip> | uninstall <folder>");
                return 2;
            }
            // Keys and folders that every Windows has, and Mono starts without.
            Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall").Close();
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

            string folder = Path.GetFullPath(args[1]);
            var processor = new ConsoleProcessor { InstallPath = folder, ChosenPath = folder };
            string archive = args.Length > 2 ? Path.GetFullPath(args[2]) : null;
            var instruction = new DemoInstruction(archive) { InstructionProcessor = processor };

            if (args[0] == "uninstall")
            {
                instruction.Status = ProductInstructionStatusEnum.Uninstall;
                instruction.DoActions();
                return processor.Failed ? 1 : 0;
            }

            foreach (ProductRequirement requirement in instruction.GetRequirements())
            {
                requirement.Define();
                Console.WriteLine("{0}: {1}", requirement.Name, requirement.IsAvailable ? "available" : "not available");
            }
            // The setup program's debug archive, which the uninstaller keeps beside its files.
            Directory.CreateDirectory(folder);
            if (File.Exists(archive)) File.Copy(archive, Path.Combine(folder, "en_Demo_1.0_Debug.zip"), true);

            instruction.Status = ProductInstructionStatusEnum.Install;
            instruction.DoActions();
            if (processor.Failed)
            {
                instruction.RollbackActions();
                return 1;
            }
            ProductShortcut.CreateShortcuts(instruction, processor, instruction.ProductShortcuts);
            return 0;
        }
    }
}
