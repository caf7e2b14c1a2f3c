/*
 * Creates an uninstaller for the current product in a folder under the install path named from the
 * product's locale, name and version. Do fills one composite action with four steps and runs it:
 * extract the uninstaller archive into that folder, write a settings file there that sets
 * uninstall mode and preselects this product, copy a sibling Debug.zip into it, and register the
 * two added files. The composite is a field, so Undo rolls back whatever the last Do queued.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InstHost;

namespace InstInterface.InstallerActions
{
	public class CreateUninstallerAction : InstallerAction
	{
		public override string Name
		{
			get 
			{
                return "Creating uninstaller";
			}
		}

        public string UninstallResourceName { get; set; }
        public string UninstallDllName { get; set; }

        public override bool Do()
        {
            #region prepare
            // For example, an install path of C:\App with locale ru, name Prod and version 1.0
            // gives C:\App\ru_Prod_1.0.
            string uninstallDllLocalFilePath = string.Format("{0}\\{1}_{2}_{3}",
                    Processor.InstallPath,
                    Product.ProductDescription.Locale,
                    Product.ProductDescription.Name,
                    Product.ProductDescription.Version);

            //извлечение файлов деинсталятора из архива
            ExtractFilesAction extractUninstallFilesAction = new ExtractFilesAction();
            extractUninstallFilesAction.ArchiveResource = UninstallResourceName;
            extractUninstallFilesAction.NeedRegister = true;
            // The trailing backslash marks the value as a directory.
            extractUninstallFilesAction.TargetDir = uninstallDllLocalFilePath + "\\";

            string uninsSettingsPath = uninstallDllLocalFilePath + "\\" + "EKernel_unin.exe.settings";

            CopyFileAction copyFileToUninstallerDirAction = new CopyFileAction();
            // The source sits beside the folder, e.g. C:\App\ru_Prod_1.0_Debug.zip, and lands
            // inside it as Debug.zip.
            copyFileToUninstallerDirAction.FilePath = uninstallDllLocalFilePath + "_Debug.zip";
            copyFileToUninstallerDirAction.CopyFilePath = uninstallDllLocalFilePath + "\\Debug.zip";

            //регистрация уже извлечённых файлов деинсталятора
            RegisterFilesAction registerUninstallFilesAction = new RegisterFilesAction();
            registerUninstallFilesAction.StartPercent = 90;
            registerUninstallFilesAction.FileList = new List<FileSystemInfo>();
            // These two files are made by later steps, not taken from the archive, so they are
            // listed here for registration.
            registerUninstallFilesAction.FileList.Add(new FileInfo(uninsSettingsPath));
            registerUninstallFilesAction.FileList.Add(new FileInfo(copyFileToUninstallerDirAction.CopyFilePath));

            // The composite takes this action's product, processor and progress range.
            compositeAction.Product = Product;
            compositeAction.Processor = Processor;
            compositeAction.StartPercent = StartPercent;
            compositeAction.EndPercent = EndPercent;
            #endregion

            CustomAction createSettingsFileForUninstallerAction = new CustomAction();
            createSettingsFileForUninstallerAction.CustomName = "Creating settings file";
            createSettingsFileForUninstallerAction.StartPercent = 80;

            createSettingsFileForUninstallerAction.DoFunc =
                delegate()
                {
                    AppSettings settings = new AppSettings();
                    settings.Uninstall = true;
                    settings.DefaultSelected = Product.ProductDescription.Name;

                    // A false result from Save becomes an exception, so the failure is not lost.
                    if (!settings.Save(uninsSettingsPath))
                        throw new Exception(string.Format("CreateUninstallerAction: Error create settings file {0}", uninsSettingsPath));

                    return true;
                };

            createSettingsFileForUninstallerAction.UndoFunc =
                delegate()
                {
                    // Delete errors are swallowed so that undo goes on.
                    try
                    {
                        File.Delete(uninsSettingsPath);
                    }
                    catch
                    {
                    }
                };

            // The composite field lives across calls, so without Clear a second Do would run every
            // step twice.
            compositeAction.Actions.Clear();
            // Order matters: the settings file and copy target lie in the extracted folder, and
            // registration needs both files in place.
            compositeAction.Actions.Add(extractUninstallFilesAction);
            compositeAction.Actions.Add(createSettingsFileForUninstallerAction);
            compositeAction.Actions.Add(copyFileToUninstallerDirAction);
            compositeAction.Actions.Add(registerUninstallFilesAction);

            return compositeAction.Do();
        }

        public override void Undo()
        {
            compositeAction.Undo();
        }

        private readonly CompositeAction compositeAction = new CompositeAction();
	}
}
