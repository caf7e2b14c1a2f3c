/*
 * Decides whether a required .NET Framework version is present and, if it is not, installs it from
 * an embedded installer. GetAllDotNetVersions reads the NDP registry tree and builds a list of
 * version labels. Define looks for VersionDotNet in that list. When it is missing, Define writes
 * the resource named ResourceName into a temporary folder, runs it with Parameters and maps the
 * exit code through SuccessCodes and RebootCodes onto the inherited result flags. The temporary
 * folder is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace InstInterface.Requirements
{
    public class DotNetFrameworkRequirement : ProductRequirement
    {
        private string _resourceName;
        private string _versionDotNet;
        private string _parameters;

        /// <summary>
        /// Null or empty means any exit code counts as success. Otherwise an exit code outside the
        /// list fails the requirement and stops the process.
        /// </summary>
        public List<int> SuccessCodes;

        /// <summary>
        /// These are exit codes meaning the installer finished but a restart is needed. Null means
        /// no code asks for a reboot.
        /// </summary>
        public List<int> RebootCodes;

        /// <summary>
        /// This serves both as the key passed to the resources provider and as the file name
        /// written inside the temporary folder.
        /// </summary>
        public string ResourceName
        {
            get { return _resourceName; }
            set { _resourceName = value; }
        }

        /// <summary>
        /// This must equal one of the labels GetAllDotNetVersions adds, exactly as written there
        /// (for example ".NET4.0" or "v3.5"). Any other value is never found, so the installer runs
        /// every time.
        /// </summary>
        public string VersionDotNet
        {
            get { return _versionDotNet; }
            set { _versionDotNet = value; }
        }

        public string Parameters
        {
            get { return _parameters; }
            set { _parameters = value; }
        }

        /// <summary>
        /// The name is fixed whatever VersionDotNet is. Because the base Equals compares only Name,
        /// any two instances of this class compare equal.
        /// </summary>
        public override string Name
        {
            get { return "Microsoft .NET Framework 2.0"; }
        }
        
        /// <summary>
        /// Each installed version found under HKLM adds its label, in ascending order. Nothing is
        /// added when the NDP key is absent, so the result may be empty.
        /// </summary>
        public List<string> GetAllDotNetVersions()
        {
            var versions = new List<string>();
            try
            {
                RegistryKey rKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");

                if (rKey != null)
                {
                    var subKey = rKey.OpenSubKey(@"v2.0.50727");

                    // A missing Install value defaults to 0, so a key that has no Install value
                    // does not count as installed.
                    if (subKey != null)
                        if (((int)subKey.GetValue(@"Install", 0)) == 1)
                        {
                            versions.Add(".NET2.0");
                        }

                    subKey = rKey.OpenSubKey(@"v3.0");

                    if (subKey != null)
                        if (((int)subKey.GetValue(@"Install", 0)) == 1)
                        {
                            versions.Add(@"v3.0");
                        }

                    subKey = rKey.OpenSubKey(@"v3.5");

                    if (subKey != null)
                        if (((int)subKey.GetValue(@"Install", 0)) == 1)
                        {
                            versions.Add(@"v3.5");
                        }

                    subKey = rKey.OpenSubKey(@"v3.5\Client");

                    if (subKey != null)
                        if (((int)subKey.GetValue(@"Install", 0)) == 1)
                        {
                            versions.Add(".NET3.5Client");
                        }

                    subKey = rKey.OpenSubKey(@"v4\Full");

                    if (subKey != null)
                    {
                        if (((int) subKey.GetValue(@"Install", 0)) == 1)
                        {
                            versions.Add(".NET4.0");
                        }

                        // Release is read separately from Install, so the 4.5+ labels depend only
                        // on Release being present.
                        var release = subKey.GetValue("Release");
                        if (release != null)
                        {
                            var val = (int) release;
                            // The thresholds are cumulative. For example, Release 379000 passes
                            // the first two checks and adds ".NET4.5" and ".NET4.5.1" but not
                            // ".NET4.5.2".
                            if (val >= 378389)
                            {
                                versions.Add(".NET4.5");
                            }
                            if (val >= 378675)
                            {
                                versions.Add(".NET4.5.1");
                            }
                            if (val >= 379893)
                            {
                                versions.Add(".NET4.5.2");
                            }
                            if (val >= 393295)
                            {
                                versions.Add(".NET4.6");
                            }
                            if (val >= 394254)
                            {
                                versions.Add(".NET4.6.1");
                            }
                            if (val >= 394802)
                            {
                                versions.Add(".NET4.6.2");
                            }
                            if (val >= 460798)
                            {
                                versions.Add(".NET4.7");
                            }
                            if (val >= 461308)
                            {
                                versions.Add(".NET4.7.1");
                            }
                            if (val >= 461808)
                            {
                                versions.Add(".NET4.7.2");
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, such as a value not stored as an int, is logged and the labels
                // gathered so far are still returned.
                Logger.Write("Error recognizing .NET versions " + ex, Logger.MessageStatus.Error);
            }
            return versions;
        }

        public override void Define()
        {
            // Skipping the check reports the requirement as met without touching the registry or
            // the disk.
            if (NoAddSoftware)
            {
                isAvailable = true;
                isWarning = false;
                BreakProccess = false;
                Logger.Write("Requirement \t" + Name + " is skipped, adding software is off.");
                return;
            }

            // GetTempPath ends with a directory separator, so the folder name is appended
            // directly.
            string tempDir = string.Format(@"{0}DotNetFrameworkSetup", Path.GetTempPath());

            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            try
            {
                if (!GetAllDotNetVersions().Contains(VersionDotNet))
                {
                    byte[] dotNetExe = InstResources.ResourcesProvider.GetResource(ResourceName);

                    string tempFile = string.Format(@"{0}\{1}", tempDir, ResourceName);

                    // Any file left at this path from an earlier run is overwritten.
                    File.WriteAllBytes(tempFile, dotNetExe);
                    var si = new ProcessStartInfo();
                    si.FileName = tempFile;
                    si.Arguments = Parameters;
                    var pr = new Process();
                    pr.StartInfo = si;
                    pr.Start();
                    // This blocks with no timeout until the installer exits, so the exit code is
                    // final when it is read.
                    pr.WaitForExit();
                    var exit = pr.ExitCode;
                    pr.Close();
                    if (SuccessCodes != null && SuccessCodes.Count > 0 && !SuccessCodes.Contains(exit))
                    {
                        isAvailable = false;
                        isWarning = true;
                        WarningText = "Warning";
                        BreakProccess = true;
                        return;
                    }
                    // Reset so that a value from an earlier Define call does not carry over.
                    NeedReboot = false;
                    if (RebootCodes != null)
                    {
                        NeedReboot = RebootCodes.Contains(exit);
                    }
                    if (NeedReboot)
                    {
                        // A reboot code leaves the requirement unavailable and stops the process,
                        // even though the installer reported it had finished.
                        isAvailable = false;
                        isWarning = true;
                        WarningText = "Reboot needed";
                        BreakProccess = true;
                    }
                    else
                    {
                        isAvailable = true;
                        isWarning = false;
                        BreakProccess = false;
                    }
                }
                else
                {
                    // Only isAvailable is set here. The warning and break flags keep whatever
                    // values they held before.
                    isAvailable = true;
                    Logger.Write("Requirement \t" + Name + " is \t" + isAvailable);
                }
            }
            catch (Exception ex)
            {
                // On an exception the flags keep their previous values. The exception is only
                // logged as a warning.
                Logger.Write("Requirement \t" + Name + " is \t" + ex, Logger.MessageStatus.Warning);
            }
            finally
            {
                // Cleanup runs on every path past the NoAddSoftware check, including success, and
                // deletes the extracted installer. A failed delete is only logged.
                try
                {
                    if (Directory.Exists(tempDir))
                    {
                        Directory.Delete(tempDir, true);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write("Clean temporary path '" + tempDir + " is \t" + e, Logger.MessageStatus.Error);
                }
            }
        }
    }
}
