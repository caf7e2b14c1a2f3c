/*
 * Installs a bundled third-party package as a product requirement. Define reads the named resource
 * through ResourcesProvider, writes it into a RedistResources folder under the temp path, then
 * runs it with Parameters and waits for it to exit. The exit code is checked against SuccessCodes
 * to set isAvailable, isWarning and BreakProccess, and on failure the warning carries Link as its
 * external link. When NoAddSoftware is set, or an x64-only component meets a 32-bit system,
 * nothing is run and the requirement counts as met. The nested Wow64Helper decides the system's
 * bitness through kernel32 calls.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using InstResources;
using System.Collections.Generic;

namespace InstInterface.Requirements
{
    /// <summary>
    /// Требование, которое отвечает за установку сторонних библиотек или других программ
    /// </summary>
    public class RedistributableRequirement : ProductRequirement
    {
        /// <summary>
        /// Гетер и сетер для названия ресурса
        /// </summary>
        public string ResourceName { get; set; }
        /// <summary>
        /// Гетер и сетер для параметров для exe файла 
        /// (обычно параметры типа /q /i)
        /// </summary>
        public string Parameters { get; set; }
        /// <summary>
        /// Гетер и сетер для версии ресурса 
        /// (значение используется в имени требования)
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Устанавливать только на x64
        /// </summary>
        public bool OnlyForx64 { get; set; }

        /// <summary>
        /// Гетер и сетер для ссылки на компонент в интернете
        /// </summary>
        public string Link {
            get;
            set;
        }
        /// <summary>
        /// Переопределненый геттер имени требования
        /// </summary>
        public override string Name
        {
            get
            {
                // For example, Version "4.0" gives the name "Компонент 4.0". This name also starts
                // every log line that Define writes.
                return String.Format("Компонент {0}", Version);
            }
        }

        /// <summary>
        /// Список кодов возврата означающих успешное выполнение
        /// </summary>
        public List<int> SuccessCodes;

        /// <summary>
        /// Переопределенный метод установки компонента.
        /// </summary>
        public override void Define()
        {
            string directoryName;
            int exitCode = 0;

            // Setting NoAddSoftware skips the whole install branch and falls through to marking
            // the requirement available with no warning.
            if (!NoAddSoftware)
            {
                if (OnlyForx64)
                {
                    // On a 32-bit system an x64-only component counts as satisfied, so the
                    // installer goes on instead of stopping.
                    if (!Wow64Helper.Is64BitOperatingSystem())
                    {
                        isAvailable = true;
                        isWarning = false;
                        BreakProccess = false;
                        Logger.Write("При установке " + Name + ": компонент только для x64.");
                        return;
                    }
                }

                // Path.GetTempPath ends with a separator, so the folder is
                // "<temp>\RedistResources\". The finally block deletes the whole folder
                // recursively, including anything else stored in it.
                directoryName = string.Format("{0}RedistResources\\", Path.GetTempPath());
                if (!Directory.Exists(directoryName))
                    Directory.CreateDirectory(directoryName);

                exitCode = 0;
                try
                {
                    byte[] bytes = ResourcesProvider.GetResource(ResourceName);
                    // ResourceName becomes the file name on disk, so it must be a valid file name.
                    string path = string.Format("{0}{1}", directoryName, ResourceName);
                    File.WriteAllBytes(path, bytes);
                    ProcessStartInfo startInfo = new ProcessStartInfo { FileName = path };
                    startInfo.Arguments = Parameters;
                    Process process = new Process { StartInfo = startInfo };
                    process.Start();
                    // WaitForExit blocks Define until the package finishes. ExitCode is read
                    // before Close because it can no longer be read once the process is closed.
                    process.WaitForExit();

                    exitCode = process.ExitCode;
                    process.Close();

                    // A null or empty SuccessCodes list accepts any exit code. Otherwise, with
                    // SuccessCodes {0, 1}, an exit code of 2 marks the requirement failed, raises
                    // a warning and stops the installation.
                    if (SuccessCodes != null && SuccessCodes.Count > 0 && !SuccessCodes.Contains(exitCode))
                    {
                        isAvailable = false;
                        isWarning = true;
                        BreakProccess = true;
                        WarningText = string.Format("Не удалось установить компонент {0}", Version);
                        ExternalLink = Link;
                    }
                    else
                        isAvailable = true;

                }
                catch (Exception ex)
                {
                    // An exception while extracting or running leaves isAvailable and isWarning
                    // unchanged but still stops the installation.
                    BreakProccess = true;
                    Logger.Write("При установке " + Name + ": " + ex, Logger.MessageStatus.Warning);
                }
                finally
                {
                    // This line runs on every path, including after exceptions. exitCode stays 0
                    // when the package never ran.
                    Logger.Write("При установке " + Name + ": " + string.Format("IsAvailable = {0}. IsWarning = {1}. BreakProccess = {2}. ExitCode = {3}.", isAvailable, isWarning, BreakProccess, exitCode));

                    try
                    {
                        // A failure to delete the folder is only logged, so it never changes the
                        // install result.
                        if (Directory.Exists(directoryName))
                            Directory.Delete(directoryName, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Write("При удалении папки " + directoryName + ": " + ex, Logger.MessageStatus.Error);
                    }
                }
                return;
            }

            // Reached only when NoAddSoftware is set.
            isAvailable = true;
            isWarning = false;
            BreakProccess = false;
            Logger.Write("При установке " + Name + ": установка не требуется.");
        }

        /// <summary>
        /// Определение разрядности операционной системы
        /// </summary>
        private static class Wow64Helper
        {
            [DllImport("Kernel32.dll", EntryPoint = "GetCurrentProcess")]
            private static extern IntPtr GetCurrentProcess();

            [DllImport("Kernel32.dll", EntryPoint = "GetModuleHandle")]
            private static extern IntPtr GetModuleHandle(string moduleName);

            [DllImport("kernel32", EntryPoint = "GetProcAddress")]
            private static extern IntPtr GetProcAddress(IntPtr module, string procName);

            [DllImport("Kernel32.dll", EntryPoint = "IsWow64Process")]
            private static extern bool IsWow64Process(IntPtr process, out bool isWow64);

            /// <summary>
            /// true, если операционная система 64-битная
            /// </summary>
            public static bool Is64BitOperatingSystem()
            {
                // A 64-bit process can only run on a 64-bit system, so no further check is needed.
                if (IntPtr.Size == 8)
                    return true;

                IntPtr module = GetModuleHandle("kernel32.dll");
                if (module == IntPtr.Zero)
                    return false;

                // kernel32 may not export IsWow64Process. In that case the system is treated as
                // 32-bit.
                if (GetProcAddress(module, "IsWow64Process") == IntPtr.Zero)
                    return false;

                bool isWow64;
                // The result is true only if the call succeeds and isWow64 is set, as it is for a
                // 32-bit process on a 64-bit system.
                return IsWow64Process(GetCurrentProcess(), out isWow64) & isWow64;
            }
        }
    }
}
