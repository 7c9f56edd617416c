/*
 * Dialog for choosing a new code below a parent level in an object profile. On Load it fills the
 * embedded ScObjSelector, maps the given parent code to its category, proposes the next code via
 * GetNext and only then sets _IsInit. After that, every edit, tree selection or profile change
 * runs CheckCode, which sets the accept button and the colored hint text. Closing with OK checks
 * again, and SelectedObject hands out profile, code and parent only after a successful OK.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using braraVia.Controls;
using braraVia.StadtCAD;
using braraVia.Common;

namespace braraVia.Forms
{
	/// <summary>
	/// Dialog zur Bestimmung einer neuen Schlüsselnummer.
	/// </summary>
	public class ScNewCode : StdModal
	{
		private System.Windows.Forms.GroupBox frmCode;
		private braraVia.Controls.ScObjSelector oScObjSelector;
		private System.Windows.Forms.Label txtCode;
		private braraVia.Controls.ScCodeInput edtCode;
		private System.Windows.Forms.Label txtInfo;
		private System.Windows.Forms.Button pbRetry;
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		#region Lokale Membervariablen
		/// <summary>
		/// Profile ID, not an ObjectProfile object; it is passed to ScObjSelector.Initialize by ID.
		/// </summary>
		private string _Profile = null;
		private string _ParentCode = null;
		/// <summary>
		/// Last proposed or validated code; CheckCode writes it only when the text passes every
		/// check.
		/// </summary>
		private string _Code = null;
		private System.Drawing.Color _ColorOK = System.Drawing.Color.Green;
		private System.Drawing.Color _ColorBad = System.Drawing.Color.Red;
		private bool _AllowChangeProfile = true;
		/// <summary>
		/// Stays false until ScNewCode_Load ends, so TextChanged and selector events fired during
		/// setup do no validation.
		/// </summary>
		private bool _IsInit = false;
		private System.Windows.Forms.ToolTip tpToolTip;
		private System.Windows.Forms.Label vartxtCat;
		private System.Windows.Forms.Label txtCat;
		#endregion // Lokale Membervariablen
		#region Konstruktoren und Destruktoren
		/// <summary>
		/// Konstruktor der Klasse
		/// </summary>
		public ScNewCode()
		{
			//
			// Erforderlich für die Unterstützung des Windows Form-Designers
			//
			InitializeComponent();
		}

		/// <summary>
		/// Bereinigen der verwendeten Ressourcen.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing && components != null )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion // Konstruktoren und Destruktoren
		#region Eigenschaften
		/// <summary>
		/// Gibt an, ob der Benutzer das Profil ändern kann.
		/// </summary>
		public bool AllowChangeProfile
		{
			set{ _AllowChangeProfile = value; }
			get{ return _AllowChangeProfile; }
		}
		/// <summary>
		/// Gibt die neue Schlüsselnummer an oder legt fest.
		/// </summary>
		public string Code
		{
			set{ _Code = value; }
			get{ return _Code; }
		}
		/// <summary>
		/// Gibt die übergeordnete Schlüsselnummer an oder legt fest.
		/// </summary>
		public string ParentCode
		{
			set{ _ParentCode = value; }
			get{ return _ParentCode; }
		}
		/// <summary>
		/// Gibt das Objektprofil der neuen Schlüsselnummer an oder legt fest.
		/// </summary>
		public string Profile
		{
			set{ _Profile = value; }
			get{ return _Profile; }
		}
		/// <summary>
		/// Gibt Objektprofil, neue und übergeordnete Schlüsselnummer an.
		/// </summary>
		/// <remarks>array[0]=Objektprofil, array[1]=neue Schlüsselnummer, array[2]=übergeordnete Schlüsselnummer</remarks>
		public string[] SelectedObject
		{
			get
			{
				// Example: profile "P", parent "A", code "A" gives null even after OK, because
				// parent and code must differ.
				if	( _Profile != null && _ParentCode != null && _Code != null && DialogResult == DialogResult.OK
					&& _ParentCode != _Code)
					return new string[]{_Profile,_Code,_ParentCode};
				else
					return null;
			}
		}
		#endregion // Eigenschaften		
		#region interne Routinen
		private bool CheckCode()
		{
			// Before Load has finished this returns false and leaves pbAccept and txtInfo
			// untouched.
			if	(_IsInit)
			{
				string strCode = edtCode.Text;
				bool bRet = false;
				string strInfo = null;
				if(strCode == null || strCode=="")
				{
					strInfo = "Der Wert für die Schlüsselnummer ist ungültig. Geben Sie eine mindestens 5-stellige Schlüsselnummer ein.";
				}
				else
				{
					// The checks run in order (empty, fewer than 5 characters, already present),
					// and the first failing one sets the message.
					if(strCode.Length < 5)
					{
						strInfo = "Die Anzahl der Stellen ist zu klein. Geben Sie eine mindestens 5-stellige Schlüsselnummer ein.";
					}
					else
					{
						// SelectObject serves as the existence test: true means the code is found
						// in the loaded profile's tree.
						if(oScObjSelector.ScCodeTree.SelectObject(strCode))
						{
							strInfo = "Die Schlüsselnummer existiert bereits. Geben Sie eine andere 5-stellige Schlüsselnummer ein.";
						}
						else
						{
							strInfo = "Die eingegebene Schlüsselnummer ist korrekt. Sie können diese Schlüsselnummer verwenden.";
							bRet = true;
							_Code = strCode;
						}
					}
				}
				// The accept button is enabled only while the current text is valid; Refresh
				// repaints the hint at once.
				pbAccept.Enabled = bRet;
				txtInfo.ForeColor = (bRet) ? _ColorOK : _ColorBad;
				txtInfo.Text = strInfo;
				txtInfo.Refresh();
				return bRet;
			}
			else
				return _IsInit;
		}
		#endregion // interne Routinen
		#region Ereignisroutinen
		private void ScNewCode_Load(object sender, System.EventArgs e)
		{
			pbRetry.Image = braraVia.Common.Convert.RessourceImage(braraVia.Properties.Resources.icoRebuild);
			// Init...
			if(_Profile == null || _Profile=="") _Profile=ObjectProfile.IdSonstiges;
			// An empty profile has fallen back to IdSonstiges just above; a null parent becomes ""
			// so GetCategory gets a string.
			if(_ParentCode == null) _ParentCode="";

			// An empty code leaves no object marked when the tree is first filled.
			oScObjSelector.Initialize(_Profile,"");
			_ParentCode = oScObjSelector.ScCodeTree.Objects.GetCategory(_ParentCode);
			oScObjSelector.ScCodeTree.SelectObject(_ParentCode);
			vartxtCat.Text = _ParentCode;
			// The text is set while _IsInit is still false, so this proposal is checked once, by
			// the CheckCode call below.
			_Code = oScObjSelector.ScCodeTree.Objects.GetNext(ParentCode);
			if(_ParentCode != null) edtCode.Text = _Code;
			// With AllowChangeProfile false the profile list is locked and the caption says which
			// profile is in use.
			oScObjSelector.ObjProfileList.Enabled = _AllowChangeProfile;
			oScObjSelector.Caption = (_AllowChangeProfile) ? "Objektprofil wählen:" : "Im Objektprofil:";
			_IsInit = true;
			CheckCode();
		}

		private void ScNewCode_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			// Closing with OK is cancelled if the code no longer passes CheckCode, so the dialog
			// stays open.
			if(DialogResult == DialogResult.OK)
				e.Cancel = !CheckCode();
		}

		private void oScObjSelector_SelectedObjectChanged(object sender, braraVia.Controls.ScObjSelectorEventArgs e)
		{
			if	(e!=null && e.SelectedObject!=null && _IsInit)
			{
				// The clicked node becomes the parent level and the start text; setting
				// edtCode.Text runs CheckCode via edtCode_TextChanged.
				_ParentCode = e.SelectedObject.Code;
				_Code = _ParentCode;
				edtCode.Text = _ParentCode;
				vartxtCat.Text = _ParentCode;
			}
		}

		private void oScObjSelector_SelectedProfileChanged(object sender, braraVia.Controls.ScObjSelectorEventArgs e)
		{
			if	(e!=null && e.SelectedProfile!=null && _IsInit)
			{
				// The tree now holds another profile's codes, so the same text is checked again
				// against them.
				_Profile = e.SelectedProfile.ID;
				CheckCode();
			}
		}

		private void edtCode_TextChanged(object sender, System.EventArgs e)
		{
			if(_IsInit)
				CheckCode();
		}

		private void pbAccept_Click(object sender, System.EventArgs e)
		{
			if(CheckCode())
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void pbRetry_Click(object sender, System.EventArgs e)
		{
			// A parent level is required to search for the next code; without one the user gets a
			// hint instead.
			if	(ParentCode != null && ParentCode!="")
			{
				_Code = oScObjSelector.ScCodeTree.Objects.GetNext(ParentCode);
				edtCode.Text = _Code;
			}
			else
				MsgBox.ShowHint("Bitte markieren Sie zunächst eine Ebene in der Baumstruktur, "+ScProduct.ScUserName+"!","Suche nach nächster gültiger Schlüsselnummer");
		}
		#endregion // Ereignisroutinen
		#region Designer generierter Code
		/// <summary>
		/// Die zum Designer erforderliche Methode - Ändern Sie nicht
		/// den Inhalt der Methode mit dem Code-Editor!
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.frmCode = new System.Windows.Forms.GroupBox();
            this.pbRetry = new System.Windows.Forms.Button();
            this.vartxtCat = new System.Windows.Forms.Label();
            this.txtCat = new System.Windows.Forms.Label();
            this.txtInfo = new System.Windows.Forms.Label();
            this.txtCode = new System.Windows.Forms.Label();
            this.tpToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.edtCode = new braraVia.Controls.ScCodeInput();
            this.oScObjSelector = new braraVia.Controls.ScObjSelector();
            this.frmCode.SuspendLayout();
            this.SuspendLayout();
            // 
            // pbHelp
            // 
            this.pbHelp.Location = new System.Drawing.Point(236, 289);
            // 
            // pbCancel
            // 
            this.pbCancel.Location = new System.Drawing.Point(142, 289);
            // 
            // pbAccept
            // 
            this.pbAccept.Location = new System.Drawing.Point(48, 289);
            this.pbAccept.Click += new System.EventHandler(this.pbAccept_Click);
            // 
            // frmCode
            // 
            this.frmCode.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.frmCode.Controls.Add(this.pbRetry);
            this.frmCode.Controls.Add(this.vartxtCat);
            this.frmCode.Controls.Add(this.txtCat);
            this.frmCode.Controls.Add(this.txtInfo);
            this.frmCode.Controls.Add(this.edtCode);
            this.frmCode.Controls.Add(this.txtCode);
            this.frmCode.Controls.Add(this.oScObjSelector);
            this.frmCode.Location = new System.Drawing.Point(8, 8);
            this.frmCode.Name = "frmCode";
            this.frmCode.Size = new System.Drawing.Size(316, 271);
            this.frmCode.TabIndex = 3;
            this.frmCode.TabStop = false;
            // 
            // pbRetry
            // 
            this.pbRetry.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pbRetry.Location = new System.Drawing.Point(282, 198);
            this.pbRetry.Name = "pbRetry";
            this.pbRetry.Size = new System.Drawing.Size(24, 24);
            this.pbRetry.TabIndex = 5;
            this.tpToolTip.SetToolTip(this.pbRetry, "Nächste freie Schlüsselnummer suchen");
            this.pbRetry.UseVisualStyleBackColor = true;
            this.pbRetry.Click += new System.EventHandler(this.pbRetry_Click);
            // 
            // vartxtCat
            // 
            this.vartxtCat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.vartxtCat.Location = new System.Drawing.Point(152, 180);
            this.vartxtCat.Name = "vartxtCat";
            this.vartxtCat.Size = new System.Drawing.Size(154, 16);
            this.vartxtCat.TabIndex = 2;
            // 
            // txtCat
            // 
            this.txtCat.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtCat.Location = new System.Drawing.Point(6, 180);
            this.txtCat.Name = "txtCat";
            this.txtCat.Size = new System.Drawing.Size(131, 16);
            this.txtCat.TabIndex = 1;
            this.txtCat.Text = "In der Ebene:";
            // 
            // txtInfo
            // 
            this.txtInfo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.txtInfo.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.txtInfo.Location = new System.Drawing.Point(6, 228);
            this.txtInfo.Name = "txtInfo";
            this.txtInfo.Size = new System.Drawing.Size(300, 32);
            this.txtInfo.TabIndex = 6;
            // 
            // txtCode
            // 
            this.txtCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.txtCode.Location = new System.Drawing.Point(6, 204);
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(131, 16);
            this.txtCode.TabIndex = 3;
            this.txtCode.Text = "Neue Schlüsselnummer:";
            // 
            // edtCode
            // 
            this.edtCode.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.edtCode.Location = new System.Drawing.Point(152, 201);
            this.edtCode.Name = "edtCode";
            this.edtCode.Size = new System.Drawing.Size(124, 20);
            this.edtCode.TabIndex = 4;
            this.edtCode.Value = "";
            this.edtCode.TextChanged += new System.EventHandler(this.edtCode_TextChanged);
            // 
            // oScObjSelector
            // 
            this.oScObjSelector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.oScObjSelector.Caption = "Objektprofil wählen:";
            this.oScObjSelector.Code = null;
            this.oScObjSelector.Location = new System.Drawing.Point(8, 12);
            this.oScObjSelector.MinimumSize = new System.Drawing.Size(264, 100);
            this.oScObjSelector.Name = "oScObjSelector";
            braraVia.StadtCAD.ScDbObj scDbObj1 = new braraVia.StadtCAD.ScDbObj();
            scDbObj1.Code = "";
            scDbObj1.Icon = -1;
            scDbObj1.Name = "";
            scDbObj1.Parent = "";
            scDbObj1.Type = braraVia.StadtCAD.GeometryType.None;
            this.oScObjSelector.Object = scDbObj1;
            this.oScObjSelector.ObjectProfile = null;
            this.oScObjSelector.Size = new System.Drawing.Size(298, 154);
            this.oScObjSelector.TabIndex = 0;
            this.oScObjSelector.SelectedProfileChanged += new braraVia.Controls.ScObjSelectorEventHandler(this.oScObjSelector_SelectedProfileChanged);
            this.oScObjSelector.SelectedObjectChanged += new braraVia.Controls.ScObjSelectorEventHandler(this.oScObjSelector_SelectedObjectChanged);
            // 
            // ScNewCode
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(334, 325);
            this.Controls.Add(this.frmCode);
            this.Help = "d_34_SCDB_SELECT_NEW";
            this.MinimumSize = new System.Drawing.Size(350, 286);
            this.Name = "ScNewCode";
            this.Text = "Neue Schlüsselnummer bestimmen";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ScNewCode_FormClosing);
            this.Load += new System.EventHandler(this.ScNewCode_Load);
            this.Controls.SetChildIndex(this.pbCancel, 0);
            this.Controls.SetChildIndex(this.pbAccept, 0);
            this.Controls.SetChildIndex(this.pbHelp, 0);
            this.Controls.SetChildIndex(this.frmCode, 0);
            this.frmCode.ResumeLayout(false);
            this.frmCode.PerformLayout();
            this.ResumeLayout(false);

		}
		#endregion // Designer generierter Code
	}
}
