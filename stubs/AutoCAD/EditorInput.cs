// Stand-in for AutoCAD's .NET API (Autodesk.AutoCAD.EditorInput): the editor writes to the host's output and takes its
// answers to prompts from the host's input (Application.Input), one line each: a point as "x,y[,z]", an entity as its
// handle (hex, optionally followed by the picked point), a selection as handles separated by blanks (or ALL), a keyword,
// a string, a number. An empty line is Enter; the end of the input or "*Cancel*" cancels. Each answer is echoed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public class Editor
    {
        readonly Document _doc;
        internal Editor(Document doc) { _doc = doc; }
        public Document Document => _doc;
        public void WriteMessage(string message) { Console.Out.Write(message); Console.Out.Flush(); }
        public void WriteMessage(string message, params object[] args) { WriteMessage(string.Format(message, args)); }
        /// <summary>
        /// Both bodies are empty here, so the stub redraws nothing; in AutoCAD, Regen regenerates
        /// the drawing's display and UpdateScreen refreshes the screen.
        /// </summary>
        public void Regen() { }
        public void UpdateScreen() { }
        /// <summary>
        /// The value is only stored: GetPoint returns the typed numbers unchanged, and nothing here
        /// reads this property. In AutoCAD, setting it changes the current UCS, and GetPoint
        /// answers in UCS coordinates.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        // ---------- the view: from the drawing's $VIEWCTR/$VIEWSIZE, else its extents; the screen is 1600 x 900 ----------
        internal static readonly Point2d ScreenSize = new Point2d(1600, 900);
        Point2d _center;
        double _height;
        internal Point2d ViewCenter { get { InitView(); return _center; } }
        internal double ViewSize { get { InitView(); return _height; } }
        void InitView()
        {
            if (_height > 0) return;
            Database db = _doc.Database;
            object c, h;
            if (db._header.TryGetValue("$VIEWCTR", out c) && c is TypedValue[] cv && cv.Length > 0 && cv[0].Value is Point3d cp
                && db._header.TryGetValue("$VIEWSIZE", out h) && h is TypedValue[] hv && hv.Length > 0 && System.Convert.ToDouble(hv[0].Value) > 0)
            {
                _center = cp.Convert2d(); _height = System.Convert.ToDouble(hv[0].Value);
                return;
            }
            Extents3d? ext = db.ModelExtents();
            if (ext == null) { _center = new Point2d(6.2, 4.5); _height = 9; return; }
            Point3d a = ext.Value.MinPoint, b = ext.Value.MaxPoint;
            _center = new Point2d((a.X + b.X) / 2, (a.Y + b.Y) / 2);
            _height = Math.Max(1e-6, Math.Max(b.Y - a.Y, (b.X - a.X) * ScreenSize.Y / ScreenSize.X) * 1.1);
        }
        public ViewTableRecord GetCurrentView()
        {
            InitView();
            return new ViewTableRecord { CenterPoint = _center, Height = _height, Width = _height * ScreenSize.X / ScreenSize.Y };
        }
        public void SetCurrentView(ViewTableRecord value)
        {
            if (value.Height <= 0) throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "eInvalidInput");
            _center = value.CenterPoint; _height = value.Height;
        }

        public event PointMonitorEventHandler PointMonitor;

        // ---------- selection without prompts ----------
        IEnumerable<Entity> Space(bool all)
        {
            BlockTable bt = (BlockTable)_doc.Database.BlockTableId.Object;
            IEnumerable<string> names = all ? new[] { BlockTableRecord.ModelSpace, BlockTableRecord.PaperSpace } : new[] { BlockTableRecord.ModelSpace };
            return names.Where(bt.Has).SelectMany(n => ((BlockTableRecord)bt[n].Object).Cast<ObjectId>()).Select(id => id.Object as Entity).Where(e => e != null && !e.IsErased);
        }
        // what the user can pick or catch in a window: visible, and not on a layer that is off or frozen
        static bool Pickable(Entity e)
        {
            if (!e.Visible) return false;
            LayerTable lt = (LayerTable)e.Database.LayerTableId.Object;
            LayerTableRecord l = lt.Has(e.Layer) ? (LayerTableRecord)lt[e.Layer].Object : null;
            return l == null || !l.IsOff && !l.IsFrozen;
        }
        static PromptSelectionResult Selected(IEnumerable<Entity> ents, SelectionFilter filter, SelectionMethod method)
        {
            Func<Entity, bool> f;
            try { f = filter == null ? (e => true) : filter.Compile(); }
            catch (Runtime.Exception) { return new PromptSelectionResult(PromptStatus.Error, null); }
            List<ObjectId> ids = ents.Where(f).Select(e => e.ObjectId).Distinct().ToList();
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids, method));
        }
        /// <summary>All entities of model and paper space that pass the filter (ssget "X"); Error where there is none.</summary>
        public PromptSelectionResult SelectAll() { return SelectAll(null); }
        public PromptSelectionResult SelectAll(SelectionFilter filter) { return Selected(Space(true), filter, SelectionMethod.NonGraphical); }
        /// <summary>The entities of model space lying wholly inside the polygon (not touching it); not those that are invisible
        /// or on layers that are off or frozen.</summary>
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon) { return SelectWindowPolygon(polygon, null); }
        public PromptSelectionResult SelectWindowPolygon(Point3dCollection polygon, SelectionFilter filter) { return InPolygon(polygon, filter, false); }
        /// <summary>The entities of model space inside the polygon or crossing it.</summary>
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon) { return SelectCrossingPolygon(polygon, null); }
        public PromptSelectionResult SelectCrossingPolygon(Point3dCollection polygon, SelectionFilter filter) { return InPolygon(polygon, filter, true); }
        PromptSelectionResult InPolygon(Point3dCollection polygon, SelectionFilter filter, bool crossing)
        {
            if (polygon == null || polygon.Count < 3) return new PromptSelectionResult(PromptStatus.Error, null);
            Path2d poly = new Path2d(polygon.Select(p => p.Convert2d()), null, true);
            double tol = 1e-9 * poly.Size;
            return Selected(Space(false).Where(e => Pickable(e) && InPolygon(e, poly, tol, crossing)), filter, crossing ? SelectionMethod.Crossing : SelectionMethod.Window);
        }
        static bool InPolygon(Entity e, Path2d poly, double tol, bool crossing)
        {
            // an entity whose vertices lie inside and which meets no edge lies inside: its arcs cannot leave without crossing
            List<Path2d> paths = e.Paths();
            if (paths.Count == 0 || paths.All(p => p.Pts.Count == 0)) return false;
            bool cross = paths.Any(p => Path2d.Intersect(p, poly, false, false).Count > 0);
            if (crossing) return cross || paths.Any(p => p.Pts.Any(q => poly.Locate(q, tol) >= 0));
            return !cross && paths.All(p => p.Pts.All(q => poly.Locate(q, tol) == 1));
        }

        // ---------- prompts ----------
        /// <summary>Shows the prompt and reads the answer; null where the input ends or is "*Cancel*".</summary>
        string Ask(string prompt)
        {
            WriteMessage(prompt);
            string line = Application.Input.ReadLine();
            if (line == null || line.Trim().Equals("*Cancel*", StringComparison.OrdinalIgnoreCase)) { WriteMessage("*Abbruch*\n"); return null; }
            line = line.Trim();
            WriteMessage(line + "\n");
            return line;
        }
        static bool ParsePoint(string s, out Point3d p)
        {
            p = Point3d.Origin;
            string[] parts = s.Split(',');
            if (parts.Length < 2 || parts.Length > 3) return false;
            double[] v = new double[3];
            for (int i = 0; i < parts.Length; i++)
                if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out v[i])) return false;
            p = new Point3d(v[0], v[1], v[2]);
            return true;
        }

        public PromptPointResult GetPoint(string message) { return GetPoint(new PromptPointOptions(message)); }
        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string s = Ask(options.Prompt);
                if (s == null) return new PromptPointResult(PromptStatus.Cancel, null, Point3d.Origin);
                if (s.Length == 0) return new PromptPointResult(PromptStatus.None, null, Point3d.Origin);
                string kw = options.Keywords.Match(s);
                if (kw != null) return new PromptPointResult(PromptStatus.Keyword, kw, Point3d.Origin);
                Point3d p;
                if (ParsePoint(s, out p))
                {
                    PointMonitorEventArgs e = new PointMonitorEventArgs(new InputPointContext(p, _lastPoint));
                    PointMonitor?.Invoke(this, e);
                    _lastPoint = p;
                    return new PromptPointResult(PromptStatus.OK, null, p);
                }
                if (options.AllowArbitraryInput) return new PromptPointResult(PromptStatus.Keyword, s, Point3d.Origin);
                WriteMessage("\nPunkt oder Option Schlüsselwort erforderlich.");
            }
        }
        Point3d _lastPoint;
        internal Point3d LastPoint => _lastPoint;

        public PromptEntityResult GetEntity(string message) { return GetEntity(new PromptEntityOptions(message)); }
        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string s = Ask(options.Prompt);
                if (s == null) return new PromptEntityResult(PromptStatus.Cancel, null, ObjectId.Null, Point3d.Origin);
                if (s.Length == 0) return new PromptEntityResult(PromptStatus.None, null, ObjectId.Null, Point3d.Origin);
                string kw = options.Keywords.Match(s);
                if (kw != null) return new PromptEntityResult(PromptStatus.Keyword, kw, ObjectId.Null, Point3d.Origin);
                string[] parts = s.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                Entity e = ByHandle(parts[0]);
                if (e == null || !Space(true).Contains(e) || !Pickable(e)) { WriteMessage("\nNichts gefunden."); continue; }
                if (!options.Allows(e)) { WriteMessage(options.RejectMessage ?? "\nObjekt hat falschen Typ."); continue; }
                Point3d picked;
                // Where the answer holds no point after the handle, the stub uses the curve's
                // start point, the block reference's or point's position, or else the origin; in
                // AutoCAD, PickedPoint is the point the user clicked.
                if (parts.Length < 2 || !ParsePoint(parts[1], out picked))
                    picked = e is Curve c ? c.StartPoint : e is BlockReference b ? b.Position : e is DBPoint d ? d.Position : Point3d.Origin;
                return new PromptEntityResult(PromptStatus.OK, null, e.ObjectId, picked);
            }
        }
        Entity ByHandle(string hex)
        {
            long h;
            if (!long.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out h)) return null;
            return _doc.Database.Lookup(h) as Entity;
        }

        public PromptSelectionResult GetSelection() { return GetSelection(new PromptSelectionOptions(), null); }
        public PromptSelectionResult GetSelection(SelectionFilter filter) { return GetSelection(new PromptSelectionOptions(), filter); }
        public PromptSelectionResult GetSelection(PromptSelectionOptions options) { return GetSelection(options, null); }
        /// <summary>Handles separated by blanks, or ALL; the filter sorts out; an empty selection is an Error, as in AutoCAD.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            string s = Ask(string.IsNullOrEmpty(options.MessageForAdding) ? "\nObjekte wählen: " : options.MessageForAdding);
            if (s == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            string[] tokens = s.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            List<Entity> space = Space(true).Where(Pickable).ToList();
            List<Entity> ents = tokens.Any(t => t.Equals("ALL", StringComparison.OrdinalIgnoreCase) || t.Equals("ALLE", StringComparison.OrdinalIgnoreCase))
                ? space : tokens.Select(ByHandle).Where(e => e != null && space.Contains(e)).ToList();
            if (options.SingleOnly) ents = ents.Take(1).ToList();
            return Selected(ents, filter, SelectionMethod.PickPoint);
        }

        public PromptResult GetString(string message) { return GetString(new PromptStringOptions(message)); }
        /// <summary>Enter gives OK with the default value or an empty string, as in AutoCAD.</summary>
        public PromptResult GetString(PromptStringOptions options)
        {
            string s = Ask(options.Prompt);
            if (s == null) return new PromptResult(PromptStatus.Cancel, null);
            if (s.Length == 0 && options.UseDefaultValue) s = options.DefaultValue ?? "";
            if (!options.AllowSpaces && s.Contains(" ")) s = s.Substring(0, s.IndexOf(' '));
            return new PromptResult(PromptStatus.OK, s);
        }

        public PromptResult GetKeywords(string message, params string[] globalKeywords)
        {
            PromptKeywordOptions o = new PromptKeywordOptions(message);
            foreach (string k in globalKeywords) o.Keywords.Add(k);
            return GetKeywords(o);
        }
        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string s = Ask(options.Prompt);
                if (s == null) return new PromptResult(PromptStatus.Cancel, null);
                if (s.Length == 0)
                {
                    if (options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                    return new PromptResult(PromptStatus.None, null);
                }
                string kw = options.Keywords.Match(s);
                if (kw != null) return new PromptResult(PromptStatus.OK, kw);
                if (options.AllowArbitraryInput) return new PromptResult(PromptStatus.OK, s);
                WriteMessage("\nUngültige Option.");
            }
        }

        public PromptIntegerResult GetInteger(string message) { return GetInteger(new PromptIntegerOptions(message)); }
        public PromptIntegerResult GetInteger(PromptIntegerOptions options)
        {
            while (true)
            {
                string s = Ask(options.Prompt);
                if (s == null) return new PromptIntegerResult(PromptStatus.Cancel, null, 0);
                if (s.Length == 0) return options.UseDefaultValue ? new PromptIntegerResult(PromptStatus.OK, null, options.DefaultValue) : new PromptIntegerResult(PromptStatus.None, null, 0);
                string kw = options.Keywords.Match(s);
                if (kw != null) return new PromptIntegerResult(PromptStatus.Keyword, kw, 0);
                int v;
                if (!int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v)) { WriteMessage("\nGanze Zahl erforderlich."); continue; }
                string err = options.Check(v);
                if (err != null) { WriteMessage(err); continue; }
                return new PromptIntegerResult(PromptStatus.OK, null, v);
            }
        }

        public PromptDoubleResult GetDouble(string message) { return GetDouble(new PromptDoubleOptions(message)); }
        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string s = Ask(options.Prompt);
                if (s == null) return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
                if (s.Length == 0) return options.UseDefaultValue ? new PromptDoubleResult(PromptStatus.OK, null, options.DefaultValue) : new PromptDoubleResult(PromptStatus.None, null, 0);
                string kw = options.Keywords.Match(s);
                if (kw != null) return new PromptDoubleResult(PromptStatus.Keyword, kw, 0);
                double v;
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v)) { WriteMessage("\nZahl erforderlich."); continue; }
                if (v == 0 && !options.AllowZero) { WriteMessage("\nWert darf nicht Null sein."); continue; }
                if (v < 0 && !options.AllowNegative) { WriteMessage("\nWert muss positiv sein."); continue; }
                return new PromptDoubleResult(PromptStatus.OK, null, v);
            }
        }
    }

    public enum PromptStatus { None = 5000, Modeless = 5027, Other = 5028, OK = 5100, Keyword = -5005, Cancel = -5002, Error = -5001 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult) { Status = status; StringResult = stringResult; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
        public override string ToString() { return "(" + Status + "," + StringResult + ")"; }
    }
    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string s, Point3d value) : base(status, s) { Value = value; }
        public Point3d Value { get; }
    }
    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string s, ObjectId id, Point3d picked) : base(status, s) { ObjectId = id; PickedPoint = picked; }
        public ObjectId ObjectId { get; }
        public Point3d PickedPoint { get; }
    }
    public class PromptSelectionResult : PromptResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) : base(status, null) { Value = value; }
        public SelectionSet Value { get; }
    }
    public class PromptIntegerResult : PromptResult
    {
        internal PromptIntegerResult(PromptStatus status, string s, int value) : base(status, s) { Value = value; }
        public int Value { get; }
    }
    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string s, double value) : base(status, s) { Value = value; }
        public double Value { get; }
    }

    public class Keyword
    {
        internal Keyword(string global, string local, string display) { GlobalName = global; LocalName = local; DisplayName = display; }
        public string GlobalName { get; set; }
        public string LocalName { get; set; }
        public string DisplayName { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
    }
    public class KeywordCollection : IEnumerable
    {
        readonly List<Keyword> _l = new List<Keyword>();
        public int Count => _l.Count;
        public Keyword this[int i] => _l[i];
        public string Default { get; set; }
        public void Add(string globalAndLocalName) { Add(globalAndLocalName, globalAndLocalName, globalAndLocalName); }
        public void Add(string globalName, string localName) { Add(globalName, localName, localName); }
        public void Add(string globalName, string localName, string displayName) { _l.Add(new Keyword(globalName, localName, displayName)); }
        public void Clear() { _l.Clear(); }
        public IEnumerator GetEnumerator() { return _l.GetEnumerator(); }
        public string GetDisplayString(bool showNoDefault)
        {
            if (_l.Count == 0) return "";
            return " [" + string.Join("/", _l.Where(k => k.Visible).Select(k => k.DisplayName)) + "]" + (!showNoDefault && Default != null ? " <" + Default + ">" : "");
        }
        /// <summary>The global name of the keyword the input names: its global ("_Name") or local name, or a unique start of the local name.</summary>
        internal string Match(string input)
        {
            List<Keyword> on = _l.Where(k => k.Enabled).ToList();
            if (input.StartsWith("_")) return on.FirstOrDefault(k => k.GlobalName.Equals(input.Substring(1), StringComparison.OrdinalIgnoreCase))?.GlobalName;
            Keyword exact = on.FirstOrDefault(k => k.LocalName.Equals(input, StringComparison.OrdinalIgnoreCase) || k.GlobalName.Equals(input, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact.GlobalName;
            List<Keyword> starts = on.Where(k => k.LocalName.StartsWith(input, StringComparison.OrdinalIgnoreCase)).ToList();
            return starts.Count == 1 ? starts[0].GlobalName : null;
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message) { Message = message; }
        protected PromptOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
        /// <summary>A message whose local keywords stand in [A/B], and their global names separated by blanks.</summary>
        public void SetMessageAndKeywords(string messageAndKeywords, string globalKeywords)
        {
            Message = messageAndKeywords;
            AppendKeywordsToMessage = false;
            int a = messageAndKeywords.IndexOf('['), b = messageAndKeywords.IndexOf(']');
            string[] local = a >= 0 && b > a ? messageAndKeywords.Substring(a + 1, b - a - 1).Split('/') : new string[0];
            string[] global = (globalKeywords ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Keywords.Clear();
            for (int i = 0; i < global.Length; i++) Keywords.Add(global[i], i < local.Length ? local[i] : global[i]);
        }
        internal string Prompt
        {
            get
            {
                string m = Message ?? "";
                if (!AppendKeywordsToMessage || Keywords.Count == 0) return m;
                return m.TrimEnd(' ', ':') + Keywords.GetDisplayString(false) + ": ";
            }
        }
    }
    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message) { }
        public PromptPointOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public bool UseDashedLine { get; set; }
        public bool LimitsChecked { get; set; }
    }
    public class PromptEntityOptions : PromptOptions
    {
        readonly List<KeyValuePair<Type, bool>> _allowed = new List<KeyValuePair<Type, bool>>();
        public PromptEntityOptions(string message) : base(message) { }
        public PromptEntityOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        /// <summary>
        /// GetEntity never reads this flag, so it accepts an entity on a locked layer whatever the
        /// setting; AutoCAD rejects such an entity unless the flag is set.
        /// </summary>
        public bool AllowObjectOnLockedLayer { get; set; }
        internal string RejectMessage { get; private set; }
        public void SetRejectMessage(string message) { RejectMessage = message; }
        public void AddAllowedClass(Type type, bool exactMatch) { _allowed.Add(new KeyValuePair<Type, bool>(type, exactMatch)); }
        public void RemoveAllowedClass(Type type) { _allowed.RemoveAll(k => k.Key == type); }
        internal bool Allows(Entity e) { return _allowed.Count == 0 || _allowed.Any(k => k.Value ? e.GetType() == k.Key : k.Key.IsInstanceOfType(e)); }
    }
    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
        public bool SingleOnly { get; set; }
        public bool AllowDuplicates { get; set; }
        /// <summary>
        /// This flag is only stored: GetSelection keeps objects on locked layers either way,
        /// whereas AutoCAD leaves them out when it is true.
        /// </summary>
        public bool RejectObjectsOnLockedLayers { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
    }
    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message) { }
        public bool AllowSpaces { get; set; }
        public string DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }
    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message) { }
        public PromptKeywordOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        public bool AllowArbitraryInput { get; set; }
    }
    public class PromptIntegerOptions : PromptOptions
    {
        public PromptIntegerOptions(string message) : base(message) { }
        public PromptIntegerOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public int LowerLimit { get; set; } = int.MinValue;
        public int UpperLimit { get; set; } = int.MaxValue;
        public int DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
        internal string Check(int v)
        {
            if (v == 0 && !AllowZero) return "\nWert darf nicht Null sein.";
            if (v < 0 && !AllowNegative) return "\nWert muss positiv sein.";
            if (v < LowerLimit || v > UpperLimit) return "\nWert muss zwischen " + LowerLimit + " und " + UpperLimit + " liegen.";
            return null;
        }
    }
    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message) { }
        public PromptDoubleOptions(string messageAndKeywords, string globalKeywords) : base(messageAndKeywords, globalKeywords) { }
        public bool AllowNone { get; set; }
        public bool AllowZero { get; set; } = true;
        public bool AllowNegative { get; set; } = true;
        public double DefaultValue { get; set; }
        public bool UseDefaultValue { get; set; }
    }

    // ---------- the point monitor: raised for the point typed at GetPoint, before GetPoint returns ----------
    public delegate void PointMonitorEventHandler(object sender, PointMonitorEventArgs e);

    public class InputPointContext
    {
        /// <summary>
        /// RawPoint, ComputedPoint and ObjectSnappedPoint all hold the typed point, and
        /// PointComputed is always true. In AutoCAD, the raw point comes from the cursor and
        /// ObjectSnappedPoint from object snap.
        /// </summary>
        internal InputPointContext(Point3d point, Point3d last) { RawPoint = ComputedPoint = point; LastPoint = last; }
        public bool PointComputed => true;
        public Point3d ComputedPoint { get; }
        public Point3d RawPoint { get; }
        public Point3d LastPoint { get; }
        public Point3d BasePoint => LastPoint;
        public Point3d ObjectSnappedPoint => ComputedPoint;
    }

    public class PointMonitorEventArgs : EventArgs
    {
        readonly List<string> _tips = new List<string>();
        internal PointMonitorEventArgs(InputPointContext context) { Context = context; }
        public InputPointContext Context { get; }
        /// <summary>The stand-in shows no tooltip; it keeps the text.</summary>
        public void AppendToolTipText(string value) { _tips.Add(value); }
    }

    // ---------- selection sets ----------
    public enum SelectionMethod { Unavailable = -1, NonGraphical = 0, PickPoint = 1, Window = 2, Crossing = 3, Fence = 4, SubEntity = 5 }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id, SelectionMethod method) { ObjectId = id; SelectionMethod = method; }
        public ObjectId ObjectId { get; }
        public SelectionMethod SelectionMethod { get; }
        public override string ToString() { return ObjectId.ToString(); }
    }

    public class SelectionSet : ICollection
    {
        readonly List<SelectedObject> _items;
        internal SelectionSet(IEnumerable<ObjectId> ids, SelectionMethod method) { _items = ids.Select(id => new SelectedObject(id, method)).ToList(); }
        public static SelectionSet FromObjectIds(ObjectId[] ids) { return new SelectionSet(ids, SelectionMethod.NonGraphical); }
        public int Count => _items.Count;
        public SelectedObject this[int index] => _items[index];
        public ObjectId[] GetObjectIds() { return _items.Select(i => i.ObjectId).ToArray(); }
        public void CopyTo(SelectedObject[] array, int index) { _items.CopyTo(array, index); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        public bool IsSynchronized => false;
        public object SyncRoot => _items;
        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
        public override string ToString() { return "SelectionSet(" + Count + ")"; }
    }
}
