using braraVia.AutoCAD;
using Microsoft.Win32;
using System;
using System.Reflection;

namespace braraVia
{
    class ScAssembly
    {
        public static void DllRegister(Assembly oAssembly)
        {
            Attribute oAttribute = Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyDescriptionAttribute));

            string strAssemblyKey = AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
            string strDescription = ((AssemblyDescriptionAttribute)oAttribute).Description;

            RegistryKey oRegistry = Registry.CurrentUser;
            RegistryKey oRegistryPath = oRegistry.OpenSubKey(strAssemblyKey, true);           // User

            if (oRegistryPath == null)
                oRegistryPath = oRegistry.CreateSubKey(strAssemblyKey);

            oRegistryPath.SetValue("Description", strDescription, RegistryValueKind.String);
            oRegistryPath.SetValue("LOADER", oAssembly.Location);
            oRegistryPath.SetValue("LOADCTRLS", 0x02, RegistryValueKind.DWord);                // 0x02 = always, 0x0E=demand
            oRegistryPath.SetValue("MANAGED", 1, RegistryValueKind.DWord);

            oRegistryPath.Close();
        }

        public static void DllUnRegister(Assembly oAssembly)
        {
            RegistryKey oRegistry = Registry.CurrentUser;

            string strApp = AcadApp.AcadKey;
            string strName = oAssembly.GetName().Name;

            RegistryKey oApp = oRegistry.OpenSubKey(strApp + @"\Applications\" + strName);  //General
            if (oApp != null)
            {
                oApp.Close();

                oApp = oRegistry.OpenSubKey(strApp + @"\Applications", true);       //Access Right
                try { oApp.DeleteSubKey(strName); }
                catch { }
                oApp.Close();
            }
        }
    }
}
