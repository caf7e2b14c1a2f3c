/*
 * Registers an installed product in the current user's registry, and removes that registration
 * again on rollback. Do builds three names from the product's name, locale and version. It clears
 * any earlier entries under those names, then writes two records. One goes beneath the
 * manufacturer's key under HKCU\Software. The other goes under HKCU's Uninstall key and holds the
 * display name, icons, version, publisher and optional links. Undo rebuilds the same names and
 * deletes both records, so both methods need Product.ProductDescription and Processor.InstallPath
 * set before they run.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Windows.Forms;
using Microsoft.Win32;

namespace InstInterface.InstallerActions
{
    /// <summary>
    /// Installer step whose Do writes the registration and whose Undo deletes it; failures in Do
    /// are logged and reported to the processor, failures in Undo are only logged.
    /// </summary>
    public class RegisterProductAction : InstallerAction
	{
		/// <summary>
		/// Serves both as the tag in error log lines and as the progress message key that Do
		/// reports.
		/// </summary>
		public override string Name
		{
			get
            {   
                // Register the product with Windows Add/Remove Programs
                return "installer_registering_program";
            }			
		}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Do()
        {
            try
            {
                // Name, locale and version joined by underscores, e.g. App, en and 1.0 give
                // App_en_1.0; this is the entry name directly under HKCU's Uninstall key.
                string subkeyCU = string.Format("{0}_{1}_{2}",
                                        Product.ProductDescription.Name,
                                        Product.ProductDescription.Locale,
                                        Product.ProductDescription.Version);

                // Icon path inside the locale folder of the install directory; a backslash is
                // added only when InstallPath lacks one, so C:\Prog and C:\Prog\ both give
                // C:\Prog\en\App_1.0_en.ico for the example above.
                string displayIcon = (Processor.InstallPath.EndsWith("\\") ? Processor.InstallPath : Processor.InstallPath + "\\") + Product.ProductDescription.Locale + "\\" + Product.ProductDescription.Name + "_" + Product.ProductDescription.Version + "_" + Product.ProductDescription.Locale + ".ico";

                // Relative path that is opened beneath the manufacturer's key, not from the hive
                // root, so it ends in installshield_en_App_1.0 for the example; the order here is
                // locale, name, version, unlike subkeyCU.
                string keyPath = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\installshield_{0}_{1}_{2}",
                        Product.ProductDescription.Locale,
                        Product.ProductDescription.Name,
                        Product.ProductDescription.Version);

                Processor.ReportProgress("installer_registering_program", StartPercent, true);

                string[] subkeys;
                // Subkey names of HKCU\Software are read once, to decide below whether the
                // manufacturer key is opened or created.
                using (RegistryKey CurrentUser_Software = Registry.CurrentUser.OpenSubKey(@"Software"))
                {
                    subkeys = CurrentUser_Software.GetSubKeyNames();
                }
                string softwareName = @"Software\" + Product.ProductDescription.Manufacturer;
                // CreateSubKey also opens an existing key with write access, so either branch
                // yields a writable manufacturer key.
                using (RegistryKey CurrentUser_Software_Manufacturer = (new List<string>(subkeys)).Contains(Product.ProductDescription.Manufacturer) ? Registry.CurrentUser.OpenSubKey(softwareName, true) : Registry.CurrentUser.CreateSubKey(softwareName))
                {    
                    // Removes any record left by an earlier install of the same product; a missing
                    // key throws and is ignored, so a first install carries on.
                    try
                    {
                        CurrentUser_Software_Manufacturer.DeleteSubKeyTree(keyPath);
                    }
                    catch
                    {
                    }
                    // Clears the old Uninstall entry as well; DeleteSubKey throws when the key is
                    // absent or has child keys, and either case is swallowed.
                    try
                    {
                        using (RegistryKey CurrentUser_Software_Windows_CurrentVersion_UninstallParentKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                        {
                            CurrentUser_Software_Windows_CurrentVersion_UninstallParentKey.DeleteSubKey(subkeyCU);
                        }
                    }
                    catch
                    {                     
                    }

                    // CreateSubKey builds every missing level of keyPath under the manufacturer
                    // key.
                    using (RegistryKey CurrentUser_Software_Manufacturer_Uninstall = CurrentUser_Software_Manufacturer.CreateSubKey(keyPath))
                    {
                        // DisplayName in this record takes the product's TypeID, while the
                        // Uninstall entry below uses Name.
                        CurrentUser_Software_Manufacturer_Uninstall.SetValue("DisplayName", Product.ProductDescription.TypeID);
                        CurrentUser_Software_Manufacturer_Uninstall.SetValue("DisplayVersion", Product.ProductDescription.Version);
                        CurrentUser_Software_Manufacturer_Uninstall.SetValue("Locale", Product.ProductDescription.Locale);
                        // Stores the build date in DateTime.ToBinary form, which
                        // DateTime.FromBinary turns back into the same date and kind.
                        CurrentUser_Software_Manufacturer_Uninstall.SetValue("InstallDate", Product.ProductDescription.BuildDate.ToBinary());
                        CurrentUser_Software_Manufacturer_Uninstall.SetValue("DisplayIcon", displayIcon);
                    }

                    using (RegistryKey CurrentUser_Software_Windows_CurrentVersion_Uninstall = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
                    {
                        subkeys = CurrentUser_Software_Windows_CurrentVersion_Uninstall.GetSubKeyNames();
                        // Either branch yields a writable handle to the same Uninstall key, which
                        // is then searched for subkeyCU.
                        using (RegistryKey CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield = (new List<string>(subkeys)).Contains("installshield") ? Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true) : Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall"))
                        {
                            // Opens the product's entry writable when it exists, otherwise creates
                            // it; values written below replace any existing values of the same
                            // name.
                            using (RegistryKey CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey = (new List<string>(CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield.GetSubKeyNames())).Contains(subkeyCU) ? CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield.OpenSubKey(subkeyCU, true) : CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield.CreateSubKey(subkeyCU))
                            {
                                CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("DisplayName", Product.ProductDescription.Name);
                                CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("DisplayIcon", displayIcon);
                                // The ,0 suffix picks the first icon in the file, since Windows
                                // icon references take a path and an index.
                                CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("UninstallIcon", displayIcon + ",0");
                                if (!string.IsNullOrEmpty(subkeyCU))
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("DisplayVersion", Product.ProductDescription.Version);
                                if (!string.IsNullOrEmpty(Product.ProductDescription.Manufacturer))
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("Publisher", Product.ProductDescription.Manufacturer);
                                // Only null is skipped, so an empty name still writes a value: the
                                // icon's folder, cut just after its last backslash, e.g.
                                // C:\Prog\en\, followed by the name.
                                if (Product.ProductDescription.UninstallIconName != null)
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("UninstallIconFile", displayIcon.Substring(0, displayIcon.LastIndexOf('\\') + 1) + Product.ProductDescription.UninstallIconName);
                                // Optional links are written only when non-empty, so absent ones
                                // leave no empty values in the entry.
                                if (!string.IsNullOrEmpty(Product.ProductDescription.HelpLink))
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("HelpLink", Product.ProductDescription.HelpLink);
                                if (!string.IsNullOrEmpty(Product.ProductDescription.URLInfoAbout))
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("URLInfoAbout", Product.ProductDescription.URLInfoAbout);
                                if (!string.IsNullOrEmpty(Product.ProductDescription.URLUpdateInfo))
                                    CurrentUser_Software_Windows_CurrentVersion_Uninstall_installshield_ProductVersionKey.SetValue("URLUpdateInfo", Product.ProductDescription.URLUpdateInfo);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The full exception, with its stack trace, goes to the log; only its message
                // reaches the processor, and false tells the caller the step failed.
                Logger.Write("[RegisterProductAction." + Name + "] - ERROR: " + e, Logger.MessageStatus.Error);
                Processor.InstallProcessError("[Msg:installer_error_while_registering_program][Detail:" + e.Message);
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Undo()
        {
            try
            {
                // Must match the names built in Do exactly, or the records Do wrote are not found.
                string subkeyCU = string.Format("{0}_{1}_{2}",
                                        Product.ProductDescription.Name,
                                        Product.ProductDescription.Locale,
                                        Product.ProductDescription.Version);

                string keyPath = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\installshield_{0}_{1}_{2}", Product.ProductDescription.Locale, Product.ProductDescription.Name, Product.ProductDescription.Version);
                string softwareName = @"Software\" + Product.ProductDescription.Manufacturer;

                // Both deletions share one try, unlike in Do: if the manufacturer key is missing,
                // OpenSubKey returns null and the call throws, and the Uninstall entry deletion is
                // skipped too.
                using (RegistryKey CurrentUser_Software_Manufacturer = Registry.CurrentUser.OpenSubKey(softwareName, true))
                {
                    CurrentUser_Software_Manufacturer.DeleteSubKeyTree(keyPath);
                }

                using (RegistryKey CurrentUser_Software_Windows_CurrentVersion_UninstallParentKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                {
                    CurrentUser_Software_Windows_CurrentVersion_UninstallParentKey.DeleteSubKey(subkeyCU);
                }
            }
            catch (Exception e)
            {
                // Errors are only logged; Undo returns nothing, so rollback continues.
                Logger.Write("[RegisterProductAction." + Name + "] - ERROR: " + e, Logger.MessageStatus.Error);
            }
            // Progress is reported after the deletions, whether or not they succeeded.
            Processor.ReportProgress("installer_unregistering_program", StartPercent, true);
        }
    }
}
