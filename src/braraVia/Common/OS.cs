using System;
using System.Reflection;
using Microsoft.Win32;

namespace braraVia.Common
{
    /// <summary>Das Betriebssystem</summary>
    public static class OS
    {
        /// <summary>Windows Vista (6.0) oder neuer?</summary>
        public static bool IsVista
        {
            // Major version 6 is Vista; every later Windows version also passes.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6; }
        }

        /// <summary>Läuft der Prozess mit 32 Bit?</summary>
        public static bool Is32BitApp
        {
            // A pointer is 4 bytes only in a 32-bit process.
            get { return IntPtr.Size == 4; }
        }

        /// <summary>
        /// Typ zur ProgID über COM; wo es kein COM gibt, der .NET-Typ, den der Server in der Registry
        /// unter CLSID\{...}\InprocServer32 (Class, CodeBase) eingetragen hat.
        /// </summary>
        public static Type GetTypeFromProgID(string strProgID)
        {
            // Only NotImplementedException, thrown where COM is not supported, falls through to
            // the registry lookup; other exceptions propagate.
            try { return Type.GetTypeFromProgID(strProgID); }
            catch (NotImplementedException) { }
            // Returns null if the ProgID has no CLSID subkey or the class has no InprocServer32
            // key.
            using (RegistryKey oProgID = Registry.ClassesRoot.OpenSubKey(strProgID + @"\CLSID"))
            using (RegistryKey oServer = oProgID == null ? null : Registry.ClassesRoot.OpenSubKey(@"CLSID\" + oProgID.GetValue("") + @"\InprocServer32"))
                return oServer == null ? null : Assembly.LoadFrom(oServer.GetValue("CodeBase").ToString()).GetType(oServer.GetValue("Class").ToString());
        }
    }
}
