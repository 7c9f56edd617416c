using System;
using System.Drawing;
using System.Windows.Forms;
using braraVia.StadtCAD;

namespace braraVia.Forms
{
    /// <summary>
    /// Grundlage der Standarddialoge: Schaltflächen OK, Abbrechen und Hilfe, Hilfethema,
    /// und Werte, die sich der Dialog von Aufruf zu Aufruf merkt.
    /// </summary>
    public class StdModal : Form
    {
        protected Button pbAccept;
        protected Button pbCancel;
        protected Button pbHelp;

        /// <summary>Hilfethema des Dialogs</summary>
        public string Help { get; set; }

        /// <summary>
        /// The subclass constructor runs after this one. It sets ClientSize, places the buttons and
        /// sets Help.
        /// </summary>
        public StdModal()
        {
            pbAccept = new Button { Text = "OK", DialogResult = DialogResult.OK, Size = new Size(88, 24) };
            pbCancel = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Size = new Size(88, 24) };
            pbHelp = new Button { Text = "Hilfe", Size = new Size(88, 24) };
            // Help is read when the button is clicked, so a topic set later in a subclass
            // constructor still applies.
            pbHelp.Click += (s, e) => ScHelp.Show(this, Help);
            Controls.AddRange(new Control[] { pbAccept, pbCancel, pbHelp });
            // Enter and Esc close the dialog through the buttons' DialogResult values.
            AcceptButton = pbAccept;
            CancelButton = pbCancel;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
        }

        /// <summary>Gemerkter Wert des Dialogs, null, wenn keiner da ist</summary>
        public object GetValue(string strKey)
        {
            // Values are grouped under "Dialoge\" plus the runtime class name. Each dialog type
            // keeps its own values, and renaming a class leaves its stored values behind.
            return ScProduct.ScSubKeyValueGet(@"Dialoge\" + GetType().Name, strKey);
        }

        /// <summary>Wert des Dialogs merken</summary>
        public void SetValue(string strKey, object oValue)
        {
            // A null value is stored as an empty string, so GetValue then returns "" rather than
            // null.
            ScProduct.ScSubKeyValueSet(@"Dialoge\" + GetType().Name, strKey, oValue ?? "");
        }
    }
}
