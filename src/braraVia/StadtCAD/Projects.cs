using System;
using System.IO;
using System.Linq;
using braraVia.Common;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Projekte: die Tabelle Projekte.dbf im Datenverzeichnis nennt jedes Projekt (NAME) mit seinem Ordner (PFAD),
    /// in dem die Unterordner für Zeichnungen, Grundlagen, Dokumentation, Verfahren, JPG/PDF und Plots liegen.
    /// </summary>
    public static class Projects
    {
        /// <summary>Die Tabelle der Projekte</summary>
        public static string ProjectsTable
        {
            get { return ScProduct.ScProductDataPath + "Projekte.dbf"; }
        }

        /// <summary>Alle Projekte: Name und Ordner</summary>
        public static DataRecord GetProjects()
        {
            DataRecord lstRet = new DataRecord();
            object oDb = null;
            if (DBServer.CreateInstance() && (oDb = DBServer.OpenDb(ProjectsTable)) != null)
            {
                if (DBServer.GoTop(oDb))
                    do
                    {
                        string strName = DBServer.ToString(oDb, "NAME");
                        if (strName != "" && !lstRet.ContainsKey(strName)) lstRet.Add(strName, DBServer.ToString(oDb, "PFAD"));
                    }
                    while (DBServer.Skip(oDb) && DBServer.NotEOF(oDb));
                DBServer.Close(oDb);
            }
            return lstRet;
        }

        /// <summary>Name des Projekts, in dessen Ordner die Zeichnung liegt, "" wenn sie in keinem liegt</summary>
        public static string ProjectName(string strDrawing)
        {
            string strFull = Path.GetFullPath(strDrawing);
            var oProject = GetProjects().Where(oKvp => oKvp.Value != "" && strFull.StartsWith(FileSystem.AddBackSlash(Path.GetFullPath(oKvp.Value.ToString())), StringComparison.OrdinalIgnoreCase))
                                        .OrderByDescending(oKvp => oKvp.Value.ToString().Length).FirstOrDefault();
            return oProject.Key ?? "";
        }

        /// <summary>Ordner des Projekts; leer, wenn es das Projekt nicht gibt</summary>
        public static ProjectFolders GetProjectFolders(string strName)
        {
            DataRecord lstProjects = GetProjects();
            return strName != null && lstProjects.ContainsKey(strName) ? ProjectFolders.OfProject(lstProjects[strName].ToString()) : new ProjectFolders();
        }

        /// <summary>Namen der Projektordner: als Registerkarten (true) oder als Ordner (false)</summary>
        public static ProjectFolders GetProjectFolders(bool bTabPageNames)
        {
            return bTabPageNames ? ProjectFolders.TabPageNames : ProjectFolders.FolderNames;
        }

        /// <summary>Datenordner einer Zeichnung (mit Trenner am Ende): der Ordner, in dem sie liegt</summary>
        public static string GetDrawingDataDir(string strDrawing)
        {
            return FileSystem.AddBackSlash(Path.GetDirectoryName(Path.GetFullPath(strDrawing)));
        }

        /// <summary>Ordner einer Art (Z_PFAD, R_PFAD, ... oder sein Name) des Projekts der Zeichnung; ohne Art der Projektordner</summary>
        public static string GetProjectFolderByDrawingFolder(string strDrawing, string strType)
        {
            ProjectFolders oFolders = new ProjectFolders(strDrawing);
            if (string.IsNullOrEmpty(strType)) return oFolders.Project;
            switch (strType.ToUpper().Replace("/", "_"))
            {
                case "Z_PFAD": case "ZEICHNUNGEN": return oFolders.Zeichnungen;
                case "R_PFAD": case "GRUNDLAGEN": return oFolders.Grundlagen;
                case "S_PFAD": case "DOKUMENTATION": return oFolders.Dokumentation;
                case "T_PFAD": case "VERFAHREN": return oFolders.Verfahren;
                case "K_PFAD": case "JPG_PDF": return oFolders.JPG_PDF;
                case "M_PFAD": case "PLOT": return oFolders.Plot;
                default: return null;
            }
        }

        /// <summary>Legt den Index der Projekttabelle an, wenn er fehlt</summary>
        public static bool CreateIndex()
        {
            return File.Exists(Path.ChangeExtension(ProjectsTable, ".cdx")) || ForceCreateIndex();
        }

        /// <summary>Legt den Index der Projekttabelle neu an</summary>
        public static bool ForceCreateIndex()
        {
            bool bRet = false;
            object oDb = null;
            if (File.Exists(ProjectsTable)) File.Delete(Path.ChangeExtension(ProjectsTable, ".cdx"));
            if (File.Exists(ProjectsTable) && DBServer.CreateInstance() && (oDb = DBServer.OpenDbEx(ProjectsTable)) != null)
            {
                bRet = DBServer.IsTrue(DBServer.Do(oDb, "CreateOrder", "NAME", "", "UPPER(NAME)"));
                DBServer.Close(oDb);
            }
            return bRet;
        }
    }

    /// <summary>Die Ordner eines Projekts (mit Trenner am Ende)</summary>
    public class ProjectFolders
    {
        private static readonly string[] _Names = { "Zeichnungen", "Grundlagen", "Dokumentation", "Verfahren", "JPG_PDF", "Plot" };

        public ProjectFolders() { Project = Zeichnungen = Grundlagen = Dokumentation = Verfahren = JPG_PDF = Plot = ""; }

        /// <summary>Ordner des Projekts einer Zeichnung: liegt sie in "Zeichnungen", ist es der Ordner darüber, sonst ihr Ordner</summary>
        public ProjectFolders(string strDrawing)
        {
            DirectoryInfo oDir = new FileInfo(strDrawing).Directory;
            Set(string.Equals(oDir.Name, _Names[0], StringComparison.OrdinalIgnoreCase) && oDir.Parent != null ? oDir.Parent.FullName : oDir.FullName);
        }

        internal static ProjectFolders OfProject(string strProject)
        {
            ProjectFolders oRet = new ProjectFolders();
            oRet.Set(strProject);
            return oRet;
        }

        internal static ProjectFolders TabPageNames
        {
            get { return new ProjectFolders { Zeichnungen = "Zeichnungen", Grundlagen = "Grundlagen", Dokumentation = "Dokumentation", Verfahren = "Verfahren", JPG_PDF = "JPG/PDF", Plot = "Plot" }; }
        }

        internal static ProjectFolders FolderNames
        {
            get { return new ProjectFolders { Zeichnungen = _Names[0], Grundlagen = _Names[1], Dokumentation = _Names[2], Verfahren = _Names[3], JPG_PDF = _Names[4], Plot = _Names[5] }; }
        }

        private void Set(string strProject)
        {
            Project = FileSystem.AddBackSlash(strProject);
            Zeichnungen = Project + _Names[0] + Path.DirectorySeparatorChar;
            Grundlagen = Project + _Names[1] + Path.DirectorySeparatorChar;
            Dokumentation = Project + _Names[2] + Path.DirectorySeparatorChar;
            Verfahren = Project + _Names[3] + Path.DirectorySeparatorChar;
            JPG_PDF = Project + _Names[4] + Path.DirectorySeparatorChar;
            Plot = Project + _Names[5] + Path.DirectorySeparatorChar;
        }

        public bool IsEmpty { get { return Zeichnungen == ""; } }
        public string Project { get; private set; }
        public string Zeichnungen { get; private set; }
        public string Grundlagen { get; private set; }
        public string Dokumentation { get; private set; }
        public string Verfahren { get; private set; }
        public string JPG_PDF { get; private set; }
        public string Plot { get; private set; }
    }
}
