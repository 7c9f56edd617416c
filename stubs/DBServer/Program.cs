// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the server executable; /regserver and /unregserver register it the way an ActiveX EXE does (ComServer.cs).
using System;

namespace StadtCAD.DBServer
{
    public static class Program
    {
        private const string Description = "StadtCAD DBServer";

        public static int Main(string[] args)
        {
            return ComServer.Run(args, Description + " (" + Application.ProgIdName + ")", Register, Unregister, "embedding", "automation");
        }

        public static void Register()
        {
            string strExe = typeof(Program).Assembly.Location;
            ComServer.RegisterClass(Application.ProgIdName, Description, Application.ClassId, strExe, typeof(Application)).Close();
            Console.WriteLine(Application.ProgIdName + " registriert: " + strExe);
        }

        public static void Unregister()
        {
            ComServer.Unregister(new[] { Application.ProgIdName }, Application.ClassId);
            Console.WriteLine(Application.ProgIdName + " abgemeldet");
        }
    }
}
