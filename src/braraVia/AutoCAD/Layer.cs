/*
 * Lets the user pick a layer of the current drawing in a modal dialog and, if allowed, create a
 * typed new one. Manager reads the non-erased layers into Entry copies inside one transaction and
 * closes it before the dialog opens, so no transaction stays open while the user chooses. In
 * LayerManagerForm the text box holds the result: picking a row copies its name there, and
 * UpdateButtons enables OK only for an existing name or, with bNew, a valid new one. After OK,
 * Manager matches the name case-insensitively and either returns the stored spelling or adds the
 * layer in a second transaction.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;

namespace braraVia.AutoCAD
{
  /// <summary>Layer der Zeichnung</summary>
  public static class Layer
  {
    /// <summary>Alle Layer der Datenbank</summary>
    public static IEnumerable<ObjectId> ListOf(Database oDb, Transaction _tr)
    {
      // This is an iterator, so GetObject runs only when the caller first enumerates; _tr must
      // still be open at that point.
      LayerTable oLayers = _tr.GetObject(oDb.LayerTableId, OpenMode.ForRead) as LayerTable;
      foreach (ObjectId nId in oLayers)
        yield return nId;
    }

    /// <summary>Layer-Auswahl: zeigt die Layer der aktuellen Zeichnung zur Wahl</summary>
    /// <param name="strLayer">Der vorgewählte Layer; null: der aktuelle Layer</param>
    /// <param name="bNew">Auch einen neuen Layer eingeben lassen; er wird dann angelegt</param>
    /// <returns>Der gewählte Layer, null bei Abbruch</returns>
    public static string Manager(string strLayer, bool bNew)
    {
      Database oDb = Docs.CurrentDb;
      if (oDb == null) return null;

      List<LayerManagerForm.Entry> lstLayers = new List<LayerManagerForm.Entry>();
      using (Transaction oTrans = oDb.TransactionManager.StartTransaction())
      {
        // ListOf is lazy, so it has to be enumerated here, while oTrans is open.
        foreach (ObjectId nId in ListOf(oDb, oTrans))
        {
          LayerTableRecord oLayer = (LayerTableRecord)oTrans.GetObject(nId, OpenMode.ForRead);
          if (!oLayer.IsErased)
            lstLayers.Add(new LayerManagerForm.Entry(oLayer.Name, !oLayer.IsOff, oLayer.IsFrozen, oLayer.IsLocked, oLayer.Color.ColorIndex));
        }
        // With no preset layer, the current layer (Clayer) is preselected by its name.
        if (strLayer == null && !oDb.Clayer.IsNull)
          strLayer = ((LayerTableRecord)oTrans.GetObject(oDb.Clayer, OpenMode.ForRead)).Name;
        oTrans.Commit();
      }

      string strName;
      // The dialog only sees the Entry copies, because the transaction is already closed.
      using (LayerManagerForm oForm = new LayerManagerForm(lstLayers, bNew))
      {
        oForm.SelectedLayer = strLayer;
        if (oForm.ShowDialog() != DialogResult.OK) return null;
        strName = oForm.SelectedLayer;
      }
      // The getter trims, so whitespace-only input also ends up here as "" and yields null.
      if (string.IsNullOrEmpty(strName)) return null;

      // einen neuen Layer anlegen
      if (!lstLayers.Any(l => string.Equals(l.Name, strName, StringComparison.OrdinalIgnoreCase)))
      {
        // A name not in the list is only accepted as new when bNew is set. An existing name
        // returns the drawing's own spelling, e.g. typed "wand" gives "WAND".
        if (!bNew) return null;
        using (Transaction oTrans = oDb.TransactionManager.StartTransaction())
        {
          LayerTable oLayers = (LayerTable)oTrans.GetObject(oDb.LayerTableId, OpenMode.ForWrite);
          // The name has already passed the character check in UpdateButtons. All other layer
          // properties keep the values a new LayerTableRecord has.
          LayerTableRecord oLayer = new LayerTableRecord { Name = strName };
          oLayers.Add(oLayer);
          oTrans.AddNewlyCreatedDBObject(oLayer, true);
          oTrans.Commit();
        }
      }
      else
        strName = lstLayers.First(l => string.Equals(l.Name, strName, StringComparison.OrdinalIgnoreCase)).Name;
      return strName;
    }
  }

  /// <summary>Der Dialog der Layer-Auswahl (Layer.Manager)</summary>
  public class LayerManagerForm : Form
  {
    /// <summary>Ein Layer in der Liste</summary>
    public class Entry
    {
      public Entry(string strName, bool bOn, bool bFrozen, bool bLocked, short nColor)
      {
        Name = strName; On = bOn; Frozen = bFrozen; Locked = bLocked; Color = nColor;
      }
      public string Name { get; }
      public bool On { get; }
      public bool Frozen { get; }
      public bool Locked { get; }
      public short Color { get; }
    }

    private readonly ListView lstLayers = new ListView();
    private readonly Label lblName = new Label();
    private readonly TextBox txtName = new TextBox();
    private readonly Button pbAccept = new Button();
    private readonly Button pbCancel = new Button();
    private readonly bool _New;

    public LayerManagerForm(IEnumerable<Entry> lstEntries, bool bNew)
    {
      _New = bNew;
      Text = "Layer wählen";
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MaximizeBox = false;
      MinimizeBox = false;
      ShowInTaskbar = false;
      ClientSize = new Size(420, 330);

      lstLayers.Location = new Point(8, 8);
      // With bNew the list is 30 pixels shorter, to make room for the label and text box at about
      // y 264.
      lstLayers.Size = new Size(404, bNew ? 250 : 280);
      lstLayers.View = System.Windows.Forms.View.Details;
      lstLayers.FullRowSelect = true;
      lstLayers.MultiSelect = false;
      lstLayers.HideSelection = false;
      lstLayers.Columns.Add("Name", 180);
      lstLayers.Columns.Add("Ein", 50);
      lstLayers.Columns.Add("Gefroren", 60);
      lstLayers.Columns.Add("Gesperrt", 60);
      lstLayers.Columns.Add("Farbe", 45, HorizontalAlignment.Right);
      // Rows are sorted case-insensitively, whatever order the layer table has.
      foreach (Entry oEntry in lstEntries.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase))
      {
        ListViewItem lvi = new ListViewItem(oEntry.Name);
        lvi.SubItems.Add(oEntry.On ? "ja" : "nein");
        lvi.SubItems.Add(oEntry.Frozen ? "ja" : "nein");
        lvi.SubItems.Add(oEntry.Locked ? "ja" : "nein");
        lvi.SubItems.Add(oEntry.Color.ToString());
        lstLayers.Items.Add(lvi);
      }
      lstLayers.SelectedIndexChanged += (s, e) =>
      {
        // Selecting a row overwrites the typed text. Clearing the selection leaves the text as it
        // was.
        if (lstLayers.SelectedItems.Count > 0) txtName.Text = lstLayers.SelectedItems[0].Text;
        UpdateButtons();
      };
      // A double-click accepts only what OK would accept.
      lstLayers.DoubleClick += (s, e) => { if (pbAccept.Enabled) { DialogResult = DialogResult.OK; Close(); } };

      lblName.Text = "Neuer Layer:";
      lblName.Location = new Point(8, 267);
      lblName.AutoSize = true;
      lblName.Visible = bNew;
      txtName.Location = new Point(100, 264);
      txtName.Size = new Size(312, 20);
      txtName.Visible = bNew;
      txtName.TextChanged += (s, e) => UpdateButtons();

      pbAccept.Text = "OK";
      // Because the button has a DialogResult, clicking it closes the modal dialog with OK.
      pbAccept.DialogResult = DialogResult.OK;
      pbAccept.Location = new Point(228, 298);
      pbAccept.Size = new Size(88, 24);
      pbCancel.Text = "Abbrechen";
      pbCancel.DialogResult = DialogResult.Cancel;
      pbCancel.Location = new Point(324, 298);
      pbCancel.Size = new Size(88, 24);
      AcceptButton = pbAccept;
      CancelButton = pbCancel;

      Controls.AddRange(new Control[] { lstLayers, lblName, txtName, pbAccept, pbCancel });
      UpdateButtons();
    }

    /// <summary>Der gewählte Layer (oder der eingegebene neue)</summary>
    public string SelectedLayer
    {
      get { return txtName.Text.Trim(); }
      set
      {
        // A value with no matching row still appears in the text box, so a new name can be preset.
        // Rows match case-insensitively.
        txtName.Text = value ?? "";
        foreach (ListViewItem lvi in lstLayers.Items)
          lvi.Selected = string.Equals(lvi.Text, value, StringComparison.OrdinalIgnoreCase);
        if (lstLayers.SelectedItems.Count > 0) lstLayers.SelectedItems[0].EnsureVisible();
        UpdateButtons();
      }
    }

    // OK nur mit einem vorhandenen Layer oder, wenn erlaubt, einem gültigen neuen Namen
    private void UpdateButtons()
    {
      string strName = txtName.Text.Trim();
      bool bExists = lstLayers.Items.Cast<ListViewItem>().Any(lvi => string.Equals(lvi.Text, strName, StringComparison.OrdinalIgnoreCase));
      // && binds tighter than ||, so any existing name is accepted even without bNew. With bNew,
      // "Wand 2" counts as a valid new name, while "A/B" is refused because of the '/'.
      pbAccept.Enabled = bExists || _New && strName.Length > 0 && strName.IndexOfAny("<>/\\\":;?*|,=`".ToCharArray()) < 0;
    }
  }
}
