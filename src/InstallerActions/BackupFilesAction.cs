/*
 * Copies each listed file into a mirror tree under a backup directory, and records each successful
 * copy so that Undo can move the backups back over the originals. Do walks SourcePathList,
 * creating folders, and logs and skips missing directories or failed copies. It fills both the
 * private history and the public BackupPathList. Undo replays that history, so it relies on Do
 * having run first on the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstInterface.InstallerActions
{
	public class BackupFilesAction : InstallerAction
	{
		public class FileCopyHistory
		{
			public FileSystemInfo SourcePath { get; set; }

			public FileSystemInfo BackupPath { get; set; }
		}

		/// <summary>
		/// Gets an entry only for items actually created or copied, so Undo never restores a file
		/// whose copy failed.
		/// </summary>
		private readonly List<FileCopyHistory> _copyHistory = new List<FileCopyHistory>();

		private readonly List<FileSystemInfo> _backupPathList = new List<FileSystemInfo>();

		private string _backupDirectory;

		private List<FileSystemInfo> _sourcePathList;

		public override string Name => StringTable.GetString(9966);

		public string BackupDirectory
		{
			get
			{
				return _backupDirectory;
			}
			set
			{
				_backupDirectory = value;
			}
		}

		public List<FileSystemInfo> SourcePathList
		{
			get
			{
				return _sourcePathList;
			}
			set
			{
				_sourcePathList = value;
			}
		}

		public List<FileSystemInfo> BackupPathList => _backupPathList;

		/// <summary>
		/// Returns false only when an exception escapes the per-item handling, such as a folder
		/// that cannot be created.
		/// </summary>
		public override bool Do()
		{
			Processor.ReportProgress(StringTable.GetString(9966), StartPercent, true);
			try
			{
				for (int i = 0; i < SourcePathList.Count; i++)
				{
					if (SourcePathList[i] is DirectoryInfo)
					{
						if (!Directory.Exists(SourcePathList[i].FullName))
						{
							Logger.WriteW(string.Format(StringTable.GetString(9994), Name, SourcePathList[i].FullName));
							continue;
						}
						// Dropping the first two characters strips a drive prefix: C:\Data with
						// BackupDirectory D:\Bak becomes D:\Bak\Data.
						string backupFolder = BackupDirectory + SourcePathList[i].FullName.Remove(0, 2);
						if (!Directory.Exists(backupFolder))
						{
							Directory.CreateDirectory(backupFolder);
						}
						_copyHistory.Add(new FileCopyHistory
						{
							SourcePath = new DirectoryInfo(SourcePathList[i].FullName),
							BackupPath = new DirectoryInfo(backupFolder)
						});
						_backupPathList.Add(new DirectoryInfo(backupFolder));
						continue;
					}
					string sourceFile = SourcePathList[i].FullName;
					string backupFile = BackupDirectory + SourcePathList[i].FullName.Remove(0, 2);
					string backupFileFolder = Path.GetDirectoryName(backupFile);
					if (!Directory.Exists(backupFileFolder))
					{
						Directory.CreateDirectory(backupFileFolder);
					}
					try
					{
						File.Copy(sourceFile, backupFile, true);
					}
					catch (Exception ex)
					{
						Logger.WriteW(string.Format(StringTable.GetString(10100), Name, ex));
						continue;
					}
					_copyHistory.Add(new FileCopyHistory
					{
						SourcePath = new FileInfo(sourceFile),
						BackupPath = new FileInfo(backupFile)
					});
					_backupPathList.Add(new FileInfo(backupFile));
					// Progress grows linearly by index: with StartPercent 10, EndPercent 50 and
					// five items, i = 2 gives 10 + 40*2/4 = 30; Math.Max stops a one-item list
					// from dividing by zero.
					Processor.ReportProgress(StringTable.GetString(10190) + Path.GetFileName(SourcePathList[i].Name), (int)(StartPercent + (double)((EndPercent - StartPercent) * i) / (double)Math.Max(SourcePathList.Count - 1, 1)), false);
				}
			}
			catch (Exception ex)
			{
				Logger.Write(StringTable.GetString(10220) + Name + StringTable.GetString(7102) + ex, Logger.MessageStatus.Error);
				Processor.InstallProcessError(StringTable.GetString(10258) + ex.Message);
				return false;
			}
			Processor.ReportProgress(StringTable.GetString(10348), EndPercent, true);
			return true;
		}

		public override void Undo()
		{
			Processor.ReportProgress(StringTable.GetString(10392), EndPercent, true);
			try
			{
				foreach (FileCopyHistory history in _copyHistory)
				{
					// Directory entries are only recreated if missing; their backup folders are
					// not copied back.
					if (history.BackupPath is DirectoryInfo)
					{
						if (history.SourcePath.Exists)
						{
							continue;
						}
						Directory.CreateDirectory(history.SourcePath.FullName);
						continue;
					}
					string sourceFolder = Path.GetDirectoryName(history.SourcePath.FullName);
					if (!Directory.Exists(sourceFolder))
					{
						Directory.CreateDirectory(sourceFolder);
					}
					// The current file is deleted first because File.Move fails when the
					// destination exists; the backup is moved, so it is consumed.
					File.Delete(history.SourcePath.FullName);
					File.Move(history.BackupPath.FullName, history.SourcePath.FullName);
				}
			}
			catch (Exception ex)
			{
				// An error stops the remaining restores and skips the closing progress report.
				Logger.Write(StringTable.GetString(10220) + Name + StringTable.GetString(7102) + ex, Logger.MessageStatus.Error);
				return;
			}
			Processor.ReportProgress(StringTable.GetString(10428), StartPercent, true);
		}
	}
}
