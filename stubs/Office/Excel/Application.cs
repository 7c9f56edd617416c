// Stand-in for Microsoft Excel's automation server (ProgID Excel.Application.16): the object model as callers reach it
// late-bound (IDispatch: Type.InvokeMember), with the members StadtCAD's Office part (008) invokes: Application, Workbooks,
// Workbook, Sheets, Worksheet, Range (cells, columns), Font, Borders. A workbook keeps its cells in memory; nothing is saved.
// The window: while the application is visible, a workbook that changed shows its sheets again the way a window repaints,
// when the message loop of the caller's thread runs next, or else when the process ends: it prints each sheet
// that has content to standard output, one line per row, the cells separated by tabs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Excel
{
    /// <summary>Excel.Application</summary>
    public class Application
    {
        public const string VersionIndependentProgId = "Excel.Application";
        public const string ProgIdName = "Excel.Application.16";
        public const string ClassId = "00024500-0000-0000-c000-000000000046";

        bool _visible;

        public Application() { Workbooks = new Workbooks(this); }

        public string Name => "Microsoft Excel";
        public string Version => "16.0";
        public Workbooks Workbooks { get; }
        public Workbook ActiveWorkbook => Workbooks.Count > 0 ? Workbooks.Last : null;
        public bool DisplayAlerts { get; set; } = true;
        public bool ScreenUpdating { get; set; } = true;

        /// <summary>Shows or hides the window; shown, it shows its workbooks.</summary>
        public bool Visible
        {
            get { return _visible; }
            set
            {
                bool show = value && !_visible;
                _visible = value;
                if (show) foreach (Workbook wb in Workbooks.All) wb.Changed();
            }
        }

        /// <summary>
        /// Quit only hides the window in this stub, and the Application, its workbooks and their
        /// cells stay usable, unlike Excel, which ends the application.
        /// </summary>
        public void Quit() { _visible = false; }
    }

    public class Workbooks
    {
        readonly List<Workbook> _books = new List<Workbook>();
        internal Workbooks(Application app) { Application = app; }
        internal IEnumerable<Workbook> All => _books;
        internal Workbook Last => _books[_books.Count - 1];

        public Application Application { get; }
        public int Count => _books.Count;
        public Workbook this[object index] => index is string ? _books.FirstOrDefault(b => b.Name == (string)index) : _books[Convert.ToInt32(index) - 1];

        /// <summary>A new workbook of one sheet (the template's kind does not matter here).</summary>
        public Workbook Add() { return Add(null); }
        /// <summary>
        /// The template argument is ignored in this stub, and every new workbook starts with a
        /// single empty sheet, unlike Excel, which bases the new workbook on a file given as the
        /// template.
        /// </summary>
        public Workbook Add(object template)
        {
            Workbook wb = new Workbook(Application, "Mappe" + (_books.Count + 1));
            _books.Add(wb);
            return wb;
        }
    }

    public class Workbook
    {
        readonly SheetDisplay _display;

        internal Workbook(Application app, string name)
        {
            _display = new SheetDisplay(() => Application.Visible, () =>
            {
                foreach (Worksheet ws in Worksheets.All.Where(w => w.HasContent))
                    Console.Out.Write(ws.Print("Microsoft Excel - " + Name));
            });
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            Worksheets.Add();
        }

        public Application Application { get; }
        public string Name { get; }
        public Sheets Worksheets { get; }
        public Sheets Sheets => Worksheets;
        public bool Saved { get; set; } = true;
        public void Close() { Close(false); }
        /// <summary>
        /// Closing does nothing in this stub, so the workbook stays in Workbooks and keeps counting
        /// toward Count and ActiveWorkbook, unlike Excel, which removes a closed workbook from the
        /// collection.
        /// </summary>
        public void Close(object saveChanges) { }

        // the window shows the workbook again once the caller's loop runs (or when the process ends)
        internal void Changed()
        {
            Saved = false;
            _display.Changed();
        }
    }

    public class Sheets
    {
        readonly List<Worksheet> _sheets = new List<Worksheet>();
        internal Sheets(Workbook wb) { Parent = wb; }
        internal IEnumerable<Worksheet> All => _sheets;

        public Workbook Parent { get; }
        public int Count => _sheets.Count;
        public Worksheet this[object index] => index is string ? _sheets.FirstOrDefault(s => s.Name == (string)index) : _sheets[Convert.ToInt32(index) - 1];

        public Worksheet Add()
        {
            int n = 1;
            while (_sheets.Any(s => s.Name == "Tabelle" + n)) n++;
            Worksheet ws = new Worksheet(Parent, "Tabelle" + n);
            _sheets.Insert(0, ws);
            return ws;
        }

        /// <summary>Deletes the sheets (Excel asks first; a workbook keeps at least one sheet).</summary>
        public void Delete()
        {
            if (_sheets.Count > 1) _sheets.RemoveRange(1, _sheets.Count - 1);
            Parent.Changed();
        }

        internal void Remove(Worksheet ws) { if (_sheets.Count > 1) _sheets.Remove(ws); }
    }

    /// <summary>A cell: its value and format</summary>
    internal class Cell
    {
        public object Value;
        public string NumberFormat = "General";
        public double Size = 11;
        public bool Bold, Italic;
        public string FontName = "Calibri";
    }

    public class Worksheet
    {
        internal readonly Dictionary<long, Cell> Cells_ = new Dictionary<long, Cell>();
        internal readonly Dictionary<int, double> Widths = new Dictionary<int, double>();
        string _name;

        internal Worksheet(Workbook wb, string name) { Parent = wb; _name = name; }

        public Workbook Parent { get; }
        public string Name { get { return _name; } set { _name = value ?? ""; Parent.Changed(); } }
        /// <summary>All cells of the sheet (row and column from 1)</summary>
        public Range Cells => new Range(this, 1, 1, 1048576, 16384);
        public Range Columns => new Range(this, 1, 1, 1048576, 16384, RangeKind.Columns);
        public void Delete() { Parent.Worksheets.Remove(this); Parent.Changed(); }
        public void Activate() { }

        /// <summary>Range("A1") or Range("A1", "E10")</summary>
        [IndexerName("Range")]
        public Range this[object cell1] => this[cell1, null];
        [IndexerName("Range")]
        public Range this[object cell1, object cell2]
        {
            get
            {
                Range a = Address(cell1), b = cell2 == null ? a : Address(cell2);
                return new Range(this, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column), Math.Max(a.LastRow, b.LastRow), Math.Max(a.LastColumn, b.LastColumn));
            }
        }

        Range Address(object cell)
        {
            Range r = cell as Range;
            if (r != null) return r;
            string s = Convert.ToString(cell, CultureInfo.InvariantCulture).Replace("$", "").ToUpperInvariant();
            int i = 0, col = 0, row = 0;
            while (i < s.Length && char.IsLetter(s[i])) col = col * 26 + (s[i++] - 'A' + 1);
            while (i < s.Length && char.IsDigit(s[i])) row = row * 10 + (s[i++] - '0');
            if (col == 0 || row == 0 || i < s.Length) throw new ArgumentException("Ungültiger Bezug: " + s);
            return new Range(this, row, col, row, col);
        }

        internal bool HasContent => Cells_.Values.Any(c => c.Value != null);

        internal Cell Cell(int row, int col, bool create)
        {
            long key = (long)row * 16385 + col;
            Cell c;
            if (!Cells_.TryGetValue(key, out c) && create) Cells_[key] = c = new Cell();
            return c;
        }

        internal static string Text(Cell c)
        {
            if (c == null || c.Value == null) return "";
            if (c.Value is bool) return (bool)c.Value ? "WAHR" : "FALSCH";
            // Only the number format "0" changes the text in this stub, and every other format
            // prints the plain de-DE number, unlike Excel, which applies the cell's format.
            if (c.Value is IFormattable)
            {
                if (c.NumberFormat == "0") return Math.Round(Convert.ToDouble(c.Value)).ToString("0", CultureInfo.GetCultureInfo("de-DE"));
                return ((IFormattable)c.Value).ToString(null, CultureInfo.GetCultureInfo("de-DE"));
            }
            return c.Value.ToString();
        }

        // the sheet as the window shows it: a line per row up to the last one with content, the cells separated by tabs
        internal string Print(string title)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(title + ": Tabelle \"" + Name + "\"");
            List<KeyValuePair<long, Cell>> used = Cells_.Where(kv => kv.Value.Value != null).ToList();
            int lastRow = used.Max(kv => (int)(kv.Key / 16385));
            for (int row = 1; row <= lastRow; row++)
            {
                List<string> cells = new List<string>();
                int lastCol = used.Where(kv => (int)(kv.Key / 16385) == row).Select(kv => (int)(kv.Key % 16385)).DefaultIfEmpty(0).Max();
                for (int col = 1; col <= lastCol; col++) cells.Add(Text(Cell(row, col, false)));
                sb.AppendLine(row.ToString(CultureInfo.InvariantCulture).PadLeft(4) + "\t" + string.Join("\t", cells));
            }
            return sb.ToString();
        }
    }

    internal enum RangeKind { Cells, Columns }

    public class Range
    {
        readonly Worksheet _sheet;
        readonly RangeKind _kind;

        internal Range(Worksheet sheet, int row, int col, int lastRow, int lastCol, RangeKind kind = RangeKind.Cells)
        {
            _sheet = sheet; Row = row; Column = col; LastRow = lastRow; LastColumn = lastCol; _kind = kind;
        }

        public Worksheet Worksheet => _sheet;
        public int Row { get; }
        public int Column { get; }
        internal int LastRow { get; }
        internal int LastColumn { get; }

        IEnumerable<Cell> All(bool create)
        {
            if (!create)
                return _sheet.Cells_.Where(kv => Inside((int)(kv.Key / 16385), (int)(kv.Key % 16385))).Select(kv => kv.Value).ToList();
            List<Cell> l = new List<Cell>();
            for (int r = Row; r <= LastRow; r++)
                for (int c = Column; c <= LastColumn; c++) l.Add(_sheet.Cell(r, c, true));
            return l;
        }
        bool Inside(int r, int c) { return r >= Row && r <= LastRow && c >= Column && c <= LastColumn; }
        Cell First => _sheet.Cell(Row, Column, false);
        void Changed() { _sheet.Parent.Changed(); }

        /// <summary>Cells(row, column), relative to the range's first cell</summary>
        public Range this[int row, int col] => new Range(_sheet, Row + row - 1, Column + col - 1, Row + row - 1, Column + col - 1);
        /// <summary>Item(i): the i-th column of a column range, else the i-th cell (row by row)</summary>
        public Range this[int index]
        {
            get
            {
                if (_kind == RangeKind.Columns)
                    return new Range(_sheet, Row, Column + index - 1, LastRow, Column + index - 1, RangeKind.Columns);
                int w = LastColumn - Column + 1, r = Row + (index - 1) / w, c = Column + (index - 1) % w;
                return new Range(_sheet, r, c, r, c);
            }
        }

        public int Count => _kind == RangeKind.Columns ? LastColumn - Column + 1 : (LastRow - Row + 1) * (LastColumn - Column + 1);
        public Range Columns => new Range(_sheet, Row, Column, LastRow, LastColumn, RangeKind.Columns);

        public object Value
        {
            // For a range of several cells this stub reads only the first cell, unlike Excel,
            // which returns a two-dimensional array of all the values.
            get { return First?.Value; }
            // An array assigned here is stored whole in every cell, unlike Excel, which spreads a
            // two-dimensional array across the cells of the range.
            set { foreach (Cell c in All(true)) c.Value = value; Changed(); }
        }
        public object Value2 { get { return Value; } set { Value = value; } }
        public string Text => Worksheet.Text(First);
        public object NumberFormat
        {
            get { return First?.NumberFormat ?? "General"; }
            set { foreach (Cell c in All(true)) c.NumberFormat = Convert.ToString(value, CultureInfo.InvariantCulture); Changed(); }
        }
        public Font Font => new Font(this);
        /// <summary>
        /// Each access returns a fresh Borders object that is tied to no range, so border settings
        /// are lost on the next access, unlike Excel, which applies them to the range.
        /// </summary>
        public Borders Borders => new Borders();
        internal IEnumerable<Cell> Cells(bool create) { return All(create); }
        internal void Touch() { Changed(); }

        public double ColumnWidth
        {
            get { double w; return _sheet.Widths.TryGetValue(Column, out w) ? w : 10.71; }
            set { for (int c = Column; c <= LastColumn; c++) _sheet.Widths[c] = value; Changed(); }
        }

        /// <summary>Fits the width of the range's columns to their cells' text</summary>
        public object AutoFit()
        {
            for (int c = Column; c <= LastColumn; c++)
            {
                int col = c;
                int len = _sheet.Cells_.Where(kv => (int)(kv.Key % 16385) == col && Inside((int)(kv.Key / 16385), col))
                                       .Select(kv => Worksheet.Text(kv.Value).Length).DefaultIfEmpty(0).Max();
                _sheet.Widths[col] = Math.Max(len, 1) + 0.71;
            }
            Changed();
            return true;
        }
        public object Autofit() { return AutoFit(); }

        /// <summary>
        /// Only values are cleared in this stub, and the cells keep their number format and font,
        /// unlike Excel, whose Clear also removes formatting.
        /// </summary>
        public void Clear() { foreach (Cell c in All(false)) c.Value = null; Changed(); }
        public void Select() { }
    }

    public class Font
    {
        readonly Range _range;
        internal Font(Range range) { _range = range; }
        Cell First => _range.Cells(false).FirstOrDefault();
        void Set(Action<Cell> a) { foreach (Cell c in _range.Cells(true)) a(c); _range.Touch(); }

        public object Size { get { return First?.Size ?? 11.0; } set { double v = Convert.ToDouble(value, CultureInfo.InvariantCulture); Set(c => c.Size = v); } }
        public object Bold { get { return First?.Bold ?? false; } set { bool v = Convert.ToBoolean(value, CultureInfo.InvariantCulture); Set(c => c.Bold = v); } }
        public object Italic { get { return First?.Italic ?? false; } set { bool v = Convert.ToBoolean(value, CultureInfo.InvariantCulture); Set(c => c.Italic = v); } }
        public object Name { get { return First?.FontName ?? "Calibri"; } set { string v = Convert.ToString(value, CultureInfo.InvariantCulture); Set(c => c.FontName = v); } }
    }

    /// <summary>The borders of a range (kept, not drawn)</summary>
    public class Borders
    {
        readonly Dictionary<int, Border> _items = new Dictionary<int, Border>();
        public Border this[int index] { get { Border b; if (!_items.TryGetValue(index, out b)) _items[index] = b = new Border(); return b; } }
    }

    public class Border
    {
        public object LineStyle { get; set; } = -4142;
        public object Weight { get; set; } = 2;
        public object ColorIndex { get; set; } = -4105;
    }
}
