#if !GENERIC_SILENT_INSTALLER
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using InstResources;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// Ustawienia akcji instalatora. Odpowiada za instalację DLLi z resource
    /// </summary>
    public class InstallDllAction : InstallerAction
    {
        /// <summary>
        /// Synchroniczne czyszczenie katalogu tymczasowego
        /// </summary>
        public override void Undo()
        {
            try
            {
                if (Directory.Exists(TempNgenDir))
                    Directory.Delete(TempNgenDir, true);
            }
            catch
            {
            }
        }

        private readonly CompositeAction NgenDllInstallerActions = new CompositeAction();
        public string ArchiveResourceNgen;
        public string ArchiveResourceDll;

        /// <summary>
        /// Katalog Tymczasowy instalatora
        /// </summary>
        public string TempNgenDir;

        /// <summary>
        /// <see cref="InstallerAction.Name"/>
        /// </summary>
        public override string Name
        {
            get { return "InstallDllAction"; }
        }

        /// <summary>
        /// <see cref="InstallerAction.Do"/>
        /// </summary>
        public override bool Do()
        {
            if (string.IsNullOrEmpty(TempNgenDir))
                TempNgenDir = Path.Combine(Path.GetTempPath(), "NgenInstaller");

            NgenDllInstallerActions.Actions.Add(new CustomAction
                                                    {
                                                        CustomName = "Copy Ngen to temp",
                                                        DoFunc =
                                                            () =>
                                                                {
                                                                    try
                                                                    {
                                                                        byte[] ngen = ResourcesProvider.GetResource(
                                                                            ArchiveResourceNgen);
                                                                        string filePath =
                                                                            Path.Combine(TempNgenDir, "Ngen.exe");

                                                                        if (!Directory.Exists(TempNgenDir))
                                                                            Directory.CreateDirectory(
                                                                                TempNgenDir);

                                                                        File.WriteAllBytes(filePath, ngen);
                                                                    }
                                                                    catch (Exception ex)
                                                                    {
                                                                        Logger.WriteE("Cannot extract Ngen: " +
                                                                                      ex);
                                                                    }

                                                                    return true;
                                                                }
                                                    });

            NgenDllInstallerActions.Actions.Add(
                new ExtractFilesAction
                    {
                        ArchiveResource = ArchiveResourceDll,
                        Overwrite = true,
                        TargetDir = Path.Combine(TempNgenDir, ArchiveResourceDll)
                    });
            NgenDllInstallerActions.Actions.Add(new CustomAction
                                                    {
                                                        CustomName = "Install DLLs",
                                                        DoFunc = () =>
                                                                     {
                                                                         string ngen = Path.Combine(TempNgenDir,
                                                                                                    "Ngen.exe");
                                                                         string dllGuid =
                                                                             Path.Combine(TempNgenDir,
                                                                                          ArchiveResourceDll);

                                                                         if (!Directory.Exists(dllGuid))
                                                                             return false;
                                                                         if (!File.Exists(ngen))
                                                                             return false;

                                                                         foreach (string dll in
                                                                             Directory.GetFiles(dllGuid))
                                                                         {
                                                                             try
                                                                             {
                                                                                 var pro =
                                                                                     new ProcessStartInfo();
                                                                                 pro.FileName = ngen;
                                                                                 pro.Arguments = "uninstall \"" +
                                                                                                 dll + "\"";
                                                                                 pro.CreateNoWindow = true;
                                                                                 pro.UseShellExecute = false;
                                                                                 pro.RedirectStandardOutput =
                                                                                     true;
                                                                                 using (var exec = new Process
                                                                                     {StartInfo = pro})
                                                                                 {
                                                                                     if (Processor != null)
                                                                                         Processor.
                                                                                             ReportProgress(
                                                                                             "Uninstalling " + Path.GetFileName(dll),
                                                                                             StartPercent, false);
                                                                                     exec.Start();
                                                                                     string output = "";
                                                                                     try
                                                                                     {
                                                                                         output =
                                                                                             new StreamReader(
                                                                                                 exec.
                                                                                                     StandardOutput
                                                                                                     .
                                                                                                     BaseStream)
                                                                                                 .ReadToEnd();
                                                                                     }
                                                                                     catch
                                                                                     {
                                                                                     }
                                                                                     exec.WaitForExit();
                                                                                     if (exec.ExitCode != 0)
                                                                                     {
                                                                                         Logger.WriteE(
                                                                                             "Ngen Uninstall Error: " +
                                                                                             dll + " message: " +
                                                                                             output);
                                                                                     }
                                                                                 }
                                                                             }
                                                                             catch (Exception
                                                                                 ex)
                                                                             {
                                                                                 Logger.WriteE(String.Format(
                                                                                     "Ngen Uninstall Error: {0} message: {1}",
                                                                                     dll,
                                                                                     ex));
                                                                             }
                                                                         }
                                                                         return true;
                                                                     }
                                                    });
            NgenDllInstallerActions.Actions.Add(new CustomAction
                                                    {
                                                        CustomName = "Create temp ngen directory",
                                                        DoFunc = () =>
                                                                     {
                                                                         new Thread(() =>
                                                                                        {
                                                                                            try
                                                                                            {
                                                                                                if (
                                                                                                    Directory.Exists(
                                                                                                        TempNgenDir))
                                                                                                {
                                                                                                    Directory.Delete(
                                                                                                        TempNgenDir,
                                                                                                        true);
                                                                                                }
                                                                                            }
                                                                                            catch
                                                                                            {
                                                                                            }
                                                                                        }).Start();
                                                                         return true;
                                                                     }
                                                    });

            NgenDllInstallerActions.Product = Product;
            NgenDllInstallerActions.Processor = Processor;
            NgenDllInstallerActions.StartPercent = StartPercent;
            NgenDllInstallerActions.EndPercent = EndPercent;
            return NgenDllInstallerActions.Do();
        }
    }
}
#endif
