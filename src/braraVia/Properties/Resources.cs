using System.Drawing;

namespace braraVia.Properties
{
    /// <summary>
    /// Bilder des Produkts. Die Bilddateien fehlen: jedes Icon ist ein leerer Platzhalter (blank.ico).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each property builds a new Icon through Blank() on every access. All of them therefore
        /// show the same image, and each caller owns, and should dispose, the instance it gets.
        /// </summary>
        internal static Icon icoCheck { get { return Blank(); } }
        internal static Icon icoDatabase { get { return Blank(); } }
        internal static Icon icoError { get { return Blank(); } }
        internal static Icon icoExcel { get { return Blank(); } }
        internal static Icon icoFolderClosed { get { return Blank(); } }
        internal static Icon icoFolderOpened { get { return Blank(); } }
        internal static Icon icoHelp { get { return Blank(); } }
        internal static Icon icoLine { get { return Blank(); } }
        internal static Icon icoOoCalc { get { return Blank(); } }
        internal static Icon icoPoint { get { return Blank(); } }
        internal static Icon icoPolygon { get { return Blank(); } }
        internal static Icon icoProduct { get { return Blank(); } }
        internal static Icon icoProfile { get { return Blank(); } }
        internal static Icon icoQuest { get { return Blank(); } }
        internal static Icon icoRebuild { get { return Blank(); } }
        internal static Icon icoText { get { return Blank(); } }
        internal static Icon icoUnCheck { get { return Blank(); } }

        private static Icon Blank()
        {
            // The name must match the embedded resource exactly. GetManifestResourceStream returns
            // null for an unknown name, and no icon can then be built.
            using (var oStream = typeof(Resources).Assembly.GetManifestResourceStream("braraVia.Properties.blank.ico"))
                return new Icon(oStream);
        }
    }
}
