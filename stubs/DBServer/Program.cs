// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the server executable; /regserver and /unregserver register it the way an ActiveX EXE does,
// in the registry's HKEY_CLASSES_ROOT (Mono's own registry here), with the keys regasm adds for a .NET class.
using System;
using Microsoft.Win32;

namespace StadtCAD.DBServer
{
    public static class Program
    {
        private const string Description = "StadtCAD DBServer";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine(Description + " (" + Application.ProgIdName + "): /regserver oder /unregserver");
                return 0;
            }
            foreach (string strArg in args)
            {
                string s = strArg.TrimStart('/', '-').ToLowerInvariant();
                try
                {
                    if (s == "regserver") Register();
                    else if (s == "unregserver") Unregister();
                    else if (s == "embedding" || s == "automation") { }      // started by COM: nothing to do here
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

        private static string ClsidKey { get { return @"CLSID\{" + Application.ClassId.ToUpperInvariant() + "}"; } }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;
            string strClsid = "{" + Application.ClassId.ToUpperInvariant() + "}";

            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(Application.ProgIdName))
            {
                k.SetValue("", Description);
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", strClsid);
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(ClsidKey))
            {
                k.SetValue("", Description);
                using (RegistryKey p = k.CreateSubKey("ProgID")) p.SetValue("", Application.ProgIdName);
                using (RegistryKey l = k.CreateSubKey("LocalServer32")) l.SetValue("", strExe);
                using (RegistryKey i = k.CreateSubKey("InprocServer32"))
                {
                    i.SetValue("", "mscoree.dll");
                    i.SetValue("ThreadingModel", "Both");
                    i.SetValue("Class", typeof(Application).FullName);
                    i.SetValue("Assembly", typeof(Application).Assembly.FullName);
                    i.SetValue("RuntimeVersion", typeof(object).Assembly.ImageRuntimeVersion);
                    i.SetValue("CodeBase", strExe);
                }
            }
            Console.WriteLine(Application.ProgIdName + " registriert: " + strExe);
        }

        public static void Unregister()
        {
            Registry.ClassesRoot.DeleteSubKeyTree(Application.ProgIdName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(ClsidKey, false);
            Console.WriteLine(Application.ProgIdName + " abgemeldet");
        }
    }
}
