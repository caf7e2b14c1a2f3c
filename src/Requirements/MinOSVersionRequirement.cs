/*
 * Checks that the running Windows version and service pack are at least the configured minimum.
 * The chosen OSNamesEnum value maps to a major.minor string and a display name. Define compares
 * major, minor and service pack, and sets isAvailable from the result.
 */
using System;
using System.Collections.Generic;

namespace InstInterface.Requirements
{
    public class MinOSVersionRequirement : ProductRequirement
    {
        public enum OSNamesEnum
        {
            Windows2000,
            WindowsXP,
            Windows2003,
            WindowsVista,
            Windows2008,
            Windows7OrWindows2008R2

        }

        /// <summary>
        /// Vista and 2008 share "6.0", so as a minimum they accept the same systems.
        /// </summary>
        private readonly Dictionary<OSNamesEnum, string> _testVersions = new Dictionary<OSNamesEnum, string>
        {
            {OSNamesEnum.Windows2000,"5.0"},
            {OSNamesEnum.WindowsXP,"5.1"},
            {OSNamesEnum.Windows2003,"5.2"},
            {OSNamesEnum.WindowsVista,"6.0"},
            {OSNamesEnum.Windows2008,"6.0"},
            {OSNamesEnum.Windows7OrWindows2008R2,"6.1"}
        };

        private readonly Dictionary<OSNamesEnum, string> _platformNames = new Dictionary<OSNamesEnum, string>
        {
            {OSNamesEnum.Windows2000,"Windows 2000"},
            {OSNamesEnum.WindowsXP,"Windows XP"},
            {OSNamesEnum.Windows2003,"Windows 2003"},
            {OSNamesEnum.WindowsVista,"Windows Vista"},
            {OSNamesEnum.Windows2008,"Windows 2008"},
            {OSNamesEnum.Windows7OrWindows2008R2,"Windows 7 or Windows 2008 R2"}


        };

        private OSNamesEnum _version;
        private int _servicePack;

        public OSNamesEnum Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public int ServicePack
        {
            get { return _servicePack; }
            set { _servicePack = value; }
        }

        public override string Name
        {
            // ServicePack 0 adds no suffix. For example, WindowsXP with 2 gives "Min Windows
            // Windows XP SP2 compatible."
            get { return "Min Windows "+_platformNames[Version]+((ServicePack>0)?" SP"+ServicePack:"")+" compatible."; }
        }

        public override void Define()
        {
            try
            {
                var parts = _testVersions[Version].Split('.');
                // The service pack goes into the revision slot. For example, WindowsXP with SP2
                // gives 5.1.0.2.
                Version minVersion = new Version(int.Parse(parts[0]), int.Parse(parts[1]), 0,ServicePack);

                Version osVersion = Environment.OSVersion.Version;
                // Build numbers are not compared; the service pack is the revision's high word
                isAvailable = new Version(osVersion.Major, osVersion.Minor, 0, osVersion.MajorRevision).CompareTo(minVersion) >= 0;
                Logger.Write("Requirement \t" + Name + " is \t" + isAvailable);
            }
            catch (Exception ex)
            {
                // On failure isAvailable keeps its previous value.
                Logger.Write("Requirement \t" + Name + " is \t" + ex, Logger.MessageStatus.Warning);
            }
        }

        public MinOSVersionRequirement()
        {
        }
    }
}
