using System;
using System.IO;

namespace braraVia.StadtCAD
{
    /// <summary>Projekte und ihre Ordner</summary>
    public static class Projects
    {
        /// <summary>Datenordner einer Zeichnung (mit Trenner am Ende): der Ordner, in dem sie liegt</summary>
        public static string GetDrawingDataDir(string strDrawing)
        {
            string strDir = Path.GetDirectoryName(Path.GetFullPath(strDrawing));
            return strDir.EndsWith(Path.DirectorySeparatorChar.ToString()) ? strDir : strDir + Path.DirectorySeparatorChar;
        }
    }
}
