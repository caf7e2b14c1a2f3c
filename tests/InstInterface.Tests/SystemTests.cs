using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using InstInterface.InstallerActions;
using InstInterface.Requirements;
using Microsoft.Win32;
using Xunit;

namespace InstInterface.Tests
{
    public class SystemTests : TestBase
    {
        private const string Ndp = @"SOFTWARE\Microsoft\NET Framework Setup\NDP";
        private readonly List<Process> started = new List<Process>();

        public SystemTests()
        {
            // .NET 4.7.2 is installed, as HKLM tells on Windows.
            using (RegistryKey full = Registry.LocalMachine.CreateSubKey(Ndp + @"\v4\Full"))
            {
                full.SetValue("Install", 1, RegistryValueKind.DWord);
                full.SetValue("Release", 461808, RegistryValueKind.DWord);
                full.SetValue("Version", "4.0.30319");
            }
        }

        public override void Dispose()
        {
            foreach (Process process in started)
                if (!process.HasExited)
                    process.Kill();
            Registry.LocalMachine.DeleteSubKeyTree(Ndp + @"\v4", false);
            base.Dispose();
        }

        private static T Define<T>(T requirement) where T : ProductRequirement
        {
            requirement.Define();
            return requirement;
        }

        private static void CopyExecutable(string source, string path)
        {
            File.Copy(source, path, true);
            Process.Start("chmod", "+x " + path).WaitForExit();
        }

        private Process StartCopyOfSleep(string folder, string name)
        {
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            CopyExecutable("/bin/sleep", path);
            Process process = Process.Start(path, "60");
            started.Add(process);
            Thread.Sleep(300);
            return process;
        }

        [Fact]
        public void FreeSpaceRequirementComparesWithTheTempDrive()
        {
            Assert.True(Define(new AmountOfFreeMemoryRequirement { NeedFreeMemory = 1 }).IsAvailable);

            var tooMuch = Define(new AmountOfFreeMemoryRequirement { NeedFreeMemory = int.MaxValue });
            Assert.False(tooMuch.IsAvailable);
            Assert.True(tooMuch.IsWarning);
            Assert.True(tooMuch.BreakProccess);
            Assert.Equal("На диске /TMP/ мало места.", tooMuch.WarningText);
        }

        [Fact]
        public void ProcessRequirementsLookForRunningProcesses()
        {
            var noBitGuard = Define(new BitGuardWarningRequirement());
            Assert.True(noBitGuard.IsAvailable);
            Assert.False(noBitGuard.IsWarning);
            Assert.True(Define(new RunningProcessRequirement { ProcessName = "no-such-process" }).IsAvailable);

            StartCopyOfSleep(Dir, "WinUACxmxmx");
            var bitGuard = Define(new BitGuardWarningRequirement());
            Assert.True(bitGuard.IsAvailable);
            Assert.True(bitGuard.IsWarning);
            Assert.False(Define(new RunningProcessRequirement { ProcessName = "winuacxmxmx" }).IsAvailable);
        }

        [Fact]
        public void WindowsRequirementsReportThisHost()
        {
            Assert.True(Define(new MinOSVersionRequirement { Version = MinOSVersionRequirement.OSNamesEnum.Windows7OrWindows2008R2, ServicePack = 1 }).IsAvailable);
            Assert.True(Define(new WindowsXPRequirement()).IsAvailable);
            Assert.False(Define(new WMIRequirement()).IsAvailable);
        }

        [Fact]
        public void DotNetFrameworkRequirementRunsTheInstallerOnlyWhenTheVersionIsMissing()
        {
            var codes = new List<int> { 0, 3 };
            Assert.True(Define(new DotNetFrameworkRequirement { VersionDotNet = ".NET4.7.2", ResourceName = "missing.exe" }).IsAvailable);
            Assert.True(Define(new DotNetFrameworkRequirement { VersionDotNet = ".NET9", ResourceName = "missing.exe", NoAddSoftware = true }).IsAvailable);
            Assert.True(Define(new DotNetFrameworkRequirement { VersionDotNet = ".NET9", ResourceName = "SetupStub.exe", Parameters = "/q 0", SuccessCodes = codes }).IsAvailable);

            var reboot = Define(new DotNetFrameworkRequirement { VersionDotNet = ".NET9", ResourceName = "SetupStub.exe", Parameters = "3", SuccessCodes = codes, RebootCodes = new List<int> { 3 } });
            Assert.False(reboot.IsAvailable);
            Assert.True(reboot.NeedReboot);
            Assert.True(reboot.BreakProccess);

            var failed = Define(new DotNetFrameworkRequirement { VersionDotNet = ".NET9", ResourceName = "SetupStub.exe", Parameters = "5", SuccessCodes = codes });
            Assert.False(failed.IsAvailable);
            Assert.True(failed.IsWarning);
            Assert.False(failed.NeedReboot);
        }

        [Fact]
        public void CheckOrInstallDotNetFrameworkActionInstallsAMissingVersion()
        {
            var codes = new List<int> { 0 };
            Run(new CheckOrInstallDotNetFrameworkAction { VersionDotNet = "v4.0", ResourceName = "missing.exe" });
            Run(new CheckOrInstallDotNetFrameworkAction { VersionDotNet = "v9", ResourceName = "SetupStub.exe", Parameters = "0", SuccessCodes = codes });
            Assert.Empty(Processor.Errors);

            Run(new CheckOrInstallDotNetFrameworkAction { VersionDotNet = "v9", ResourceName = "SetupStub.exe", Parameters = "5", SuccessCodes = codes }, false);
            Assert.Single(Processor.Errors);
        }

