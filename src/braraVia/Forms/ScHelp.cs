using System;
using System.Windows.Forms;
using braraVia.StadtCAD;

namespace braraVia.Forms
{
    /// <summary>Die Hilfe des Produkts</summary>
    public static class ScHelp
    {
        /// <summary>Hilfedatei des Produkts</summary>
        public static string ScProductHelp
        {
            // The path is the product HLP directory, then the version name, then ".chm".
            get { return ScProduct.GetDir("HLP") + Properties.Version.Name + ".chm"; }
        }

        /// <summary>Zeigt das Hilfethema zum Steuerelement</summary>
        public static void Show(Control oParent, string strTopic)
        {
            // Pass the topic without an extension, because ".htm" is appended here.
            Help.ShowHelp(oParent, ScProductHelp, HelpNavigator.Topic, strTopic + ".htm");
        }
    }
}
