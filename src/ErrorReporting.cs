using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace InstInterface
{
    public class ErrorReporting
    {
        [DllImport("faultrep.dll", EntryPoint = "AddERExcludedApplication", CharSet = CharSet.Unicode)]
        public static extern bool AddWERExcludedApplication(string procName);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisableErrorReporting(List<string> procNames)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting", true);
                if (key != null)
                {
                    key.SetValue("Disabled", 2, RegistryValueKind.DWord);
                    key.Close();
                }

                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AeDebug", true);

                if (key != null)
                {
                    key.SetValue("Auto", 1, RegistryValueKind.DWord);
                    key.Close();
                }


                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AeDebug", true);

                if (key != null)
                {
                    key.SetValue("Auto", 1, RegistryValueKind.DWord);
                    key.Close();
                }

                foreach (string proc in procNames)
                {
                    AddWERExcludedApplication(proc);
                }
            }
            catch (Exception) { }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void EnableErrorReporting()
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\Windows Error Reporting", true);
                if (key != null)
                {
                    key.SetValue("Disabled", 0, RegistryValueKind.DWord);
                    key.Close();
                }

                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AeDebug", true);
                if (key != null)
                {
                    key.SetValue("Auto", 0, RegistryValueKind.DWord);
                    key.Close();
                }

                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\AeDebug", true);
                if (key != null)
                {
                    key.SetValue("Auto", 0, RegistryValueKind.DWord);
                    key.Close();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
