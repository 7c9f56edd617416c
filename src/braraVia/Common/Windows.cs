using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace braraVia.Common
{
    /// <summary>
    /// Fenster und Programme: ein Fenster nach vorne holen oder sperren, eine Adresse, eine Datei oder den Editor öffnen
    /// </summary>
    public static class Windows
    {
        [DllImport("user32.dll", SetLastError = true)]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);

        /// <summary>So lange (ms) wird auf ein Fenster gewartet, das gerade erst geöffnet wird</summary>
        private const int _WaitForWindow = 5000;

        /// <summary>So lange (ms) wird geprüft, ob das Programm zum Öffnen gleich mit einem Fehler endet</summary>
        private const int _WaitForHandler = 2000;

        /// <summary>Läuft das Programm unter Windows?</summary>
        private static bool IsWindows
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Holt ein Fenster in den Vordergrund und gibt ihm den Fokus
        /// </summary>
        /// <param name="hWnd">Das Handle des Fensters</param>
        /// <returns>true, wenn das Fenster nach vorne geholt wurde</returns>
        public static bool WindowToTop(IntPtr hWnd)
        {
            // A zero handle is rejected without calling SetForegroundWindow.
            if (hWnd == IntPtr.Zero) return false;
            return SetForegroundWindow(hWnd);
        }

        /// <summary>
        /// Holt das Fenster mit dem angegebenen Titel in den Vordergrund. Ein Fenster, das gerade erst geöffnet wird,
        /// wird kurz abgewartet.
        /// </summary>
        /// <param name="strTitle">Der Titel des Fensters</param>
        /// <returns>true, wenn das Fenster gefunden und nach vorne geholt wurde</returns>
        public static bool WindowToTop(string strTitle)
        {
            if (string.IsNullOrEmpty(strTitle)) return false;

            // A null class name matches windows of any class; only the title is compared.
            IntPtr hWnd = FindWindow(null, strTitle);
            // Polls every 100 ms while no window is found: 5000 / 100 = 50 retries, so about 5 s
            // after the first lookup before giving up.
            for (int nWait = 0; hWnd == IntPtr.Zero && nWait < _WaitForWindow; nWait += 100)
            {
                Thread.Sleep(100);
                hWnd = FindWindow(null, strTitle);
            }
            return WindowToTop(hWnd);
        }

        /// <summary>
        /// Sperrt ein Fenster für Eingaben oder gibt es wieder frei
        /// </summary>
        /// <param name="hWnd">Das Handle des Fensters</param>
        /// <param name="bEnabled">true: freigeben, false: sperren</param>
        public static void SetWindowEnabled(IntPtr hWnd, bool bEnabled)
        {
            // A zero handle is ignored.
            if (hWnd != IntPtr.Zero) EnableWindow(hWnd, bEnabled);
        }

        /// <summary>
        /// Öffnet eine Adresse (URL) mit dem Browser des Systems
        /// </summary>
        /// <param name="strURL">Die Adresse</param>
        /// <returns>true, wenn der Browser gestartet wurde</returns>
        public static bool OpenURL(string strURL)
        {
            // Null or empty starts nothing and returns false.
            if (string.IsNullOrEmpty(strURL)) return false;
            // Unter Windows öffnet die Shell die Adresse, sonst xdg-open
            return IsWindows ? Start(strURL, "", true) : Start("xdg-open", Quote(strURL), false);
        }

        /// <summary>
        /// Öffnet eine Datei mit dem Programm, das das System für sie vorsieht
        /// </summary>
        /// <param name="strFile">Die Datei</param>
        /// <returns>true, wenn das Programm gestartet wurde</returns>
        public static bool OpenFile(string strFile)
        {
            if (string.IsNullOrEmpty(strFile)) return false;
            // On Windows the shell opens the file with its associated program; elsewhere xdg-open
            // gets the quoted path.
            return IsWindows ? Start(strFile, "", true) : Start("xdg-open", Quote(strFile), false);
        }

        /// <summary>
        /// Öffnet eine Textdatei im Editor: unter Windows Notepad, sonst der Editor aus $VISUAL oder $EDITOR,
        /// ohne einen solchen der Editor, den das System für Textdateien vorsieht (xdg-open)
        /// </summary>
        /// <param name="strFile">Die Textdatei</param>
        /// <returns>true, wenn der Editor gestartet wurde</returns>
        public static bool OpenNotepad(string strFile)
        {
            if (string.IsNullOrEmpty(strFile)) return false;
            // Notepad is started directly, without the shell, so the path is quoted to stay one
            // argument.
            if (IsWindows) return Start("notepad.exe", Quote(strFile), false);

            string strEditor = Environment.GetEnvironmentVariable("VISUAL");
            if (string.IsNullOrEmpty(strEditor)) strEditor = Environment.GetEnvironmentVariable("EDITOR");
            // VISUAL takes precedence over EDITOR; a value of only blanks counts as unset.
            if (string.IsNullOrEmpty(strEditor) || strEditor.Trim() == "") return Start("xdg-open", Quote(strFile), false);

            // Der Editor kann Optionen mitbringen, z. B. "gedit --new-window"
            strEditor = strEditor.Trim();
            // Splits at the first blank only: "gedit --new-window" starts gedit with the arguments
            // --new-window "file".
            int nSpace = strEditor.IndexOf(' ');
            if (nSpace < 0) return Start(strEditor, Quote(strFile), false);
            return Start(strEditor.Substring(0, nSpace), strEditor.Substring(nSpace + 1) + " " + Quote(strFile), false);
        }

        /// <summary>
        /// Startet ein Programm. Außerhalb von Windows gilt es als gescheitert, wenn es gleich mit einem Fehler endet
        /// (xdg-open, wenn das System kein Programm für die Datei oder Adresse kennt).
        /// </summary>
        private static bool Start(string strProgram, string strArguments, bool bShell)
        {
            try
            {
                using (Process oProc = Process.Start(new ProcessStartInfo(strProgram, strArguments) { UseShellExecute = bShell }))
                {
                    // Never waits on Windows. Elsewhere it waits up to 2 s: a program that exits
                    // in that time counts as started only with exit code 0, and one still running
                    // counts as started.
                    if (oProc != null && !IsWindows && oProc.WaitForExit(_WaitForHandler))
                        return oProc.ExitCode == 0;
                    // A null process, which Process.Start can return when no new process was
                    // created, also counts as success.
                    return true;
                }
            }
            catch (Exception)
            {
                // Any failure to start, such as a missing program, yields false instead of an
                // exception.
                return false;
            }
        }

        private static string Quote(string strArgument)
        {
            // Double quotes keep a path with blanks together as one argument.
            return "\"" + strArgument + "\"";
        }
    }
}
