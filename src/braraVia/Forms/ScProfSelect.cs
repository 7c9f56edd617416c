/*
 * Modal list of the installed object profiles, from which one is picked. The rows are filled on
 * Load in the order of ObjectProfiles.Installed, so a row index is also an index into that
 * collection. The selection handler relies on this to set SelectedProfile and to move the check
 * icon. The preselected row is the profile passed in, or the active profile by default, and
 * resizing only adjusts the description column.
 */
using braraVia.StadtCAD;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    public class ScProfSelect : StdModal
    {
        #region " Public Properties "

            public braraVia.StadtCAD.ObjectProfile SelectedProfile
            {
                get
                {
                    return _SelectedProfile;
                }
                set
                {
                    // Null is ignored, so SelectedProfile keeps its previous value.
                    if (value != null)
                        _SelectedProfile = value;
                }
            }

        #endregion

        #region " Form Fields "

            private int LastSelection = 0;

            /// <summary>
            /// Taken when the form is constructed; a caller may replace it before showing the form
            /// to preselect another profile.
            /// </summary>
            private ObjectProfile _SelectedProfile = ObjectProfiles.ActiveProfile;

        #endregion

        #region " Form Event Handlers "

            private void ScProfSelect_Load(object sender, EventArgs e)
            {
                lstProfiles.Columns.Add("Objektprofil", 100);
                lstProfiles.Columns.Add("Beschreibung", 200);
                // The keys match the image indices the selection handler uses: 0 unchecked, 1
                // checked.
                imgList.Images.Add("0", Properties.Resources.icoUnCheck);
                imgList.Images.Add("1", Properties.Resources.icoCheck);

                foreach (braraVia.StadtCAD.ObjectProfile oProf in braraVia.StadtCAD.ObjectProfiles.Installed)
                {
                    var lvi = new ListViewItem(oProf.Name);
                    lvi.SubItems.Add(oProf.Desc);
                    lstProfiles.Items.Add(lvi);
                }

                if (lstProfiles.Items.Count > 0)
                {
                    lstProfiles.AutoResizeColumns(ColumnHeaderAutoResizeStyle.ColumnContent);
                    // After fitting the columns to their content, the form is sized to both column
                    // widths plus 62; widths of 120 and 260 give a form 442 wide.
                    this.Size = new Size(lstProfiles.Columns[0].Width + lstProfiles.Columns[1].Width + 62, this.Size.Height);
                    LastSelection = braraVia.StadtCAD.ObjectProfiles.Installed.IndexOf(_SelectedProfile);
                    // IndexOf gives -1 when the profile is not installed, so the first row is
                    // preselected instead.
                    if (LastSelection < 0)
                        LastSelection = 0;
                    // Selecting the row raises SelectedIndexChanged, which sets the check icon and
                    // SelectedProfile.
                    lstProfiles.SelectedIndices.Add(LastSelection);
                    lstProfiles.FocusedItem = lstProfiles.Items[LastSelection];
                }
            }

            private void ScProfSelect_Resize(object sender, EventArgs e)
            {
                if (lstProfiles.Columns != null && lstProfiles.Columns.Count > 1)
                {
                    // The description column takes the list width less 22 and less the first
                    // column, clamped at zero: 407 - 22 - 120 = 265. The column count guard skips
                    // resizes that happen before Load has added the columns.
                    int i = lstProfiles.Width - 22 - lstProfiles.Columns[0].Width;
                    if (i < 0) i = 0;
                    lstProfiles.Columns[1].Width = i;
                }
            }

            private void lstProfiles_SelectedIndexChanged(object sender, EventArgs e)
            {
                var selectedIndexes = lstProfiles.SelectedIndices;

                // With no row selected nothing changes, and SelectedProfile keeps the last
                // selected row.
                if (selectedIndexes.Count == 1)
                {
                    var sItEnum = selectedIndexes.GetEnumerator();
                    sItEnum.MoveNext();

                    int nItem = (int)sItEnum.Current;

                    foreach (ListViewItem lvi in lstProfiles.Items)
                        lvi.ImageIndex = 0;

                    lstProfiles.Items[nItem].ImageIndex = 1;
                    lstProfiles.EnsureVisible(nItem);

                    _SelectedProfile = braraVia.StadtCAD.ObjectProfiles.Installed[nItem];

                    sItEnum = null;
                }

                selectedIndexes = null;
            }

            private void DoClose(object sender, EventArgs e)
            {
                // Setting DialogResult on the modal form closes it with OK; without exactly one
                // selected row the double click is ignored.
                if (lstProfiles.SelectedItems.Count == 1)
                    lstProfiles.FindForm().DialogResult = DialogResult.OK;
            }

        #endregion

        #region " Form Controls "

            private System.Windows.Forms.ListView lstProfiles;
            private System.Windows.Forms.ImageList imgList;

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
                this.components = new System.ComponentModel.Container();
                this.lstProfiles = new System.Windows.Forms.ListView();
                this.imgList = new System.Windows.Forms.ImageList(this.components);
                this.SuspendLayout();
                // 
                // pbHelp
                // 
                this.pbHelp.Location = new System.Drawing.Point(331, 168);
                this.pbHelp.TabIndex = 3;
                // 
                // pbCancel
                // 
                this.pbCancel.Location = new System.Drawing.Point(237, 168);
                this.pbCancel.TabIndex = 2;
                // 
                // pbAccept
                // 
                this.pbAccept.Location = new System.Drawing.Point(143, 168);
                this.pbAccept.TabIndex = 1;
                // 
                // lstProfiles
                // 
                this.lstProfiles.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
                this.lstProfiles.FullRowSelect = true;
                this.lstProfiles.HideSelection = false;
                this.lstProfiles.LabelWrap = false;
                this.lstProfiles.Location = new System.Drawing.Point(12, 12);
                this.lstProfiles.MultiSelect = false;
                this.lstProfiles.Name = "lstProfiles";
                this.lstProfiles.ShowItemToolTips = true;
                this.lstProfiles.Size = new System.Drawing.Size(407, 150);
                this.lstProfiles.SmallImageList = this.imgList;
                this.lstProfiles.TabIndex = 0;
                this.lstProfiles.UseCompatibleStateImageBehavior = false;
                this.lstProfiles.View = System.Windows.Forms.View.Details;
                this.lstProfiles.SelectedIndexChanged += new System.EventHandler(this.lstProfiles_SelectedIndexChanged);
                this.lstProfiles.DoubleClick += new System.EventHandler(this.DoClose);
                // 
                // imgList
                // 
                this.imgList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
                this.imgList.ImageSize = new System.Drawing.Size(16, 16);
                this.imgList.TransparentColor = System.Drawing.Color.Transparent;
                // 
                // ScProfSelect
                // 
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
                this.ClientSize = new System.Drawing.Size(430, 204);
                this.Controls.Add(this.lstProfiles);
                this.Help = "d_34_SCDB_SELECT_PROF";
                this.MinimumSize = new System.Drawing.Size(400, 200);
                this.Name = "ScProfSelect";
                this.Text = "Verfügbare Objektprofile";
                this.Load += new System.EventHandler(this.ScProfSelect_Load);
                this.Resize += new System.EventHandler(this.ScProfSelect_Resize);
                this.Controls.SetChildIndex(this.pbHelp, 0);
                this.Controls.SetChildIndex(this.pbAccept, 0);
                this.Controls.SetChildIndex(this.pbCancel, 0);
                this.Controls.SetChildIndex(this.lstProfiles, 0);
                this.ResumeLayout(false);
            }

            public ScProfSelect()
            {
                InitializeComponent();
            }
	        #endregion
    }
}
