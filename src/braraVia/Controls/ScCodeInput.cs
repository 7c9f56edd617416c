/*
 * Text box that holds only digits. Every text assignment, text change and focus loss goes through
 * AssignText, which strips all other characters and keeps the result in _Value. OnKeyDown blocks
 * most printable non-digit keys before they reach the text, and the Text and Value properties
 * expose the filtered string.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using braraVia.Common;
using braraVia.StadtCAD;
using braraVia.Forms;
using braraVia.Properties;


namespace braraVia.Controls
{
    public class ScCodeInput : TextBox
    {
        [Description("Ruft den aktuellen Textwert ab oder weist ihn zu")]
        [Category("Darstellung")]
        public override string Text
        {
            get { return base.Text; }
            set { AssignText(value); }
        }
        
        /// <summary>
        /// Keeps only characters that Char.IsNumber accepts, so "12a-3" becomes "123". A null value
        /// is ignored and leaves both the text and _Value unchanged.
        /// </summary>
        private void AssignText(string strVal)
        {
            if (strVal == null) return;
            if (strVal=="")
                _Value="";
            else
            {
                string strRes = "";
                char[] value = strVal.ToCharArray();
                foreach (char c in value)
                    if (Char.IsNumber(c)) strRes += c;
                _Value = strRes;
            }
            Int32 nKey = 0;
            try
            {
                nKey=System.Convert.ToInt32(strVal);
            }
            catch
            {
            }
            // Writing base.Text raises TextChanged when the text differs, which runs AssignText
            // again on the already filtered string.
            base.Text = _Value;
        }

        [Description("Ruft den aktuellen Textwert ab oder weist ihn zu")]
        [Category("Daten")]
        public string Value{
            get { return _Value; }
            // This setter does no filtering itself, but the base.Text assignment fires TextChanged
            // when the text changes, so AssignText then rewrites both _Value and the shown text
            // with digits only.
            set { _Value=value; base.Text=value; }
        }

        string _Value = "";

        public ScCodeInput()
        {
            this.KeyDown += new KeyEventHandler(OnKeyDown);
            this.Leave += new EventHandler(OnKillFocus);
            this.TextChanged += new EventHandler(OnTextChanged);
        }

        private void OnKeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Key values 48 to 57 are the top-row digits and pass. Key codes below Keys.Help, such
            // as Back, Tab, Enter, the arrows and Delete, also pass, as do the keypad digits;
            // every other key press is suppressed.
            if (!(48 <= e.KeyValue && e.KeyValue <= 57) &&
                    e.KeyCode >= Keys.Help &&
                    (e.KeyCode < Keys.NumPad0 || Keys.NumPad9 < e.KeyCode)
                )
                {
                    e.SuppressKeyPress = true;
                }
        }

        private void OnKillFocus(System.Object sender, EventArgs e)
        {
            AssignText(this.Text);
        }

        private void OnTextChanged(System.Object sender, EventArgs e)
        {
            AssignText(this.Text);
        }
    }
}
