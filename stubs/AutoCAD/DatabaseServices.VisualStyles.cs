// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.DatabaseServices): visual styles, the objects of the drawing's
// dictionary ACAD_VISUALSTYLE (DXF object VISUALSTYLE: description 2, type 70, internal use only 291), with the standard
// styles of AutoCAD's template acad.dwt (German descriptions, as the German AutoCAD shows them).
using System;
using Autodesk.AutoCAD.GraphicsInterface;

namespace Autodesk.AutoCAD.DatabaseServices
{
    /// <summary>
    /// Only description, type and the internal-use flag are kept and written here, whereas
    /// AutoCAD's visual style objects also carry face, edge and display settings that this stub
    /// lacks.
    /// </summary>
    public class DBVisualStyle : DBObject
    {
        public DBVisualStyle() { }
        internal override string DxfName => "VISUALSTYLE";
        internal override string ClassName => "AcDbVisualStyle";

        /// <summary>The name shown to the user (the key in ACAD_VISUALSTYLE is the global name).</summary>
        public string Description { get; set; } = "";
        public VisualStyleType Type { get; set; } = VisualStyleType.Custom;
        /// <summary>Styles that AutoCAD uses itself and does not list in the visual styles manager.</summary>
        public bool InternalUseOnly { get; set; }
        /// <summary>The key under which the style stands in ACAD_VISUALSTYLE.</summary>
        public string Name
        {
            get
            {
                DBDictionary d = OwnerId.Object as DBDictionary;
                if (d == null) return "";
                foreach (var e in d._entries) if (e.Value == _handle) return e.Key;
                return "";
            }
        }

        internal override void DxfOut(DxfWriter w)
        {
            w.Write(100, "AcDbVisualStyle");
            w.Write(2, Description);
            w.Write(70, (short)Type);
            if (InternalUseOnly) w.Write(291, 1);
        }
        internal override void DxfIn(int code, string value, DxfReader r)
        {
            if (code == 2) Description = value;
            else if (code == 70) Type = (VisualStyleType)DxfReader.ParseShort(value);
            else if (code == 291) InternalUseOnly = DxfReader.ParseShort(value) != 0;
        }

        // global name, description, type, internal use only
        static readonly object[][] _standard =
        {
            new object[] { "2dWireframe", "2D-Drahtkörper", VisualStyleType.Wireframe2D, false },
            new object[] { "Basic", "Basic", VisualStyleType.Basic, true },
            new object[] { "Brighten", "Brighten", VisualStyleType.Brighten, true },
            new object[] { "ColorChange", "ColorChange", VisualStyleType.ColorChange, true },
            new object[] { "Conceptual", "Konzeptuell", VisualStyleType.Conceptual, false },
            new object[] { "Dim", "Dim", VisualStyleType.Dim, true },
            new object[] { "EdgeColorOff", "EdgeColorOff", VisualStyleType.EdgeColorOff, true },
            new object[] { "Facepattern", "Facepattern", VisualStyleType.FacePattern, true },
            new object[] { "Flat", "Flat", VisualStyleType.Flat, true },
            new object[] { "FlatWithEdges", "FlatWithEdges", VisualStyleType.FlatWithEdges, true },
            new object[] { "Gouraud", "Gouraud", VisualStyleType.Gouraud, true },
            new object[] { "GouraudWithEdges", "GouraudWithEdges", VisualStyleType.GouraudWithEdges, true },
            new object[] { "Hidden", "Verdeckt", VisualStyleType.Hidden, false },
            new object[] { "JitterOff", "JitterOff", VisualStyleType.JitterOff, true },
            new object[] { "Linepattern", "Linepattern", VisualStyleType.LinePattern, true },
            new object[] { "OverhangOff", "OverhangOff", VisualStyleType.OverhangOff, true },
            new object[] { "Realistic", "Realistisch", VisualStyleType.Realistic, false },
            new object[] { "Shaded", "Schattiert", VisualStyleType.Shaded, false },
            new object[] { "Shaded with edges", "Schattiert mit Kanten", VisualStyleType.ShadedWithEdges, false },
            new object[] { "Shades of Gray", "Graustufen", VisualStyleType.ShadesOfGray, false },
            new object[] { "Sketchy", "Skizzenhaft", VisualStyleType.Sketchy, false },
            new object[] { "Thicken", "Thicken", VisualStyleType.Thicken, true },
            new object[] { "Wireframe", "Drahtkörper", VisualStyleType.Wireframe3D, false },
            new object[] { "X-Ray", "Röntgen", VisualStyleType.XRay, false },
        };

        /// <summary>Puts the dictionary ACAD_VISUALSTYLE into the named objects dictionary, if it lacks, with the standard styles.</summary>
        internal static void AddStandardStyles(Database db)
        {
            DBDictionary nod = (DBDictionary)db.NamedObjectsDictionaryId.Object;
            if (nod.Contains("ACAD_VISUALSTYLE")) return;
            DBDictionary styles = new DBDictionary();
            nod.SetAt("ACAD_VISUALSTYLE", styles);
            styles.IsNewObject = false;
            foreach (object[] s in _standard)
                styles.SetAt((string)s[0], new DBVisualStyle { Description = (string)s[1], Type = (VisualStyleType)s[2], InternalUseOnly = (bool)s[3] }).Object.IsNewObject = false;
        }
    }
}

namespace Autodesk.AutoCAD.GraphicsInterface
{
    public enum VisualStyleType
    {
        Flat = 0, FlatWithEdges = 1, Gouraud = 2, GouraudWithEdges = 3, Wireframe2D = 4, Wireframe3D = 5, Hidden = 6, Basic = 7,
        Realistic = 8, Conceptual = 9, Custom = 10, Dim = 11, Brighten = 12, Thicken = 13, LinePattern = 14, FacePattern = 15,
        ColorChange = 16, FaceOnly = 17, EdgeOnly = 18, DisplayOnly = 19, JitterOff = 20, OverhangOff = 21, EdgeColorOff = 22,
        ShadesOfGray = 23, Sketchy = 24, XRay = 25, ShadedWithEdges = 26, Shaded = 27, ByViewport = 28, ByLayer = 29, ByBlock = 30,
        EmptyStyle = 31
    }
}
