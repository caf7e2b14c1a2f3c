using System;
using System.Collections.Generic;
using InstResources;
using System.IO;
using InstInterface;
using System.Management;
using Microsoft.Win32;

namespace InstInterface.InstallerActions
{
    public abstract class InstallerAction
    {
        IProductInstallInstructionProcessor m_Processor;
        /// <summary>
        /// Install instruction
        /// </summary>
        IProductInstallInstruction m_Product;
        /// <summary>
        /// Start Percent
        /// </summary>
        int m_StartPercent;
        /// <summary>
        /// End PErcent
        /// </summary>
        int m_EndPercent;

        #region Abstract
        /// <summary>
        /// Name of Installer Action
        /// </summary>
        public abstract String Name
        {
            get;
        }

        /// <summary>
        /// Method to do the install job and would call IProductInstallInstructionProcessor to show the progress
        /// </summary>
        /// <returns>true if the job is done</returns>
        public abstract bool Do();

        /// <summary>
        /// Method to restore an install that has been done before
        /// </summary>
        public abstract void Undo();

        #endregion

        #region Interface
        /// <summary>
        /// Interface to custom install UI
        /// </summary>
#if NOT_CONSOLE_INSTALL
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Processor is used to custom the install UI, it shouldn't be callable from child types such as start menu install action")]
#endif
        public virtual IProductInstallInstructionProcessor Processor
        {
            get { return m_Processor; }
            set { m_Processor = value; }
        }
        /// <summary>
        /// Interface to get InstallInstruction
        /// </summary>
#if NOT_CONSOLE_INSTALL
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1033:InterfaceMethodsShouldBeCallableByChildTypes", Justification = "Processor is used to custom the install UI, it shouldn't be callable from child types such as start menu install action")]
#endif
        public virtual IProductInstallInstruction Product
        {
            get { return m_Product; }
            set { m_Product = value; }
        }

        /// <summary>
        /// Start percent, 0-100
        /// </summary>
        public int StartPercent
        {
            get { return m_StartPercent; }
            set { m_StartPercent = value; }
        }

        /// <summary>
        /// End percent, 0-100
        /// </summary>
        public int EndPercent
        {
            get { return m_EndPercent; }
            set { m_EndPercent = value; }
        }

        /// <summary>
        /// Register the list of files on install folder
        /// data will be written into MSI Product\\Files
        /// </summary>
        /// <param name="pathList">List of file name, absolute path name has to  be specified</param>
        /// <returns>true if success</returns>
        protected Boolean RegisterFiles(List<FileSystemInfo> pathList, Int32 startPercent, Int32 endPercent)
        {
            try
            {
                String instanceID = String.Format("{0}.{1}.{2}", this.Product.ProductDescription.Locale,
                    this.Product.ProductDescription.Name,
                    this.Product.ProductDescription.Version);

                if (this.Processor != null)
                {
                    this.Processor.ReportProgress("Registering installed files", startPercent, true);
                }

                using (RegistryKey appRegKey = Registry.CurrentUser.CreateSubKey(
                    @"Software\" + this.Product.ProductDescription.Manufacturer +
                    @"\InstalledProducts\" + instanceID))
                {
                    if (pathList != null)
                    {
                        using (RegistryKey filesRegKey = appRegKey.CreateSubKey("Files"))
                        {
                            String FilePath = filesRegKey.GetValue(null) as String;

                            if (String.IsNullOrEmpty(FilePath))
                            {
                                String installedFilePath = Path.GetFullPath(String.Format("{0}\\{1}\\{2}\\{3}\\{4}",
                                    this.Processor.InstallPath,
                                    this.Product.ProductDescription.Locale,
                                    this.Product.ProductDescription.Name,
                                    this.Product.ProductDescription.Version,
                                    Constants.Folder_System));

                                FilePath = Path.Combine(installedFilePath, 
                                    Constants.FILE_FileRecordList);

                                if (!Directory.Exists(installedFilePath))
                                {
                                    Directory.CreateDirectory(installedFilePath);
                                }

                                filesRegKey.SetValue(null, FilePath);
                            }

                            using (StreamWriter sw = System.IO.File.AppendText(FilePath))
                            {
                                foreach (FileSystemInfo path in pathList)
                                {
                                    // Write file
                                    sw.WriteLine(path.FullName);
                                    sw.WriteLine(path is DirectoryInfo ?
                                        Constants.FolderIndicator :
                                        Constants.FileIndicator);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("RegisterFilesAction (" + this.Name + ") Failed : " + ex,
                    Logger.MessageStatus.Error);

                if (this.Processor != null)
                {
                    this.Processor.InstallProcessError("Register Files Failed :" + ex.Message);
                }

                return false;
            }

            if (this.Processor != null)
            {
                this.Processor.ReportProgress("Registering files done", endPercent, true);
            }

            return true;
        }

        /// <summary>
        /// Unregister files which has been registered to the current instance
        /// </summary>
        /// <param name="pathList"></param>
        protected void UnRegisterFiles(List<FileSystemInfo> pathList)
        {
            try
            {
                String instanceID = String.Format("{0}.{1}.{2}", this.Product.ProductDescription.Locale,
                    this.Product.ProductDescription.Name,
                    this.Product.ProductDescription.Version);

                using (RegistryKey appRegKey = Registry.CurrentUser.OpenSubKey(
                    @"Software\" + this.Product.ProductDescription.Manufacturer +
                    @"\InstalledProducts\" + instanceID + @"\Files", true))
                {
                    String filePath = appRegKey.GetValue(null) as String;
                    if (!String.IsNullOrEmpty(filePath))
                    {
                        // Parse File
                        if (System.IO.File.Exists(filePath))
                        {
                            List<String> fileContent = new List<string>(System.IO.File.ReadAllLines(filePath));

                            foreach (FileSystemInfo fi in pathList)
                            {
                                int index = fileContent.FindIndex(s => s == fi.FullName);
                                if (index >= 0)
                                {
                                    fileContent.RemoveAt(index); // remove the path
                                    fileContent.RemoveAt(index); // remove the type mark
                                }
                            }

                            if (fileContent.Count > 0)
                            {
                                System.IO.File.WriteAllLines(filePath, fileContent.ToArray());
                            }
                            else
                            {
                                System.IO.File.Delete(filePath);
                                appRegKey.SetValue(null, string.Empty);
                            }
                        }
                        else
                        {
                            // Missing File? Clear registry
                            appRegKey.SetValue(null, string.Empty);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Write("UnRegisterFilesAction (" + this.Name + ") Failed : " + ex,
                    Logger.MessageStatus.Error);
            }

            if (Processor != null)
                Processor.ReportProgress("Unregister Files Done", this.StartPercent, true);
        }

        #endregion
    }
}
