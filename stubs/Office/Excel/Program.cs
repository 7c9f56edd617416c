// Stand-in for Microsoft Excel's automation server (ProgID Excel.Application.16), a COM server (LocalServer32) of its own.
// This file: the program; /regserver and /unregserver register it as Excel's setup does, in the registry's
// HKEY_CLASSES_ROOT (Mono's own registry here): Excel.Application with its current version (CurVer), the versioned ProgID,
// and the class with its server program (LocalServer32, which the callers check for), plus the keys regasm adds for a
// .NET class (InprocServer32), where a caller without COM finds the type.
using System;
using Microsoft.Win32;

namespace Excel
{
    public static class Program
    {
        private const string Description = "Microsoft Excel Application";

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Microsoft Excel (" + Application.ProgIdName + "): /regserver oder /unregserver");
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

        private static string Clsid { get { return "{" + Application.ClassId.ToUpperInvariant() + "}"; } }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;

            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(Application.VersionIndependentProgId))
            {
                k.SetValue("", Description);
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Clsid);
                using (RegistryKey c = k.CreateSubKey("CurVer")) c.SetValue("", Application.ProgIdName);
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(Application.ProgIdName))
            {
                k.SetValue("", Description);
                using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Clsid);
            }
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Clsid))
            {
                k.SetValue("", Description);
                using (RegistryKey p = k.CreateSubKey("ProgID")) p.SetValue("", Application.ProgIdName);
                using (RegistryKey p = k.CreateSubKey("VersionIndependentProgID")) p.SetValue("", Application.VersionIndependentProgId);
                using (RegistryKey l = k.CreateSubKey("LocalServer32")) l.SetValue("", strExe + " /automation");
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
            Registry.ClassesRoot.DeleteSubKeyTree(Application.VersionIndependentProgId, false);
            Registry.ClassesRoot.DeleteSubKeyTree(Application.ProgIdName, false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Clsid, false);
            Console.WriteLine(Application.ProgIdName + " abgemeldet");
        }
    }
}
