// Stand-in for OpenOffice/LibreOffice Calc's automation (UNO's OLE bridge, ProgID com.sun.star.ServiceManager).
// This file: the program soffice.exe (scalc.exe beside it is a copy); /regserver and /unregserver register it as the
// office's setup does, in the registry's HKEY_CLASSES_ROOT (Mono's own registry here): the Calc document type
// soffice.StarCalcDocument with its current version (CurVer) and its server program (protocol\StdFileEditing\server,
// which the callers check for together with scalc.exe in the same folder), and the service manager's class with the keys
// regasm adds for a .NET class (InprocServer32), where a caller without COM finds the type.
using System;
using Microsoft.Win32;

namespace Calc
{
    public static class Program
    {
        public const string DocumentProgId = "soffice.StarCalcDocument";
        public const string DocumentProgIdName = "soffice.StarCalcDocument.6";
        public const string DocumentClassId = "47bbb4cb-ce4c-4e80-a591-42d9ae74950f";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("LibreOffice (" + ServiceManager.ProgIdName + "): /regserver oder /unregserver");
                return 0;
            }
            foreach (string strArg in args)
            {
                string s = strArg.TrimStart('/', '-').ToLowerInvariant();
                try
                {
                    if (s == "regserver") Register();
                    else if (s == "unregserver") Unregister();
                    else if (s == "embedding" || s == "automation" || s == "nologo" || s == "calc") { }      // started by COM or the shell
                    else
                    {
                        Console.Error.WriteLine("Unbekannte Option: " + strArg);
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                    return 2;
                }
            }
            return 0;
        }

        static string Braced(string clsid) { return "{" + clsid.ToUpperInvariant() + "}"; }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;

            // the Calc document type: its version and its server program
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(DocumentProgId))
            {
                k.SetValue("", "LibreOffice Spreadsheet");
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Braced(DocumentClassId));
                using (RegistryKey c = k.CreateSubKey("CurVer")) c.SetValue("", DocumentProgIdName);
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(DocumentProgIdName))
            {
                k.SetValue("", "LibreOffice Spreadsheet");
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Braced(DocumentClassId));
                using (RegistryKey c = k.CreateSubKey(@"protocol\StdFileEditing\server")) c.SetValue("", strExe);
                using (RegistryKey c = k.CreateSubKey(@"protocol\StdFileEditing\verb\0")) c.SetValue("", "&Edit");
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Braced(DocumentClassId)))
            {
                k.SetValue("", "LibreOffice Spreadsheet");
                using (RegistryKey p = k.CreateSubKey("ProgID")) p.SetValue("", DocumentProgIdName);
                using (RegistryKey l = k.CreateSubKey("LocalServer32")) l.SetValue("", strExe);
            }

            // the automation bridge's service manager
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(ServiceManager.ProgIdName))
            {
                k.SetValue("", "StarOffice Service Manager");
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Braced(ServiceManager.ClassId));
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Braced(ServiceManager.ClassId)))
            {
                k.SetValue("", "StarOffice Service Manager");
                using (RegistryKey p = k.CreateSubKey("ProgID")) p.SetValue("", ServiceManager.ProgIdName);
                using (RegistryKey l = k.CreateSubKey("LocalServer32")) l.SetValue("", strExe + " -nologo");
                using (RegistryKey i = k.CreateSubKey("InprocServer32"))
                {
                    i.SetValue("", "mscoree.dll");
                    i.SetValue("ThreadingModel", "Both");
                    i.SetValue("Class", typeof(ServiceManager).FullName);
                    i.SetValue("Assembly", typeof(ServiceManager).Assembly.FullName);
                    i.SetValue("RuntimeVersion", typeof(object).Assembly.ImageRuntimeVersion);
                    i.SetValue("CodeBase", strExe);
                }
            }
            Console.WriteLine(ServiceManager.ProgIdName + " registriert: " + strExe);
        }

        public static void Unregister()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(DocumentProgId, false);
            Registry.ClassesRoot.DeleteSubKeyTree(DocumentProgIdName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Braced(DocumentClassId), false);
            Registry.ClassesRoot.DeleteSubKeyTree(ServiceManager.ProgIdName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Braced(ServiceManager.ClassId), false);
            Console.WriteLine(ServiceManager.ProgIdName + " abgemeldet");
        }
    }
}
