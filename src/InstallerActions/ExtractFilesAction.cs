/*
 * Unpacks a zip archive, read from a file path or from an embedded resource, into a target
 * directory as one reversible installer step. Do reads the archive twice: the first pass counts
 * file entries so the second pass can report progress, and the second pass creates directories and
 * writes files. Every directory it creates and every file entry it handles is recorded in
 * PathList. Undo uses PathList and the last progress value to delete those paths again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using DotNet4Replacement;

namespace InstInterface.InstallerActions
{
    public class ExtractFilesAction : InstallerAction
    {
        #region fields

        /// <summary>
        /// Last reported progress. Do updates it per file and Undo starts its countdown from it.
        /// </summary>
        private int curPercent;

        #endregion

        #region properties
        

        public override string Name
        {
            get { return "exractArchive"; }
        }

        public string ArchivePath { get; set; }

        public string ArchiveResource { get; set; }

        public string TargetDir { get; set; }

        /// <summary>
        /// Created directories and handled files, in creation order. Do clears it on each run and
        /// Undo deletes its contents.
        /// </summary>
        public List<FileSystemInfo> PathList { get; } = new List<FileSystemInfo>();

        public bool NeedRegister { get; set; }

        private bool AbortProcess
        {
            get { return (Processor != null) && (Processor.IsAbortedByUser); }
        }

        public bool Overwrite { get; set; }

        public bool FilesOnly { get; set; }

        public bool FromStream { get; set; }

        /// <summary>
        /// Set only after the second pass completes, so Undo unregisters files only for a fully
        /// extracted archive.
        /// </summary>
        private bool undo;

        #endregion

        #region methods
        /// <summary>
        /// Returns false on abort, on a missing resource or on any extraction error. The user abort
        /// flag is checked after each entry in both passes, so cancelling stops at an entry
        /// boundary.
        /// </summary>
        public override bool Do()
        {
            PathList.Clear();

            // The target directory itself is recorded only when this run creates it, so Undo never
            // removes a directory that existed before.
            if (!Directory.Exists(TargetDir))
            {
                Directory.CreateDirectory(TargetDir);
                PathList.Add(new DirectoryInfo(TargetDir));
            }

            // When the current culture reports OEM code page 1, zip entry names are decoded with
            // code page 437 instead.
            if (Thread.CurrentThread.CurrentCulture.TextInfo.OEMCodePage == 1)
                ICSharpCode.SharpZipLib.Zip.ZipConstants.DefaultCodePage = 437;

            Stream archive = ExtractMode();
            if (archive == null)
                return false;

  ///////Вычисление полного количества записей        
            ICSharpCode.SharpZipLib.Zip.ZipInputStream zip = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(archive);

            // Counts file entries only, because progress advances once per file. With no file
            // entries the second pass never reaches the division that uses this count.
            int sumFiles = 0;
            try
            {
                List<ICSharpCode.SharpZipLib.Zip.ZipEntry> zipContent = new List<ICSharpCode.SharpZipLib.Zip.ZipEntry>();
                ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry;
                do
                {
                    zipEntry = zip.GetNextEntry();
                    if (zipEntry != null)
                    {
                        zipContent.Add(zipEntry);
                        if (zipEntry.IsFile)
                        {
                            sumFiles++;
                        }

                        if (AbortProcess)
                            return false;
                    }
                }
                while (zipEntry != null);
            }
            catch (Exception e)
            {
                Logger.Write("Error " + this.Name + " : " + e, Logger.MessageStatus.Error);
                if (Processor != null) Processor.InstallProcessError("En error occurred while file unpacking.");
                return false;
            }
            finally
            {
                zip.Close();
                archive.Close();
                archive.Dispose();
            }
            if (AbortProcess)
                return false;

            #region Extract and copy

            if (Processor != null) Processor.ReportProgress("Unpacking... (options) - {0}", StartPercent, true);

            // A fresh stream is opened because the zip input stream is forward-only and the first
            // pass has already consumed and closed the previous one.
            Stream file = ExtractMode();
            zip = new ICSharpCode.SharpZipLib.Zip.ZipInputStream(file);
            int i = 0;
            try
            {
                while (true)
                {
                    ICSharpCode.SharpZipLib.Zip.ZipEntry zipEntry = zip.GetNextEntry();
                    if (zipEntry == null) break;

                    string targetFile;
                    // In normal mode the entry's relative path is kept. With FilesOnly set,
                    // folders are dropped and every file lands directly in TargetDir, so files
                    // with the same name overwrite or skip each other.
                    if (!FilesOnly)
                    {
                        targetFile = TargetDir + "\\" + zipEntry.Name;
                        if (zipEntry.IsDirectory)
                        {
                            EnsureInsideTargetDir(targetFile, zipEntry.Name);
                            if (!Directory.Exists(targetFile))
                            {
                                Directory.CreateDirectory(targetFile);
                                PathList.Add(new DirectoryInfo(targetFile));
                            }
                        }
                    }
                    else
                    {
                        targetFile = this.TargetDir + "\\" + Path.GetFileName(zipEntry.Name);
                    }
                    if (zipEntry.IsFile)
                    {
                        // A "@@" in an entry name acts as a folder separator, even in FilesOnly
                        // mode. The containment check runs after this substitution so the final
                        // path is what gets validated.
                        targetFile = targetFile.Replace("@@", "\\");
                        EnsureInsideTargetDir(targetFile, zipEntry.Name);
                        // Progress is spread linearly over the file count. For example, with
                        // StartPercent 20, EndPercent 60 and 4 files, the second file (i = 1)
                        // reports 20 + 0.25 × 40 = 30.
                        curPercent = (int)(StartPercent + (((double)i / (double)sumFiles) * (EndPercent - StartPercent)));
                        if (Processor != null) Processor.ReportProgress("Unpacking... " + Path.GetFileName(targetFile), this.curPercent, false);
                        FileInfo fileInfo = new FileInfo(targetFile);
                        string directory = Path.GetDirectoryName(targetFile);
                        if (!Directory.Exists(directory))
                        {
                            Directory.CreateDirectory(directory);
                            PathList.Add(new DirectoryInfo(directory));
                        }
                        // Existing files are left untouched unless Overwrite is set, but the file
                        // is still added to PathList below.
                        if (this.Overwrite || !fileInfo.Exists)
                        {
                            FileStream innerFile = fileInfo.Create();
                            try
                            {
                                // Copies the current entry's data, since the zip stream is
                                // positioned at this entry after GetNextEntry.
                                ICSharpCode.SharpZipLib.Core.StreamUtils.Copy(zip, innerFile, new byte[4096]);
                                innerFile.Close();
                            }
                            finally
                            {
                                if (innerFile != null)
                                    innerFile.Dispose();
                            }
                        }
                        PathList.Add(fileInfo);
                        ++i;
                        if (AbortProcess)
                            return false;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Write("Error " + this.Name + " : " + e, Logger.MessageStatus.Error);
                if (Processor != null)
                    Processor.InstallProcessError("En error occurred while file unpacking.");
                return false;
            }
            finally
            {
                zip.Close();
                file.Close();
                file.Dispose();
            }
            if (AbortProcess)
                return false;

            undo = true;

            #endregion

            if (Processor != null)
                Processor.ReportProgress("Extract finish", EndPercent, true);
            // If Product is null, registration is skipped and the step still succeeds.
            if (NeedRegister)
            {
                if (Product != null)
                    return RegisterFiles(PathList, EndPercent , EndPercent);
            }
            return true;

        }

        /// <summary>
        /// Both paths are normalised with exactly one trailing separator, so "C:\target2" does not
        /// match the root "C:\target\", while the target directory itself does match. The
        /// comparison ignores case.
        /// </summary>
        private void EnsureInsideTargetDir(string path, string entryName)
        {
            string root = Path.GetFullPath(TargetDir).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(path).TrimEnd('\\', '/') + Path.DirectorySeparatorChar;
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                throw new IOException("Archive entry '" + entryName + "' points outside the target directory.");
        }

        /// <summary>
        /// ArchivePath takes precedence over ArchiveResource. A resource is either opened as a
        /// stream or loaded fully into memory. Null is returned only when the resource fails to
        /// load. Errors from File.OpenRead propagate to the caller.
        /// </summary>
        private Stream ExtractMode()
        {
            Stream archive;
            if (string.IsNullOrEmpty(ArchivePath))
            {
                try
                {

                    if (FromStream)
                    {
                        archive = InstResources.ResourcesProvider.GetStream(ArchiveResource);
                    }
                    else
                    {
                        archive = new MemoryStream(InstResources.ResourcesProvider.GetResource(ArchiveResource));
                    }

                }
                catch (Exception e)
                {
                    Logger.Write("Error " + this.Name + " : " + e, Logger.MessageStatus.Error);
                    if (Processor != null)
                        Processor.InstallProcessError("En error occurred while open embedded archive resource.");
                    return null;
                }
            }
            else
            {
                archive = File.OpenRead(ArchivePath);
            }
            return archive;
        }


        public override void Undo()
        {
            if (undo)
                UnRegisterFiles(PathList);

            if (PathList == null || PathList.Count == 0)
                return;

            // The deletion countdown runs from where extraction stopped back to StartPercent, so
            // an interrupted run rewinds only the progress it actually made.
            EndPercent = curPercent;

            List<FileInfo> files =
                new List<FileInfo>(DotNet4Replacement.Linq.Cast<FileInfo>(PathList.FindAll(p => p is FileInfo)));
            List<DirectoryInfo> directories =
                new List<DirectoryInfo>(DotNet4Replacement.Linq.Cast<DirectoryInfo>(PathList.FindAll(p => p is DirectoryInfo)));

            // Directories are sorted by segment count, deepest first, counting "\", "@@" and "/"
            // as separators. Children are then removed before their parents, because
            // Directory.Delete without the recursive flag fails on a non-empty folder.
            directories.Sort((p1, p2)=>p2.FullName.Split(@"\,@@,/".Split(',')
                , StringSplitOptions.RemoveEmptyEntries).Length - p1.FullName.Split(@"\,@@,/".Split(',')
                , StringSplitOptions.RemoveEmptyEntries).Length);
            for (int i = 0; i < files.Count; i++)
            {
                try
                {
                    File.Delete(files[i].FullName);
                }
                catch (Exception e)
                {
                    Logger.Write("Error " + this.Name + " : " + e, Logger.MessageStatus.Error);
                }
                // Progress falls from EndPercent to StartPercent. For example, with StartPercent
                // 10, EndPercent 50 and 5 files, i = 0 reports 50 and i = 4 reports 10.
                curPercent = files.Count > 1
                    ? (int)(StartPercent + (double)((EndPercent - StartPercent) * (files.Count - 1 - i)) / (double)(files.Count - 1))
                    : StartPercent;
                if (Processor != null)
                    Processor.ReportProgress("Deleting files from " + System.IO.Path.GetFileName(files[i].Name) + "...", curPercent, false);
            }

            // Failures are only logged, so a directory that still holds foreign files is left in
            // place and the remaining directories are still attempted.
            for (int i = 0; i < directories.Count; i++)
            {
                try
                {
                    Directory.Delete(directories[i].FullName);
                }
                catch (Exception e)
                {
                    Logger.Write("Error " + this.Name + " : " + e, Logger.MessageStatus.Error);
                }
            }
        }

        #endregion

    }
}
