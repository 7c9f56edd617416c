/*
 * Modal dialog for picking one object definition from an object profile through the embedded
 * ScObjSelector. Callers set Profile and Code before showing it, and on Load both are handed to
 * Selector.Initialize. Each selection change writes the current profile ID and code back into
 * them, so after an OK result they hold the chosen pair. The accept button is enabled only while
 * the current object has a code, is not a folder, and has a type inside AllowedType.
 */
using braraVia.StadtCAD;
using braraVia.Properties;
using System;
using System.Windows.Forms;

namespace braraVia.Forms
{
	public class ScObjSelect : StdModal
	{
        #region " Public " 

            public GeometryType AllowedType
            {
                get
                {
                    return _AllowedType;
                }
                set
                {
                    _AllowedType = value;
                }
            }

            public string Profile
            {
                get
                {
                    return _Profile;
                }
                set
                {
                    _Profile = value;
                }
            }

            public string Code
            {
                get
                {
                    return _Code;
                }
                set
                {
                    _Code = value;
                }
            }

        #endregion

        #region " Fields "

            private string _Profile;
            private string _Code;
            /// <summary>
            /// Flag mask of the geometry types that may be chosen; by default it holds polygons,
            /// lines, blocks and points.
            /// </summary>
            private GeometryType _AllowedType = GeometryType.Polygon | GeometryType.Polyline | GeometryType.Block | GeometryType.Point;

        #endregion
	
        #region " Private Methods "

            /// <summary>
            /// Sets the accept button state on each call and returns it, so the double-click
            /// handler can reuse the same check. A type passes the mask test only if AND-ing it
            /// with AllowedType leaves it unchanged, that is, every bit of the type is in the mask.
            /// Folders are rejected separately, whatever the mask says.
            /// </summary>
            private bool EnableAccept(ScDbObj oScObj)
            {
                bool blnEnable = oScObj.Code != null && oScObj.Code != "" && oScObj.Type != GeometryType.UndefinedOrFolder 
                                 && (_AllowedType & oScObj.Type) == oScObj.Type;
                pbAccept.Enabled = blnEnable;
                return blnEnable;
            }
            
        #endregion
                    
	    #region " Event-Handler "
            private void ScObjSelect_Load(object sender, EventArgs e)
            {
                this.Text = braraVia.Properties.Version.Name + " Objektdefinition wählen";

                // Initialize runs before the button check so that Selector.Object already reflects
                // the preselected profile and code.
                Selector.Initialize(_Profile, _Code);

                this.EnableAccept(Selector.Object);
            }
            
            private void Selector_ObjectDblClicked(object sender, Controls.ScObjSelectorEventArgs e)
            {
                // A double click on an acceptable object both stores the selection and closes the
                // dialog with OK; on any other object it does nothing.
                if(e.SelectedProfile != null && e.SelectedObject.Code != null && EnableAccept(e.SelectedObject))
                {
                    _Profile = e.SelectedProfile.ID;
                    _Code = e.SelectedObject.Code;
                    this.DialogResult = DialogResult.OK;
                    this.Close();
                }
            }

            private void Selector_SelectedObjectChanged(object sender, Controls.ScObjSelectorEventArgs e)
            {
                // Keeping the fields in step with the selection means Profile and Code always
                // report what the selector currently shows.
                _Profile = e.SelectedProfile.ID;
                _Code = e.SelectedObject.Code;
                EnableAccept(e.SelectedObject);
            }

            private void Selector_SelectedProfileChanged(object sender, Controls.ScObjSelectorEventArgs e)
            {                
                // Takes both values from the event, as for an object change, and recomputes the
                // button state for the object shown with the new profile.
                _Profile = e.SelectedProfile.ID;
                _Code = e.SelectedObject.Code;
                EnableAccept(e.SelectedObject);
            }
            
		#endregion

        #region " Control Code "
            private System.Windows.Forms.GroupBox frmSel;
            private braraVia.Controls.ScObjSelector Selector;

        #endregion

        #region " Designer Code "

            private System.ComponentModel.IContainer components = null;

            /// <summary>
            /// Clean up any resources being used.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            /// <summary>
            /// Required method for Designer support - do not modify
            /// the contents of this method with the code editor.
            /// </summary>
            private void InitializeComponent()
            {
                braraVia.StadtCAD.ScDbObj sValue = new braraVia.StadtCAD.ScDbObj();
                this.frmSel = new System.Windows.Forms.GroupBox();
                this.Selector = new braraVia.Controls.ScObjSelector();
                this.frmSel.SuspendLayout();
                this.SuspendLayout();
                // 
                // pbHelp
                // 
                this.pbHelp.Location = new System.Drawing.Point(416, 245);
                // 
                // pbCancel
                // 
                this.pbCancel.Location = new System.Drawing.Point(322, 245);
                // 
                // pbAccept
                // 
                this.pbAccept.Location = new System.Drawing.Point(228, 245);
                // 
                // frmSel
                // 
                this.frmSel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                            | System.Windows.Forms.AnchorStyles.Left)
                            | System.Windows.Forms.AnchorStyles.Right)));
                this.frmSel.Controls.Add(this.Selector);
                this.frmSel.Location = new System.Drawing.Point(8, 8);
                this.frmSel.Name = "frmSel";
                this.frmSel.Size = new System.Drawing.Size(496, 231);
                this.frmSel.TabIndex = 3;
                this.frmSel.TabStop = false;
                // 
                // Selector
                // 
                this.Selector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                            | System.Windows.Forms.AnchorStyles.Left)
                            | System.Windows.Forms.AnchorStyles.Right)));
                this.Selector.Caption = "Objektprofil wählen:";
                this.Selector.Code = null;
                this.Selector.Location = new System.Drawing.Point(6, 11);
                this.Selector.MinimumSize = new System.Drawing.Size(264, 100);
                this.Selector.Name = "Selector";
                this.Selector.Object = sValue;
                this.Selector.ObjectProfile = null;
                this.Selector.Size = new System.Drawing.Size(483, 214);
                this.Selector.TabIndex = 0;
                this.Selector.SelectedProfileChanged += new braraVia.Controls.ScObjSelectorEventHandler(this.Selector_SelectedProfileChanged);
                this.Selector.SelectedObjectChanged += new braraVia.Controls.ScObjSelectorEventHandler(this.Selector_SelectedObjectChanged);
                this.Selector.ObjectDblClicked += new braraVia.Controls.ScObjSelectorEventHandler(this.Selector_ObjectDblClicked);
                // 
                // ScObjSelect
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(512, 281);
                this.Controls.Add(this.frmSel);
                this.Help = "d_34_SCOBJSELECT";
                this.MinimumSize = new System.Drawing.Size(528, 319);
                this.Name = "ScObjSelect";
                this.Text = "StadtCAD-Objektdefinition wählen";
                this.Load += new System.EventHandler(this.ScObjSelect_Load);
                this.Controls.SetChildIndex(this.frmSel, 0);
                this.Controls.SetChildIndex(this.pbHelp, 0);
                this.Controls.SetChildIndex(this.pbCancel, 0);
                this.Controls.SetChildIndex(this.pbAccept, 0);
                this.frmSel.ResumeLayout(false);
                this.ResumeLayout(false);

            }

            /// <summary>
            /// Builds the controls and wires the selector events; Profile and Code have to be set
            /// after this and before the form loads.
            /// </summary>
            public ScObjSelect()
            {
                InitializeComponent();
            }

        #endregion
	}

}
