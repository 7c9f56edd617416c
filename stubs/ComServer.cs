// Stand-in helper shared by the COM server stand-ins (DBServer, Excel, Calc), linked into each of their programs:
// the command line of an ActiveX EXE (/regserver, /unregserver, or the options COM starts it with) and the registry keys
// in HKEY_CLASSES_ROOT (Mono's own registry here) that register a class, with the keys regasm adds for a .NET class
// (InprocServer32), where a caller without COM finds the type.
using System;
using Microsoft.Win32;

internal static class ComServer
{
    /// <summary>Runs /regserver or /unregserver; the options in arrStartOptions are those COM or the shell start the server with.</summary>
    public static int Run(string[] args, string strName, Action register, Action unregister, params string[] arrStartOptions)
    {
        if (args.Length == 0)
        {
            Console.WriteLine(strName + ": /regserver oder /unregserver");
            return 0;
        }
        foreach (string strArg in args)
        {
            string s = strArg.TrimStart('/', '-').ToLowerInvariant();
            try
            {
                if (s == "regserver") register();
                else if (s == "unregserver") unregister();
                else if (Array.IndexOf(arrStartOptions, s) < 0)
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

    public static string Braced(string strClassId) { return "{" + strClassId.ToUpperInvariant() + "}"; }

    /// <summary>The ProgID with its class, and the class with its ProgID, its server program and, for a .NET type, InprocServer32</summary>
    public static RegistryKey RegisterClass(string strProgId, string strDescription, string strClassId, string strLocalServer, Type oType = null)
    {
        using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(strProgId))
        {
            k.SetValue("", strDescription);
            using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Braced(strClassId));
        }
        RegistryKey oClass = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + Braced(strClassId));
        oClass.SetValue("", strDescription);
        using (RegistryKey p = oClass.CreateSubKey("ProgID")) p.SetValue("", strProgId);
        using (RegistryKey l = oClass.CreateSubKey("LocalServer32")) l.SetValue("", strLocalServer);
        // regasm also repeats Class, Assembly and RuntimeVersion under a subkey of InprocServer32
        // named after the assembly's version; this helper writes only the top-level values.
        if (oType != null)
            using (RegistryKey i = oClass.CreateSubKey("InprocServer32"))
            {
                i.SetValue("", "mscoree.dll");
                i.SetValue("ThreadingModel", "Both");
                i.SetValue("Class", oType.FullName);
                i.SetValue("Assembly", oType.Assembly.FullName);
                i.SetValue("RuntimeVersion", typeof(object).Assembly.ImageRuntimeVersion);
                i.SetValue("CodeBase", oType.Assembly.Location);
            }
        return oClass;
    }

    /// <summary>The version-independent ProgID with its class and its current version (CurVer)</summary>
    public static void RegisterCurrentVersion(string strProgId, string strDescription, string strClassId, string strCurrentProgId)
    {
        using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(strProgId))
        {
            k.SetValue("", strDescription);
            using (RegistryKey c = k.CreateSubKey("CLSID")) c.SetValue("", Braced(strClassId));
            using (RegistryKey c = k.CreateSubKey("CurVer")) c.SetValue("", strCurrentProgId);
        }
    }

    /// <summary>Deletes the ProgIDs and the classes</summary>
    public static void Unregister(string[] arrProgIds, params string[] arrClassIds)
    {
        foreach (string strProgId in arrProgIds) Registry.ClassesRoot.DeleteSubKeyTree(strProgId, false);
        foreach (string strClassId in arrClassIds) Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + Braced(strClassId), false);
    }
}
