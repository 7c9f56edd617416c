using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using braraVia.StadtCAD;
using braraVia.Common;

namespace braraVia.Controls
{
	/// <summary>
	/// Steuerelement zur Auswahl eines Objektprofils und einer Schlüsselnummer.
	/// </summary>
	public class ScObjSelector : System.Windows.Forms.UserControl
	{
		#region Designervariablen
		private System.Windows.Forms.Label txtProfile;
		private braraVia.Controls.ObjectProfilesCombobox cbbProfile;
		private braraVia.Controls.ScCodeTree tree;
		private System.Windows.Forms.Label txtProgress;
		#endregion // Designervariablen
		#region lokale Stadtkernvariablen
		/// <summary>
		/// Erforderliche Designervariable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// False while InitializeComponent runs, so designer-triggered selection changes neither
		/// load a profile nor raise events.
		/// </summary>
		private bool _IsInit = false;
		#endregion // lokale Stadtkernvariablen
		#region lokale Ereignisdeklarationen
		private ScObjSelectorEventHandler _SelectedProfileChanged;
		private ScObjSelectorEventHandler _SelectedObjectChanged;
		private ScObjSelectorEventHandler _ObjectDblClicked;
		#endregion
		#region Konstruktoren und Destruktoren
		/// <summary>
		/// Konstruktor der Klasse
		/// </summary>
		public ScObjSelector()
		{
			// Erforderlich für die Unterstützung des Windows Form-Designers
			InitializeComponent();
			// Init...
			_IsInit = true;
			// The label lies over the tree and is shown only while cbbProfile_SelectedIndexChanged
			// loads a profile.
			txtProgress.Visible=false;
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
		/// Ruft die Überschrift ab oder weist sie zu
		/// </summary>
		[Category("Darstellung"),Description("Ruft die Überschrift ab oder weist sie zu")]
		public string Caption
		{
			get{ return txtProfile.Text; }
			set{ txtProfile.Text=value; }
		}
		/// <summary>
		/// Ruft die Baumstruktur ab
		/// </summary>
		[Category("Daten"),Description("Ruft die Baumstruktur ab")]
		public ScCodeTree ScCodeTree
		{
			get{ return tree; }
		}
		/// <summary>
		/// Ruft das Steuerelement mit der Liste der Objektprofile ab
		/// </summary>
		[Category("Daten"),Description("Ruft das Steuerelement mit der Liste der Objektprofile ab")]
		public ObjectProfilesCombobox ObjProfileList
		{
			get{ return cbbProfile; }
		}
		/// <summary>
		/// Ruft die Liste der Objektprofile ab oder weist sie zu
		/// </summary>
		[Category("Daten"),Description("Ruft die Liste der Objektprofile ab oder weist sie zu")]
		public ObjectProfile ObjectProfile
		{
			get{ return cbbProfile.SelectedProfile; }
			set
			{ 
				// Null is ignored and keeps the current selection.
				if(value!=null)
					cbbProfile.SelectProfile(value); 
			}
		}
		/// <summary>
		/// Ruft das Steuerelement mit der Bezeichnung des Verlaufsbalkens ab
		/// </summary>
		[Category("Darstellung"),Description("Ruft das Steuerelement mit der Bezeichnung des Verlaufsbalkens ab")]
		public System.Windows.Forms.Label ProgressLabel
		{
			get{ return txtProgress; }
		}
		/// <summary>
		/// Ruft die markierte Schlüsselnummer ab oder weist sie zu
		/// </summary>
		[Category("Daten"),Description("Ruft die markierte Schlüsselnummer ab oder weist sie zu")]
		public string Code
		{
			get
			{
				// Tag holds the ScDbObj that ScCodeTree.AddItem stored on the node.
				if(tree.SelectedNode != null)
					return ((ScDbObj)tree.SelectedNode.Tag).Code; 
				else
					return null;
			}
			set{ tree.SelectObject(value); }
		}
		/// <summary>
		/// Ruft das markierte StadtCAD-Objekt ab oder weist es zu
		/// </summary>
		[Category("Daten"),Description("Ruft das markierte StadtCAD-Objekt ab oder weist es zu")]
		public ScDbObj Object
		{
			get
			{
				// With no selection this returns a new empty ScDbObj, never null, so event
				// arguments always carry an object.
				if(tree.SelectedNode != null)
					return (ScDbObj)tree.SelectedNode.Tag; 
				else
					return new ScDbObj();
			}
			// Selects by Code; an unknown code leaves the selection unchanged.
			set{ tree.SelectObject(value.Code); }
		}
		#endregion // Eigenschaften
		#region Methoden
		/// <summary>
		/// Initialisiert den Baum mit den Schlüsselnummern eines bestimmten Objektprofils
		/// und markiert die festgelegte Schlüsselnummer.
		/// </summary>
		/// <param name="strProf">Gibt die ID des gewünschten Objektprofils an.
		/// Falls null oder nicht installiert, wird das aktive Objektprofil verwendet.</param>
		/// <param name="strCode">Gibt die zu markierende Schlüsselnummer an.</param>
		public void Initialize(string strProf, string strCode)
		{
			ObjectProfile oProf = null;
			// A null or uninstalled ID falls back to the active profile.
			if(strProf != null)
				oProf = ObjectProfiles.Installed[strProf];
			if(oProf == null)
				oProf = ObjectProfiles.ActiveProfile;

			Initialize(oProf,strCode);
		}
		/// <summary>
		/// Initialisiert den Baum mit den Schlüsselnummern eines bestimmten Objektprofils
		/// und markiert die festgelegte Schlüsselnummer.
		/// </summary>
		/// <param name="oProf">Gibt das gewünschte Objektprofils an.
		/// Falls oProf = null, dann wird das aktuelle 
		/// Datenbankobjektprofil initialisiert</param>
		/// <param name="strCode">Gibt die zu markierende Schlüsselnummer an.</param>
		public void Initialize(ObjectProfile oProf, string strCode)
		{
			// The list must be filled before the profile is selected. The tree is reloaded by
			// cbbProfile_SelectedIndexChanged when the selection changes, so the code is selected
			// only afterwards.
			cbbProfile.FillList();
			if(oProf == null) oProf = braraVia.StadtCAD.ObjectProfiles.ActiveProfile;
			cbbProfile.SelectProfile(oProf);
			tree.SelectObject(strCode);
		}
		#endregion
		#region Ereignisroutinen
		private void cbbProfile_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if	(_IsInit)
			{
				txtProgress.Visible=true;
				// A null SelectedProfile, such as after the selection is cleared, loads the active
				// profile into the tree.
				tree.LoadObjectProfile(cbbProfile.SelectedProfile);
				if(_SelectedProfileChanged!=null)
					_SelectedProfileChanged(cbbProfile,new ScObjSelectorEventArgs(cbbProfile.SelectedProfile,Object));
				txtProgress.Visible=false;
			}
		}
		private void tree_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			// Raised for selections made in code, such as through Code or Initialize, as well as
			// by the user.
			if(_IsInit && _SelectedObjectChanged!=null)
				_SelectedObjectChanged(tree,new ScObjSelectorEventArgs(cbbProfile.SelectedProfile,Object));
		}
		private void tree_DoubleClick(object sender, System.EventArgs e)
		{
			// Raised for a double click anywhere in the tree; Object is then the current selection
			// or an empty ScDbObj.
			if(_IsInit && _ObjectDblClicked!=null)
				_ObjectDblClicked(tree,new ScObjSelectorEventArgs(cbbProfile.SelectedProfile,Object));
		}
		#endregion
		#region Ereignisse
		/// <summary>
		/// Tritt ein, wenn ein anderes Objektprofil ausgewählt wird
		/// </summary>
		[Category("Daten"),Description("Tritt ein, wenn ein anderes Objektprofil ausgewählt wird")]
		public event ScObjSelectorEventHandler SelectedProfileChanged
		{
			add{ _SelectedProfileChanged =(ScObjSelectorEventHandler) System.Delegate.Combine(_SelectedProfileChanged, value); }
			remove{ _SelectedProfileChanged =(ScObjSelectorEventHandler) System.Delegate.Remove(_SelectedProfileChanged, value); }
		}
		/// <summary>
		/// Tritt ein, wenn ein anderes StadtCAD-Objekt ausgewählt wird
		/// </summary>
		[Category("Daten"),Description("Tritt ein, wenn ein anderes StadtCAD-Objekt ausgewählt wird")]
		public event ScObjSelectorEventHandler SelectedObjectChanged
		{
			add{ _SelectedObjectChanged =(ScObjSelectorEventHandler) System.Delegate.Combine(_SelectedObjectChanged, value); }
			remove{ _SelectedObjectChanged =(ScObjSelectorEventHandler) System.Delegate.Remove(_SelectedObjectChanged, value); }
		}
		/// <summary>
		/// Tritt ein, wenn ein StadtCAD-Objekt doppelt geklickt wird
		/// </summary>
		[Category("Daten"),Description("Tritt ein, wenn ein StadtCAD-Objekt doppelt geklickt wird")]
		public event ScObjSelectorEventHandler ObjectDblClicked
		{
			add{ _ObjectDblClicked =(ScObjSelectorEventHandler) System.Delegate.Combine(_ObjectDblClicked, value); }
			remove{ _ObjectDblClicked =(ScObjSelectorEventHandler) System.Delegate.Remove(_ObjectDblClicked, value); }
		}
		#endregion // Ereignisse
		#region Vom Komponenten-Designer generierter Code
		/// <summary> 
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Fläche", 2, 2);
			System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("Kategorie", 0, 0, new System.Windows.Forms.TreeNode[] {
            treeNode3});
			System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Fläche", 2, 2);
			System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Kategorie", 0, 0, new System.Windows.Forms.TreeNode[] {
            treeNode5});
			this.txtProfile = new System.Windows.Forms.Label();
			this.txtProgress = new System.Windows.Forms.Label();
			this.tree = new braraVia.Controls.ScCodeTree();
			this.cbbProfile = new braraVia.Controls.ObjectProfilesCombobox();
			this.SuspendLayout();
			// 
			// txtProfile
			// 
			this.txtProfile.Location = new System.Drawing.Point(0, 11);
			this.txtProfile.Name = "txtProfile";
			this.txtProfile.Size = new System.Drawing.Size(111, 16);
			this.txtProfile.TabIndex = 0;
			this.txtProfile.Text = "Objektprofil wählen:";
			// 
			// txtProgress
			// 
			this.txtProgress.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.txtProgress.BackColor = System.Drawing.SystemColors.Window;
			this.txtProgress.Location = new System.Drawing.Point(3, 38);
			this.txtProgress.Name = "txtProgress";
			this.txtProgress.Size = new System.Drawing.Size(258, 222);
			this.txtProgress.TabIndex = 3;
			this.txtProgress.Text = "Ich lade das Objektprofil...";
			this.txtProgress.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// tree
			// 
			this.tree.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.tree.FullRowSelect = true;
			this.tree.HideSelection = false;
			this.tree.ImageIndex = 0;
			this.tree.Location = new System.Drawing.Point(0, 35);
			this.tree.Name = "tree";
			treeNode3.ImageIndex = 2;
			treeNode3.Name = "Fläche";
			treeNode3.SelectedImageIndex = 2;
			treeNode3.Text = "Fläche";
			treeNode4.ImageIndex = 0;
			treeNode4.Name = "Kategorie";
			treeNode4.SelectedImageIndex = 0;
			treeNode4.Text = "Kategorie";
			treeNode5.ImageIndex = 2;
			treeNode5.Name = "Fläche";
			treeNode5.SelectedImageIndex = 2;
			treeNode5.Text = "Fläche";
			treeNode6.ImageIndex = 0;
			treeNode6.Name = "Kategorie";
			treeNode6.SelectedImageIndex = 0;
			treeNode6.Text = "Kategorie";
			this.tree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode4,
            treeNode6});
			this.tree.Profile = null;
			this.tree.SelectedImageIndex = 0;
			this.tree.ShowNodeToolTips = true;
			this.tree.Size = new System.Drawing.Size(264, 229);
			this.tree.TabIndex = 4;
			this.tree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tree_AfterSelect);
			this.tree.DoubleClick += new System.EventHandler(this.tree_DoubleClick);
			// 
			// cbbProfile
			// 
			this.cbbProfile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.cbbProfile.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbbProfile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbbProfile.FormattingEnabled = true;
			this.cbbProfile.Items.AddRange(new object[] {
            "Liste der Objektprofile",
            "Liste der Objektprofile"});
			this.cbbProfile.Location = new System.Drawing.Point(117, 8);
			this.cbbProfile.Name = "cbbProfile";
			this.cbbProfile.Size = new System.Drawing.Size(147, 21);
			this.cbbProfile.TabIndex = 1;
			this.cbbProfile.SelectedIndexChanged += new System.EventHandler(this.cbbProfile_SelectedIndexChanged);
			// 
			// ScObjSelector
			// 
			this.Controls.Add(this.txtProgress);
			this.Controls.Add(this.tree);
			this.Controls.Add(this.cbbProfile);
			this.Controls.Add(this.txtProfile);
			this.MinimumSize = new System.Drawing.Size(264, 100);
			this.Name = "ScObjSelector";
			this.Size = new System.Drawing.Size(264, 264);
			this.ResumeLayout(false);

		}
		#endregion // Vom Komponenten-Designer generierter Code
	}
	#region Klasse des Ereignisparameters
	/// <summary>
	/// Gibt eine Klasse für die Übergabe von aktualisierten Benutzersteuerelementwerten an.
	/// </summary>
	public class ScObjSelectorEventArgs : System.EventArgs
	{
		#region interne Variablen
		/// <summary>
		/// Set only in the constructor; the arguments cannot be changed afterwards.
		/// </summary>
		private ScDbObj _ScObj;
		private ObjectProfile _Profile;
		#endregion // interne Variablen
		/// <summary>
		/// Ruft das gewählte StadtCAD-Objekt ab
		/// </summary>
		public braraVia.StadtCAD.ScDbObj SelectedObject
		{
			get{ return _ScObj; }
		}
		/// <summary>
		/// Ruft das gewählte Objektprofil ab
		/// </summary>
		public braraVia.StadtCAD.ObjectProfile SelectedProfile
		{
			get{ return _Profile; }
		}
		/// <summary>
		/// Konstruktor der Klasse
		/// </summary>
		/// <param name="oProfile">Objektprofil, dass der Schlüsselnummer zugewiesen ist</param>
		/// <param name="oScObj">StadtCAD-Objekt, das dem Baumknoten zugewiesen ist</param>
		public ScObjSelectorEventArgs(braraVia.StadtCAD.ObjectProfile oProfile, braraVia.StadtCAD.ScDbObj oScObj)
		{
			_Profile = oProfile;
			_ScObj = oScObj;
		}
	}
	#endregion // Klasse des Ereignisparameters
}
