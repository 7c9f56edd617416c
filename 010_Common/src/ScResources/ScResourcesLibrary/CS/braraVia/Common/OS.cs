using System;

namespace braraVia.Common
{
    /// <summary>Das Betriebssystem</summary>
    public static class OS
    {
        /// <summary>Windows Vista (6.0) oder neuer?</summary>
        public static bool IsVista
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }
    }
}
