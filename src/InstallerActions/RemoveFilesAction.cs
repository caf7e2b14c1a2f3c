/*
 * Deletes the listed files, then the listed directories, logging and skipping each one that fails,
 * and reports progress between StartPercent and EndPercent. Undo does nothing, so removed items
 * are not brought back.
 */
using System;
using System.Collections.Generic;
using System.IO;
namespace InstInterface.InstallerActions
{
	public class RemoveFilesAction : InstallerAction
	{
		private int m_percentComplete;

		private List<FileSystemInfo> m_pathList;

		public override string Name
		{
			get
			{
				return "InstInterface.InstallerActions.RemoveFilesAction.Name";
			}
		}

		public override bool Do()
		{
			List<FileInfo> files;
			List<DirectoryInfo> dirs;
			int i;
			int j;
			// With a null or empty list nothing is deleted and no progress is reported, yet the
			// action still succeeds.
			if ((PathList != null) && (PathList.Count > 0))
			{
				this.m_percentComplete = this.StartPercent;
				// Splits the mixed list by runtime type; an entry that is neither a file nor a
				// directory is ignored.
				dirs = new List<DirectoryInfo>(DotNet4Replacement.Linq.Cast<DirectoryInfo>(PathList.FindAll(delegate(FileSystemInfo p) {return p is DirectoryInfo;})));
				files = new List<FileInfo>(DotNet4Replacement.Linq.Cast<FileInfo>(PathList.FindAll(delegate(FileSystemInfo p) {return p is FileInfo;})));
				i = 0;
				while (i < files.Count)
				{
					try
					{
						File.Delete(files[i].FullName);
					}
					catch (Exception ex)
					{
						Logger.Write("InstInterface.InstallerActions.RemoveFilesAction.Warning" + this.Name + "InstInterface.InstallerActions.RemoveFilesAction.Message" + ex, Logger.MessageStatus.Warning);
					}
					// Spreads progress over the files: with Start 10, End 50 and 5 files, i = 0
					// gives 10 and i = 4 gives 10 + 40*4/4 = 50; Max stops a single file from
					// dividing by zero.
					this.m_percentComplete = ((int)(this.StartPercent + ((double)((this.EndPercent - this.StartPercent) * i)) / ((double)Math.Max(1, files.Count - 1))));
					this.Processor.ReportProgress("InstInterface.InstallerActions.RemoveFilesAction.RemovingPath" + Path.GetFileName(files[i].Name), this.m_percentComplete, true);
					i = i + 1;
				}
				// Orders directories by path segment count, most first, so C:\a\b (3) is removed
				// before C:\a (2), because Directory.Delete without the recursive flag fails on a
				// non-empty directory.
				dirs.Sort(delegate(DirectoryInfo p1, DirectoryInfo p2) {return p2.FullName.Split(new string[] {@"\", @"/", @"//", @"\\"}, StringSplitOptions.RemoveEmptyEntries).Length - p1.FullName.Split(new string[] {@"\", @"/", @"//", @"\\"}, StringSplitOptions.RemoveEmptyEntries).Length;});
				j = 0;
				while (j < dirs.Count)
				{
					try
					{
						Directory.Delete(dirs[j].FullName);
					}
					catch (Exception ex)
					{
						Logger.Write("InstInterface.InstallerActions.RemoveFilesAction.Warning" + this.Name + "InstInterface.InstallerActions.RemoveFilesAction.Message" + ex, Logger.MessageStatus.Warning);
					}
					j = j + 1;
				}
				this.Processor.ReportProgress("InstInterface.InstallerActions.RemoveFilesAction.ReportMessage", this.EndPercent, true);
			}
			return true;
		}

		public override void Undo()
		{
		}

		public List<FileSystemInfo> PathList
		{
			get
			{
				return this.m_pathList;
			}
			set
			{
				this.m_pathList = value;
			}
		}

		public RemoveFilesAction()
		{
		}
	}
}
