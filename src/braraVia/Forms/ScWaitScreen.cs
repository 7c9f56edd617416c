/*
 * Builds a small topmost tool window with one centered label and the product name as its title.
 * Display shows it without blocking and hands it back, so the caller must close it once the slow
 * work is done.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>Hinweisfenster, solange etwas dauert</summary>
    public class ScWaitScreen : Form
    {
        private Label lblText;

        public ScWaitScreen(string strText)
        {
            lblText = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Text = strText };
            Controls.Add(lblText);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(360, 100);
            Text = Properties.Version.Name;
        }

        /// <summary>Zeigt den Hinweis an und gibt das Fenster zurück, das der Aufrufer schließt.</summary>
        public static ScWaitScreen Display(string strText)
        {
            ScWaitScreen oScreen = new ScWaitScreen(strText);
            oScreen.Show();
            // Show alone only queues painting; Refresh draws the label now, so the text appears
            // even if the caller then keeps this thread busy.
            oScreen.Refresh();
            return oScreen;
        }
    }
}
