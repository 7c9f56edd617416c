using Microsoft.Win32;

using braraVia.AutoCAD;
using Reflect = System.Reflection;

namespace braraVia
{
    class ScAssembly
    {
        //--------------------------------------------------------------------------
        public static void DllRegister(Reflect.Assembly oAssembly)
        {
            Reflect.AssemblyDescriptionAttribute oAttrib = (Reflect.AssemblyDescriptionAttribute)Reflect.AssemblyDescriptionAttribute.GetCustomAttribute(oAssembly,typeof(Reflect.AssemblyDescriptionAttribute));
            string strMyDll = AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
            string strDescription = oAttrib.Description;
            
            RegistryKey RoHive = Registry.CurrentUser;
            RegistryKey RoApps = RoHive.OpenSubKey(strMyDll, true);
            if (RoApps == null)
                RoApps = RoHive.CreateSubKey(strMyDll);
            RoApps.SetValue("Description", strDescription, RegistryValueKind.String);
            RoApps.SetValue("LOADER", oAssembly.Location);
            RoApps.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
            RoApps.SetValue("MANAGED", 1, RegistryValueKind.DWord);
            RoApps.Close();
        }
        //--------------------------------------------------------------------------
        public static void DllUnRegister(Reflect.Assembly oAssembly)
        {
            RegistryKey RoHive = Registry.CurrentUser;

            string strBaseKeyPath = AcadApp.AcadKey;
            string strApplication = oAssembly.GetName().Name;
            RegistryKey RoAppKey = RoHive.OpenSubKey(strBaseKeyPath + @"\Applications\" + strApplication);
            if (RoAppKey != null)
            {
                RoAppKey.Close();
                RoAppKey = RoHive.OpenSubKey(strBaseKeyPath + @"\Applications", true);
                try { RoAppKey.DeleteSubKey(strApplication); }
                catch { }
                RoAppKey.Close();
            }
        }
    }
}
