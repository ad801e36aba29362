// Stand-in for Excel (the host): the Microsoft.Office.Interop.Excel members that the add-in calls,
// over a small workbook model. Formulas =DALNORIA(...) and =WONDATE(...) are evaluated by calling
// the add-in through COMAddIns, as the add-in's .xla did in Excel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlCalculation { xlCalculationAutomatic = -4105, xlCalculationManual = -4135, xlCalculationSemiautomatic = 2 }
    public enum XlLinkType { xlLinkTypeExcelLinks = 1, xlLinkTypeOLELinks = 2 }

    public delegate void AppEvents_WorkbookBeforeCloseEventHandler(Workbook Wb, ref bool Cancel);
    public delegate void AppEvents_WorkbookActivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookDeactivateEventHandler(Workbook Wb);
    public delegate void AppEvents_WorkbookOpenEventHandler(Workbook Wb);
    public delegate void AppEvents_NewWorkbookEventHandler(Workbook Wb);
    public delegate void WorkbookEvents_NewSheetEventHandler(object Sh);
    public delegate void DocEvents_ChangeEventHandler(Range Target);

    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks(this);
            COMAddIns = new COMAddIns();
            AddIns = new AddIns();
            CommandBars = new CommandBars();
            CommandBar menu = CommandBars.Add("Worksheet Menu Bar");
            foreach (string c in new[] { "&File", "&Edit", "&View", "&Insert", "F&ormat", "&Tools", "&Data", "&Window", "&Help" })
                menu.Controls.Add(MsoControlType.msoControlPopup).Caption = c;
            CommandBar standard = CommandBars.Add("Standard");
            foreach (string c in new[] { "New", "Open", "Save" })
                ((CommandBarButton)standard.Controls.Add(MsoControlType.msoControlButton)).Caption = c;
        }

        public string Caption { get; set; } = "Microsoft Excel";
        /// <summary>
        /// Always "9.0" in this stub, whereas Excel returns the version of the running application.
        /// </summary>
        public string Version { get { return "9.0"; } }
        public Workbooks Workbooks { get; private set; }
        public COMAddIns COMAddIns { get; private set; }
        public AddIns AddIns { get; private set; }
        public CommandBars CommandBars { get; private set; }
        public bool AskToUpdateLinks { get; set; } = true;
        public bool DisplayAlerts { get; set; } = true;
        public XlCalculation Calculation { get; set; } = XlCalculation.xlCalculationAutomatic;

        public Workbook ActiveWorkbook { get; internal set; }
        public object ActiveSheet { get { return ActiveWorkbook == null ? null : ActiveWorkbook.ActiveSheet; } }
        public Range ActiveCell { get { Worksheet ws = ActiveSheet as Worksheet; return ws == null ? null : ws.ActiveCell; } }
        public object Selection { get { Worksheet ws = ActiveSheet as Worksheet; return ws == null ? null : ws.Selection; } }

        public event AppEvents_WorkbookBeforeCloseEventHandler WorkbookBeforeClose;
        public event AppEvents_WorkbookActivateEventHandler WorkbookActivate;
        public event AppEvents_WorkbookDeactivateEventHandler WorkbookDeactivate;
        public event AppEvents_WorkbookOpenEventHandler WorkbookOpen;
        public event AppEvents_NewWorkbookEventHandler NewWorkbook;
        /// <summary>Raised when cells, sheets or workbooks change, so the window can redraw.</summary>
        public event EventHandler ContentChanged;

        internal void Activate(Workbook wb)
        {
            if (ActiveWorkbook == wb) return;
            if (ActiveWorkbook != null && WorkbookDeactivate != null) WorkbookDeactivate(ActiveWorkbook);
            ActiveWorkbook = wb;
            if (wb != null && WorkbookActivate != null) WorkbookActivate(wb);
            OnContentChanged();
        }

        internal void Opened(Workbook wb, bool fromFile)
        {
            if (fromFile) { if (WorkbookOpen != null) WorkbookOpen(wb); }
            else if (NewWorkbook != null) NewWorkbook(wb);
            Activate(wb);
        }

        /// <summary>Closes a workbook as Excel does: BeforeClose may cancel, then Deactivate.</summary>
        public bool Close(Workbook wb)
        {
            // Excel's Application has no Close method; there a workbook closes through its own
            // Close, which this stub's Workbook does not offer.
            bool cancel = false;
            if (WorkbookBeforeClose != null) WorkbookBeforeClose(wb, ref cancel);
            if (cancel) return false;
            if (ActiveWorkbook == wb)
            {
                if (WorkbookDeactivate != null) WorkbookDeactivate(wb);
                ActiveWorkbook = null;
            }
            Workbooks.Remove(wb);
            if (ActiveWorkbook == null && Workbooks.Count > 0) Activate(Workbooks[Workbooks.Count]);
            OnContentChanged();
            return true;
        }

        internal void OnContentChanged() { if (ContentChanged != null) ContentChanged(this, EventArgs.Empty); }

        /// <summary>Recalculates every formula of every open workbook.</summary>
        public void Calculate()
        {
            foreach (Workbook wb in Workbooks)
                foreach (Worksheet ws in wb.Worksheets)
                    ws.Calculate();
        }
    }

    public class Workbooks : IEnumerable
    {
        readonly Application app;
        readonly List<Workbook> list = new List<Workbook>();
        internal Workbooks(Application app) { this.app = app; }

        public int Count { get { return list.Count; } }
        /// <summary>
        /// Takes only a 1-based position, where Excel's Workbooks also accepts a workbook name.
        /// </summary>
        public Workbook this[int index] { get { return list[index - 1]; } }

        /// <summary>A new workbook, from the template file when one is given (it must exist).</summary>
        public Workbook Add(object Template = null)
        {
            string name = "Book" + (++made);
            string path = Template as string;
            // The template is only checked for existence and never read, so the new workbook is
            // empty, whereas Excel bases it on the template's contents.
            if (path != null)
            {
                string file = path.Replace('\\', Path.DirectorySeparatorChar);
                if (!File.Exists(file))
                    throw new FileNotFoundException("'" + path + "' could not be found.");
                name = Path.GetFileNameWithoutExtension(file) + made;
            }
            Workbook wb = new Workbook(app, name);
            list.Add(wb);
            app.Opened(wb, false);
            return wb;
        }

        internal void Remove(Workbook wb) { list.Remove(wb); }
        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
        int made;
    }

    public class Workbook
    {
        internal Workbook(Application app, string name)
        {
            Application = app;
            Name = name;
            Worksheets = new Sheets(this);
            for (int i = 0; i < 3; i++) Worksheets.AddSheet();
            ActiveSheet = Worksheets[1];
        }

        public Application Application { get; private set; }
        public string Name { get; private set; }
        public Sheets Worksheets { get; private set; }
        public Sheets Sheets { get { return Worksheets; } }
        public object ActiveSheet { get; internal set; }
        public event WorkbookEvents_NewSheetEventHandler NewSheet;

        /// <summary>A new sheet at the end, raising NewSheet as Excel does.</summary>
        public Worksheet AddSheet()
        {
            // Excel's Workbook has no AddSheet; its Sheets.Add puts the new sheet before the
            // active one by default, while this appends it at the end.
            Worksheet ws = Worksheets.AddSheet();
            if (NewSheet != null) NewSheet(ws);
            ActiveSheet = ws;
            Application.OnContentChanged();
            return ws;
        }

        /// <summary>
        /// The workbook's links to other files, a 1-based array as in Excel's: none in the
        /// stand-in, as for a new book.
        /// </summary>
        public object LinkSources(object Type)
        {
            // Type is ignored and nothing in the stub fills links, so this always returns null.
            if (links.Count == 0) return null;
            Array sources = Array.CreateInstance(typeof(object), new[] { links.Count }, new[] { 1 });
            for (int i = 0; i < links.Count; i++) sources.SetValue(links[i], i + 1);
            return sources;
        }

        public void ChangeLink(string Name, string NewName, XlLinkType Type)
        {
            int i = links.IndexOf(Name);
            if (i >= 0) links[i] = NewName;
        }

        readonly List<string> links = new List<string>();
    }

    public class Sheets : IEnumerable
    {
        readonly Workbook book;
        readonly List<Worksheet> list = new List<Worksheet>();
        internal Sheets(Workbook book) { this.book = book; }

        public int Count { get { return list.Count; } }
        [System.Runtime.CompilerServices.IndexerName("_Default")]
        public object this[object index] { get { return get_Item(index); } }

        public object get_Item(object index)
        {
            if (index is int) return list[(int)index - 1];
            // Names match case-sensitively here, whereas Excel finds a sheet by name regardless of
            // case.
            Worksheet ws = list.Find(x => x.Name == index.ToString());
            if (ws == null) throw new ArgumentException("No sheet " + index);
            return ws;
        }

        internal Worksheet AddSheet()
        {
            Worksheet ws = new Worksheet(book, "Sheet" + (list.Count + 1));
            list.Add(ws);
            return ws;
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class Cell
    {
        public object Value;
        public string Formula;
        /// <summary>A date, held as its serial number as in Excel, and shown as a date.</summary>
        public bool IsDate;

        internal void Calculate(Worksheet ws)
        {
            object v = Formulas.Evaluate(ws, Formula);
            IsDate = v is DateTime;
            Value = IsDate ? ((DateTime)v).ToOADate() : v;
        }
    }

    public class Worksheet
    {
        internal readonly Dictionary<long, Cell> cells = new Dictionary<long, Cell>();

        internal Worksheet(Workbook book, string name)
        {
            Parent = book;
            Name = name;
            Range = new RangeIndexer(this);
            Selection = new Range(this, 1, 1, 1, 1);
        }

        public Workbook Parent { get; private set; }
        public string Name { get; set; }
        public bool EnableCalculation
        {
            get { return enableCalculation; }
            // Turning calculation on recalculates the sheet, as Excel does.
            set { bool was = enableCalculation; enableCalculation = value; if (value && !was) Calculate(); }
        }
        public bool ProtectContents { get; private set; }
        public RangeIndexer Range { get; private set; }
        public Range Selection { get; internal set; }
        public Range ActiveCell { get { return new Range(this, Selection.Row, Selection.Column, Selection.Row, Selection.Column); } }
        public event DocEvents_ChangeEventHandler Change;

        public Range get_Range(object Cell1, object Cell2) { return Range[Cell1, Cell2]; }

        public Range Cells(int row, int column) { return new Range(this, row, column, row, column); }

        /// <summary>
        /// Only Password is used and ProtectContents always becomes true; no cell write in the stub
        /// checks it, whereas Excel refuses to change locked cells of a protected sheet.
        /// </summary>
        public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly)
        {
            ProtectContents = true;
            password = Password as string;
        }

        public void Unprotect(object Password)
        {
            if (ProtectContents && password != null && !password.Equals(Password))
                throw new UnauthorizedAccessException("The password you supplied is not correct.");
            ProtectContents = false;
        }

        internal static long Key(int row, int col) { return ((long)row << 20) | (uint)col; }

        internal Cell GetCell(int row, int col, bool create)
        {
            Cell c;
            if (!cells.TryGetValue(Key(row, col), out c) && create)
                cells[Key(row, col)] = c = new Cell();
            return c;
        }

        /// <summary>Puts what a user types: a formula when it starts with '=', else a number or text.</summary>
        public void SetCell(int row, int col, object input)
        {
            Cell c = GetCell(row, col, true);
            string s = input as string;
            if (s != null && s.StartsWith("="))
            {
                c.Formula = s;
                c.Value = null;
                if (enableCalculation) c.Calculate(this);
            }
            else
            {
                c.Formula = null;
                c.IsDate = false;
                double d;
                // Text that Excel would read as a date, such as "1/2/2000", stays text here, and
                // numbers are parsed in the invariant culture rather than the user's.
                if (s != null && s.Length > 0 && double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d))
                    c.Value = d;
                else
                    c.Value = (s != null && s.Length == 0) ? null : input;
            }
        }

        /// <summary>Raises Change for a range, as Excel does after a user or paste edits cells.</summary>
        public void OnChange(Range target)
        {
            if (Change != null) Change(target);
            Parent.Application.OnContentChanged();
        }

        /// <summary>Recalculates every formula of the sheet.</summary>
        public void Calculate()
        {
            foreach (long key in new List<long>(cells.Keys))
            {
                Cell c = cells[key];
                if (c.Formula != null) c.Calculate(this);
            }
            Parent.Application.OnContentChanged();
        }

        /// <summary>
        /// Pastes the clipboard at the selection: an HTML table (rows of &lt;tr&gt;, cells of
        /// &lt;td&gt;) cell by cell, formulas as formulas, or plain text split by tabs and lines;
        /// every cell of the pasted rectangle is replaced.
        /// </summary>
        public void Paste()
        {
            // Only the clipboard's Text format is read; Excel's Paste uses richer formats such as
            // HTML when a copy provides them.
            System.Windows.Forms.IDataObject data = System.Windows.Forms.Clipboard.GetDataObject();
            string text = data == null ? null : data.GetData(System.Windows.Forms.DataFormats.Text) as string;
            if (text == null) return;
            List<List<string>> rows = Html.Rows(text);
            int r0 = Selection.Row, c0 = Selection.Column, maxCol = 0;
            foreach (List<string> cells in rows)
                maxCol = Math.Max(maxCol, cells.Count);
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < maxCol; c++)
                    SetCell(r0 + r, c0 + c, c < rows[r].Count ? rows[r][c] ?? "" : "");
            if (rows.Count > 0 && maxCol > 0)
            {
                Range pasted = new Range(this, r0, c0, r0 + rows.Count - 1, c0 + maxCol - 1);
                Selection = pasted;
                OnChange(pasted);
            }
        }

        bool enableCalculation = true;
        string password;
    }

    /// <summary>ws.Range[cell1, cell2] as the interop's indexed property.</summary>
    public class RangeIndexer
    {
        readonly Worksheet ws;
        internal RangeIndexer(Worksheet ws) { this.ws = ws; }

        /// <summary>
        /// Both cells must be address strings; a Range object turns into its type name under
        /// ToString and fails to parse, whereas Excel accepts Range objects and names.
        /// </summary>
        public Range this[object Cell1, object Cell2 = null]
        {
            get
            {
                Range a = Address.Parse(ws, Cell1.ToString());
                if (Cell2 == null || Cell2 == Type.Missing || Cell2 is System.Reflection.Missing) return a;
                Range b = Address.Parse(ws, Cell2.ToString());
                return new Range(ws, Math.Min(a.Row, b.Row), Math.Min(a.Column, b.Column),
                    Math.Max(a.Row2, b.Row2), Math.Max(a.Column2, b.Column2));
            }
        }
    }

    public class Range
    {
        readonly Worksheet ws;
        internal readonly int Row2, Column2;
        readonly List<Range> areas;

        public Range(Worksheet ws, int row, int column, int row2, int column2, List<Range> areas = null)
        {
            this.ws = ws;
            Row = row; Column = column; Row2 = row2; Column2 = column2;
            this.areas = areas;
        }

        public Worksheet Worksheet { get { return ws; } }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public Areas Areas { get { return new Areas(areas ?? new List<Range> { this }); } }
        public ColumnsRange Columns { get { return new ColumnsRange(); } }
        /// <summary>
        /// Relative, as "A1:B2", whereas Excel's Address gives absolute references such as
        /// "$A$1:$B$2" by default.
        /// </summary>
        public string Address { get { return Interop.Excel.Address.Of(Row, Column) + (Row2 != Row || Column2 != Column ? ":" + Interop.Excel.Address.Of(Row2, Column2) : ""); } }

        /// <summary>A cell's value, or a 1-based two-dimensional array for several cells.</summary>
        public object Value2
        {
            get
            {
                if (Row == Row2 && Column == Column2) return Value(Row, Column);
                object[,] arr = (object[,])Array.CreateInstance(typeof(object), new[] { Row2 - Row + 1, Column2 - Column + 1 }, new[] { 1, 1 });
                for (int r = Row; r <= Row2; r++)
                    for (int c = Column; c <= Column2; c++)
                        arr[r - Row + 1, c - Column + 1] = Value(r, c);
                return arr;
            }
            set
            {
                // Every cell of the range gets the same value; an array is stored whole in each
                // cell rather than spread over the cells as Excel does.
                for (int r = Row; r <= Row2; r++)
                    for (int c = Column; c <= Column2; c++)
                        ws.SetCell(r, c, value);
                ws.OnChange(this);
            }
        }

        public string Formula
        {
            // Reads only the top-left cell, whereas Excel returns an array of formulas for a range
            // of several cells.
            get { Cell c = ws.GetCell(Row, Column, false); return c == null ? "" : (c.Formula ?? Convert.ToString(c.Value, CultureInfo.InvariantCulture)); }
            set { Value2 = value; }
        }

        object Value(int r, int c) { Cell cell = ws.GetCell(r, c, false); return cell == null ? null : cell.Value; }

        public object Select()
        {
            ws.Selection = this;
            ws.Parent.Application.OnContentChanged();
            return true;
        }

        /// <summary>Recalculates the formulas of this range.</summary>
        public object Calculate()
        {
            for (int r = Row; r <= Row2; r++)
                for (int c = Column; c <= Column2; c++)
                {
                    Cell cell = ws.GetCell(r, c, false);
                    if (cell != null && cell.Formula != null) cell.Calculate(ws);
                }
            ws.Parent.Application.OnContentChanged();
            return true;
        }
    }

    public class Areas
    {
        readonly List<Range> list;
        internal Areas(List<Range> list) { this.list = list; }
        public int Count { get { return list.Count; } }
        public Range this[int index] { get { return list[index - 1]; } }
    }

    /// <summary>Columns of a range; the window sizes its columns to their contents itself.</summary>
    public class ColumnsRange
    {
        /// <summary>
        /// Does nothing and returns true, whereas Excel widens each column to fit its contents.
        /// </summary>
        public object AutoFit() { return true; }
    }

    public class AddIn
    {
        public AddIn(string fullName) { FullName = fullName; Name = Path.GetFileName(fullName.Replace('\\', '/')); }
        public string Name { get; private set; }
        public string FullName { get; private set; }
        public string Title { get { return Path.GetFileNameWithoutExtension(Name); } }
        public bool Installed { get; set; }
    }

    public class AddIns : IEnumerable
    {
        readonly List<AddIn> list = new List<AddIn>();

        /// <summary>By title; throws when there is none, as Excel does.</summary>
        public AddIn this[object index]
        {
            get
            {
                AddIn a = list.Find(x => x.Title == index.ToString() || x.Name == index.ToString());
                if (a == null) throw new ArgumentException("No add-in " + index);
                return a;
            }
        }

        public AddIn Add(string Filename, object CopyFile = null)
        {
            if (!File.Exists(Filename.Replace('\\', Path.DirectorySeparatorChar)))
                throw new FileNotFoundException("Add-in file not found: " + Filename);
            AddIn a = new AddIn(Filename);
            list.Add(a);
            return a;
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    public class COMAddIn
    {
        public COMAddIn(string progId) { ProgId = progId; }
        public string ProgId { get; private set; }
        public bool Connect { get; set; }
        /// <summary>What the add-in exposes to workbook code.</summary>
        public object Object { get; set; }
    }

    public class COMAddIns : IEnumerable
    {
        readonly List<COMAddIn> list = new List<COMAddIn>();

        /// <summary>
        /// Matches Index only against ProgId, so a numeric position such as 1 throws here, whereas
        /// Excel also accepts a 1-based number.
        /// </summary>
        public COMAddIn Item(ref object Index)
        {
            string id = Index.ToString();
            COMAddIn a = list.Find(x => x.ProgId == id);
            if (a == null) throw new ArgumentException("No COM add-in " + id);
            return a;
        }

        public COMAddIn Add(string progId)
        {
            COMAddIn a = new COMAddIn(progId);
            list.Add(a);
            return a;
        }

        public IEnumerator GetEnumerator() { return list.GetEnumerator(); }
    }

    /// <summary>A1 addresses.</summary>
    public static class Address
    {
        static readonly Regex cellRef = new Regex(@"^\$?([A-Za-z]{1,3})\$?(\d+)$");

        public static Range Parse(Worksheet ws, string text)
        {
            string[] parts = text.Split(':');
            int r1, c1, r2, c2;
            Cell(parts[0], out r1, out c1);
            if (parts.Length > 1) Cell(parts[1], out r2, out c2); else { r2 = r1; c2 = c1; }
            return new Range(ws, Math.Min(r1, r2), Math.Min(c1, c2), Math.Max(r1, r2), Math.Max(c1, c2));
        }

        public static bool TryCell(string text, out int row, out int col)
        {
            row = col = 0;
            Match m = cellRef.Match(text.Trim());
            if (!m.Success) return false;
            foreach (char ch in m.Groups[1].Value.ToUpperInvariant()) col = col * 26 + (ch - 'A' + 1);
            row = int.Parse(m.Groups[2].Value);
            return row > 0;
        }

        static void Cell(string text, out int row, out int col)
        {
            if (!TryCell(text, out row, out col))
                throw new ArgumentException("Invalid cell address '" + text + "'");
        }

        public static string Of(int row, int col)
        {
            string s = "";
            for (int c = col; c > 0; c = (c - 1) / 26) s = (char)('A' + (c - 1) % 26) + s;
            return s + row;
        }
    }
}
