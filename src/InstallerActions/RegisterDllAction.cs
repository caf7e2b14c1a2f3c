/*
 * Copies a library into the Windows system folders and registers it by running regsvr32. Do
 * handles System32 first and then SysWOW64, but only when that folder exists, and stops at the
 * first failure. Each Register pass removes old copies, copies the file from LibDirectory and runs
 * regsvr32 silently. It counts the pass as successful only if regsvr32 exits with code 0 within
 * about ten seconds. Every failure is reported to Processor and the log before returning false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace InstInterface.InstallerActions
{
    public class RegisterDllAction : InstallerAction
    {
        private string _libName;
        private string _libDirectory;

        public override string Name => "Регистрация библиотеки";

        /// <summary>
        /// Имя регистрируемой библиотеки.
        /// </summary>
        public string LibName { get => _libName; set => _libName = value; }

        /// <summary>
        /// Путь к папке библиотеки.
        /// </summary>
        public string LibDirectory { get => _libDirectory; set => _libDirectory = value; }

        /// <summary>
        /// Регистрирует библиотеку в системе.
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            // Both paths end in a backslash because Register joins them to the file name by plain
            // concatenation.
            string systemDir = Environment.GetEnvironmentVariable("SystemRoot") + @"\System32\";

            string wowDir = Environment.GetEnvironmentVariable("SystemRoot") + @"\SysWOW64\";

            // Returning here means SysWOW64 is never attempted once System32 registration fails.
            if (!Register(systemDir, LibDirectory, LibName))
            {
                return false;
            }

            // SysWOW64 is present only on 64-bit Windows, so 32-bit systems get a single pass.
            if (Directory.Exists(wowDir))
            {
                if (!Register(wowDir, LibDirectory, LibName))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// srcPath is joined to fileName with no separator, so LibDirectory must end in a
        /// backslash, e.g. "C:\Lib\" + "a.dll".
        /// </summary>
        private bool Register(string directory, string srcPath, string fileName)
        {
            List<string> existingFiles = new List<string>();
            // fileName acts as a search pattern, so wildcard characters would match and delete
            // several files.
            existingFiles.AddRange(Directory.GetFiles(directory, fileName, SearchOption.TopDirectoryOnly));
            foreach (string existingFile in existingFiles)
            {
                try
                {
                    // Delete errors, such as a locked file, are ignored; the overwriting copy
                    // below then decides whether the step fails.
                    File.Delete(existingFile);
                }
                catch { }
            }

            try
            {
                File.Copy(srcPath + fileName, directory + fileName, true);
            }
            catch (Exception exc)
            {
                Processor.InstallProcessError("Не удалось скопировать библиотеку");
                Logger.WriteE($"Не удалось скопировать файл библиотеки! {exc}");
                return false;
            }

            ProcessStartInfo startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "regsvr32.exe"
            };
            startInfo.UseShellExecute = false;
            // /s suppresses regsvr32 dialogs; quoting keeps paths containing spaces intact.
            startInfo.Arguments = "/s \"" + directory + fileName + "\"";

            Process process;
            try
            {
                process = Process.Start(startInfo);
                if (process == null)
                {
                    throw new Exception("Не удалось запустить процесс!");
                }
            }
            catch (Exception exc)
            {
                Processor.InstallProcessError("Не удалось запустить процесс регистрации библиотеки");
                Logger.WriteE($"Не удалось запустить процесс! {exc}");
                return false;
            }

            // Polls once a second for up to ten checks, about ten seconds, leaving early as soon
            // as the process exits.
            int i = 0;
            for (; i < 10; i++)
            {
                Thread.Sleep(1000);
                if (process.HasExited)
                {
                    break;
                }
            }

            // A process still running after the wait is killed, with kill errors ignored, and the
            // step fails.
            if (!process.HasExited)
            {
                try
                {
                    process.Kill();
                }
                catch { }
                Processor.InstallProcessError("Регистрация библиотеки прошла слишком долго");
                Logger.WriteE("Не удалось запустить процесс регистрации библиотеки");
                return false;
            }

            // Any nonzero exit code from regsvr32 is treated as a failed registration and logged
            // with its value.
            if (process.HasExited && process.ExitCode != 0)
            {
                Processor.InstallProcessError("Регистрация библиотеки завершилась неудачей");
                Logger.WriteE($"Не удачный код выхода регистрационного процесса: {process.ExitCode}");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Для библиотек ничего не делает.
        /// </summary>
        public override void Undo()
        {

        }
    }
}
