/*
 * Fills a list view with one row per object of StatisticPalette.CurrentStatistic and colours a row
 * red, with its messages as tooltip, when Errors finds anything. Three toolbar toggles save their
 * option through Statistic or Islands and ask StatisticPalette to rebuild. A header click sorts
 * the statistic's own object list, stores the sort and rebuilds the rows. The context menu only
 * sends an AutoCAD command, while ChangeLayer does the actual layer change on the selected rows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

using braraVia.AutoCAD;
using braraVia.Analyse;
using braraVia.Common;
using braraVia.StadtCAD;
using Version = braraVia.Properties.Version;

namespace braraVia.Forms
{
	/// <summary>
	/// Die Registerkarte "Details" der Statistik: jedes StadtCAD-Objekt der Zeichnung mit seinen Werten.
	/// </summary>
	public class StatisticDetails : System.Windows.Forms.UserControl
	{
		private ImageList imgDetails;
		private ListView lstDetails;
		private ToolStrip buttonBar;
		private ToolStripButton pbRebuild;
		private ToolStripButton pbSonder;
		private ToolStripButton pbIslands;
		private ToolStripButton pbErrors;
		private ToolStripButton pbHelp;
		private ContextMenuStrip mnuDetails;
		private ToolStripMenuItem miLayer;
		private StatusStrip statusBar;
		private ToolStripStatusLabel txtInfo;
		private System.ComponentModel.IContainer components = null;

		/// <summary>Die Spaltenüberschriften in der Reihenfolge von StCols</summary>
		private static readonly string[] _Columns = {
			"Profil-ID", "Schlüssel", "Handle", "Typ (ist)", "Typ (soll)", "Typus", "Sondertypus", "Länge", "Fläche", "Bereich",
			"Stützpunkte", "Polygon", "Layer", "Block", "Objektname", "Schlüssel sichtbar", "Profil", "Attribut", "Fläche ohne Inseln",
			"Inseln", "Identische", "Inseln (Handles)", "Identische (Handles)" };

		/// <summary>
		/// A 1-based StCols value, so that 0 can mean no sort; arrays and SubItems use it minus
		/// one.
		/// </summary>
		private int _LastColumn = 0;		// die sortierte Spalte (StCols), 0: keine
		private bool _Ascending = true;
		/// <summary>
		/// Set while UpdateButtons writes the Checked states, so OnOptionChanged ignores the
		/// CheckedChanged events this raises instead of saving again and starting a rebuild.
		/// </summary>
		private bool _Updating = false;

		private Statistic Current
		{
			get { return StatisticPalette.CurrentStatistic; }
		}

		/// <summary>
		/// Erzeugt die Oberfläche.
		/// </summary>
		public StatisticDetails()
		{
			InitializeComponent();
			// The stored sort is signed: its absolute value is the column and a minus sign means
			// descending, so -4 gives column 4 descending and 0 gives no sort, ascending.
			int nSort = StatisticPalette.DetailsLastSort;
			_LastColumn = Math.Abs(nSort);
			_Ascending = nSort >= 0;
			// Must follow InitializeComponent, because the toggle buttons exist only from then on.
			UpdateButtons();
		}

		#region Eigenschaften...

		/// <summary>Sondertypus auswerten (wird in der Registry gemerkt)</summary>
		public bool ReadSonder
		{
			get { return Statistic.ReadSonder; }
			// Saves first, then syncs the toolbar; the _Updating guard keeps that sync from
			// triggering a rebuild.
			set { Statistic.ReadSonderSet(value); UpdateButtons(); }
		}

		/// <summary>Inseln berechnen (wird in der Registry gemerkt)</summary>
		public bool ReadIslands
		{
			get { return Islands.ReadIslands; }
			set { Islands.ReadIslandsSet(value); UpdateButtons(); }
		}

		/// <summary>Polygone auf geometrische Fehler prüfen (wird in der Registry gemerkt)</summary>
		public bool ReadErrors
		{
			get { return Statistic.ReadErrors; }
			set { Statistic.ReadErrorsSet(value); UpdateButtons(); }
		}

		#endregion

		/// <summary>
		/// Aufräumarbeiten, die nicht von IDisposeable vorgesehen sind.
		/// </summary>
		public void Clear()
		{
			txtInfo.Text = "Bitte klicken Sie auf die Schaltfläche Aktualisieren, um die Statistik für diese Zeichnung zu berechnen!";
			lstDetails.Items.Clear();
		}

		/// <summary>
		/// Erstellt die Liste der Objekte.
		/// </summary>
		public void Rebuild()
		{
			// Without a current statistic the list is emptied and the prompt to click Rebuild
			// replaces the counts.
			if (Current == null)
			{
				Clear();
				return;
			}

			int nFaulty = 0;
			// BeginUpdate and EndUpdate hold back repainting until all rows are in.
			lstDetails.BeginUpdate();
			lstDetails.Items.Clear();
			foreach (ScStatisticObj oObj in Current.Objects)
			{
				ListViewItem lvi = Item(oObj);
				// Red is the marker Item sets when Errors returns a message, so counting red rows
				// counts faulty objects.
				if (lvi.ForeColor == Color.Red) nFaulty++;
				lstDetails.Items.Add(lvi);
			}
			lstDetails.EndUpdate();

			int nCount = Current.Objects.Count;
			// One object gives the singular "Objekt"; 0 or 2 and more add the plural "e".
			txtInfo.Text = nCount.ToString() + " " + Version.Name + "-Objekt" + (nCount == 1 ? "" : "e") + ", davon " + nFaulty.ToString() + " mit Fehlern";
		}

		/// <summary>
		/// Legt die in der Liste ausgewählten Objekte auf den Layer.
		/// </summary>
		/// <returns>Die Anzahl der Objekte, die jetzt auf dem Layer liegen</returns>
		public int ChangeLayer(string strLayer)
		{
			// With nothing selected the user gets a hint, focus goes back to AutoCAD and nothing
			// changes.
			if (Current == null || lstDetails.SelectedItems.Count == 0)
			{
				MsgBox.ShowHint("Bitte wählen Sie zuerst in den Details die Objekte aus, die ich auf einen anderen Layer legen soll, " + ScProduct.ScUserName + "!", Version.Name + "-Statistik");
				AcadApp.SetFocusToAutoCAD();
				return 0;
			}

			int nCount = 0;
			Document oDoc = Current.AcadDoc;
			// Writing to the drawing needs the document lock and a transaction; all selected
			// objects change in one transaction that is committed once after the loop.
			using (oDoc.LockDocument())
			using (Transaction oTrans = oDoc.Database.TransactionManager.StartTransaction())
			{
				foreach (ListViewItem lvi in lstDetails.SelectedItems)
				{
					ScStatisticObj oObj = lvi.Tag as ScStatisticObj;
					// Rows without an object in Tag and objects erased since the statistic was
					// built are skipped and not counted.
					if (oObj == null || oObj.Geometry.ObjectId.Erased())
						continue;
					Entity oEnt = (Entity)oTrans.GetObject(oObj.Geometry.ObjectId, OpenMode.ForWrite);
					oEnt.Layer = strLayer;
					// The entity, the cached geometry and the visible Layer cell are all updated,
					// so the list matches the drawing without a rebuild.
					oObj.Geometry.Layer = strLayer;
					lvi.SubItems[(int)StCols.Ebene - 1].Text = strLayer;
					nCount++;
				}
				oTrans.Commit();
			}
			oDoc.Editor.WriteMessage("\n" + nCount.ToString() + " Objekt" + (nCount == 1 ? "" : "e") + " auf den Layer " + strLayer + " gelegt.\n");
			return nCount;
		}

		#region private: Methoden...

		/// <summary>
		/// Die Zeile eines Objekts; fehlerhafte Objekte sind rot und nennen ihre Fehler im Tooltip.
		/// </summary>
		private ListViewItem Item(ScStatisticObj oObj)
		{
			// One text per header in _Columns, placed at its StCols value minus one, so the enum
			// and the _Columns order must stay in step.
			string[] arrText = new string[_Columns.Length];
			arrText[(int)StCols.Profil_ID - 1] = oObj.ScInfo.Profile;
			arrText[(int)StCols.Schlüssel - 1] = oObj.ScInfo.Code;
			arrText[(int)StCols.Handle - 1] = oObj.Geometry.Handle;
			arrText[(int)StCols.TypIst - 1] = oObj.TextGeomTypeIs;
			arrText[(int)StCols.TypSoll - 1] = oObj.TextGeomTypeHasToBe;
			arrText[(int)StCols.Typus - 1] = oObj.ScInfo.Typus;
			arrText[(int)StCols.TypusSpez - 1] = oObj.Geometry.SpecialTypus;
			arrText[(int)StCols.Laenge - 1] = oObj.TextLength;
			arrText[(int)StCols.Flaeche - 1] = oObj.TextArea;
			arrText[(int)StCols.Layer - 1] = oObj.Geometry.Layout;
			arrText[(int)StCols.AnzPkte - 1] = oObj.TextNumberVertices;
			arrText[(int)StCols.GültigPoly - 1] = oObj.TextValidPolygon;
			arrText[(int)StCols.Ebene - 1] = oObj.Geometry.Layer;
			arrText[(int)StCols.Block - 1] = oObj.TextBlockName;
			arrText[(int)StCols.Objektname - 1] = oObj.Geometry.ObjName;
			arrText[(int)StCols.SchlüsselSichtbar - 1] = oObj.Geometry.TextVisible;
			arrText[(int)StCols.Profil - 1] = oObj.ScInfo.ProfileName;
			arrText[(int)StCols.Attribut - 1] = oObj.TextOvlType;
			arrText[(int)StCols.AreaReal - 1] = oObj.TextAreaReal;
			arrText[(int)StCols.AnzInseln - 1] = oObj.TextNumberIslands;
			arrText[(int)StCols.AnzIdentische - 1] = oObj.TextNumberIdentical;
			arrText[(int)StCols.StrIslands - 1] = oObj.TextIslands;
			arrText[(int)StCols.StrIdentical - 1] = oObj.TextIdentical;

			// The image key is looked up in imgDetails, whose keyed icons OnLoad adds.
			ListViewItem lvi = new ListViewItem(arrText, oObj.TextImageKey);
			// ChangeLayer reaches the object of a selected row through Tag.
			lvi.Tag = oObj;

			List<string> lstErrors = Errors(oObj);
			if (lstErrors.Count > 0)
			{
				lvi.ForeColor = Color.Red;
				// One message per line; the list shows it because ShowItemToolTips is on.
				lvi.ToolTipText = string.Join("\n", lstErrors);
			}
			return lvi;
		}

		/// <summary>
		/// Die Fehler eines Objekts als Text.
		/// </summary>
		public static List<string> Errors(ScStatisticObj oObj)
		{
			List<string> lstErrors = new List<string>();
			// A missing code skips the unknown-code check; every other check is independent, so
			// one object can collect several messages.
			if (oObj.ScInfo.Code == null || oObj.ScInfo.Code == "")
				lstErrors.Add("Objekt ohne Schlüssel");
			else if (!oObj.ScInfo.IsValid)
				lstErrors.Add("Schlüssel " + oObj.ScInfo.Code + " im Objektprofil unbekannt");
			if (!oObj.ValidTopology)
				lstErrors.Add("Geometrie passt nicht zur Objektdefinition (" + oObj.TextGeomTypeHasToBe + ")");
			if (oObj.IsOpenPolygon)
				lstErrors.Add("Fläche nicht geschlossen");
			if (oObj.IsTwoVertexPolygon)
				lstErrors.Add("Fläche mit nur zwei Stützpunkten");
			if (oObj.IsTooSmall)
				lstErrors.Add("Fläche kleiner als 1");
			if (oObj.IsTooShort)
				lstErrors.Add("Länge kleiner als 1");
			if (oObj.HasPolygonErrors)
				lstErrors.Add("Polygon mit " + oObj.TextValidPolygon);
			if (oObj.IsNegativeArea)
				lstErrors.Add("Inseln größer als die Fläche");
			if (oObj.HasIdenticWithoutOverlay)
				lstErrors.Add("deckungsgleich mit " + oObj.TextIdentical.Trim());
			return lstErrors;
		}

		/// <summary>
		/// Reads the saved options rather than the buttons, so the toolbar shows what is stored.
		/// </summary>
		private void UpdateButtons()
		{
			_Updating = true;
			pbSonder.Checked = Statistic.ReadSonder;
			pbIslands.Checked = Islands.ReadIslands;
			pbErrors.Checked = Statistic.ReadErrors;
			_Updating = false;
		}

		#endregion

		#region Events...

		/// <summary>
		/// INTERN: handelt die F5-Taste.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msgWin, Keys keyData)
		{
			// F5 rebuilds, but the key still goes on to the base, which decides whether it counts
			// as handled.
			if (keyData == Keys.F5) StatisticPalette.Rebuild(true);
			return base.ProcessCmdKey(ref msgWin, keyData);
		}

		/// <summary>
		/// Das Formular ist geladen und meldet sich als "fertig".
		/// </summary>
		private void OnLoad(object sender, System.EventArgs e)
		{
			// Keyed icons; Item picks one per row through the object's image key.
			imgDetails.Images.Add("Error", Properties.Resources.icoError);
			imgDetails.Images.Add("Unknown", Properties.Resources.icoQuest);
			imgDetails.Images.Add("Geometry", Properties.Resources.icoFolderClosed);
			imgDetails.Images.Add("Polygon", Properties.Resources.icoPolygon);
			imgDetails.Images.Add("Polyline", Properties.Resources.icoLine);
			imgDetails.Images.Add("Point", Properties.Resources.icoPoint);

			pbRebuild.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoRebuild);
			pbHelp.Image = braraVia.Common.Convert.RessourceImage(Properties.Resources.icoHelp);
		}

		/// <summary>
		/// Sortiert nach der Spalte, auf deren Überschrift geklickt wurde; ein zweiter Klick kehrt die Reihenfolge um.
		/// </summary>
		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			// The event's column index is 0-based. Clicking the same header again flips the
			// direction, while another header starts ascending: header 2 clicked twice gives
			// column 3 ascending, then descending.
			int column = e.Column + 1;
			_Ascending = column == _LastColumn ? !_Ascending : true;
			_LastColumn = column;

			// The sort is stored before the check for a statistic, so it is kept even when nothing
			// is shown.
			ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastSort", _LastColumn);
			ScProduct.ScSubKeyValueSet("\\ScAnalysis", "ScStatisticLastOrder", _Ascending ? 1 : 0);

			if (Current == null) return;
			// Sorts the statistic's own list and rebuilds the rows from it, instead of sorting the
			// ListView.
			Current.Objects.Sort(column, _Ascending);
			Rebuild();
		}

		/// <summary>
		/// Eine Auswertung ein- oder ausgeschaltet: die Statistik wird neu berechnet.
		/// </summary>
		private void OnOptionChanged(object sender, EventArgs e)
		{
			// Skips the events raised by UpdateButtons.
			if (_Updating) return;
			if (sender == pbSonder) Statistic.ReadSonderSet(pbSonder.Checked);
			else if (sender == pbIslands) Islands.ReadIslandsSet(pbIslands.Checked);
			else if (sender == pbErrors) Statistic.ReadErrorsSet(pbErrors.Checked);
			// Any toggle leads to a full rebuild, since each option changes what the statistic
			// computes.
			StatisticPalette.Rebuild(true);
		}

		/// <summary>
		/// Das Kontextmenü: den Layer der ausgewählten Objekte ändern, mit dem AutoCAD-Befehl (Dokument gesperrt).
		/// </summary>
		private void miLayer_Click(object sender, EventArgs e)
		{
			// Only queues the command; the layer change runs when AutoCAD executes it, not inside
			// this handler.
			if (Current != null)
				Current.AcadDoc.SendStringToExecute("_ScStatisticChangeLayer ", true, false, false);
		}

		private void pbRebuild_Click(object sender, EventArgs e)
		{
			StatisticPalette.Rebuild(true);
		}

		private void pbHelp_Click(object sender, EventArgs e)
		{
			ScHelp.Show(this, "c_SCSTATISTIC");
		}

		#endregion

		#region Methoden des Windows Form Designers
		/// <summary>
		/// Gibt die verwendeten Ressourcen frei.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Each header from _Columns is added at 80 pixels, in order, so column positions match
		/// StCols minus one; all three toggles share OnOptionChanged.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.imgDetails = new ImageList(this.components);
			this.lstDetails = new ListView();
			this.buttonBar = new ToolStrip();
			this.pbRebuild = new ToolStripButton();
			this.pbSonder = new ToolStripButton();
			this.pbIslands = new ToolStripButton();
			this.pbErrors = new ToolStripButton();
			this.pbHelp = new ToolStripButton();
			this.mnuDetails = new ContextMenuStrip(this.components);
			this.miLayer = new ToolStripMenuItem();
			this.statusBar = new StatusStrip();
			this.txtInfo = new ToolStripStatusLabel();
			this.buttonBar.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// imgDetails
			// 
			this.imgDetails.ColorDepth = ColorDepth.Depth8Bit;
			this.imgDetails.ImageSize = new Size(16, 16);
			this.imgDetails.TransparentColor = Color.Transparent;
			// 
			// lstDetails
			// 
			this.lstDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.lstDetails.FullRowSelect = true;
			this.lstDetails.HideSelection = false;
			this.lstDetails.LabelWrap = false;
			this.lstDetails.Location = new Point(4, 28);
			this.lstDetails.MultiSelect = true;
			this.lstDetails.Name = "lstDetails";
			this.lstDetails.ShowItemToolTips = true;
			this.lstDetails.Size = new Size(393, 143);
			this.lstDetails.SmallImageList = this.imgDetails;
			this.lstDetails.ContextMenuStrip = this.mnuDetails;
			this.lstDetails.TabIndex = 0;
			this.lstDetails.View = System.Windows.Forms.View.Details;
			foreach (string strColumn in _Columns)
				this.lstDetails.Columns.Add(strColumn, 80, HorizontalAlignment.Left);
			this.lstDetails.ColumnClick += new ColumnClickEventHandler(this.OnColumnClick);
			// 
			// buttonBar
			// 
			this.buttonBar.GripStyle = ToolStripGripStyle.Hidden;
			this.buttonBar.Items.AddRange(new ToolStripItem[] { this.pbSonder, this.pbIslands, this.pbErrors, this.pbHelp, this.pbRebuild });
			this.buttonBar.Location = new Point(0, 0);
			this.buttonBar.Name = "buttonBar";
			this.buttonBar.Size = new Size(400, 25);
			this.buttonBar.TabIndex = 8;
			// 
			// pbSonder, pbIslands, pbErrors
			// 
			this.pbSonder.CheckOnClick = true;
			this.pbSonder.Text = "Sondertypus";
			this.pbSonder.ToolTipText = "Wertet den Sondertypus der Objekte aus";
			this.pbSonder.CheckedChanged += new EventHandler(this.OnOptionChanged);
			this.pbIslands.CheckOnClick = true;
			this.pbIslands.Text = "Inseln";
			this.pbIslands.ToolTipText = "Berechnet die Inseln der Flächen";
			this.pbIslands.CheckedChanged += new EventHandler(this.OnOptionChanged);
			this.pbErrors.CheckOnClick = true;
			this.pbErrors.Text = "Polygone prüfen";
			this.pbErrors.ToolTipText = "Prüft die Geometrie der Polygone auf Fehler";
			this.pbErrors.CheckedChanged += new EventHandler(this.OnOptionChanged);
			// 
			// pbHelp
			// 
			this.pbHelp.Alignment = ToolStripItemAlignment.Right;
			this.pbHelp.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbHelp.Name = "pbHelp";
			this.pbHelp.Size = new Size(23, 22);
			this.pbHelp.ToolTipText = "Zeigt die Hilfe zur " + Version.Name + "-Statistik an";
			this.pbHelp.Click += new EventHandler(this.pbHelp_Click);
			// 
			// pbRebuild
			// 
			this.pbRebuild.Alignment = ToolStripItemAlignment.Right;
			this.pbRebuild.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.pbRebuild.Name = "pbRebuild";
			this.pbRebuild.Size = new Size(23, 22);
			this.pbRebuild.ToolTipText = "Aktualisiert die Details";
			this.pbRebuild.Click += new EventHandler(this.pbRebuild_Click);
			// 
			// mnuDetails
			// 
			this.miLayer.Text = "Layer ändern...";
			this.miLayer.Click += new EventHandler(this.miLayer_Click);
			this.mnuDetails.Items.Add(this.miLayer);
			// 
			// statusBar
			// 
			this.statusBar.Items.Add(this.txtInfo);
			this.statusBar.Location = new Point(0, 178);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new Size(400, 22);
			this.statusBar.TabIndex = 9;
			this.txtInfo.Name = "txtInfo";
			// 
			// StatisticDetails
			// 
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.buttonBar);
			this.Controls.Add(this.lstDetails);
			this.Name = "StatisticDetails";
			this.Size = new Size(400, 200);
			this.Load += new EventHandler(this.OnLoad);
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
