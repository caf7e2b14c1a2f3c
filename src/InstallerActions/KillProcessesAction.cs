/*
 * Terminates every running process whose main executable lies inside WorkingDirectory, so files
 * there are no longer held by them. Processes that cannot be inspected or killed are skipped
 * silently. Only a failure outside the per-process loop logs an error, reports it through
 * Processor.InstallProcessError and makes Do return false. Undo does nothing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace InstInterface.InstallerActions
{
    public class KillProcessesAction: InstallerAction
    {
        public override bool Do()
        {
            try {
                Processor.ReportProgress("Terminating Processes", StartPercent, true);
                // Forcing exactly one trailing separator keeps C:\App from matching
                // C:\AppData\tool.exe.
                string folder = Path.GetFullPath(WorkingDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                foreach (Process process in Process.GetProcesses()) 
                {
                    try {
                        // The prefix test is ordinal, so it is case-sensitive.
                        if (process.MainModule.FileName.StartsWith(folder, StringComparison.Ordinal)) {
                            Logger.Write("Killing process " + process.ProcessName);
                            process.Kill();
                        }
                    } catch (Exception) {
                    } finally {
                        process.Dispose();
                    }
                }
            } catch (Exception err) {
                Logger.Write("Error in " + this.Name + " install action" + "\r\n" + err, Logger.MessageStatus.Error);
                Processor.InstallProcessError("Process with files could not be terminated. Exception: " + err.Message);
                return false;
            }
            return true;
        }

        public override void Undo()
        {

        }

        public override string Name {
            get {
                return "Terminate Processes";
            }
        }
        public string WorkingDirectory { get; set; }
    }
}
