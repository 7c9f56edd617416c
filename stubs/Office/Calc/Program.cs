// Stand-in for OpenOffice/LibreOffice Calc's automation (UNO's OLE bridge, ProgID com.sun.star.ServiceManager).
// This file: the program soffice.exe (scalc.exe beside it is a copy); /regserver and /unregserver register it as the
// office's setup does (ComServer.cs): the Calc document type soffice.StarCalcDocument with its current version (CurVer)
// and its server program (protocol\StdFileEditing\server, which the callers check for together with scalc.exe in the
// same folder), and the service manager's class with the .NET type, where a caller without COM finds it.
using System;
using Microsoft.Win32;

namespace Calc
{
    public static class Program
    {
        public const string DocumentProgId = "soffice.StarCalcDocument";
        public const string DocumentProgIdName = "soffice.StarCalcDocument.6";
        public const string DocumentClassId = "47bbb4cb-ce4c-4e80-a591-42d9ae74950f";
        private const string DocumentDescription = "LibreOffice Spreadsheet";

        public static int Main(string[] args)
        {
            return ComServer.Run(args, "LibreOffice (" + ServiceManager.ProgIdName + ")", Register, Unregister, "embedding", "automation", "nologo", "calc");
        }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;

            // the Calc document type: its version and its server program
            ComServer.RegisterCurrentVersion(DocumentProgId, DocumentDescription, DocumentClassId, DocumentProgIdName);
            ComServer.RegisterClass(DocumentProgIdName, DocumentDescription, DocumentClassId, strExe).Close();
            using (RegistryKey k = Registry.ClassesRoot.CreateSubKey(DocumentProgIdName))
            {
                using (RegistryKey c = k.CreateSubKey(@"protocol\StdFileEditing\server")) c.SetValue("", strExe);
                using (RegistryKey c = k.CreateSubKey(@"protocol\StdFileEditing\verb\0")) c.SetValue("", "&Edit");
            }

            // the automation bridge's service manager
            ComServer.RegisterClass(ServiceManager.ProgIdName, "StarOffice Service Manager", ServiceManager.ClassId, strExe + " -nologo", typeof(ServiceManager)).Close();
            Console.WriteLine(ServiceManager.ProgIdName + " registriert: " + strExe);
        }

        public static void Unregister()
        {
            ComServer.Unregister(new[] { DocumentProgId, DocumentProgIdName, ServiceManager.ProgIdName }, DocumentClassId, ServiceManager.ClassId);
            Console.WriteLine(ServiceManager.ProgIdName + " abgemeldet");
        }
    }
}
