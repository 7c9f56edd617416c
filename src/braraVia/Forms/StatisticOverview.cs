/*
 * A WinForms panel that lists the object definitions used by the current drawing statistic, which
 * it reads from StatisticPalette.CurrentStatistic. Each row shows an icon, key, profile,
 * description and count, and the same data can be exported to a text file, dBase, Excel or
 * OpenOffice Calc. Rebuild refills the list in the order of Current.UsedDefinitions. A column
 * click sorts that collection in place and then calls Rebuild. F5 and the refresh button ask the
 * palette to recompute instead. OnLoad has to run first, because it creates the image keys, the
 * columns and the resize handler that the other methods depend on.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Collections;

using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Common;
using braraVia.Office;
using braraVia.StadtCAD;
using Version = braraVia.Properties.Version;

namespace braraVia.Forms
{
	/// <summary>
	/// Diese Oberfläche wird beim StatisticOverview-Kommando verwendet.
	/// </summary>
	public class StatisticOverview : System.Windows.Forms.UserControl
	{
        /// <summary>
        /// Holds the icons that Add chooses by string key; the keys are registered in OnLoad and
        /// must match the literals used in Add.
        /// </summary>
        private System.Windows.Forms.ImageList imgOverview;
        private ListView lstOverview;
        private ToolStrip buttonBar;
        private ToolStripButton pbText;
        private ToolStripButton pbdBase;
        private ToolStripButton pbExcel;
        private ToolStripButton pbOCalc;
        private ToolStripButton pbHelp;
        private ToolStripButton pbRebuild;
        private StatusStrip statusBar;
        private ToolStripStatusLabel txtInfo;
        private ToolStripProgressBar pgProgress;

        /// <summary>
        /// Read afresh from the palette on every access and may be null; every handler and Rebuild
        /// check it before use.
        /// </summary>
        private Statistic Current
        {
            get { return StatisticPalette.CurrentStatistic; }
        }

        #region Variable...
        /// <summary>
        /// Flipped on every column click before sorting, so the first click after loading sorts
        /// descending (true becomes false).
        /// </summary>
        private bool _Ascending = true;
        /// <summary>
        /// Stores the one-based column number of the most recent click, as passed to Sort.
        /// </summary>
        private int _LastColumn = 0;			// gibt die zu sortierende Spalte an
        private System.ComponentModel.IContainer components = null;
        #endregion

        /// <summary>
        /// Erzeugt die Oberfläche.
        /// </summary>
        public StatisticOverview()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Aufräumarbeiten, die nicht von IDisposeable vorgesehen sind.
        /// </summary>
        public void Clear()
        {
            // Only resets the visible state, prompting the user to refresh; the statistic behind
            // Current is left untouched.
            txtInfo.Text = "Bitte klicken Sie auf die Schaltfläche Aktualisieren, um die Statistik für diese Zeichnung zu berechnen!";
            lstOverview.Items.Clear();
        }

        /// <summary>
        /// Erstellt die Übersicht.
        /// </summary>
        public void Rebuild()
        {
            if (Current == null) return;
            // Builds German singular or plural forms from the counts: 1 object gives "Objekt", 3
            // give "Objekte"; 2 definitions give "Objektdefinitionen".
            txtInfo.Text = Current.Objects.Count.ToString() + " " + Version.Name + "-Objekt" + (Current.Objects.Count == 1 ? "" : "e") + "; " + Current.UsedDefinitions.Count.ToString() + " Objektdefinition" + (Current.UsedDefinitions.Count == 1 ? "" : "en");

            // Clearing first keeps rows from piling up on repeated rebuilds; the rows then appear
            // in the current order of UsedDefinitions.
            lstOverview.Items.Clear();
            foreach (ScStatisticObjDef oDef in Current.UsedDefinitions) Add(oDef);
        }

        #region private: Methoden...

        /// <summary>
        /// Trägt einen Datensatz in die Übersicht ein.
        /// </summary>
        private int Add(ScStatisticObjDef oDef)
        {
            // Any error code other than the two header flags and None keeps the "Error" icon.
            string icon = "Error";
            // The header flags are tested first, so they win over any other flags that are set in
            // the same code.
            if ((oDef.ErrorCode & ScDataState.InvalidHeader) == ScDataState.InvalidHeader ||
                (oDef.ErrorCode & ScDataState.HeaderNotFound) == ScDataState.HeaderNotFound)
                icon = "Unknown";
            else if (oDef.ErrorCode == ScDataState.None)
            {
                // die Objektdefinition ist in Ordnung
                if (!oDef.IsValid)
                    icon = "Unknown";
                else
                {
                    // Blocks and points share one icon; any geometry type not listed falls back to
                    // the folder icon.
                    switch (oDef.GeomDef)
                    {
                        case GeometryType.Area:
                            icon = "Polygon";
                            break;
                        case GeometryType.Line:
                            icon = "Polyline";
                            break;
                        case GeometryType.Block:
                        case GeometryType.Point:
                            icon = "Point";
                            break;
                        default:
                            icon = "Folder";
                            break;
                    }
                }
            }
            string code = oDef.Code;
            // A null code is replaced by an empty string so that the item text is never null.
            if (code == null) code = "";
            // The sub-items must follow the column order created in OnLoad: key, profile,
            // description, count.
            System.Windows.Forms.ListViewItem lvi = new System.Windows.Forms.ListViewItem(code, icon);
          	lvi.SubItems.Add(oDef.ProfileName);
			lvi.SubItems.Add(oDef.Typus);
			lvi.SubItems.Add(oDef.Count.ToString());
			lstOverview.Items.Add(lvi);

			// Returns the row count after the insert, which is the one-based position of the new
			// row; Rebuild ignores it.
			return lstOverview.Items.Count;
		}

		#endregion

		#region Events...

		/// <summary>
		/// INTERN: handelt die F5-Taste.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msgWin, Keys keyData)
		{
			// F5 runs the same path as the refresh button, and the key is still passed to the base
			// class, so it is not swallowed.
			if (keyData == Keys.F5) pbRebuild_Click(this, EventArgs.Empty);
			return base.ProcessCmdKey(ref msgWin, keyData);
		}

		/// <summary>
		/// Das Formular ist geladen und meldet sich als "fertig".
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
            // The progress bar stays hidden until an export shows it.
            pgProgress.Visible = false;

			// These keys are the icon names that Add passes to ListViewItem.
			imgOverview.Images.Add("Error", Properties.Resources.icoError);
			imgOverview.Images.Add("Unknown", Properties.Resources.icoQuest);
			imgOverview.Images.Add("Folder", Properties.Resources.icoFolderClosed);
			imgOverview.Images.Add("Polygon", Properties.Resources.icoPolygon);
			imgOverview.Images.Add("Polyline", Properties.Resources.icoLine);
			imgOverview.Images.Add("Point", Properties.Resources.icoPoint);

            pbHelp.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoHelp);
			pbHelp.ToolTipText = "Zeigt die Hilfe zur " + Version.Name + "-Statistik an";

            pbdBase.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoDatabase);
			pbdBase.ToolTipText = "Exportiert die Übersicht in eine dBase-Datenbank";

            // The spreadsheet buttons are shown only when the product is detected; the click
            // handlers check installation again anyway.
            pbExcel.Visible = Excel.IsInstalled;
            if (pbExcel.Visible)
            {
                pbExcel.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoExcel);
                pbExcel.ToolTipText = "Exportiert die Übersicht in eine Microsoft " + Excel.ProductName + "-Tabelle";
            }

            pbOCalc.Visible = OOCalc.IsInstalled;
            if (pbOCalc.Visible)
            {
                pbOCalc.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoOoCalc);
                pbOCalc.ToolTipText = "Exportiert die Übersicht nach " + OOCalc.ProductName;
            }

            pbText.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoText);
			pbText.ToolTipText = "Exportiert die Übersicht in ein Text-Dokument";

			pbRebuild.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoRebuild);
			pbRebuild.ToolTipText = "Aktualisiert die Übersicht";

			// die Spalten für die Übersicht müssen erst jetzt erzeugt werden;
			// andernfalls kann man sie im Layout nicht definieren
			lstOverview.Columns.Add("Schlüssel", 75, System.Windows.Forms.HorizontalAlignment.Left);
			lstOverview.Columns.Add("Profil", 75, System.Windows.Forms.HorizontalAlignment.Left);
			lstOverview.Columns.Add("Bezeichnung", 200, System.Windows.Forms.HorizontalAlignment.Left);
			// Counts are right-aligned; the widths 75, 75, 200 and 50 are the starting values that
			// OnSizeChanged adjusts.
			lstOverview.Columns.Add("Anzahl", 50, System.Windows.Forms.HorizontalAlignment.Right);

			// Wired here rather than in InitializeComponent because the columns exist only from
			// this point on.
			lstOverview.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnColumnClick);

			// weitere Einstellungen
			this.SizeChanged += new EventHandler(this.OnSizeChanged);

			// Runs the resize logic once, so the description column fills the initial width
			// without waiting for the first SizeChanged.
			OnSizeChanged(sender, e);
		}

		/// <summary>
		/// Die Maus bewegt sich weg vom Element, das den Fokus hat.
		/// Nach der Aktion wird der Fokus daher an Autodesk.AutoCAD zurückgereicht.
		/// </summary>
		private void OnMouseOff(object sender, System.EventArgs e)
		{
			// Runs whenever the mouse leaves the panel: it clears the palette's KeepFocus flag and
			// hands keyboard focus back to the drawing editor.
			if (StatisticPalette.KeepFocus) StatisticPalette.KeepFocus = false;
			AcadApp.SetFocusToAutoCAD();
		}

		/// <summary>
		/// Die Maus bewegt sich über ein Element.
		/// Wenn ein Steuerelement Fokus bekommt, kann es Mausrad-Ereignisse erhalten.
		/// </summary>
		private void OnMouseEnter(object sender, System.EventArgs e)
		{
			// Matches exact runtime types only, so a sender of any other type, including this
			// panel itself, gets no focus change.
			System.Type mType = sender.GetType();
            if (mType == typeof(System.Windows.Forms.ToolStripMenuItem))
            {
                ToolStripMenuItem mi = sender as ToolStripMenuItem;
                if (mi != null && !mi.Owner.Focused)
                    mi.Owner.Focus();
            }
            else if (mType == typeof(System.Windows.Forms.ListView) || mType == typeof(System.Windows.Forms.TreeView))
            {
                Control mc = sender as Control;
                if (mc != null && !mc.Focused)
                    mc.Focus();
            }
        }

		/// <summary>
		/// Handelt die Sortieroperation bei Klick auf eine Spaltenüberschrift.
		/// </summary>
		private void OnColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
		{
			// ColumnClickEventArgs.Column is zero-based but Sort expects a one-based number;
			// clicking "Anzahl" (index 3) passes 4.
			int column = e.Column + 1;

			// Reihenfolge umkehren...
			_Ascending = !_Ascending;

			// The direction has already flipped, even when the user switches to another column, so
			// the new column sorts opposite to the previous direction.
			if (_LastColumn != column)
			{
				// Markierung speichern
				_LastColumn = column;
			}

			// jetzt in der passenden Reihenfolge sortieren
            if (Current == null) return;
            // Sorts the statistic's own collection in place; Rebuild then shows that order, and
            // later rebuilds of this list keep it.
            Current.UsedDefinitions.Sort(column, _Ascending);
            Rebuild();
		}

		/// <summary>
		/// Wenn das Formular vergrößert oder verkleinert wird, muss die Übersicht an den Rand passen.
		/// </summary>
		private void OnSizeChanged(object sender, System.EventArgs e)
		{
			// Reserves 22 pixels for the scrollbar and border. Example: a list width of 393 leaves
			// 371, and minus 75 + 75 + 50 this gives 171 for the description column.
			int w = lstOverview.Size.Width - 22,	// 18 scrollbar + border scharf 2
				wNr = lstOverview.Columns[0].Width,
				wPofil = lstOverview.Columns[1].Width,
				wCode = lstOverview.Columns[2].Width,
				wAnzahl = lstOverview.Columns[3].Width;

			// The description column's own width is left out of the subtraction because it is the
			// one being recomputed.
			w = w - (wNr + wPofil + wAnzahl);
			// Below 21 pixels the description column keeps its old width, so it never shrinks to a
			// tiny or negative size.
			if (w > 20) lstOverview.Columns[2].Width = w;
		}

		/// <summary>
		/// Exportiert Zusammenfassung in Text-Dokument.
		/// </summary>
		private void pbText_Click(object sender, System.EventArgs e)
		{
            if (Current == null) return;

            // With no product objects in the drawing, only a hint appears and no file is touched.
            if (!Current.HasScObjects)
            {
                MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + ScProduct.ScUserName + "!", "Übersicht in eine Textdatei exportieren");
                AcadApp.SetFocusToAutoCAD();
            }
            else
            {
                string dwgName = Current.AcadDoc.Name;
                // The report goes next to the drawing, with the same name and a .txt extension.
                string fileName = FileSystem.FileNameReplaceExtension(dwgName, ".txt");

                // An existing report is deleted first. If that fails, the error is shown and the
                // check below still finds the file, so nothing is written.
                if (File.Exists(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                        MsgBox.ShowError("Ich kann die Datei " + fileName + " nicht überschreiben, " + ScProduct.ScUserName + "!\nEntweder ist sie schreibgeschützt oder aktuell in Benutzung!", "Übersicht in eine Textdatei exportieren");
                        AcadApp.SetFocusToAutoCAD();
                    }
                }

                StreamWriter w = null;

                if (!File.Exists(fileName))
                {
                    try
                    {
                        // Encoding.Default writes with the system's ANSI code page; false means a
                        // new file, not an append.
                        w = new StreamWriter(fileName, false, Encoding.Default);

                        w.WriteLine("Übersicht über die verwendeten Planzeichen in der Zeichnungsdatei");
                        w.WriteLine(dwgName);
                        w.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                        w.WriteLine(txtInfo.Text);
                        w.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                        // The file is tab-separated, with a column order that differs from the
                        // list: profile, code, geometry type, count, description.
                        w.WriteLine("Quellprofil\tCode\tTyp\tAnzahl\tBeschreibung");
                        foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
                        {
                            string type = "";
                            // Invalid definitions get an empty geometry column instead of a
                            // display name.
                            if (oDef.IsValid) type = GeometryTypeReader.DisplayName(oDef.GeomDef);
                    		w.WriteLine(oDef.ProfileName.ToString() + "\t" + oDef.Code.ToString() + "\t" + type + "\t" + oDef.Count.ToString() + "\t" + oDef.Typus.ToString());
                        }

                        // The file is closed before the prompt so that it can be opened in another
                        // application.
                        w.Close();
                        w.Dispose();

                        if (MsgBox.Ask("Ich habe die Übersicht in die Datei " + fileName + " exportiert, " + ScProduct.ScUserName + ".\nSoll ich das Dokument jetzt öffnen?", Version.Name + "-Statistik", false))
                            Windows.OpenFile(fileName);
                        AcadApp.SetFocusToAutoCAD();
                    }
                    catch
                    {
                        // Any failure while writing or opening disposes the writer and reports a
                        // write-permission problem.
                        if (w != null) w.Dispose();
                        MsgBox.ShowError("Ich kann die Datei " + fileName + " nicht zum Schreiben öffnen, " + ScProduct.ScUserName + "!\nWahrscheinlich verfügen Sie nicht über genügend Schreibrechte!", "Übersicht in eine Textdatei exportieren");
                        AcadApp.SetFocusToAutoCAD();
                    }
                }
            }
        }

		/// <summary>
		/// Exportiert Zusammenfassung in ein Microsoft Excel-Tabelle.
		/// </summary>
		private void pbExcel_Click(object sender, System.EventArgs e)
		{
            if (Current == null) return;

			if (!Current.HasScObjects)
			{
                MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
            }

            // prüfen, ob Excel überhaupt installiert ist
            if (!Excel.IsInstalled)
            {
                MsgBox.ShowError("Auf diesem Arbeitsplatz ist kein Microsoft Excel installiert, " + ScProduct.ScUserName + "!", "Übersicht exportieren");
                AcadApp.SetFocusToAutoCAD();
                return;
            }

			// The status text is saved here and restored once the export has finished.
			string old = txtInfo.Text;
			txtInfo.Text = "Ich exportiere die Übersicht nach Microsoft " + Excel.ProductName + "...";
			pgProgress.Minimum	= 0;
			// The progress bar advances one step per definition row.
			pgProgress.Maximum	= Current.UsedDefinitions.Count;
			pgProgress.Value	= 0;
			pgProgress.Visible	= true;

			// zuerst stillschweigend versuchen, Excel zu starten und ein
			// korrektes Workbook oder Worksheet anzustarten
			object application	= Excel.GetOrCreateInstance();
            object sheet = Excel.GetOrCreateSingleWorksheet(application, "Übersicht");
			object range		= Excel.Get(sheet, "Cells");

			// dann mit Inhalten füllen...
            Hashtable format = Excel.FormatOptions(13, true);

			// Excel cells are one-based. Row 1 holds the title, row 2 the drawing, rows 3–4 the
			// counts, row 5 stays blank, row 6 holds the headers and data starts at row 7.
			int row = 1;
            Excel.SetCellContent(range, row, 1, "Übersicht über die " + Version.Name + "-Objekte", 1, format);
			// The same format table is changed between calls, so later cells inherit it: the title
			// is bold at size 13, the drawing name is plain at 13, and headers and data use size
			// 11.
			format["Bold"] = false;
			row++;
            Excel.SetCellContent(range, row, 1, "für die Zeichnung " + Current.AcadDoc.Name, 1, format);
			format["Size"] = 11d;
			row++;
            // The two count lines pass a null format instead of the shared table.
            Excel.SetCellContent(range, row, 1, "Anzahl der " + Version.Name + "-Objekte: " + Current.Objects.Count, 3, null);
			row++;
            Excel.SetCellContent(range, row, 1, "Anzahl der verwendeten " + Version.Name + "-Planzeichen: " + Current.UsedDefinitions.Count, 3, null);
			row++;
			format["Bold"] = true;
			row++;
            Excel.SetCellContent(range, row, 1, "Quellprofil", 1, format);
            Excel.SetCellContent(range, row, 2, "Code", 1, format);
            Excel.SetCellContent(range, row, 3, "Typ", 1, format);
            Excel.SetCellContent(range, row, 4, "Anzahl", 1, format);
            Excel.SetCellContent(range, row, 5, "Beschreibung", 1, format);
			format["Bold"] = false;
			row++;

            // Remembers the first data row; the header row right above it is included in the
            // auto-fit range.
            int firstRow = row;
			foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
			{
				pgProgress.Value += 1;
				string type = "";
                if (oDef.IsValid) type = GeometryTypeReader.DisplayName(oDef.GeomDef);
                Excel.SetCellContent(range, row, 1, oDef.ProfileName.ToString(), 3, format);
                Excel.SetCellContent(range, row, 2, oDef.Code.ToString(), 3, format);
                Excel.SetCellContent(range, row, 3, type, 1, format);
                Excel.SetCellContent(range, row, 4, oDef.Count, 3, format);
                Excel.SetCellContent(range, row, 5, oDef.Typus.ToString(), 3, format);
				row++;
			}

			// nun noch alles formatieren...
			object table = Excel.Get(sheet, "Range", "A" + (firstRow - 1).ToString(), "E" + row.ToString());
            Excel.AutoFitRange(table);

			pgProgress.Value = 0;
			pgProgress.Visible = false;
			txtInfo.Text = old;

			// The COM references are released in reverse order of acquisition, from the range down
			// to the application.
			Excel.Release(table);
			Excel.Release(range);
			Excel.Release(sheet);
			Excel.Release(application);

            MsgBox.ShowInfo("Ich habe die Übersicht nach Microsoft " + Excel.ProductName + " exportiert, " + ScProduct.ScUserName + ".", "");
			AcadApp.SetFocusToAutoCAD();
		}

		/// <summary>
		/// Exportiert Zusammenfassung in ein StarOffice-Tabelle.
		/// </summary>
		private void pbOCalc_Click(object sender, System.EventArgs e)
		{
            if (Current == null) return;

            if (!Current.HasScObjects)
			{
                MsgBox.ShowHint("In dieser Zeichnung sind keine " + Version.Name + "-Objekte enthalten, " + ScProduct.ScUserName + "!", "Übersicht exportieren");
				AcadApp.SetFocusToAutoCAD();
				return;
            }

            // prüfen, ob OpenOffice Calc überhaupt installiert ist
            if (!OOCalc.IsInstalled)
            {
                MsgBox.ShowError("Auf diesem Arbeitsplatz ist kein OpenOffice StarCalc installiert, " + ScProduct.ScUserName + "!", "Übersicht exportieren");
                AcadApp.SetFocusToAutoCAD();
                return;
            }

			string old = txtInfo.Text;
			txtInfo.Text = "Ich exportiere die Übersicht nach " + OOCalc.ProductName + "...";
			pgProgress.Minimum	= 0;
			pgProgress.Maximum	= Current.UsedDefinitions.Count;
			pgProgress.Value	= 0;
			pgProgress.Visible	= true;

			// zuerst stillschweigend versuchen, StarOffice zu starten und ein
			// korrektes Workbook oder Worksheet anzustarten
			object application	= OOCalc.New();
            object sheet = OOCalc.GetOrCreateSingleWorksheet(application, "Übersicht");

			// dann mit Inhalten füllen...
            Hashtable format = OOCalc.FormatOptions(13, 150);

			// Calc cells are zero-based. Row 0 holds the title, row 1 the drawing, rows 2–3 the
			// counts, row 4 stays blank, row 5 holds the headers and data starts at row 6.
			int row = 0;
            OOCalc.SetCellContent(sheet, row, 0, "Übersicht über die " + Version.Name + "-Objekte", true, format);
			// CharWeight 100 is the normal UNO font weight and 150 is bold; CharHeight is in
			// points.
			format["CharWeight"] = 100d;
			row++;
            OOCalc.SetCellContent(sheet, row, 0, "für die Zeichnung " + Current.AcadDoc.Name, true, format);
			format["CharHeight"] = 10d;
			row++;
            OOCalc.SetCellContent(sheet, row, 0, "Anzahl der " + Version.Name + "-Objekte: " + Current.Objects.Count, true, format);
			row++;
            OOCalc.SetCellContent(sheet, row, 0, "Anzahl der verwendeten " + Version.Name + "-Planzeichen: " + Current.UsedDefinitions.Count, true, format);
			row++;
			format["CharWeight"] = 150d;
			row++;

			OOCalc.SetCellContent(sheet, row, 0, "Quellprofil", true, format);
			OOCalc.SetCellContent(sheet, row, 1, "Code", true, format);
			OOCalc.SetCellContent(sheet, row, 2, "Typ", true, format);
			OOCalc.SetCellContent(sheet, row, 3, "Anzahl", true, format);
			OOCalc.SetCellContent(sheet, row, 4, "Beschreibung", true, format);
			format["CharWeight"] = 100d;
			row++;

			// Unlike the Excel export, the auto-fit range below starts at this first data row and
			// leaves out the header row.
			int firstRow = row;
			foreach (ScStatisticObjDef oDef in Current.UsedDefinitions)
			{
				pgProgress.Value += 1;
				string type = "";
				if (oDef.IsValid) type = GeometryTypeReader.DisplayName(oDef.GeomDef);
                OOCalc.SetCellContent(sheet, row, 0, oDef.ProfileName.ToString(), true, format);
                OOCalc.SetCellContent(sheet, row, 1, oDef.Code.ToString(), true, format);
                OOCalc.SetCellContent(sheet, row, 2, type, true, format);
                OOCalc.SetCellContent(sheet, row, 3, oDef.Count, true, format);
                OOCalc.SetCellContent(sheet, row, 4, oDef.Typus.ToString(), true, format);
				row++;
			}

			// nun noch alles formatieren...
			object table = OOCalc.Do(sheet, "GetCellRangeByPosition", 0, firstRow, 4, row);
            OOCalc.AutoFitColumns(table, -1, -1);

			pgProgress.Value = 0;
			pgProgress.Visible = false;
			txtInfo.Text = old;

			// The Calc objects are released through the Excel helper.
			Excel.Release(table);
			Excel.Release(sheet);
			Excel.Release(application);

            MsgBox.ShowInfo("Ich habe die Übersicht nach " + OOCalc.ProductName + " exportiert, " + ScProduct.ScUserName + ".", "");
			AcadApp.SetFocusToAutoCAD();
		}

        /// <summary>
		/// Exportiert Zusammenfassung in eine dBase-Datenbank.
		/// </summary>
		private void pbdBase_Click(object sender, System.EventArgs e)
		{
            if (Current == null) return;
            // The null argument is cast to ObjectId[] to pick an overload. When no file name comes
            // back, nothing else happens, not even a focus return.
            string fileName = Export.ReportSummaryDatabase(Current.AcadDoc.Name, (ObjectId[])null);
			if (fileName != null)
			{
				if (MsgBox.Ask("Ich habe die Übersicht in die Datei " + fileName + " exportiert, " + ScProduct.ScUserName + ".\nSoll ich das Dokument jetzt öffnen?", Version.Name + "-Statistik", false))
					Windows.OpenFile(fileName);
				AcadApp.SetFocusToAutoCAD();
			}
		}

		/// <summary>
		/// Fordert die Palette zum Aktualisieren auf.
		/// </summary>
		private void pbRebuild_Click(object sender, System.EventArgs e)
		{
            // Does not fill the list directly; the palette recomputes the statistic and is asked
            // to do so with true.
            StatisticPalette.Rebuild(true);
		}

		/// <summary>
		/// Zeigt die Hilfe an.
		/// </summary>
		private void pbHelp_Click(object sender, System.EventArgs e)
		{
			// Opens the help topic under this key, with the panel as owner.
			ScHelp.Show(this, "c_SCSTATISTIC");
		}

		#endregion

		#region Methoden des Windows Form Designers
		/// <summary>
		/// Gibt die verwendeten Ressourcen frei.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Disposes the designer container (and with it the image list) only on an explicit
			// Dispose, not during finalization.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Die InitializeComponent-Methode wird vom Windows-Formulardesigner
		/// erzeugt. Der Inhalt dieser Methode kann nicht im Codeeditor
		/// geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StatisticOverview));
            this.imgOverview = new System.Windows.Forms.ImageList(this.components);
            this.lstOverview = new System.Windows.Forms.ListView();
            this.buttonBar = new System.Windows.Forms.ToolStrip();
            this.pbText = new System.Windows.Forms.ToolStripButton();
            this.pbdBase = new System.Windows.Forms.ToolStripButton();
            this.pbExcel = new System.Windows.Forms.ToolStripButton();
            this.pbOCalc = new System.Windows.Forms.ToolStripButton();
            this.pbHelp = new System.Windows.Forms.ToolStripButton();
            this.pbRebuild = new System.Windows.Forms.ToolStripButton();
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.txtInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.pgProgress = new System.Windows.Forms.ToolStripProgressBar();
            this.buttonBar.SuspendLayout();
            this.statusBar.SuspendLayout();
            this.SuspendLayout();
            // 
            // imgOverview
            // 
            this.imgOverview.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imgOverview.ImageSize = new System.Drawing.Size(16, 16);
            this.imgOverview.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // lstOverview
            // 
            this.lstOverview.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.lstOverview.FullRowSelect = true;
            this.lstOverview.HideSelection = false;
            this.lstOverview.LabelWrap = false;
            this.lstOverview.Location = new System.Drawing.Point(4, 28);
            this.lstOverview.MultiSelect = false;
            this.lstOverview.Name = "lstOverview";
            this.lstOverview.ShowItemToolTips = true;
            this.lstOverview.Size = new System.Drawing.Size(393, 143);
            this.lstOverview.SmallImageList = this.imgOverview;
            this.lstOverview.TabIndex = 0;
            this.lstOverview.UseCompatibleStateImageBehavior = false;
            this.lstOverview.View = System.Windows.Forms.View.Details;
            this.lstOverview.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // buttonBar
            // 
            this.buttonBar.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.buttonBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.pbText,
            this.pbdBase,
            this.pbExcel,
            this.pbOCalc,
            this.pbHelp,
            this.pbRebuild});
            this.buttonBar.Location = new System.Drawing.Point(0, 0);
            this.buttonBar.Name = "buttonBar";
            this.buttonBar.Size = new System.Drawing.Size(400, 25);
            this.buttonBar.TabIndex = 8;
            // 
            // pbText
            // 
            this.pbText.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbText.Image = ((System.Drawing.Image)(resources.GetObject("pbText.Image")));
            this.pbText.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbText.Name = "pbText";
            this.pbText.Size = new System.Drawing.Size(23, 22);
            this.pbText.Click += new System.EventHandler(this.pbText_Click);
            this.pbText.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // pbdBase
            // 
            this.pbdBase.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbdBase.Image = ((System.Drawing.Image)(resources.GetObject("pbdBase.Image")));
            this.pbdBase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbdBase.Name = "pbdBase";
            this.pbdBase.Size = new System.Drawing.Size(23, 22);
            this.pbdBase.Click += new System.EventHandler(this.pbdBase_Click);
            this.pbdBase.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // pbExcel
            // 
            this.pbExcel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbExcel.Image = ((System.Drawing.Image)(resources.GetObject("pbExcel.Image")));
            this.pbExcel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbExcel.Name = "pbExcel";
            this.pbExcel.Size = new System.Drawing.Size(23, 22);
            this.pbExcel.Click += new System.EventHandler(this.pbExcel_Click);
            this.pbExcel.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // pbOCalc
            // 
            this.pbOCalc.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbOCalc.Image = ((System.Drawing.Image)(resources.GetObject("pbOCalc.Image")));
            this.pbOCalc.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbOCalc.Name = "pbOCalc";
            this.pbOCalc.Size = new System.Drawing.Size(23, 22);
            this.pbOCalc.Click += new System.EventHandler(this.pbOCalc_Click);
            this.pbOCalc.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // pbHelp
            // 
            this.pbHelp.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.pbHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbHelp.Image = ((System.Drawing.Image)(resources.GetObject("pbHelp.Image")));
            this.pbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbHelp.Name = "pbHelp";
            this.pbHelp.Size = new System.Drawing.Size(23, 22);
            this.pbHelp.Click += new System.EventHandler(this.pbHelp_Click);
            this.pbHelp.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // pbRebuild
            // 
            this.pbRebuild.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.pbRebuild.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.pbRebuild.Image = ((System.Drawing.Image)(resources.GetObject("pbRebuild.Image")));
            this.pbRebuild.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.pbRebuild.Name = "pbRebuild";
            this.pbRebuild.Size = new System.Drawing.Size(23, 22);
            this.pbRebuild.Click += new System.EventHandler(this.pbRebuild_Click);
            this.pbRebuild.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            // 
            // statusBar
            // 
            this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.txtInfo,
            this.pgProgress});
            this.statusBar.Location = new System.Drawing.Point(0, 178);
            this.statusBar.Name = "statusBar";
            this.statusBar.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusBar.Size = new System.Drawing.Size(400, 22);
            this.statusBar.TabIndex = 9;
            // 
            // txtInfo
            // 
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.Size = new System.Drawing.Size(0, 17);
            // 
            // pgProgress
            // 
            this.pgProgress.Name = "pgProgress";
            this.pgProgress.Size = new System.Drawing.Size(100, 16);
            this.pgProgress.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.pgProgress.Value = 50;
            // 
            // StatisticOverview
            // 
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.buttonBar);
            this.Controls.Add(this.lstOverview);
            this.Name = "StatisticOverview";
            this.Size = new System.Drawing.Size(400, 200);
            this.Load += new System.EventHandler(this.OnLoad);
            this.MouseEnter += new System.EventHandler(this.OnMouseEnter);
            this.MouseLeave += new System.EventHandler(this.OnMouseOff);
            this.buttonBar.ResumeLayout(false);
            this.buttonBar.PerformLayout();
            this.statusBar.ResumeLayout(false);
            this.statusBar.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}

        #endregion
	}
}
