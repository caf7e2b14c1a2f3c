/*
 * Removes a product's registration from the current user's registry: its installed-products and
 * display keys under the manufacturer key, and its uninstall entry. Each key that exists is dumped
 * before it is deleted, so Undo can restore the dumps in the order they were taken. The product
 * comes from Updated when that is set, and otherwise from Product.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
namespace InstInterface.InstallerActions
{
	public class UnregisterProductAction : InstallerAction
	{
		/// <summary>
		/// Holds the dumps of keys deleted by the latest Do, which clears it on each run so Undo
		/// restores only that run.
		/// </summary>
		private List<RegistryUtilities.RegKeyDump> m_keyDump = new List<RegistryUtilities.RegKeyDump>();

		private ProductDescription m_updated;

		public ProductDescription Updated
		{
			get
			{
				return this.m_updated;
			}
			set
			{
				this.m_updated = value;
			}
		}

		public override string Name
		{
			get
			{
				return "InstInterface.InstallerActions.UnregisterProductAction.Name";
			}
		}

		public override bool Do()
		{
			ProductDescription prod;
			string displayKey;
			string uninstallKey;
			prod = (this.Updated != null) ? this.Updated : this.Product.ProductDescription;
			// Old-style products use the bare Name for both keys; otherwise the names combine
			// Locale, Name and Version, so Name X, Locale en and Version 1.0 give the uninstall
			// key X_en_1.0.
			if (!prod.OldInstallStyle)
			{
				displayKey = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\installshield_{0}_{1}_{2}", prod.Locale, prod.Name, prod.Version);
			}
			else
			{
				displayKey = prod.Name;
			}
			if (!prod.OldInstallStyle)
			{
				uninstallKey = string.Format("{0}_{1}_{2}", prod.Name, prod.Locale, prod.Version);
			}
			else
			{
				uninstallKey = prod.Name;
			}
			this.m_keyDump.Clear();
			try
			{
				string manufacturerKeyPath;
				string uninstallKeyPath;
				manufacturerKeyPath = @"Software\" + prod.Manufacturer;
				using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(manufacturerKeyPath, true))
				{
					string productKey = string.Format(@"InstalledProducts\{0}.{1}.{2}", prod.Locale, prod.Name, prod.Version);
					using (RegistryKey testKey = parentKey.OpenSubKey(productKey))
					{
						if (testKey != null)
						{
							this.m_keyDump.Add(RegistryUtilities.DumpKey(testKey));
						}
					}
					// The false flag lets a missing key pass; the display-key and uninstall-key
					// deletions below throw on a missing key, and the catch then skips the
					// remaining steps while keeping the dumps already taken.
					parentKey.DeleteSubKeyTree(productKey, false);
					using (RegistryKey testKey = parentKey.OpenSubKey(displayKey))
					{
						if (testKey != null)
						{
							this.m_keyDump.Add(RegistryUtilities.DumpKey(testKey));
						}
					}
					parentKey.DeleteSubKeyTree(displayKey);
				}
				uninstallKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
				using (RegistryKey parentKey = Registry.CurrentUser.OpenSubKey(uninstallKeyPath, true))
				{
					using (RegistryKey testKey = parentKey.OpenSubKey(uninstallKey))
					{
						if (testKey != null)
						{
							this.m_keyDump.Add(RegistryUtilities.DumpKey(testKey));
						}
					}
					parentKey.DeleteSubKey(uninstallKey);
				}
			}
			catch (Exception ex)
			{
				// Any failure, such as a missing manufacturer key, is only logged, and Do still
				// returns true.
				Logger.Write("InstInterface.InstallerActions.UnregisterProductAction.Warning" + this.Name + "InstInterface.InstallerActions.UnregisterProductAction.Message" + ex, Logger.MessageStatus.Warning);
			}
			this.Processor.ReportProgress("InstInterface.InstallerActions.UnregisterProductAction.Name", this.StartPercent, true);
			return true;
		}

		public override void Undo()
		{
			try
			{
				// A failing restore ends the loop and is logged, so later dumps stay unrestored.
				foreach (RegistryUtilities.RegKeyDump key in this.m_keyDump)
				{
					RegistryUtilities.RestoreKey(key);
				}
			}
			catch (Exception ex)
			{
				Logger.Write("InstInterface.InstallerActions.UnregisterProductAction.Warning" + this.Name + "InstInterface.InstallerActions.UnregisterProductAction.Message" + ex, Logger.MessageStatus.Warning);
			}
		}
	}
}
