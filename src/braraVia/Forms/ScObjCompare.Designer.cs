namespace braraVia.Forms
{
  partial class ScObjCompare : StdModal
  {
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.GroupBox frmList;
    private System.Windows.Forms.SplitContainer splObj;
    private System.Windows.Forms.ListView lstDif;
    private System.Windows.Forms.CheckBox chbAll;
    private System.Windows.Forms.GroupBox frmObj2;
    private System.Windows.Forms.Button pbObj2;
    private System.Windows.Forms.TextBox edtName2;
    private System.Windows.Forms.TextBox edtProfileName2;
    private System.Windows.Forms.TextBox edtProfId2;
    private braraVia.Controls.ScCodeInput edtCode2;
    private System.Windows.Forms.Label txtName2;
    private System.Windows.Forms.Label txtProfileName2;
    private System.Windows.Forms.Label txtProfId2;
    private System.Windows.Forms.Label txtCode2;
    private System.Windows.Forms.GroupBox frmObj1;
    private System.Windows.Forms.Button pbObj1;
    private System.Windows.Forms.TextBox edtName1;
    private System.Windows.Forms.TextBox edtProfileName1;
    private System.Windows.Forms.TextBox edtProfId1;
    private braraVia.Controls.ScCodeInput edtCode1;
    private System.Windows.Forms.Label txtName1;
    private System.Windows.Forms.Label txtProfileName1;
    private System.Windows.Forms.Label txtProfId1;
    private System.Windows.Forms.Label txtCode1;

    /// <summary>
    /// Verfügbare Ressourcen bereinigen.
    /// </summary>
    /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Vom Komponenten-Designer generierter Code

    /// <summary>
    /// Erforderliche Methode für die Designerunterstützung.
    /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
    /// </summary>
    private void InitializeComponent()
    {
      this.frmList = new System.Windows.Forms.GroupBox();
      this.splObj = new System.Windows.Forms.SplitContainer();
      this.frmObj1 = new System.Windows.Forms.GroupBox();
      this.pbObj1 = new System.Windows.Forms.Button();
      this.edtName1 = new System.Windows.Forms.TextBox();
      this.edtProfileName1 = new System.Windows.Forms.TextBox();
      this.edtProfId1 = new System.Windows.Forms.TextBox();
      this.edtCode1 = new braraVia.Controls.ScCodeInput();
      this.txtName1 = new System.Windows.Forms.Label();
      this.txtProfileName1 = new System.Windows.Forms.Label();
      this.txtProfId1 = new System.Windows.Forms.Label();
      this.txtCode1 = new System.Windows.Forms.Label();
      this.frmObj2 = new System.Windows.Forms.GroupBox();
      this.pbObj2 = new System.Windows.Forms.Button();
      this.edtName2 = new System.Windows.Forms.TextBox();
      this.edtProfileName2 = new System.Windows.Forms.TextBox();
      this.edtProfId2 = new System.Windows.Forms.TextBox();
      this.edtCode2 = new braraVia.Controls.ScCodeInput();
      this.txtName2 = new System.Windows.Forms.Label();
      this.txtProfileName2 = new System.Windows.Forms.Label();
      this.txtProfId2 = new System.Windows.Forms.Label();
      this.txtCode2 = new System.Windows.Forms.Label();
      this.lstDif = new System.Windows.Forms.ListView();
      this.chbAll = new System.Windows.Forms.CheckBox();
      this.frmList.SuspendLayout();
      this.splObj.Panel1.SuspendLayout();
      this.splObj.Panel2.SuspendLayout();
      this.splObj.SuspendLayout();
      this.frmObj1.SuspendLayout();
      this.frmObj2.SuspendLayout();
      this.SuspendLayout();
      // 
      // pbHelp
      // 
      this.pbHelp.Location = new System.Drawing.Point(606, 394);
      this.pbHelp.Visible = false;
      // 
      // pbCancel
      // 
      this.pbCancel.Location = new System.Drawing.Point(512, 394);
      this.pbCancel.Size = new System.Drawing.Size(181, 24);
      this.pbCancel.Text = "Schließen";
      this.pbCancel.Click += new System.EventHandler(this.OnCancel);
      // 
      // pbAccept
      // 
      this.pbAccept.Location = new System.Drawing.Point(418, 394);
      this.pbAccept.Visible = false;
      // 
      // frmList
      // 
      this.frmList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.frmList.Controls.Add(this.splObj);
      this.frmList.Controls.Add(this.lstDif);
      this.frmList.Controls.Add(this.chbAll);
      this.frmList.Location = new System.Drawing.Point(12, 12);
      this.frmList.Name = "frmList";
      this.frmList.Size = new System.Drawing.Size(681, 376);
      this.frmList.TabIndex = 3;
      this.frmList.TabStop = false;
      this.frmList.Text = "Wählen Sie Objekt 1 und 2 aus, um beide miteinander zu vergleichen";
      // 
      // splObj
      // 
      this.splObj.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.splObj.IsSplitterFixed = true;
      this.splObj.Location = new System.Drawing.Point(6, 21);
      this.splObj.Name = "splObj";
      // 
      // splObj.Panel1
      // 
      this.splObj.Panel1.Controls.Add(this.frmObj1);
      // 
      // splObj.Panel2
      // 
      this.splObj.Panel2.Controls.Add(this.frmObj2);
      this.splObj.Size = new System.Drawing.Size(669, 135);
      this.splObj.SplitterDistance = 333;
      this.splObj.TabIndex = 1;
      // 
      // frmObj1
      // 
      this.frmObj1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.frmObj1.Controls.Add(this.pbObj1);
      this.frmObj1.Controls.Add(this.edtName1);
      this.frmObj1.Controls.Add(this.edtProfileName1);
      this.frmObj1.Controls.Add(this.edtProfId1);
      this.frmObj1.Controls.Add(this.edtCode1);
      this.frmObj1.Controls.Add(this.txtName1);
      this.frmObj1.Controls.Add(this.txtProfileName1);
      this.frmObj1.Controls.Add(this.txtProfId1);
      this.frmObj1.Controls.Add(this.txtCode1);
      this.frmObj1.Location = new System.Drawing.Point(2, 1);
      this.frmObj1.Name = "frmObj1";
      this.frmObj1.Size = new System.Drawing.Size(330, 132);
      this.frmObj1.TabIndex = 1;
      this.frmObj1.TabStop = false;
      this.frmObj1.Text = "Objekt 1";
      // 
      // pbObj1
      // 
      this.pbObj1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.pbObj1.Location = new System.Drawing.Point(212, 13);
      this.pbObj1.Name = "pbObj1";
      this.pbObj1.Size = new System.Drawing.Size(112, 23);
      this.pbObj1.TabIndex = 12;
      this.pbObj1.Text = "wählen >";
      this.pbObj1.UseVisualStyleBackColor = true;
      this.pbObj1.Click += new System.EventHandler(this.OnSelObj1);
      // 
      // edtName1
      // 
      this.edtName1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtName1.Location = new System.Drawing.Point(111, 87);
      this.edtName1.Multiline = true;
      this.edtName1.Name = "edtName1";
      this.edtName1.ReadOnly = true;
      this.edtName1.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.edtName1.Size = new System.Drawing.Size(213, 39);
      this.edtName1.TabIndex = 11;
      // 
      // edtProfileName1
      // 
      this.edtProfileName1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtProfileName1.Location = new System.Drawing.Point(111, 63);
      this.edtProfileName1.Name = "edtProfileName1";
      this.edtProfileName1.ReadOnly = true;
      this.edtProfileName1.Size = new System.Drawing.Size(213, 22);
      this.edtProfileName1.TabIndex = 10;
      // 
      // edtProfId1
      // 
      this.edtProfId1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtProfId1.Location = new System.Drawing.Point(111, 39);
      this.edtProfId1.Name = "edtProfId1";
      this.edtProfId1.ReadOnly = true;
      this.edtProfId1.Size = new System.Drawing.Size(213, 22);
      this.edtProfId1.TabIndex = 9;
      // 
      // edtCode1
      // 
      this.edtCode1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtCode1.Location = new System.Drawing.Point(111, 15);
      this.edtCode1.Name = "edtCode1";
      this.edtCode1.ReadOnly = true;
      this.edtCode1.Size = new System.Drawing.Size(95, 22);
      this.edtCode1.TabIndex = 8;
      this.edtCode1.Value = "";
      // 
      // txtName1
      // 
      this.txtName1.AutoSize = true;
      this.txtName1.Location = new System.Drawing.Point(6, 90);
      this.txtName1.Name = "txtName1";
      this.txtName1.Size = new System.Drawing.Size(77, 13);
      this.txtName1.TabIndex = 7;
      this.txtName1.Text = "Bezeichnung:";
      // 
      // txtProfileName1
      // 
      this.txtProfileName1.AutoSize = true;
      this.txtProfileName1.Location = new System.Drawing.Point(6, 66);
      this.txtProfileName1.Name = "txtProfileName1";
      this.txtProfileName1.Size = new System.Drawing.Size(73, 13);
      this.txtProfileName1.TabIndex = 6;
      this.txtProfileName1.Text = "Objektprofil:";
      // 
      // txtProfId1
      // 
      this.txtProfId1.AutoSize = true;
      this.txtProfId1.Location = new System.Drawing.Point(6, 42);
      this.txtProfId1.Name = "txtProfId1";
      this.txtProfId1.Size = new System.Drawing.Size(52, 13);
      this.txtProfId1.TabIndex = 5;
      this.txtProfId1.Text = "Profil-ID:";
      // 
      // txtCode1
      // 
      this.txtCode1.AutoSize = true;
      this.txtCode1.Location = new System.Drawing.Point(6, 18);
      this.txtCode1.Name = "txtCode1";
      this.txtCode1.Size = new System.Drawing.Size(99, 13);
      this.txtCode1.TabIndex = 4;
      this.txtCode1.Text = "Schlüsselnummer:";
      // 
      // frmObj2
      // 
      this.frmObj2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.frmObj2.Controls.Add(this.pbObj2);
      this.frmObj2.Controls.Add(this.edtName2);
      this.frmObj2.Controls.Add(this.edtProfileName2);
      this.frmObj2.Controls.Add(this.edtProfId2);
      this.frmObj2.Controls.Add(this.edtCode2);
      this.frmObj2.Controls.Add(this.txtName2);
      this.frmObj2.Controls.Add(this.txtProfileName2);
      this.frmObj2.Controls.Add(this.txtProfId2);
      this.frmObj2.Controls.Add(this.txtCode2);
      this.frmObj2.Location = new System.Drawing.Point(-1, 1);
      this.frmObj2.Name = "frmObj2";
      this.frmObj2.Size = new System.Drawing.Size(330, 132);
      this.frmObj2.TabIndex = 1;
      this.frmObj2.TabStop = false;
      this.frmObj2.Text = "Objekt 2";
      // 
      // pbObj2
      // 
      this.pbObj2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
      this.pbObj2.Location = new System.Drawing.Point(212, 13);
      this.pbObj2.Name = "pbObj2";
      this.pbObj2.Size = new System.Drawing.Size(112, 23);
      this.pbObj2.TabIndex = 12;
      this.pbObj2.Text = "wählen >";
      this.pbObj2.UseVisualStyleBackColor = true;
      this.pbObj2.Click += new System.EventHandler(this.OnSelObj2);
      // 
      // edtName2
      // 
      this.edtName2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtName2.Location = new System.Drawing.Point(111, 87);
      this.edtName2.Multiline = true;
      this.edtName2.Name = "edtName2";
      this.edtName2.ReadOnly = true;
      this.edtName2.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
      this.edtName2.Size = new System.Drawing.Size(213, 39);
      this.edtName2.TabIndex = 11;
      // 
      // edtProfileName2
      // 
      this.edtProfileName2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtProfileName2.Location = new System.Drawing.Point(111, 63);
      this.edtProfileName2.Name = "edtProfileName2";
      this.edtProfileName2.ReadOnly = true;
      this.edtProfileName2.Size = new System.Drawing.Size(213, 22);
      this.edtProfileName2.TabIndex = 10;
      // 
      // edtProfId2
      // 
      this.edtProfId2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtProfId2.Location = new System.Drawing.Point(111, 39);
      this.edtProfId2.Name = "edtProfId2";
      this.edtProfId2.ReadOnly = true;
      this.edtProfId2.Size = new System.Drawing.Size(213, 22);
      this.edtProfId2.TabIndex = 9;
      // 
      // edtCode2
      // 
      this.edtCode2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.edtCode2.Location = new System.Drawing.Point(111, 15);
      this.edtCode2.Name = "edtCode2";
      this.edtCode2.ReadOnly = true;
      this.edtCode2.Size = new System.Drawing.Size(95, 22);
      this.edtCode2.TabIndex = 8;
      this.edtCode2.Value = "";
      // 
      // txtName2
      // 
      this.txtName2.AutoSize = true;
      this.txtName2.Location = new System.Drawing.Point(6, 90);
      this.txtName2.Name = "txtName2";
      this.txtName2.Size = new System.Drawing.Size(77, 13);
      this.txtName2.TabIndex = 7;
      this.txtName2.Text = "Bezeichnung:";
      // 
      // txtProfileName2
      // 
      this.txtProfileName2.AutoSize = true;
      this.txtProfileName2.Location = new System.Drawing.Point(6, 66);
      this.txtProfileName2.Name = "txtProfileName2";
      this.txtProfileName2.Size = new System.Drawing.Size(73, 13);
      this.txtProfileName2.TabIndex = 6;
      this.txtProfileName2.Text = "Objektprofil:";
      // 
      // txtProfId2
      // 
      this.txtProfId2.AutoSize = true;
      this.txtProfId2.Location = new System.Drawing.Point(6, 42);
      this.txtProfId2.Name = "txtProfId2";
      this.txtProfId2.Size = new System.Drawing.Size(52, 13);
      this.txtProfId2.TabIndex = 5;
      this.txtProfId2.Text = "Profil-ID:";
      // 
      // txtCode2
      // 
      this.txtCode2.AutoSize = true;
      this.txtCode2.Location = new System.Drawing.Point(6, 18);
      this.txtCode2.Name = "txtCode2";
      this.txtCode2.Size = new System.Drawing.Size(99, 13);
      this.txtCode2.TabIndex = 4;
      this.txtCode2.Text = "Schlüsselnummer:";
      // 
      // lstDif
      // 
      this.lstDif.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lstDif.FullRowSelect = true;
      this.lstDif.HideSelection = false;
      this.lstDif.Location = new System.Drawing.Point(6, 162);
      this.lstDif.Name = "lstDif";
      this.lstDif.ShowGroups = false;
      this.lstDif.Size = new System.Drawing.Size(669, 187);
      this.lstDif.TabIndex = 0;
      this.lstDif.UseCompatibleStateImageBehavior = false;
      this.lstDif.View = System.Windows.Forms.View.Details;
      this.lstDif.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDown);
      this.lstDif.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDblClicked);
      // 
      // chbAll
      // 
      this.chbAll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.chbAll.AutoSize = true;
      this.chbAll.Location = new System.Drawing.Point(6, 355);
      this.chbAll.Name = "chbAll";
      this.chbAll.Size = new System.Drawing.Size(109, 17);
      this.chbAll.TabIndex = 4;
      this.chbAll.Text = "Alle Felder zeigen";
      this.chbAll.UseVisualStyleBackColor = true;
      this.chbAll.CheckedChanged += new System.EventHandler(this.OnCheckChanged);
      // 
      // ScObjCompare
      // 
      this.ClientSize = new System.Drawing.Size(706, 430);
      this.Controls.Add(this.frmList);
      this.MaximizeBox = true;
      this.MinimizeBox = true;
      this.Name = "ScObjCompare";
      this.ShowInTaskbar = true;
      this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.OnClosed);
      this.Load += new System.EventHandler(this.OnInitialize);
      this.SizeChanged += new System.EventHandler(this.OnSize);
      this.Controls.SetChildIndex(this.frmList, 0);
      this.Controls.SetChildIndex(this.pbHelp, 0);
      this.Controls.SetChildIndex(this.pbCancel, 0);
      this.Controls.SetChildIndex(this.pbAccept, 0);
      this.frmList.ResumeLayout(false);
      this.frmList.PerformLayout();
      this.splObj.Panel1.ResumeLayout(false);
      this.splObj.Panel2.ResumeLayout(false);
      this.splObj.ResumeLayout(false);
      this.frmObj1.ResumeLayout(false);
      this.frmObj1.PerformLayout();
      this.frmObj2.ResumeLayout(false);
      this.frmObj2.PerformLayout();
      this.ResumeLayout(false);

    }

    #endregion

  }
}
