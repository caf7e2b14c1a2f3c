/*
 * Makes sure a requested .NET Framework version is present before installation continues. Do reads
 * the installed versions from the registry through GetAllDotNetVersions. Only when VersionDotNet
 * is not among them does it write the embedded installer named by ResourceName into a temporary
 * folder, run it with Parameters and wait for it to finish. The installer's exit code is checked
 * against SuccessCodes, and any exception is logged and reported to Processor. The temporary
 * folder is removed whether the step succeeds or fails, and Undo does nothing.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using InstResources;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// Installer action which checks if .NET is installed. If it's not, .NET is installed.
    /// </summary>
    public class CheckOrInstallDotNetFrameworkAction : InstallerAction
    {
        /// <summary>
        /// Exit codes of the .NET installation program that count as success.
        /// </summary>
        public List<int> SuccessCodes;

        /// <summary>
        /// Name of resource for this action (.NET 4.0 installer).
        /// </summary>
        public string ResourceName { get; set; }

        /// <summary>
        /// Version of .NET framework.
        /// </summary>
        public string VersionDotNet { get; set; }

        /// <summary>
        /// Parameters that need to be passed to .NET installation program.
        /// </summary>
        public string Parameters { get; set; }

        /// <summary>
        /// Name of installer action (description for installer program).
        /// </summary>
        public override string Name
        {
            get
            {
                return "Установка .NET Framework";
            }
        }

        /// <summary>
        /// Returns all versions of .NET installed on computer.
        /// </summary>
        /// <returns>List of .NET versions installed on computer.</returns>
        public List<string> GetAllDotNetVersions()
        {
            // The list is returned even when the registry read fails partway, so callers get
            // whatever versions were found before the failure.
            List<string> ls = new List<string>();
            try
            {
                // OpenSubKey returns null when the setup key is missing, and the list then stays
                // empty.
                var ndpKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP");
                if (ndpKey != null)
                {
                    // A known subkey counts as installed only when it exists and its Install value
                    // is 1, and a missing Install value defaults to 0. The labels added here, such
                    // as "v4.0 Full", are the exact strings that VersionDotNet is compared against
                    // in Do.
                    RegistryKey k = ndpKey.OpenSubKey("v2.0.50727");
                    if (k != null && (System.Int32)k.GetValue("Install", 0) == 1)
                    {
                        ls.Add("v2.0");
                    }

                    k = ndpKey.OpenSubKey("v3.0");
                    if (k != null && (System.Int32)k.GetValue("Install", 0) == 1)
                    {
                        ls.Add("v3.0");
                    }

                    k = ndpKey.OpenSubKey("v3.5");
                    if (k != null && (System.Int32)k.GetValue("Install", 0) == 1)
                    {
                        ls.Add("v3.5");
                    }

                    k = ndpKey.OpenSubKey("v4\\Client");
                    if (k != null && (System.Int32)k.GetValue("Install", 0) == 1)
                    {
                        ls.Add("v4.0 Client");
                    }

                    k = ndpKey.OpenSubKey("v4\\Full");
                    if (k != null && (System.Int32)k.GetValue("Install", 0) == 1)
                    {
                        ls.Add("v4.0 Full");
                    }

                    // The v4\Full key is read again to add a plain "v4.0" entry when its Version
                    // string starts with "4.0", so a 4.0 full install yields both "v4.0 Full" and
                    // "v4.0". A missing Version defaults to the empty string and adds nothing.
                    k = ndpKey.OpenSubKey("v4\\Full");
                    if (k != null)
                    {
                        string version = (string)k.GetValue("Version", "");
                        int install = (int)k.GetValue("Install", 0);
                        if (version.StartsWith("4.0") && install == 1)
                        {
                            ls.Add("v4.0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged, not rethrown, so Do sees only the versions collected before
                // the failure.
                Logger.Write("Ошибка во время поиска установленных версий .NET Framework. " + ex, Logger.MessageStatus.Error);
            }
            return ls;
        }

        /// <summary>
        /// Defines the behaivior of action during installation.
        /// </summary>
        public override bool Do()
        {
            // Progress is reported at this action's StartPercent before any work is done.
            Processor.ReportProgress(Name, StartPercent, true);
            string tempDir = string.Format(@"{0}aaa\", System.IO.Path.GetTempPath());

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            try
            {
                // This is an exact string match against the labels built by GetAllDotNetVersions,
                // so VersionDotNet must be one of them, for example "v4.0". Any other value makes
                // the installer run every time.
                if (!GetAllDotNetVersions().Contains(VersionDotNet))
                {
                    byte[] bin = ResourcesProvider.GetResource(ResourceName);
                    string path = string.Format(@"{0}\{1}", tempDir, ResourceName);
                    // The resource bytes are written to a file named after ResourceName so the
                    // process can be started from disk.
                    File.WriteAllBytes(path, bin);

                    ProcessStartInfo startinfo = new ProcessStartInfo();
                    startinfo.FileName = path;
                    startinfo.Arguments = Parameters;

                    Process p = new Process();
                    p.StartInfo = startinfo;
                    p.Start();
                    // Blocks until the installer exits so that its exit code can be read.
                    p.WaitForExit();

                    int exitCode = p.ExitCode;
                    // After the process is closed, an exit code outside a non-empty SuccessCodes
                    // list raises an exception. The catch below turns that exception into a logged
                    // error and a false result, while a null or empty list accepts any code.
                    p.Close();
                    // Проверка кодов завершения
                    if (SuccessCodes != null && SuccessCodes.Count > 0 && !SuccessCodes.Contains(exitCode))
                        throw new Exception("Произошла ошибка во время установки .NET Framework");
                }
            }
            catch (Exception e)
            {
                Logger.Write("Во время действия " + Name + " произошла непредвиденная ошибка " + e, Logger.MessageStatus.Error);
                // The user-facing message carries only e.Message, while the log receives the full
                // exception.
                Processor.InstallProcessError("Произошла непредвиденная ошибка во время установки. Попробуйте перезапустить программу установки. " + e.Message);
                return false;
            }
            finally
            {
                // Runs on both success and failure, and deleting the folder also removes the
                // extracted installer.
                if (Directory.Exists(tempDir))
                    Directory.Delete(tempDir, true);
            }
            // On success, progress is reported at this action's EndPercent.
            Processor.ReportProgress("Установка .NET Framework завершена успешно.", EndPercent, true);
            return true;
        }

        /// <summary>
        /// Defines the behaivior of action for uninstallation.
        /// </summary>
        public override void Undo()
        {
        }
    }
}
