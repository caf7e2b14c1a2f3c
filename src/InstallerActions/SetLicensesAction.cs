/*
 * Turns each license in Licenses into three queued child actions (save its content to a file,
 * extract that file as an archive beside itself with registration, then delete it) and runs them
 * all through one CompositeAction. The composite shares this action's product, processor and
 * progress range. The file path comes from CustomSaveDir when set; otherwise it is built from the
 * install directory and product description, preferring Processor and Product over the Custom*
 * fallbacks. DebugErrorAction reports an error through the processor and fails.
 */
using System;
using System.Collections.Generic;
using DotNet4Replacement;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;

using System.Threading;

using ICSharpCode.SharpZipLib.Zip;

using InstResources;
using System.Management;


namespace InstInterface.InstallerActions
{
    public class SetLicensesAction : InstallerAction
    {
		#region private fields

		/// <summary>
		/// Created once per instance, so a second call to Do appends to the actions queued by the
		/// first.
		/// </summary>
		private CompositeAction compAction = new CompositeAction();

        private List<ILicense> licenses;
        private string customInstallDir;
        private ProductDescription customProduct;
        private string customSaveDir;
        private string localExtractDirectory;

        #endregion

        #region public fields

        public override string Name 
        {
            get { return "SetLicensesAction"; }
        }

        public List<ILicense> Licenses 
        {
            get { return licenses; }
            set { licenses = value; }
        }

        public string CustomInstallDir 
        {
            get 
            {
                return customInstallDir;
            }
            set 
            {
                customInstallDir = value;
            }
        }

        public ProductDescription CustomProduct 
        {
            get 
            {
                return  this.customProduct;
            }
            set
            {
                this.customProduct = value;
            }
        }

        public string CustomSaveDir 
        {
            get 
            {
                return this.customSaveDir;
            }
            set 
            {
                this.customSaveDir = value;
            }
        }

        public string LocalExtractDirectory 
        {
            get 
            {
                return this.localExtractDirectory;
            }
            set 
            {
                this.localExtractDirectory = value;
            }
        }
        
        #endregion public fields

        #region public functions

        public override bool Do()
        {
            List<string> zips = new List<string>();

            // Licenses must be assigned before Do; a foreach over a null list throws
            // NullReferenceException.
            foreach (ILicense license in Licenses)
            {
                //writing license file
                string path = null;
                // Null entries are logged and skipped, so they add no actions.
                if (license == null)
                {
                    Logger.WriteE("export license IS NULL!!!!!");
                    continue;
                }
                // When set, CustomSaveDir is used unchanged as the file path for every license.
                if (!string.IsNullOrEmpty(CustomSaveDir))
                {
                    path = CustomSaveDir;
                }
                else
                {
                    string directory;
                    // Processor and Product from the base class take precedence; the Custom*
                    // properties serve only when those are null.
                    if (Processor != null)
                    {
                        directory = Processor.InstallPath;
                    }
                    else
                    {
                        directory = CustomInstallDir;
                    }

                    ProductDescription description;
                    if (Product != null)
                    {
                        description = Product.ProductDescription;
                    }
                    else
                    {
                        description = CustomProduct;
                    }
                    // Example: directory C:\App, locale en, name Tool, version 2.0 and
                    // LocalExtractDirectory lic give C:\App\en_Tool_2.0_lic. A null description
                    // throws here.
                    path = string.Format("{0}\\{1}_{2}_{3}_{4}", directory, description.Locale, description.Name, description.Version, this.LocalExtractDirectory);
                }
                zips.Add(path);

                compAction.Actions.Add(new SaveFileAction()
                {
                    SavePath = path,
                    FileContent = license.Content
                });

                // The archive is the file just saved, and its parent directory is the target, so
                // extracted files land beside it.
                compAction.Actions.Add(new ExtractFilesAction()
                {
                    TargetDir = Path.GetDirectoryName(path),
                    ArchivePath = path,
                    NeedRegister = true,
                    FilesOnly = true
                });
                
                // path is declared inside the loop, so each delegate deletes its own license file.
                // Delete errors are swallowed and true is returned, so cleanup never fails the
                // sequence.
                compAction.Actions.Add(new CustomAction()
                {
                    CustomName = "LicensePointUpdatedReboot",
                    DoFunc = delegate
                    {
                        Thread.Sleep(1000);
                        try
                        {
                            File.Delete(path);
                        }
                        catch
                        { ;}
                        return true;
                    }
                });
            }

            // Child actions get the same product, processor and progress range as this action, and
            // the composite's result becomes this action's result.
            compAction.Product = Product;
            compAction.Processor = Processor;
            compAction.StartPercent = this.StartPercent;
            compAction.EndPercent = this.EndPercent;

            return compAction.Do();
        }

        public override void Undo() 
        {

        }

        #endregion
    }

    public class DebugErrorAction : InstallerAction
    {
        #region Public Override Properties
        public override string Name
        {
            get { return "DebugErrorAction"; }
        }
        #endregion

        #region Public Override Functions
        public override bool Do()
        {

            // Needs Processor to be non-null; returning false marks the action as failed.
            this.Processor.InstallProcessError("DebugErrorAction");
            return false;
        }

        public override void Undo()
        {
        }
        #endregion
    }
}
