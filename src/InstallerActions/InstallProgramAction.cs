/*
 * Runs one embedded installer: it reports start progress, writes the resource bytes named by
 * ResourceName into a temporary Installer folder as an .exe, starts it with Parameters and blocks
 * until it exits. An exit code outside SuccessCodes, or any other exception, is logged, reported
 * through Processor.InstallProcessError and makes Do return false. The folder is removed either
 * way, and end progress is reported only on success. Undo does nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using InstResources;
using System.Runtime.CompilerServices;

namespace InstInterface.InstallerActions
{
    public class InstallProgramAction: InstallerAction
    {
        public override bool Do()
        {
            string installerFolder = null;

            Processor.ReportProgress("Installing", StartPercent, true);
            // GetTempPath ends with a separator, so a temp path of C:\Temp\ gives
            // C:\Temp\Installer.
            installerFolder = string.Format("{0}Installer", Path.GetTempPath());
            if (!Directory.Exists(installerFolder)) {
                Directory.CreateDirectory(installerFolder);
            }

            try {
                byte[] data = ResourcesProvider.GetResource(ResourceName);

                string tempForInstaller = string.Format("{0}\\{1}.exe", installerFolder, ResourceName);
                File.WriteAllBytes(tempForInstaller, data);
                ProcessStartInfo startInfo = new ProcessStartInfo{FileName=tempForInstaller, Arguments=Parameters};

                Process process = new Process{StartInfo=startInfo};
                process.Start();
                process.WaitForExit();
                int exit = process.ExitCode;
                // A null or empty SuccessCodes accepts every exit code; with {0, 3010}, exit code
                // 1 throws and fails the action.
                if ((SuccessCodes!=null) && (SuccessCodes.Count>0) && !SuccessCodes.Contains(exit)) {
                    throw new Exception("Exit code");
                }
            } catch(Exception err) {
                Logger.Write("Error in " + this.Name + " install action" + "\r\n" + err, Logger.MessageStatus.Error);
                Processor.InstallProcessError("Install Error: " + err.Message);
                return false;
            } finally {
                // Cleanup errors are only logged, so they never change the result Do returns.
                try {
                    if (Directory.Exists(installerFolder)) {
                        Directory.Delete(installerFolder, true);
                    }
                } catch (Exception ferr) {
                    Logger.Write("Folder could not be deleted" + " " +  installerFolder + "\r\n" + ferr, Logger.MessageStatus.Error);
                }
            }
            Processor.ReportProgress("Installing", EndPercent, true);
            return true;
        }

        public override void Undo()
        {
            
        }

        public string ResourceName { get; set; }

        public override string Name {
            get {
                return "Installing";
            }
        }
        public List<int> SuccessCodes;
        public string Parameters { get; set; }
    }

}
