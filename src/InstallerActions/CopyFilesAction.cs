/*
 * Copies an install payload from SourceDir to TargetDir and can roll that copy back. Do creates
 * missing directories first, then copies files, then copies renamed files, reporting progress
 * between StartPercent and EndPercent. Each directory it creates and each file it copies goes into
 * _PathList, and this list drives both registration and Undo. Undo unregisters only if Do
 * finished, then deletes the recorded files, then the recorded directories from the deepest up.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DotNet4Replacement;
using Microsoft.Win32;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// Copy needed files from the source dir to the destination dir using a relative path strategy.
    /// </summary>
    public class CopyFilesAction : InstallerAction
    {
        /// <summary>
        /// Copy files with renaming
        /// </summary>
        public class FileWithRename
        {
            /// <summary>
            /// Entry relative to SourceDir; its string form is added to SourceDir after a
            /// backslash.
            /// </summary>
            public FileSystemInfo FileInfo
            {
                get;
                set;
            }
            /// <summary>
            /// File name used under TargetDir for the copy.
            /// </summary>
            public string NewName
            {
                get;
                set;
            }
        }

        public override string Name
        {
            get { return "Copy Files Action"; }
        }

        public string SourceDir
        {
            get;
            set;
        }

        /// <summary>
        /// Mixed relative directory and file entries; each entry's string form is added to both
        /// SourceDir and TargetDir.
        /// </summary>
        public List<FileSystemInfo> RelativePathList
        {
            get;
            set;
        }

        /// <summary>
        /// Files that may be absent from the source; matched by Name only, so any path with the
        /// same file name matches.
        /// </summary>
        public List<FileSystemInfo> RelativeMissList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the list of files needing renamed.
        /// </summary>
        /// <value>The with rename list.</value>
        public List<FileWithRename> WithRenameList
        {
            get;
            set;
        }

        public string TargetDir
        {
            get;
            set;
        }

        /// <summary>
        /// True to need to register the installed components into Programs and Features list.
        /// </summary>
        public bool NeedRegister
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the live list that Do fills, in creation order, and that RegisterFiles and Undo
        /// read.
        /// </summary>
        public List<FileSystemInfo> PathList
        {
            get { return _PathList; }
        }

        public override bool Do()
        {
            string sourceDir = "";
            string targetDir = "";
            // Reset first so that if Do fails, Undo skips unregistering.
            _InstallSuccess = false;
            try
            {
                Processor.ReportProgress(Resources.ResResources.CopyingFiles, StartPercent, true);

                int count = 0;

                // The root is recorded only if it is created here, so Undo never removes a folder
                // that already existed.
                if (!Directory.Exists(TargetDir))
                {
                    Directory.CreateDirectory(TargetDir);
                    _PathList.Add(new DirectoryInfo(TargetDir));
                }

                //Create dirs first
                foreach (FileSystemInfo info in RelativePathList)
                {
                    // Directories are made in their own pass so every file copy below finds its
                    // parent folder.
                    if (!(info is DirectoryInfo))
                        continue;

                    targetDir = TargetDir + @"\" + info;

                    if (!Directory.Exists(targetDir))
                    {
                        Directory.CreateDirectory(targetDir);

                        // count is not increased in this loop, so this always reports
                        // StartPercent.
                        currentPercent = (int)(StartPercent + ((count / (double)RelativePathList.Count) * (EndPercent - StartPercent)));

                        Processor.ReportProgress(Resources.ResResources.CopyingFile +
                            targetDir.Replace(@"/", @"\").Replace(@"\\", @"\"), currentPercent, false);

                        _PathList.Add(new DirectoryInfo(targetDir));
                    }
                }

                foreach (FileSystemInfo info in RelativePathList)
                {

                    targetDir = TargetDir + @"\" + info;
                    sourceDir = SourceDir + @"\" + info;
                    

                    if (info is FileInfo)//Copy files
                    {
                        // A missing source is skipped only if its name is in the miss list;
                        // otherwise File.Copy throws and Do fails.
                        if (!File.Exists(sourceDir) && RelativeMissList.Find(p => p.Name == info.Name) != null)//Some files not exist in the source is in the miss list.
                            continue;

                        File.Copy(sourceDir, targetDir, true);

                        // Example: StartPercent 10, EndPercent 50, 8 entries, count 2 gives 10 +
                        // 0.25 × 40 = 20; directories count in the divisor but never raise count.
                        currentPercent = (int)(StartPercent + ((count / (double)RelativePathList.Count) * (EndPercent - StartPercent)));

                        Processor.ReportProgress(Resources.ResResources.CopyingFile +
                            info.Name.Replace(@"/", @"\").Replace(@"\\", @"\"), currentPercent, false);

                        _PathList.Add(new FileInfo(TargetDir + @"\" + info));

                        count++;
                    }
                }

                // Renamed copies are optional; a null list skips this pass.
                if (WithRenameList != null)
                {
                    foreach (FileWithRename info in WithRenameList)
                    {
                        if (info.FileInfo is FileInfo)//Copy files
                        {
                            sourceDir = SourceDir + @"\" + info.FileInfo;
                            targetDir = TargetDir + @"\" + info.NewName;

                            if (!File.Exists(sourceDir) && RelativeMissList.Find(p => p.Name == info.FileInfo.Name) != null)//Some files not exist in the source is in the miss list.
                                continue;

                            // Overwrites any existing file with the new name.
                            File.Copy(sourceDir, targetDir, true);

                            currentPercent = EndPercent;

                            Processor.ReportProgress(Resources.ResResources.CopyingFile +
                                info.FileInfo.Name.Replace(@"/", @"\").Replace(@"\\", @"\"), currentPercent, false);

                            _PathList.Add(new FileInfo(targetDir));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Paths recorded before the failure stay in _PathList, so Undo can still remove
                // partial work.
                Logger.Write(Resources.ResResources.Error + Name + @" " + ex, Logger.MessageStatus.Error);
                Processor.InstallProcessError(Resources.ResResources.CopyFilesFailed);
                return false;
            }

            //Register install
            _InstallSuccess = true;
            Processor.ReportProgress(@"Files copied.", EndPercent, true);
            // The result of registration becomes the result of Do.
            if (NeedRegister)                //Register the installed product
                return RegisterFiles(PathList, EndPercent, EndPercent);
            else
                return true;
        }

        public override void Undo()
        {
            if (_InstallSuccess)
            {
                //Unregister the installation first
                UnRegisterFiles(PathList);
            }

            if (PathList == null || PathList.Count == 0)
                return;

            // Rollback progress counts down from the last percent that Do reached.
            EndPercent = currentPercent;

            //Remove files first
            List<FileInfo> fileList = new List<FileInfo>(PathList.FindAll(p => p is FileInfo).Cast<FileInfo>());

            for (int i = 0; i < fileList.Count; ++i)
            {
                try
                {

                    File.Delete(fileList[i].FullName);
                }
                catch (Exception ex)
                {
                    Logger.Write(Resources.ResResources.Error + Name + @" " + ex, Logger.MessageStatus.Error);
                }

                // Example: 3 files, StartPercent 10, EndPercent 40 gives 40, 25, 10 for i = 0, 1,
                // 2; with one file it reports StartPercent.
                currentPercent = fileList.Count > 1
                    ? (int)(StartPercent + ((EndPercent - StartPercent) * (fileList.Count - 1 - i)) /
                        (double)(fileList.Count - 1))
                    : StartPercent;

                Processor.ReportProgress(Resources.ResResources.RemovingFile + Path.GetFileName(fileList[i].Name) +
                    Resources.ResResources.FromPath, currentPercent, false);
            }

            //Remove directories secondly
            List<DirectoryInfo> dirList = new List<DirectoryInfo>(PathList.FindAll(
                p => p is DirectoryInfo).Cast<DirectoryInfo>());
            // Sorts by path segment count, highest first, so C:\A\B is deleted before C:\A. A
            // non-recursive Delete throws on a folder that is not empty.
            dirList.Sort((p1, p2) => ((p2.FullName.Split(new string[] {@"\", @"/", @"//", @"\\"}, 
                StringSplitOptions.RemoveEmptyEntries)).Length - 
                (p1.FullName.Split(new string[] { @"\", @"/", @"//", @"\\" }, StringSplitOptions.RemoveEmptyEntries)).Length));

            for (int i = 0; i < dirList.Count; ++i)
            {
                try
                {
                    // A failure is logged and the loop moves on to the next directory.
                    Directory.Delete(dirList[i].FullName);
                }
                catch (Exception ex)
                {
                    Logger.Write(Resources.ResResources.Error + Name + @" " + ex, Logger.MessageStatus.Error);
                }
            }

            Processor.ReportProgress(Resources.ResResources.RollingBack, StartPercent, true);
        }

        private readonly List<FileSystemInfo> _PathList = new List<FileSystemInfo>();
        /// <summary>
        /// Last progress value reported by Do; Undo reads it.
        /// </summary>
        private int currentPercent = 0;
        /// <summary>
        /// Set only after every copy succeeds; Undo uses it to decide whether to unregister.
        /// </summary>
        private bool _InstallSuccess = false;
    }
}
