/*
 * Wraps MessageBox.Show into three notices with only an OK button, which differ just in their
 * icon, and one yes/no question that returns a bool. No method passes an owner window, so each box
 * opens without a parent form.
 */
using System;
using System.Windows.Forms;

namespace braraVia.Common
{
    /// <summary>Meldungen an den Anwender</summary>
    public static class MsgBox
    {
        public static void ShowError(string strText, string strCaption)
        {
            MessageBox.Show(strText, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowHint(string strText, string strCaption)
        {
            MessageBox.Show(strText, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInfo(string strText, string strCaption)
        {
            MessageBox.Show(strText, strCaption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>Ja/Nein-Frage; bDefaultYes macht Ja zur Vorgabe</summary>
        public static bool Ask(string strText, string strCaption, bool bDefaultYes)
        {
            // In a YesNo box Button1 is Yes and Button2 is No, so bDefaultYes false makes Enter
            // answer No; any result other than Yes returns false.
            return MessageBox.Show(strText, strCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                bDefaultYes ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2) == DialogResult.Yes;
        }
    }
}
