/*
 * Runs a window that puts the field values of two chosen objects side by side, marks or filters
 * the fields whose values differ, and lets a double-click copy one value onto the other object.
 * OnInitialize builds one list row per known field and keeps the rows in lstListViewItems. Picking
 * an object runs SelectScObject, then Select, then Fill with a column number, which writes that
 * object's values into column 1 or 2 of every row. Fill then rebuilds the visible list from those
 * same row objects. Closing the window destroys the DBServer instance.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using braraVia.Controls;
using braraVia.Common;
using braraVia.Properties;
using braraVia.StadtCAD;

namespace braraVia.Forms
{

  public partial class ScObjCompare : StdModal
  {
    /// <summary>
    /// Closed at the end of OnInitialize once loading is done, then set to null so it is closed
    /// only once.
    /// </summary>
    private ScWaitScreen        _WaitScreen = null;
    private Color               oColStd     = Color.FromKnownColor(KnownColor.Window);
    private Color               oColDif     = Color.Salmon;
    /// <summary>
    /// Maps each field name to its description; loaded once in OnInitialize.
    /// </summary>
    private SortedList <string, string>       lstFieldDescriptions;
    /// <summary>
    /// One row per field, keyed by field name: sub-item 0 is the name, 1 the value of object 1, 2
    /// the value of object 2, 3 the description. The same row objects are reused on every Fill.
    /// </summary>
    private SortedList <string, ListViewItem> lstListViewItems;

    public ScObjCompare (ScWaitScreen oForm = null)
    {
      _WaitScreen = oForm;
      InitializeComponent ();
    }

    private bool BothSelected
    {
      get { return edtCode1.Text != "" && edtCode2.Text != ""; }
    }

    /// <summary>
    /// Clears the list and re-adds the cached rows in one of three modes: only differing rows, all
    /// rows with differences coloured, or all rows uncoloured while fewer than two objects are
    /// chosen. BackColor is reset in every branch because the rows are reused, so a colour set in
    /// show-all mode would otherwise stay. Values are compared as text: "5" and "5.0" count as
    /// different.
    /// </summary>
    private void Fill()
    {
      lstDif.Items.Clear ();
      if (BothSelected && ! chbAll.Checked)
      {
        foreach (KeyValuePair <string, ListViewItem> oKvp in lstListViewItems)
        {
          oKvp.Value.BackColor = oColStd;
          if (oKvp.Value.SubItems[1].Text != oKvp.Value.SubItems[2].Text)
            lstDif.Items.Add (oKvp.Value);
        }
      }
      else if (BothSelected)
      {
        foreach (KeyValuePair <string, ListViewItem> oKvp in lstListViewItems)
        {
          oKvp.Value.BackColor = oKvp.Value.SubItems[1].Text == oKvp.Value.SubItems[2].Text ? oColStd : oColDif;
          lstDif.Items.Add (oKvp.Value);
        }
      }
      else
      {
        foreach (KeyValuePair <string, ListViewItem> oKvp in lstListViewItems)
        {
          oKvp.Value.BackColor = oColStd;
          lstDif.Items.Add (oKvp.Value);
        }
      }
    }

    /// <summary>
    /// Writes each field of the object's record into column nCol, looking the field up by the name
    /// held in the row's Tag. If no record is found, that column keeps its old values.
    /// </summary>
    private void Fill (string strProf, string strCode, int nCol)
    {
      DataRecord oRec = ObjectManager.FieldsGet (strProf, strCode);
      if (oRec != null)
      {
        foreach (KeyValuePair <string, ListViewItem> oKvp in lstListViewItems)
        {
          string strColName = oKvp.Value.Tag.ToString ();
          oKvp.Value.SubItems[nCol].Text = oRec[strColName].ToString ();
        }
      }
      Fill ();
    }

    /// <summary>
    /// Reads a stored value by key and returns "" when nothing is stored.
    /// </summary>
    private string GetVal (string strKey)
    {
      string strVal = "";
      object oVal   = GetValue (strKey);
      if (oVal != null)
        strVal = oVal.ToString ();
      return strVal;
    }

    /// <summary>
    /// Column 0 stays at 90 px and the other three share the remaining width less 112 px. Example:
    /// a width of 669 gives (669 - 112) / 3 = 185 px each. The guard covers OnSize running before
    /// OnInitialize has added the columns.
    /// </summary>
    private void ResizeColWidth ()
    {
      if (lstDif.Columns.Count > 0)
      {
        lstDif.Columns[0].Width = 90;
        int nColWidth = (lstDif.Width - 112) / 3;
        lstDif.Columns[1].Width = nColWidth;
        lstDif.Columns[2].Width = nColWidth;
        lstDif.Columns[3].Width = nColWidth;
      }
    }

    /// <summary>
    /// Empty profile or code inputs fall back to the last stored selection. The result is stored
    /// for next time only when it holds exactly two parts, profile and code.
    /// </summary>
    private string[] Select (string strProf, string strCode)
    {
      if (strProf == "")
        strProf = GetVal ("LastProfile");
      if (strCode == "")
        strCode = GetVal ("LastCode");
      string[] obj = ObjectManager.SelectObject (strProf, strCode, GeometryType.None);
      if (obj != null && obj.Length == 2)
      {
        SetValue ("LastProfile", obj[0]);
        SetValue ("LastCode", obj[1]);
      }
      return obj;
    }

    /// <summary>
    /// Sets the title, clears both object panels and adds the four columns. If no field
    /// descriptions come back, it shows an error and closes the window, and lstListViewItems stays
    /// null.
    /// </summary>
    private void OnInitialize (object sender, EventArgs e)
    {
      Text = braraVia.Properties.Version.Name + "-Objektvergleich";
      edtCode1.Text      = "";
      edtName1.Text      = "";
      edtProfId1.Text    = "";
      edtProfileName1.Text = "";
      edtCode2.Text      = "";
      edtName2.Text      = "";
      edtProfId2.Text    = "";
      edtProfileName2.Text = "";

      ColumnHeader colAttr = new ColumnHeader ();
      colAttr.Name      = "Feld";
      colAttr.Text      = "Feld";
      colAttr.Width     = 90;
      colAttr.TextAlign = HorizontalAlignment.Left;
      lstDif.Columns.Add (colAttr);
      ColumnHeader colCol1 = new ColumnHeader ();
      colCol1.Name      = "Objekt 1";
      colCol1.Text      = "Objekt 1";
      colCol1.Width     = 150;
      colCol1.TextAlign = HorizontalAlignment.Left;
      lstDif.Columns.Add (colCol1);
      ColumnHeader colCol2 = new ColumnHeader ();
      colCol2.Name      = "Objekt 2";
      colCol2.Text      = "Objekt 2";
      colCol2.Width     = 150;
      colCol2.TextAlign = HorizontalAlignment.Left;
      lstDif.Columns.Add (colCol2);
      ColumnHeader colExpl = new ColumnHeader ();
      colExpl.Name      = "Feld-Beschreibung";
      colExpl.Text      = "Feld-Beschreibung";
      colExpl.Width     = 150;
      colExpl.TextAlign = HorizontalAlignment.Left;
      lstDif.Columns.Add (colExpl);

      lstFieldDescriptions = ObjectManager.FieldDescriptions ();
      if (lstFieldDescriptions.Count == 0)
      {
        MsgBox.ShowError ("Ich kann die Erläuterungen der Datenfelder nicht auslesen, " + ScProduct.ScUserName + "!\n" +
                          "Wahrscheinlich ist diese Datei in einer anderen Anwendung exklusiv geöffnet!\n" +
                          "Ich beende das Program.", "");
        Close ();
      }
      else
      {
        lstListViewItems = new SortedList <string, ListViewItem> ();
        foreach (KeyValuePair <string, string> kvp in lstFieldDescriptions)
        {
          // The value columns start empty until an object is chosen; the Tag carries the field
          // name that Fill uses as the record key.
          ListViewItem lvi = new ListViewItem (new string[] {kvp.Key,"","", kvp.Value});
          lvi.Tag = kvp.Key;
          lstListViewItems.Add (kvp.Key, lvi);
        }
        Fill ();
        ResizeColWidth ();
      }

      // Runs whether or not loading succeeded, so the wait screen never stays open.
      if (_WaitScreen != null && _WaitScreen.Visible)
      {
        _WaitScreen.Close ();
        _WaitScreen = null;
      }
    }

    private void OnSize (object sender, EventArgs e)
    {
      ResizeColWidth ();
    }

    /// <summary>
    /// Runs on every close, including the close that follows a failed start.
    /// </summary>
    private void OnClosed (object sender, FormClosedEventArgs e)
    {
      DBServer.DestroyInstance ();
    }

    private void OnSelObj1 (object sender, EventArgs e)
    {
      // The last argument is the sub-item index that receives this object's values.
      SelectScObject (edtProfId1, edtProfileName1, edtCode1, edtName1, 1);
    }

    private void OnSelObj2 (object sender, EventArgs e)
    {
      SelectScObject (edtProfId2, edtProfileName2, edtCode2, edtName2, 2);
    }

    private void OnCancel (object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close ();
    }

    private void OnCheckChanged (object sender, EventArgs e)
    {
      // Refills only when both objects are chosen, because with one or none chosen Fill shows
      // every row whatever the box says.
      if (edtCode1.Text != "" && edtCode2.Text != "")
        Fill ();
    }

    private void OnKeyDown (object sender, KeyEventArgs e)
    {
      // Copies field name and both values, tab-separated, with one CRLF-terminated line per
      // selected row; the description column is left out.
      if (e.Control && e.KeyCode == Keys.C)
      {
        ListView.SelectedListViewItemCollection lst = lstDif.SelectedItems;
        if (lst.Count > 0)
        {
          string strKopie = "";
          foreach (ListViewItem lvi in lst)
            strKopie += lvi.SubItems[0].Text + "\t" +
                        lvi.SubItems[1].Text + "\t" +
                        lvi.SubItems[2].Text + "\r\n";
          braraVia.Common.Clipboard.TextSet (strKopie);
        }
      }
    }

    /// <summary>
    /// A double-click on column 1 copies that object's value to object 2, and a double-click on
    /// column 2 copies the other way. The opposite cell is then updated in place. Fill is not
    /// re-run, so colours and filtering stay as they were until the next Fill.
    /// </summary>
    private void OnDblClicked (object sender, MouseEventArgs e)
    {
      if (e.Clicks == 2 && e.Button == MouseButtons.Left)
      {
        ListViewHitTestInfo lvHit = lstDif.HitTest (e.Location);
        ListViewItem        lvItem = lvHit.Item;
        ListViewItem.ListViewSubItem lvSub = lvHit.SubItem;
        if (lvItem == null)
          return;

        string strField = lvItem.Text;
        int    nIndex   = lvItem.SubItems.IndexOf (lvSub);
        if (nIndex == 1 || nIndex == 2)
        {
          object oVal = null;
          if (nIndex == 1)
            oVal = CopyScData (edtProfId1.Text, edtCode1.Text, edtProfId2.Text, edtCode2.Text, strField);
          else
            oVal = CopyScData (edtProfId2.Text, edtCode2.Text, edtProfId1.Text, edtCode1.Text, strField);
          if (oVal != null)
            lvItem.SubItems[nIndex == 1 ? 2 : 1].Text = oVal.ToString ();
        }
      }
    }

    /// <summary>
    /// The current box contents are passed to Select as defaults. On success the four boxes are
    /// filled, with the name read from the TYPUS field, and then the list column is filled.
    /// </summary>
    private void SelectScObject (TextBox oEdtProf, TextBox oEdtProfName, TextBox oEdtCode, TextBox oEdtName, int nCol)
    {
      string[] obj = Select (oEdtProf.Text, oEdtCode.Text);
      if (obj != null && obj.Length == 2)
      {
        string strProf = obj[0];
        string strCode = obj[1];
        oEdtProf.Text     = strProf;
        oEdtCode.Text     = strCode;
        oEdtProfName.Text = ObjectProfiles.NameOf (strProf);
        object oObjName    = ObjectManager.FieldGet (strProf, strCode, "TYPUS");
        oEdtName.Text     = oObjName == null ? "" : oObjName.ToString ();
        Fill (strProf, strCode, nCol);
      }
    }

    /// <summary>
    /// Requires all five strings to be non-empty and both objects to exist; only then does it ask
    /// the user. Thanks to short-circuiting, the question is never asked when a check fails. It
    /// returns null when a check fails or the user declines, so the caller leaves the cell
    /// unchanged. A null source value is written to the target as "".
    /// </summary>
    private object CopyScData (string strProfFrom, string strCodeFrom, string strProfDest, string strCodeDest, string strField)
    {
      object oVal = null;
      if (strProfFrom != null && strProfFrom != "" &&
          strCodeFrom != null && strCodeFrom != "" &&
          strProfDest != null && strProfDest != "" &&
          strCodeDest != null && strCodeDest != "" && 
          strField    != null && strField != "" &&
          ObjectManager.Exists (strProfFrom, strCodeFrom) &&
          ObjectManager.Exists (strProfDest, strCodeDest) &&
          MsgBox.Ask ("Soll ich den doppelt geklickten Wert auf das andere Objekt übertragen, " + ScProduct.ScUserName + "?", "Wert übertragen", false))
      {
        oVal = ObjectManager.FieldGet (strProfFrom, strCodeFrom, strField);
        if (oVal == null)
          oVal = "";
        ObjectManager.FieldPut (strProfDest, strCodeDest, strField, oVal);
      }
      return oVal;
    }
  }
}
