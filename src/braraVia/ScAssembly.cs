#region Using lines...
using System;
using System.Reflection;
using Microsoft.Win32;
using braraVia.AutoCAD;
#endregion


namespace braraVia
{
    internal class ScAssembly
    {
        #region Methods

        /// <summary>
        /// The assembly must carry an AssemblyDescription attribute; otherwise reading Description
        /// throws. Calling this again overwrites the same per-user values.
        /// </summary>
        static public void DllRegister(Assembly oAssembly)
        {
            // Get the description from the assembly attribute of the current application
            Attribute aDesc = Attribute.GetCustomAttribute(oAssembly, typeof(AssemblyDescriptionAttribute));
            // Build the registry key
            string strKey = AcadApp.AcadKey + @"\Applications\" + oAssembly.GetName().Name;
            // Write our info to the key
            string strDescription = ((AssemblyDescriptionAttribute)aDesc).Description;
            // From the CurrentUser key
            RegistryKey hKeyCurrentUser = Registry.CurrentUser;
            RegistryKey hKey = hKeyCurrentUser.OpenSubKey(strKey,true);

            // A writable open returns null when the key is missing, so it is created on first
            // registration.
            if(hKey==null)
                hKey = hKeyCurrentUser.CreateSubKey(strKey);

            hKey.SetValue("Description", strDescription, RegistryValueKind.String);
            hKey.SetValue("LOADER", oAssembly.Location);
            hKey.SetValue("LOADCTRLS", 2, RegistryValueKind.DWord);
            hKey.SetValue("MANAGED", 1, RegistryValueKind.DWord);
            hKey.Close();
        }

        static public void DllUnRegister(Assembly oAssembly)
        {
            // From the CurrentUser key
            RegistryKey hKeyCurrentUser = Registry.CurrentUser;

            // Open the AutoCAD key
            string strAcadKey = AcadApp.AcadKey;
            
            // Get just the name of dll assembly from full name
            string strAsmName = oAssembly.GetName().Name;
            
            // Open the key for reading
            RegistryKey hKey = hKeyCurrentUser.OpenSubKey(strAcadKey + @"\Applications\" + strAsmName);
            // The read-only open only checks that the entry exists; deleting it needs a writable
            // handle on the parent Applications key.
            if ( hKey!= null)
            {
                // Close the key
                hKey.Close();
                // Reopen the key for writing and delete the dll subkey
                hKey = hKeyCurrentUser.OpenSubKey(strAcadKey + @"\Applications", true);

                // Any failure to delete, such as the entry having subkeys, is ignored, so
                // unregistering never throws here.
                try
                {
                    hKey.DeleteSubKey(strAsmName);
                }
                catch
                {
                }
                hKey.Close();
            }

        }

        #endregion
    }
}
