// Stand-in for the StadtCAD Manager (ScManager.exe) and the programs it starts, the object management (ScOV.exe) and the
// project manager (ScPM.exe): StadtCAD looks for them among the running processes and their windows (braraVia.StadtCAD.ScManager).
// The programs are not here, so this one, started by hand under the name of one of them, only opens that program's window and
// ends when it is closed: "StadtCAD Manager", with a project given on the command line "StadtCAD Manager - <project>".
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace StadtCAD.ScManager
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            string strProgram = Path.GetFileNameWithoutExtension(Environment.GetCommandLineArgs()[0]);
            string strTitle;
            if (string.Equals(strProgram, "ScOV", StringComparison.OrdinalIgnoreCase)) strTitle = "StadtCAD Objektverwaltung";
            else if (string.Equals(strProgram, "ScPM", StringComparison.OrdinalIgnoreCase)) strTitle = "StadtCAD Projektmanager";
            else strTitle = "StadtCAD Manager" + (args.Length > 0 ? " - " + string.Join(" ", args) : "");

            Application.EnableVisualStyles();
            Form oForm = new Form { Text = strTitle, ClientSize = new Size(360, 120), StartPosition = FormStartPosition.CenterScreen };
            oForm.Controls.Add(new Label
            {
                Text = "Platzhalter für " + strTitle + " (" + strProgram + ".exe): das Programm des Produkts ist hier nicht vorhanden.",
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            });
            Application.Run(oForm);
        }
    }
}
