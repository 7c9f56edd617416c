// Stand-in for Microsoft Excel's automation server (ProgID Excel.Application.16), a COM server (LocalServer32) of its own.
// This file: the program; /regserver and /unregserver register it as Excel's setup does (ComServer.cs): Excel.Application
// with its current version (CurVer), the versioned ProgID, and the class with its server program (LocalServer32, which
// the callers check for) and the .NET type, where a caller without COM finds it.
using System;
using Microsoft.Win32;

namespace Excel
{
    public static class Program
    {
        private const string Description = "Microsoft Excel Application";

        public static int Main(string[] args)
        {
            return ComServer.Run(args, "Microsoft Excel (" + Application.ProgIdName + ")", Register, Unregister, "embedding", "automation");
        }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;
            ComServer.RegisterCurrentVersion(Application.VersionIndependentProgId, Description, Application.ClassId, Application.ProgIdName);
            using (RegistryKey k = ComServer.RegisterClass(Application.ProgIdName, Description, Application.ClassId, strExe + " /automation", typeof(Application)))
            using (RegistryKey p = k.CreateSubKey("VersionIndependentProgID"))
                p.SetValue("", Application.VersionIndependentProgId);
            Console.WriteLine(Application.ProgIdName + " registriert: " + strExe);
        }

        public static void Unregister()
        {
            ComServer.Unregister(new[] { Application.VersionIndependentProgId, Application.ProgIdName }, Application.ClassId);
            Console.WriteLine(Application.ProgIdName + " abgemeldet");
        }
    }
}
