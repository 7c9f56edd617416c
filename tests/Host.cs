using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace StadtCAD.Tests
{
    /// <summary>Runs AcadHost.exe, which joins the plug-in as AutoCAD would, in a folder of its own.</summary>
    public sealed class Host
    {
        /// <summary>
        /// The folder of the test assembly, which also holds AcadHost.exe and the data folder.
        /// </summary>
        public static readonly string Bin = Path.GetDirectoryName(typeof(Host).Assembly.Location);
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "sc_" + Guid.NewGuid().ToString("N"));

        public Host(params string[] dataFiles)
        {
            Directory.CreateDirectory(Dir);
            foreach (string f in dataFiles) File.Copy(Path.Combine(Bin, "data", f), Path.Combine(Dir, f));
        }

        public string PathOf(string name) { return Path.Combine(Dir, name); }

        /// <summary>Runs the lines on the drawing (null: a new one) and returns what AutoCAD's command line shows.</summary>
        public string Run(string drawing, string output, params string[] lines)
        {
            // Paths are quoted so folders with spaces pass as single arguments; -o names the file
            // the drawing is written to.
            string args = "\"" + Path.Combine(Bin, "AcadHost.exe") + "\"" + (drawing == null ? "" : " \"" + PathOf(drawing) + "\"") + (output == null ? "" : " -o \"" + PathOf(output) + "\"");
            ProcessStartInfo psi = new ProcessStartInfo("mono", args)
            {
                WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                StandardOutputEncoding = System.Text.Encoding.UTF8,
            };
            using (Process p = Process.Start(psi))
            {
                p.StandardInput.Write(string.Join("\n", lines) + "\n");
                // Closing the input tells the host that no more lines come, so it can exit.
                p.StandardInput.Close();
                // Read to the end before waiting, so a full output pipe cannot block the host.
                string text = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return text;
            }
        }

        /// <summary>The result of each line: the last line it printed after AutoCAD's echo "Befehl: line"</summary>
        public string[] Results(string drawing, string output, params string[] lines)
        {
            // The part before the first prompt is dropped; in each part the first line is the
            // echoed input, and the last non-empty line after it is the result, or null when there
            // is none.
            string[] parts = Run(drawing, output, lines).Replace("\r", "").Split(new[] { "\nBefehl: " }, StringSplitOptions.None);
            return parts.Skip(1).Select(p => p.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).LastOrDefault()).ToArray();
        }

        public Database Open(string dxf)
        {
            Database db = new Database(false, true);
            db.ReadDxfFile(PathOf(dxf));
            return db;
        }
    }
}
