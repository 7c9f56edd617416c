/*
 * Wraps the Windows Forms clipboard for plain text: reading yields an empty string when it holds
 * no text, and writing null or empty text clears it instead.
 */
using System;

namespace braraVia.Common
{
    /// <summary>Text in der Zwischenablage</summary>
    public static class Clipboard
    {
        public static string TextGet()
        {
            return System.Windows.Forms.Clipboard.ContainsText() ? System.Windows.Forms.Clipboard.GetText() : "";
        }

        public static bool TextSet(string strText)
        {
            if (string.IsNullOrEmpty(strText)) System.Windows.Forms.Clipboard.Clear();
            else System.Windows.Forms.Clipboard.SetText(strText);
            return true;
        }
    }
}
