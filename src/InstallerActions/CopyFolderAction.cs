/*
 * Copies the files of FolderPath into CopyFolderPath as an installer step, optionally walking
 * every nested subfolder breadth-first and mirroring its relative layout under the destination.
 * Each file name is checked against WhiteList, BlackList and the Overwrite setting before it is
 * copied, and every destination file actually written is recorded in _filesCopied. Undo uses that
 * list from the last Do call to delete exactly those files, then removes the destination tree if
 * no files remain in it. Errors in Do are logged and reported to the processor, and Do then
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstInterface.InstallerActions
{
    public class CopyFolderAction : InstallerAction
    {
        /// <summary>
        /// Destination paths written during the most recent Do call; the list is rebuilt on each
        /// run and read by Undo. It stays null until Do reaches the copy stage.
        /// </summary>
        private List<string> _filesCopied;

        private string _folderPath;

        private string _copyFolderPath;

        /// <summary>
        /// File names, not paths, that may be copied; a null or empty list admits every file.
        /// List.Contains uses exact, case-sensitive matching.
        /// </summary>
        private List<string> _whiteList;

        /// <summary>
        /// File names excluded from copying; this list is checked after WhiteList, so a name that
        /// appears in both lists is skipped.
        /// </summary>
        private List<string> _blackList;

        /// <summary>
        /// When false, a file already present at the destination is left untouched and is not added
        /// to _filesCopied, so Undo will not delete it.
        /// </summary>
        private bool _overwrite;

        /// <summary>
        /// When true, only the top-level files of FolderPath are copied.
        /// </summary>
        private bool _notCopySubDirectories;

        public string FolderPath
        {
            get
            {
                return this._folderPath;
            }
            set
            {
                this._folderPath = value;
            }
        }

        public string CopyFolderPath
        {
            get
            {
                return this._copyFolderPath;
            }
            set
            {
                this._copyFolderPath = value;
            }
        }

        public List<string> WhiteList
        {
            get
            {
                return this._whiteList;
            }
            set
            {
                this._whiteList = value;
            }
        }

        public List<string> BlackList
        {
            get
            {
                return this._blackList;
            }
            set
            {
                this._blackList = value;
            }
        }

        public bool Overwrite
        {
            get
            {
                return this._overwrite;
            }
            set
            {
                this._overwrite = value;
            }
        }

        public bool NotCopySubDirectories
        {
            get
            {
                return this._notCopySubDirectories;
            }
            set
            {
                this._notCopySubDirectories = value;
            }
        }

        public override string Name
        {
            get
            {
                return "Copy Folder";
            }
        }

        public override bool Do()
        {
            try
            {
                // A missing source folder only produces a warning: the method still reports the
                // end percentage and returns true.
                if (!Directory.Exists(this.FolderPath))
                {
                    Logger.Write(string.Format("{0}: Folder not found: {1}", this.Name, this.FolderPath), Logger.MessageStatus.Warning);
                }
                else
                {
                    base.Processor.ReportProgress(string.Format("Copy From: {0} To: {1}", this.FolderPath, this.CopyFolderPath), base.StartPercent, true);
                    if (!Directory.Exists(this.CopyFolderPath))
                    {
                        Directory.CreateDirectory(this.CopyFolderPath);
                    }
                    // Reset here so that Undo only sees the files copied by this run.
                    this._filesCopied = new List<string>();
                    string[] files = Directory.GetFiles(this.FolderPath);
                    for (int i = 0; i < files.Length; i++)
                    {
                        string sourceFile = files[i];
                        string fileName = Path.GetFileName(sourceFile);
                        // Example: with WhiteList = ["a.dll"] and BlackList = ["a.dll"], the file
                        // passes this check and is then dropped by the next one.
                        if (this.WhiteList != null && this.WhiteList.Count > 0 && !this.WhiteList.Contains(fileName))
                        {
                            continue;
                        }
                        if (this.BlackList != null && this.BlackList.Count > 0 && this.BlackList.Contains(fileName))
                        {
                            continue;
                        }
                        string destFile = Path.Combine(this.CopyFolderPath, fileName);
                        if (!this.Overwrite && File.Exists(destFile))
                        {
                            continue;
                        }
                        // Skips a file that no longer exists by the time it is reached after the
                        // directory listing.
                        if (!File.Exists(sourceFile))
                        {
                            continue;
                        }
                        // Passing true is consistent because the Overwrite setting has already
                        // been applied by the check above.
                        File.Copy(sourceFile, destFile, true);
                        this._filesCopied.Add(destFile);
                    }
                    if (!this.NotCopySubDirectories)
                    {
                        // The queue is seeded with the immediate subfolders, and each dequeued
                        // folder enqueues its own children, so the whole tree is visited level by
                        // level without recursion.
                        Queue<string> queue = new Queue<string>(Directory.GetDirectories(this.FolderPath));
                        while (queue.Count > 0)
                        {
                            string folder = queue.Dequeue();
                            string[] subFolders = Directory.GetDirectories(folder);
                            for (int i = 0; i < subFolders.Length; i++)
                            {
                                queue.Enqueue(subFolders[i]);
                            }
                            string relativePath;
                            // Strips the source root to get the folder's path relative to it.
                            // Example: with FolderPath C:\src and folder C:\src\bin\x64, the
                            // result is bin\x64, which is placed at CopyFolderPath\bin\x64. A
                            // trailing backslash on FolderPath is handled by the first branch.
                            if (this.FolderPath.EndsWith("\\"))
                            {
                                relativePath = folder.Replace(this.FolderPath, string.Empty);
                            }
                            else
                            {
                                relativePath = folder.Replace(this.FolderPath + "\\", string.Empty);
                            }
                            // TrimStart removes any leftover leading separator, because
                            // Path.Combine would otherwise treat the relative part as rooted and
                            // return it alone.
                            string destFolder = Path.Combine(this.CopyFolderPath, relativePath.TrimStart('\\', '/'));
                            if (!Directory.Exists(destFolder))
                            {
                                // Subfolders are created even when none of their files pass the
                                // filters, so empty folders can appear in the destination, and
                                // these folders are not recorded for Undo.
                                Directory.CreateDirectory(destFolder);
                            }
                            files = Directory.GetFiles(folder);
                            for (int i = 0; i < files.Length; i++)
                            {
                                string sourceFile = files[i];
                                string fileName = Path.GetFileName(sourceFile);
                                if (this.WhiteList != null && this.WhiteList.Count > 0 && !this.WhiteList.Contains(fileName))
                                {
                                    continue;
                                }
                                if (this.BlackList != null && this.BlackList.Count > 0 && this.BlackList.Contains(fileName))
                                {
                                    continue;
                                }
                                string destFile = Path.Combine(destFolder, fileName);
                                if (!this.Overwrite && File.Exists(destFile))
                                {
                                    continue;
                                }
                                if (!File.Exists(sourceFile))
                                {
                                    continue;
                                }
                                File.Copy(sourceFile, destFile, true);
                                this._filesCopied.Add(destFile);
                            }
                        }
                    }
                }
                // Reached both after a successful copy and when the source folder was missing.
                base.Processor.ReportProgress(string.Format("Copy From: {0} To: {1} ... done!", this.FolderPath, this.CopyFolderPath), base.EndPercent, true);
                return true;
            }
            catch (System.Exception ex)
            {
                Logger.Write(string.Format("Unable to do action {0} Exception = {1}", this.Name, ex), Logger.MessageStatus.Error);
                if (base.Processor != null)
                {
                    base.Processor.InstallProcessError(string.Format("Unable to do action {0} Exception = {1}", this.Name, ex.Message));
                }
                return false;
            }
        }

        public override void Undo()
        {
            try
            {
                // Only the files recorded by Do are deleted; destination files that already
                // existed and were skipped because Overwrite was false stay in place.
                foreach (string text in this._filesCopied)
                {
                    if (File.Exists(text))
                    {
                        File.Delete(text);
                    }
                }
                // The destination tree is removed only when no file remains anywhere below it,
                // which keeps folders that hold files not created by this action. Any exception
                // here or above is swallowed, so completion is still reported.
                if (Directory.Exists(this.CopyFolderPath) && Directory.GetFiles(this.CopyFolderPath, "*", SearchOption.AllDirectories).Length == 0)
                {
                    Directory.Delete(this.CopyFolderPath, true);
                }
            }
            catch (System.Exception)
            {
            }
            base.Processor.ReportProgress("Undo - Copy Completed!", base.StartPercent, true);
        }
    }
}
