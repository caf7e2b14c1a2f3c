/*
 * Builds a list of a product's installed files and directories from the current user's registry.
 * Do uses RegistryPath as the key, or builds one from the product description, and reads the
 * install directory there. It then fills PathList from a list file named by the Files subkey's
 * default value, or else from that subkey's values. Errors are logged and reported, and Do returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace InstInterface.InstallerActions
{
	public class GetFileListAction : InstallerAction
	{
		override public string Name
		{
			get {return "Get File List";}
		}

		//------------------------------------------------------

		private readonly List<FileSystemInfo> _pathList = new List<FileSystemInfo>();

		public List<FileSystemInfo> PathList
		{
			get {return _pathList;}
		}

		//------------------------------------------------------

		private string _InstallDir = null;

		public string InstallDir
		{
			get {return _InstallDir;}
		}

		//------------------------------------------------------

		private string _registryPath = null;

		public string RegistryPath
		{
			get {return _registryPath;}
			set {_registryPath = value;}
		}

		//------------------------------------------------------

		public override bool Do()
		{
			try
			{
				Processor.ReportProgress("Getting file list for ", StartPercent, true);

				// Cleared so that repeated Do calls do not pile up entries.
				_pathList.Clear();

				// For example, Manufacturer "M", Locale "en", Name "App" and Version "2.0" give
				// Software\M\InstalledProducts\en.App.2.0.
				string key = string.IsNullOrEmpty(RegistryPath) ?
					@"Software\" + Product.ProductDescription.Manufacturer + @"\InstalledProducts\" + Product.ProductDescription.Locale +
					"." + Product.ProductDescription.Name + "." + Product.ProductDescription.Version
					: RegistryPath;

				using(Microsoft.Win32.RegistryKey productHKCU = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key, false))
				{
					// OpenSubKey returns null for a missing key, so this throws and the catch
					// below handles it.
					_InstallDir = productHKCU.GetValue(@"Products\InstallDir") as string;
				}

				using(Microsoft.Win32.RegistryKey hkcu = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(key + @"\Files", false))
				{
					string defaultValue = hkcu.GetValue(null) as string;
					if (!string.IsNullOrEmpty(defaultValue))
					{
						if (File.Exists(defaultValue))
						{
							string[] vals = File.ReadAllLines(defaultValue);
							// The list file holds pairs of lines: a path, then its kind.
							// "Directory" gives a DirectoryInfo and anything else a FileInfo. An
							// odd line count makes vals[i + 1] throw.
							for (int i = 0; i < vals.Length; i += 2)
							{
								_pathList.Add(vals[i + 1] == "Directory" ? 
									(FileSystemInfo) new DirectoryInfo(vals[i]) :
									new FileInfo(vals[i]));
							}
							//add the DirectoryInfo to we get the subdirectories as well
							_pathList.Add(new DirectoryInfo(Path.GetDirectoryName(defaultValue)));
							// The list file itself is also listed.
							_pathList.Add(new FileInfo(defaultValue));
						}
					}
					else
					{
						// Each value name is a path, and its data "Directory" marks it as a
						// folder.
						string[] names = hkcu.GetValueNames();
						for (int i = 0; i < names.Length; i++)
						{
							string value = names[i];
							_pathList.Add(hkcu.GetValue(value) as string == "Directory" ? (FileSystemInfo)
								new DirectoryInfo(value) :	new FileInfo(value));
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Write("Exception while " + Name + " for " + e,
					Logger.MessageStatus.Error);
				Processor.InstallProcessError("Unable to get the list of files in the package. " + e.Message);
				return false;
			}

			return true;
		}

		//-------------------------------------------------------

		public override void Undo()
		{
		}

	}
}