        [Fact]
        public void RedistributableRequirementAndInstallProgramActionRunTheirInstaller()
        {
            var codes = new List<int> { 0 };
            Assert.True(Define(new RedistributableRequirement { ResourceName = "SetupStub.exe", Parameters = "0", SuccessCodes = codes }).IsAvailable);
            Assert.True(Define(new RedistributableRequirement { ResourceName = "missing.exe", NoAddSoftware = true }).IsAvailable);
            var failed = Define(new RedistributableRequirement { ResourceName = "SetupStub.exe", Parameters = "5", SuccessCodes = codes, Link = "http://localhost/redist" });
            Assert.False(failed.IsAvailable);
            Assert.True(failed.BreakProccess);
            Assert.Equal("http://localhost/redist", failed.ExternalLink);

            Run(new InstallProgramAction { ResourceName = "SetupStub.exe", Parameters = "0", SuccessCodes = codes });
            Assert.Empty(Processor.Errors);
            Run(new InstallProgramAction { ResourceName = "SetupStub.exe", Parameters = "5", SuccessCodes = codes }, false);
            Assert.Single(Processor.Errors);
        }

        [Fact]
        public void InstallDllActionRunsNgenForEachDllAndRemovesItsTempFolder()
        {
            string log = Path.Combine(Dir, "log.txt");
            string temp = Path.Combine(Dir, "ngen temp");
            Logger.LogPath = log;
            try
            {
                Run(new InstallDllAction { ArchiveResourceNgen = "SetupStub.exe", ArchiveResourceDll = "TestArchive.zip", TempNgenDir = temp });
            }
            finally
            {
                Logger.LogPath = null;
            }

            Assert.Contains("Uninstalling a.txt", Processor.Progress);
            Assert.DoesNotContain("Ngen Uninstall Error", File.ReadAllText(log));
            for (int i = 0; i < 50 && Directory.Exists(temp); i++)
                Thread.Sleep(100);
            Assert.False(Directory.Exists(temp));
        }

        [Fact]
        public void RegisterDllActionCopiesAndRegistersTheDll()
        {
            string root = Path.Combine(Dir, "Windows");
            string system32 = Path.Combine(root, "System32");
            Directory.CreateDirectory(system32);
            Directory.CreateDirectory(Path.Combine(root, "SysWOW64"));
            File.WriteAllText(Path.Combine(Dir, "lib.dll"), "dll");
            // regsvr32.exe in System32, on PATH, as Windows has it; Mono starts only an executable file from PATH.
            CopyExecutable(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "regsvr32.exe"), Path.Combine(system32, "regsvr32.exe"));
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("SystemRoot", root);
            Environment.SetEnvironmentVariable("PATH", system32 + ":" + path);
            try
            {
                Run(new RegisterDllAction { LibDirectory = Dir + "/", LibName = "lib.dll" });
                Assert.True(File.Exists(Path.Combine(root, "System32/lib.dll")));
                Assert.True(File.Exists(Path.Combine(root, "SysWOW64/lib.dll")));

                Run(new RegisterDllAction { LibDirectory = Dir + "/", LibName = "missing.dll" }, false);
                Assert.Equal(new[] { "Не удалось скопировать библиотеку" }, Processor.Errors);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void KillProcessesActionKillsOnlyProcessesUnderItsFolder()
        {
            Process inside = StartCopyOfSleep(Path.Combine(Dir, "app"), "sleeper");
            Process outside = StartCopyOfSleep(Path.Combine(Dir, "app2"), "sleeper");

            Run(new KillProcessesAction { WorkingDirectory = Dir + @"\app" });

            Assert.True(inside.WaitForExit(5000));
            Assert.False(outside.HasExited);
        }

        [Fact]
        public void ErrorReportingSetsTheWerAndAeDebugValues()
        {
            const string wer = @"SOFTWARE\Microsoft\Windows\Windows Error Reporting", aeDebug = @"SOFTWARE\Microsoft\Windows\CurrentVersion\AeDebug";
            Registry.LocalMachine.CreateSubKey(wer).Close();
            Registry.CurrentUser.CreateSubKey(aeDebug).Close();
            Registry.LocalMachine.CreateSubKey(aeDebug).Close();
            Func<object[]> values = () => new[]
            {
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + wer, "Disabled", null),
                Registry.GetValue(@"HKEY_CURRENT_USER\" + aeDebug, "Auto", null),
                Registry.GetValue(@"HKEY_LOCAL_MACHINE\" + aeDebug, "Auto", null)
            };
            try
            {
                ErrorReporting.DisableErrorReporting(new List<string> { "app.exe" });
                Assert.Equal(new object[] { 2, 1, 1 }, values());

                ErrorReporting.EnableErrorReporting();
                Assert.Equal(new object[] { 0, 0, 0 }, values());
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(wer, false);
                Registry.CurrentUser.DeleteSubKeyTree(aeDebug, false);
                Registry.LocalMachine.DeleteSubKeyTree(aeDebug, false);
            }
        }
    }
}
