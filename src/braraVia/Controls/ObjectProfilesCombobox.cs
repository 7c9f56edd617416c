/*
 * Owner-drawn drop-down list that shows object profiles, each with an icon in front of its name.
 * Until FillList is called it holds one placeholder string, which the typed accessors
 * SelectedProfile and SelectedProfileId report as null. FillList copies ObjectProfiles.Installed
 * into Items, and the SelectProfile overloads then pick an entry from the active profile, by
 * object or by ID, each returning the resulting index or -1. OnDrawItem paints every entry and
 * greys it out while the control is disabled.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using braraVia.Common;
using braraVia.StadtCAD;

namespace braraVia.Controls
{
    public class ObjectProfilesCombobox : ImageComboBox
    {
        /// <summary>
        /// These are shared by all instances: grey brush and colour for the disabled look, plus the
        /// profile icon and an Image copy of it, because ControlPaint.DrawImageDisabled takes an
        /// Image rather than an Icon.
        /// </summary>
        private static SolidBrush _GrayedText = new SolidBrush(Color.FromKnownColor(KnownColor.GrayText));
        private static Color _ControlColor = Color.FromKnownColor(KnownColor.ControlText);
        private static Icon _ProfileIcon = Properties.Resources.icoProfile;
        private static System.Drawing.Image _ProfileImage = Common.Convert.RessourceImage(_ProfileIcon);
        /// <summary>
        /// Built once in the constructor from the ForeColor of that moment, so a later ForeColor
        /// change does not reach the drawn text.
        /// </summary>
        private SolidBrush _ForeColor = null;

        [Description("Ruft das ausgewählte Objektprofil ab")]
        [Category("Daten")]
        public ObjectProfile SelectedProfile
        {
            get {
                // The type test is what turns the placeholder string into null; an empty list or
                // SelectedIndex -1 also gives null.
                return (this.Items.Count > 0 && this.SelectedIndex >= 0 && this.SelectedItem is ObjectProfile)
                    ? (ObjectProfile)this.SelectedItem
                    : null;
            }
        }

        [Description("Ruft die ID des ausgewählten Objektprofils ab")]
        [Category("Daten")]
        public String SelectedProfileId
        {
            get
            {
                return (this.Items.Count > 0 && this.SelectedIndex >= 0 && this.SelectedItem is ObjectProfile)
                    ? ((ObjectProfile)this.SelectedItem).ID
                    : null;
            }
        }

        //------------------------------------------------------------------------------
        // Konstruktor
        //------------------------------------------------------------------------------
        public ObjectProfilesCombobox()
        {
            DrawMode = DrawMode.OwnerDrawFixed;
            DropDownStyle = ComboBoxStyle.DropDownList;
            // The placeholder is a plain string, so it shows in the box but never counts as a
            // profile; the Clear in FillList removes it.
            if (this.Items.Count == 0)
            {
                this.Items.Add("Liste der Objektprofile");
                this.SelectedIndex = 0;
            }
            _ForeColor = new SolidBrush(ForeColor);
        }

        /// <summary>
        /// Clearing also drops the selection, so SelectedIndex stays -1 until a SelectProfile
        /// overload runs. Profiles appear in the order of Installed, which Rebuild sorts by name.
        /// </summary>
        public void FillList()
        {

            // remove all profiles
            this.Items.Clear();
            // insert all profiles
            foreach (ObjectProfile oProfile in ObjectProfiles.Installed)
            {
                this.Items.Add(oProfile);
            }
        }

        //------------------------------------------------------------------------------
        // select currenlty active profile 
        //------------------------------------------------------------------------------
        public Int32 SelectProfile()
        {
            ObjectProfile oProfile = ObjectProfiles.ActiveProfile;

            // Contains compares against the objects FillList copied from Installed, so the active
            // profile is found only while Items and Installed are in step; otherwise the selection
            // is cleared.
            if (oProfile != null && Items.Contains(oProfile))
                SelectedItem = oProfile;
            else
                SelectedIndex = -1;
            return this.SelectedIndex;
        }
        //------------------------------------------------------------------------------
        // select a given profile 
        //------------------------------------------------------------------------------
        public Int32 SelectProfile(ObjectProfile oProf)
        {
            if (Items.Count > 0 && oProf != null && Items.Contains(oProf))
                SelectedItem = oProf;
            else
                SelectedIndex = -1;
            return this.SelectedIndex;
        }
        //------------------------------------------------------------------------------
        // select a given profile via its ID
        //------------------------------------------------------------------------------
        public Int32 SelectProfile(string sProfId)
        {
            // The Installed indexer ignores case and yields null for an unknown or null ID, and
            // both cases end in SelectedIndex -1.
            ObjectProfile oProfile = ObjectProfiles.Installed[sProfId];
            if (oProfile != null && Items.Contains(oProfile))
                SelectedItem = oProfile;
            else
                SelectedIndex = -1;
            return this.SelectedIndex;
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Background and focus rectangle are drawn only while enabled; a disabled control
            // skips the base drawing entirely.
            if (this.Enabled)
            {
                base.OnDrawItem(e);
                e.DrawBackground();
                e.DrawFocusRectangle();
            }

            var idx = e.Index;
            // Index -1 arrives when there is no item to paint, for example with nothing selected.
            if (idx < 0) return;

            // The icon sits 2 pixels above the item bounds and the text starts one icon width to
            // the right, e.g. at x = Left + 16 for a 16-pixel icon.
            var thisObj = this.Items[idx]; 
            if (this.Enabled)
                e.Graphics.DrawIcon(_ProfileIcon, e.Bounds.Left, e.Bounds.Top - 2);
            else
                ControlPaint.DrawImageDisabled(e.Graphics, _ProfileImage, e.Bounds.Left, e.Bounds.Top - 2, _ControlColor);


            String profText = "";
            // Items that are not profiles, such as the placeholder string, are drawn through
            // ToString.
            if (thisObj is ObjectProfile)
                profText = ((ObjectProfile)thisObj).Name;
            else
                profText = thisObj.ToString();

            if (this.Enabled)
                e.Graphics.DrawString(
                        profText,   // text
                        this.Font,        // font
                        _ForeColor,     // color of text
                        e.Bounds.Left + _ProfileIcon.Width,   // left border
                        e.Bounds.Top      // upper border
                        );
            else
            {
                e.Graphics.DrawString(
                    profText,   // text
                    this.Font,        // font
                    _GrayedText,     // color of text
                    e.Bounds.Left + _ProfileIcon.Width,   // left border
                    e.Bounds.Top      // upper border
                    );


            }

        }        

    }
}
