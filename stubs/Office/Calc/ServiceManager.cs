// Stand-in for OpenOffice/LibreOffice Calc's automation (UNO's OLE bridge, ProgID com.sun.star.ServiceManager): the objects as
// callers reach them late-bound (IDispatch: Type.InvokeMember), with the members StadtCAD's Office part (008) invokes: the
// service manager (structs, the desktop), the desktop loading a new spreadsheet document, its sheets, cells, cell ranges,
// columns, controller, frame and container window, and its number formats. Rows and columns count from 0. A document keeps
// its cells in memory; it reads and saves no files.
// The window: a document loaded without Hidden (or made visible) shows its sheets again after a change the way a window
// repaints, when the message loop of the caller's thread runs next, or else when the process ends: it prints each
// sheet that has content to standard output, one line per row (numbered from 1 as Calc shows them), the cells separated by tabs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Calc
{
    /// <summary>com.sun.star.ServiceManager</summary>
    public class ServiceManager
    {
        public const string ProgIdName = "com.sun.star.ServiceManager";
        public const string ClassId = "82154420-0fbf-11d4-8313-005004526ab4";

        /// <summary>A UNO struct by its type name</summary>
        public object Bridge_GetStruct(string typeName)
        {
            // Only these two struct types are made in this stub and any other name throws, whereas
            // the UNO bridge gives a struct of any known UNO type.
            switch (typeName)
            {
                case "com.sun.star.beans.PropertyValue": return new PropertyValue();
                case "com.sun.star.table.BorderLine": return new BorderLine();
                default: throw new ArgumentException("Unbekannter Typ: " + typeName);
            }
        }

        /// <summary>A service by its name: the desktop</summary>
        public object createInstance(string serviceName)
        {
            // Only the desktop service is known in this stub and other names throw, whereas the
            // real service manager creates any registered service.
            if (serviceName == "com.sun.star.frame.Desktop") return Desktop.Current;
            throw new ArgumentException("Unbekannter Dienst: " + serviceName);
        }
    }

    public class PropertyValue
    {
        public string Name { get; set; } = "";
        public object Value { get; set; }
        public int Handle { get; set; }
        public int State { get; set; }
    }

    public class BorderLine
    {
        public int Color { get; set; }
        public short InnerLineWidth { get; set; }
        public short OuterLineWidth { get; set; }
        public short LineDistance { get; set; }
    }

    /// <summary>com.sun.star.frame.Desktop: the office's documents</summary>
    public class Desktop
    {
        internal static readonly Desktop Current = new Desktop();
        readonly List<SpreadsheetDocument> _docs = new List<SpreadsheetDocument>();

        /// <summary>Loads a document: "private:factory/scalc" makes a new spreadsheet; files are not read here (null)</summary>
        public object LoadComponentFromURL(string url, string targetFrameName, int searchFlags, object[] arguments)
        {
            // Any URL other than the new-spreadsheet factory gives null in this stub, whereas Calc
            // loads the file or document the URL names.
            if (url != "private:factory/scalc") return null;
            bool hidden = false;
            foreach (PropertyValue p in (arguments ?? new object[0]).OfType<PropertyValue>())
                if (p.Name == "Hidden") hidden = Convert.ToBoolean(p.Value, CultureInfo.InvariantCulture);
            SpreadsheetDocument doc = new SpreadsheetDocument("Unbenannt " + (_docs.Count + 1), !hidden);
            _docs.Add(doc);
            return doc;
        }

        public object CurrentComponent => _docs.LastOrDefault();
        /// <summary>
        /// Terminate does nothing in this stub, unlike the real desktop, which ends the office
        /// process.
        /// </summary>
        public void Terminate() { }
    }

    public class SpreadsheetDocument
    {
        bool _visible;
        readonly SheetDisplay _display;

        internal SpreadsheetDocument(string title, bool visible)
        {
            _display = new SheetDisplay(() => _visible, () =>
            {
                foreach (Spreadsheet sheet in Sheets.All.Where(s => s.HasContent))
                    Console.Out.Write(sheet.Print(Title + " - LibreOffice Calc"));
            });
            Title = title;
            _visible = visible;
            Sheets = new Spreadsheets(this);
            Sheets.InsertByIndex(0, new Spreadsheet(this) { Name = "Tabelle1" });
            CurrentController = new Controller(this);
        }

        public string Title { get; }
        public Spreadsheets Sheets { get; }
        public Controller CurrentController { get; }
        public NumberFormats NumberFormats { get; } = new NumberFormats();
        public bool IsModified { get; set; }

        public object CreateInstance(string serviceName)
        {
            if (serviceName == "com.sun.star.sheet.Spreadsheet") return new Spreadsheet(this);
            throw new ArgumentException("Unbekannter Dienst: " + serviceName);
        }

        /// <summary>
        /// Close and Dispose only mark the document hidden in this stub, whereas Calc closes the
        /// document and its window.
        /// </summary>
        public void Close(bool deliverOwnership) { _visible = false; }
        public void Dispose() { _visible = false; }

        internal bool Visible
        {
            get { return _visible; }
            set { bool show = value && !_visible; _visible = value; if (show) Changed(); }
        }

        // the window shows the document again once the caller's loop runs (or when the process ends)
        internal void Changed()
        {
            IsModified = true;
            _display.Changed();
        }
    }

    /// <summary>The sheets of a document (by name or index from 0)</summary>
    public class Spreadsheets
    {
        readonly SpreadsheetDocument _doc;
        readonly List<Spreadsheet> _sheets = new List<Spreadsheet>();
        internal Spreadsheets(SpreadsheetDocument doc) { _doc = doc; }
        internal IEnumerable<Spreadsheet> All => _sheets;

        public int Count => _sheets.Count;
        public bool HasByName(string name) { return _sheets.Any(s => s.Name == name); }
        public object GetByName(string name)
        {
            Spreadsheet s = _sheets.FirstOrDefault(x => x.Name == name);
            if (s == null) throw new ArgumentException("Keine Tabelle " + name);
            return s;
        }
        public object GetByIndex(int index) { return _sheets[index]; }
        public void InsertByName(string name, object sheet)
        {
            if (HasByName(name)) throw new ArgumentException("Tabelle " + name + " gibt es schon");
            Spreadsheet s = (Spreadsheet)sheet;
            s.SetName(name);
            _sheets.Add(s);
            _doc.Changed();
        }
        public void InsertByIndex(int index, object sheet)
        {
            Spreadsheet s = (Spreadsheet)sheet;
            if (string.IsNullOrEmpty(s.Name))
            {
                int n = 1;
                while (HasByName("Tabelle" + n)) n++;
                s.SetName("Tabelle" + n);
            }
            _sheets.Insert(Math.Min(Math.Max(index, 0), _sheets.Count), s);
            _doc.Changed();
        }
        public void RemoveByName(string name)
        {
            _sheets.Remove((Spreadsheet)GetByName(name));
            _doc.Changed();
        }
        public void RemoveByIndex(int index)
        {
            _sheets.RemoveAt(index);
            _doc.Changed();
        }
        public string[] ElementNames => _sheets.Select(s => s.Name).ToArray();
    }

    /// <summary>A cell: its content and properties</summary>
    internal class CellData
    {
        public string String = "";
        public double? Value;
        public int NumberFormat;
        public readonly Dictionary<string, object> Properties = new Dictionary<string, object>();
        public bool HasContent => Value.HasValue || String.Length > 0;
        public string Text => Value.HasValue ? (NumberFormat == 3 || NumberFormat == 1 ? Math.Round(Value.Value).ToString("0", CultureInfo.GetCultureInfo("de-DE"))
                                                : Value.Value.ToString(NumberFormat == 4 ? "#,##0.00" : "G", CultureInfo.GetCultureInfo("de-DE"))) : String;
    }

    public class Spreadsheet
    {
        internal readonly Dictionary<long, CellData> Data = new Dictionary<long, CellData>();
        internal readonly Dictionary<int, TableColumn> Cols = new Dictionary<int, TableColumn>();
        string _name;

        internal Spreadsheet(SpreadsheetDocument doc) { Document = doc; }
        internal SpreadsheetDocument Document { get; }

        public string Name { get { return _name; } set { SetName(value); Document.Changed(); } }
        internal void SetName(string name) { _name = name ?? ""; }

        public Cell GetCellByPosition(int column, int row) { return new Cell(this, column, row); }
        public CellRange GetCellRangeByPosition(int left, int top, int right, int bottom) { return new CellRange(this, left, top, right, bottom); }
        public TableColumns Columns => new TableColumns(this, 0, 1023);

        internal CellData At(int col, int row, bool create)
        {
            long key = (long)row * 1024 + col;
            CellData c;
            if (!Data.TryGetValue(key, out c) && create) Data[key] = c = new CellData();
            return c;
        }
        internal TableColumn Column(int col)
        {
            TableColumn c;
            if (!Cols.TryGetValue(col, out c)) Cols[col] = c = new TableColumn(this, col);
            return c;
        }

        internal bool HasContent => Data.Values.Any(c => c.HasContent);

        // the sheet as the window shows it: a line per row up to the last one with content, the cells separated by tabs
        internal string Print(string title)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(title + ": Tabelle \"" + Name + "\"");
            List<long> used = Data.Where(kv => kv.Value.HasContent).Select(kv => kv.Key).ToList();
            int lastRow = (int)(used.Max() / 1024);
            for (int row = 0; row <= lastRow; row++)
            {
                int r = row;
                int lastCol = used.Where(k => (int)(k / 1024) == r).Select(k => (int)(k % 1024)).DefaultIfEmpty(-1).Max();
                List<string> cells = new List<string>();
                for (int col = 0; col <= lastCol; col++) cells.Add(At(col, row, false)?.Text ?? "");
                sb.AppendLine((row + 1).ToString(CultureInfo.InvariantCulture).PadLeft(4) + "\t" + string.Join("\t", cells));
            }
            return sb.ToString();
        }
    }

    public class Cell
    {
        readonly Spreadsheet _sheet;
        readonly int _col, _row;
        internal Cell(Spreadsheet sheet, int col, int row) { _sheet = sheet; _col = col; _row = row; }
        CellData Data => _sheet.At(_col, _row, true);
        void Changed() { _sheet.Document.Changed(); }

        public string String
        {
            get { return _sheet.At(_col, _row, false)?.Text ?? ""; }
            set { CellData d = Data; d.String = value ?? ""; d.Value = null; Changed(); }
        }
        public double Value
        {
            get { return _sheet.At(_col, _row, false)?.Value ?? 0; }
            set { CellData d = Data; d.Value = value; d.String = ""; Changed(); }
        }
        public int NumberFormat { get { return _sheet.At(_col, _row, false)?.NumberFormat ?? 0; } set { Data.NumberFormat = value; Changed(); } }
        /// <summary>
        /// Formula keeps and returns the text as a plain string in this stub, whereas Calc parses a
        /// text starting with "=" as a formula and shows its result.
        /// </summary>
        public string Formula { get { return String; } set { String = value; } }

        public void SetPropertyValue(string name, object value) { Data.Properties[name] = value; Changed(); }
        public object GetPropertyValue(string name) { object v; return Data.Properties.TryGetValue(name, out v) ? v : null; }

        public BorderLine LeftBorder { get { return Border("LeftBorder"); } set { SetPropertyValue("LeftBorder", value); } }
        public BorderLine RightBorder { get { return Border("RightBorder"); } set { SetPropertyValue("RightBorder", value); } }
        public BorderLine TopBorder { get { return Border("TopBorder"); } set { SetPropertyValue("TopBorder", value); } }
        public BorderLine BottomBorder { get { return Border("BottomBorder"); } set { SetPropertyValue("BottomBorder", value); } }
        BorderLine Border(string name) { BorderLine b = GetPropertyValue(name) as BorderLine; return b == null ? new BorderLine() : new BorderLine { Color = b.Color, InnerLineWidth = b.InnerLineWidth, OuterLineWidth = b.OuterLineWidth, LineDistance = b.LineDistance }; }
    }

    public class CellRange
    {
        readonly Spreadsheet _sheet;
        readonly int _left, _top, _right, _bottom;
        internal CellRange(Spreadsheet sheet, int left, int top, int right, int bottom) { _sheet = sheet; _left = left; _top = top; _right = right; _bottom = bottom; }

        public TableColumns Columns => new TableColumns(_sheet, _left, _right, _top, _bottom);
        /// <summary>
        /// There is no bounds check in this stub, so a position outside the range reaches cells
        /// beyond it, whereas Calc throws an IndexOutOfBoundsException.
        /// </summary>
        public Cell GetCellByPosition(int column, int row) { return new Cell(_sheet, _left + column, _top + row); }
    }

    /// <summary>The columns of a sheet or range (index from 0 within them)</summary>
    public class TableColumns
    {
        readonly Spreadsheet _sheet;
        readonly int _first, _last, _top, _bottom;
        internal TableColumns(Spreadsheet sheet, int first, int last, int top = 0, int bottom = int.MaxValue)
        {
            _sheet = sheet; _first = first; _last = last; _top = top; _bottom = bottom;
        }

        public int Count => _last - _first + 1;
        public object GetByIndex(int index) { return _sheet.Column(_first + index); }

        /// <summary>Set: fits each column's width to its cells' text</summary>
        public bool OptimalWidth
        {
            get { return Enumerable.Range(_first, Count).All(c => _sheet.Column(c).OptimalWidth); }
            set { if (value) for (int c = _first; c <= _last; c++) _sheet.Column(c).OptimalWidth = true; }
        }
    }

    public class TableColumn
    {
        readonly Spreadsheet _sheet;
        readonly int _col;
        int _width = 2258;       // 1/100 mm
        bool _visible = true;
        internal TableColumn(Spreadsheet sheet, int col) { _sheet = sheet; _col = col; }

        /// <summary>
        /// The name wraps after Z in this stub, so index 26 gives "A", unlike Calc, where index 26
        /// is "AA".
        /// </summary>
        public string Name => ((char)('A' + _col % 26)).ToString();
        public int Width { get { return _width; } set { _width = value; _sheet.Document.Changed(); } }
        public bool Visible { get { return _visible; } set { _visible = value; _sheet.Document.Changed(); } }
        /// <summary>Set: the width fits the column's text (about 2 mm a character)</summary>
        public bool OptimalWidth
        {
            // The getter always gives true in this stub, whereas in Calc it tells whether the
            // column's width is set to fit its content.
            get { return true; }
            set
            {
                if (!value) return;
                int len = _sheet.Data.Where(kv => (int)(kv.Key % 1024) == _col).Select(kv => kv.Value.Text.Length).DefaultIfEmpty(0).Max();
                _width = Math.Max(len, 1) * 200 + 100;
                _sheet.Document.Changed();
            }
        }
    }

    public class Controller
    {
        readonly SpreadsheetDocument _doc;
        internal Controller(SpreadsheetDocument doc) { _doc = doc; Frame = new Frame(doc); }
        internal Frame Frame { get; }

        public SpreadsheetDocument Model => _doc;
        public object ActiveSheet { get; private set; }
        public void SetActiveSheet(object sheet) { ActiveSheet = sheet; }
        /// <summary>
        /// SplitAtPosition does nothing in this stub, unlike Calc, which splits the view at that
        /// cell.
        /// </summary>
        public void SplitAtPosition(int column, int row) { }
        public Frame GetFrame() { return Frame; }
    }

    public class Frame
    {
        internal Frame(SpreadsheetDocument doc) { ContainerWindow = new ContainerWindow(doc); }
        internal ContainerWindow ContainerWindow { get; }
        public ContainerWindow GetContainerWindow() { return ContainerWindow; }
    }

    /// <summary>The document's window: made visible, it shows the document</summary>
    public class ContainerWindow
    {
        readonly SpreadsheetDocument _doc;
        internal ContainerWindow(SpreadsheetDocument doc) { _doc = doc; }
        public void SetVisible(object visible) { _doc.Visible = Convert.ToBoolean(visible, CultureInfo.InvariantCulture); }
        public bool IsVisible => _doc.Visible;
    }

    public class NumberFormats
    {
        readonly List<string> _added = new List<string>();
        /// <summary>
        /// GetByKey ignores the key in this stub and gives a fresh format with a fixed German
        /// locale, whereas Calc gives the format stored under that key.
        /// </summary>
        public NumberFormat GetByKey(int key) { return new NumberFormat(); }
        /// <summary>Adds a format code; its key follows the built-in ones</summary>
        public int AddNew(string formatCode, object locale)
        {
            int i = _added.IndexOf(formatCode);
            if (i < 0) { _added.Add(formatCode); i = _added.Count - 1; }
            return 100 + i;
        }
    }

    public class NumberFormat
    {
        public Locale Locale { get; } = new Locale();
    }

    public class Locale
    {
        public string Language { get; set; } = "de";
        public string Country { get; set; } = "DE";
        public string Variant { get; set; } = "";
    }
}
