/*
 * Copies settings from source XML files into matching target XML files for each entry in
 * ImportList. Each entry's search string has the language placeholder removed and must match
 * exactly one full path in SourceFiles and one in TargetFiles. With no parameters the target file
 * is overwritten whole; otherwise each XPath's inner text or named attribute is copied across and
 * the target is saved. SourceFiles and TargetFiles must be set before Do runs. Undo does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace InstInterface.InstallerActions
{
	public class XmlImportSettingsAction : InstallerAction
	{
		/// <summary>
		/// Readonly and never replaced, so callers fill it through ImportList before Do.
		/// </summary>
		private readonly List<XmlImportConf> importList = new List<XmlImportConf>();

		private List<FileSystemInfo> sourceFiles;
		public List<FileSystemInfo> SourceFiles
		{
			get { return sourceFiles; }
			set { sourceFiles = value; }
		}

		private List<FileSystemInfo> targetFiles;
		public List<FileSystemInfo> TargetFiles
		{
			get { return targetFiles; }
			set { targetFiles = value; }
		}

		public List<XmlImportConf> ImportList
		{
			get { return importList; }
		}

		public override string Name
		{
			get
			{
				return Utils.getString("up_xmlimport");
			}
		}

		public override bool Do()
		{
			XmlNode settingsNode = null;

			foreach (XmlImportConf xml in importList)
			{
				// The placeholder is removed rather than replaced, so "%CONFIG_LANG%.xml" becomes
				// ".xml" and matches any full path containing ".xml".
				string confSearch = xml.ConfigSearch.Replace("%CONFIG_LANG%", "");

				List<FileSystemInfo> sourceFileInfo = SourceFiles.FindAll(
					delegate(FileSystemInfo fsi)
						{
							return fsi.FullName.Contains(confSearch);
						});

				if (sourceFileInfo.Count == 0)
				{
					// Log a continue
					Logger.Write(string.Format("Config with search \"{0}\" not found in source files. Skipped.", confSearch), Logger.MessageStatus.Warning);
					continue;
				}
				// Throwing ends Do for all later entries, while files already written for earlier
				// entries stay changed.
				if (sourceFileInfo.Count >= 2)
				{
					throw new ArgumentException(string.Format("Config with name \"{0}\" is more than once in source directory.", confSearch));
				}
				FileSystemInfo modFileInfo = sourceFileInfo[0];

				List<FileSystemInfo> desFileInfo = TargetFiles.FindAll(
					delegate(FileSystemInfo fsi)
						{
							return fsi.FullName.Contains(confSearch);
						});

				if (desFileInfo.Count == 0)
				{
					// Log a continue
					Logger.Write(string.Format("Config with search \"{0}\" not found in destination files. Skipped.", confSearch), Logger.MessageStatus.Warning);
					continue;
				}
				if (desFileInfo.Count >= 2)
				{
					throw new ArgumentException(string.Format("Config with name \"{0}\" is more than once in source directory.", confSearch));
				}
				FileSystemInfo settingsFileInfo = desFileInfo[0];

				// An entry with no parameters means the whole source file replaces the target, and
				// the copy overwrites it.
				if (xml.ParamsList == null || xml.ParamsList.Count == 0)
				{
					try
					{
						File.Copy(modFileInfo.FullName, settingsFileInfo.FullName, true);
						Logger.Write(string.Format("Succesful import FULL XML from modificator to setting. ({0} -> {1})", modFileInfo.FullName, settingsFileInfo.FullName));
					}
					catch (Exception e)
					{
						Logger.Write(Utils.getString("up_xmlimport_error_fulldecsripotn") + e, Logger.MessageStatus.Warning);
					}
					// Skips the XML merge below, because the target has already been replaced or
					// the copy failed and was logged.
					continue;
				}

				XmlDocument modificator = new XmlDocument();
				XmlDocument settings = new XmlDocument();
				// With no resolver, external resources such as a referenced DTD are not fetched
				// while loading.
				modificator.XmlResolver = null;
				settings.XmlResolver = null;
				try
				{
					// The encoding is detected separately for each file before parsing, so the two
					// files may use different encodings.
					using (StreamReader sr = new StreamReader(modFileInfo.FullName, Utils.DetectEncodingUtf8OrAnsi(modFileInfo.FullName)))
					{
						modificator.Load(sr);
					}

					using (StreamReader sr = new StreamReader(settingsFileInfo.FullName, Utils.DetectEncodingUtf8OrAnsi(settingsFileInfo.FullName)))
					{
						settings.Load(sr);
					}
				}
				catch (Exception e)
				{
					Logger.Write("Error loading XML:" + e, Logger.MessageStatus.Warning);
					// A load failure skips this entry before any save, so its target file is left
					// unchanged.
					continue;
				}

				foreach (ParamSearch paramSearch in xml.ParamsList)
				{
					try
					{
						// The XPath searches the whole document and only the first matching node
						// in each file is used.
						XmlNode modNode = modificator.SelectSingleNode(paramSearch.NodeSearch);

						settingsNode = settings.SelectSingleNode(paramSearch.NodeSearch);

						// If a node or the named attribute is missing in either file, the null
						// access throws into the catch below, so only this parameter is skipped.
						if (string.IsNullOrEmpty(paramSearch.AttributeName))
						{
							settingsNode.InnerText = modNode.InnerText;
						}
						else
						{
							settingsNode.Attributes[paramSearch.AttributeName].Value = modNode.Attributes[paramSearch.AttributeName].Value;
						}

						if (string.IsNullOrEmpty(paramSearch.AttributeName))
							Logger.Write(string.Format("XmlImport: {0}({1}) - {2} - {3} Succesfull imported", modFileInfo.FullName, settingsFileInfo.FullName, paramSearch.NodeSearch, settingsNode.InnerText));
						else
							Logger.Write(string.Format("XmlImport: {0}({1}) - {2} - {3} - {4} Succesfull imported", modFileInfo.FullName, settingsFileInfo.FullName, paramSearch.NodeSearch, paramSearch.AttributeName, settingsNode.Attributes[paramSearch.AttributeName].Value));
					}
					catch (Exception e)
					{
						Logger.Write(Utils.getString("up_xmlimport_error_xmlnodedescript") + e, Logger.MessageStatus.Warning);
					}
				}

				// Saved once after all parameters, even if every one of them failed.
				settings.Save(settingsFileInfo.FullName);
			}

			return true;
		}

		public override void Undo()
		{
		}

		public class XmlImportConf
		{
			/// <summary>
			/// Vyhladava subor podla zadaneho Stringu (cast cesty)
			/// Je mozne pouzit retazec: "%CONFIG_LANG%"
			/// </summary>
			public string ConfigSearch { get; set; } // Napriklad: %CONFIG_LANG%.xml

			private readonly List<ParamSearch> paramsList = new List<ParamSearch>();
			public List<ParamSearch> ParamsList
			{
				get { return paramsList; }
			}

			public XmlImportConf()
			{
			}
		}

		public struct ParamSearch
		{
			/// <summary>
			/// Hľadaná cesta noduXML, ktorý obsahuje parameter návratu, vyhladávanie medzi súbormi vo Scripts resp. Settings, cez XPath
			/// Prehľadá cez XPath celý súbor, takže nezáleží na umiestnení v xml.
			/// </summary>
			public string NodeSearch { get; set; }

			/// <summary>
			/// Ak je null do Inner Textu sa skopiruje.
			/// </summary>
			public string AttributeName { get; set; }

			/// <summary>
			/// Calling this() initialises the struct so its auto-properties can be assigned, and
			/// AttributeName stays null, which selects inner-text copying.
			/// </summary>
			public ParamSearch(string nodeSearch)
				: this()
			{
				NodeSearch = nodeSearch;
			}

			/// <summary>
			/// With an attribute name, Do copies that attribute's value instead of the node's inner
			/// text.
			/// </summary>
			public ParamSearch(string nodeSearch, string attributeName)
				: this(nodeSearch)
			{
				AttributeName = attributeName;
			}
		}
	}
}
