using System;

namespace InstInterface
{
    /// <summary>
    /// Сведения о версии ОС.
    /// </summary>
    public static class OSVersionInfo
    {
        public enum SoftwareArchitecture
        {
            Bit32,
            Bit64
        }

        /// <summary>
        /// Битность ОС.
        /// </summary>
        public static SoftwareArchitecture OSBits
        {
            get { return Environment.Is64BitOperatingSystem ? SoftwareArchitecture.Bit64 : SoftwareArchitecture.Bit32; }
        }
    }
}
