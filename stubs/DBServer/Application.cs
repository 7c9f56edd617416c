// Stand-in for the StadtCAD DBServer COM server (ProgID StadtCAD.DBServer.Application.11).
// This file: the application object that the plug-in creates from the ProgID; it opens tables.
using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace StadtCAD.DBServer
{
    [ComVisible(true)]
    [Guid(Application.ClassId)]
    [ProgId(Application.ProgIdName)]
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    public class Application
    {
        public const string ClassId = "451ac61d-3ddc-4c7f-b61e-d7b594f12174";
        public const string ProgIdName = "StadtCAD.DBServer.Application.11";

        /// <summary>The folder the server runs from.</summary>
        public string FullNameDirectory
        {
            get { return Path.GetDirectoryName(typeof(Application).Assembly.Location); }
        }

        /// <summary>Opens a table shared and for writing, with its structural .cdx. Test the result with Used.</summary>
        public object OpenDB(object strFile)
        {
            return new Table(System.Convert.ToString(strFile, CultureInfo.InvariantCulture), false);
        }

        /// <summary>Opens a table: bReadOnly true opens it for reading only; bShared is taken but every open is shared here;
        /// only the driver "DBFCDX" (orders in .cdx bags) is served. Test the result with Used.</summary>
        public object OpenDBEx(object strFile, object bReadOnly, object bShared, object strDriver)
        {
            string strRdd = strDriver == null ? "DBFCDX" : System.Convert.ToString(strDriver, CultureInfo.InvariantCulture).Trim();
            if (strRdd != "" && !string.Equals(strRdd, "DBFCDX", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Nur der Treiber DBFCDX wird unterstützt, nicht " + strRdd);
            bool bRead = bReadOnly is bool ? (bool)bReadOnly : bReadOnly != null && System.Convert.ToBoolean(bReadOnly, CultureInfo.InvariantCulture);
            return new Table(System.Convert.ToString(strFile, CultureInfo.InvariantCulture), bRead);
        }
    }
}
