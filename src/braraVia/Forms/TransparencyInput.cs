using System;
using System.Drawing;
using System.Windows.Forms;

namespace braraVia.Forms
{
    /// <summary>Eingabe eines Transparenzwerts (0 bis 90 wie in AutoCAD)</summary>
    public class TransparencyInput : StdModal
    {
        private TrackBar trkTransparency;
        private NumericUpDown edtTransparency;

        public TransparencyInput()
        {
            ClientSize = new Size(320, 100);
            trkTransparency = new TrackBar { Location = new Point(10, 10), Width = 230, Minimum = 0, Maximum = 90, TickFrequency = 10 };
            edtTransparency = new NumericUpDown { Location = new Point(250, 14), Width = 60, Minimum = 0, Maximum = 90 };
            // The two handlers feed each other. The loop ends because a control raises
            // ValueChanged only when its value actually changes.
            trkTransparency.ValueChanged += (s, e) => edtTransparency.Value = trkTransparency.Value;
            edtTransparency.ValueChanged += (s, e) => trkTransparency.Value = (int)edtTransparency.Value;
            pbAccept.Location = new Point(30, 65);
            pbCancel.Location = new Point(126, 65);
            pbHelp.Location = new Point(222, 65);
            Controls.AddRange(new Control[] { trkTransparency, edtTransparency });
        }

        /// <summary>Der Transparenzwert</summary>
        public int Transparency
        {
            get { return (int)edtTransparency.Value; }
            // The value is clamped because NumericUpDown throws outside Minimum and Maximum. For
            // example, 120 becomes 90 and -5 becomes 0.
            set { edtTransparency.Value = Math.Max(0, Math.Min(90, value)); }
        }
    }
}
