// Stand-in for the product's point-import program EG_Imppoints.exe, which StadtCAD starts from its DBK folder
// (stadtcad_survey_importpoints) and whose window it then brings to the top by its title: the program is not here,
// so this one only opens a window with that title, "Punktimport", and ends when it is closed.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace StadtCAD.EG_Imppoints
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Form oForm = new Form { Text = "Punktimport", ClientSize = new Size(360, 120), StartPosition = FormStartPosition.CenterScreen };
            oForm.Controls.Add(new Label
            {
                Text = "Platzhalter für den Punktimport (EG_Imppoints.exe): das Programm des Produkts ist hier nicht vorhanden.",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            });
            Application.Run(oForm);
        }
    }
}
