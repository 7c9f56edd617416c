using System;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using braraVia.Forms;

namespace braraVia.StadtCAD
{
    /// <summary>
    /// Passwort des Objektprofilsystems. Gespeichert ist nur sein Hash; angemeldet ist, wer in dieser
    /// Sitzung das richtige Passwort eingegeben hat. Ohne gespeichertes Passwort kann sich niemand anmelden.
    /// </summary>
    public static class OVPassword
    {
        /// <summary>
        /// The subkey and value name used with ScProduct.ScSubKeyValueGet and ScSubKeyValueSet.
        /// Only the hex hash of the password is stored there, never the password itself.
        /// </summary>
        private const string _SubKey = "Objektverwaltung";
        private const string _Value = "Passwort";
        /// <summary>
        /// Kept in memory only for this session; "" means nobody is logged in.
        /// </summary>
        private static string _Current = "";

        /// <summary>Das Passwort dieser Sitzung ("" ohne Anmeldung)</summary>
        public static string Get()
        {
            return _Current;
        }

        /// <summary>Prüft das Passwort und meldet mit ihm an; "" meldet ab. false, wenn es falsch ist.</summary>
        public static bool Set(string strPassword)
        {
            if (string.IsNullOrEmpty(strPassword))
            {
                // Logging out always succeeds and does not touch the stored hash.
                _Current = "";
                return true;
            }
            object oHash = ScProduct.ScSubKeyValueGet(_SubKey, _Value);
            // If no hash is stored, every password is rejected, so nobody can log in until New has
            // stored one. The comparison is an exact string match against lowercase hex, so the
            // stored value must be lowercase as well.
            if (oHash == null || oHash.ToString() != Hash(strPassword))
                return false;
            _Current = strPassword;
            return true;
        }

        /// <summary>Erzeugt ein neues Passwort, wenn noch keines gespeichert oder der Anwender angemeldet ist, und gibt es zurück (sonst null)</summary>
        public static string New()
        {
            // Replacing a stored password requires a login in this session. The first password,
            // when none is stored, can be created without one.
            if (ScProduct.ScSubKeyValueGet(_SubKey, _Value) != null && _Current == "")
                return null;
            // The 57 allowed characters leave out I, O, l, 0 and 1.
            const string strChars = "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789";
            byte[] arrRandom = new byte[10];
            using (RandomNumberGenerator oRng = RandomNumberGenerator.Create())
                oRng.GetBytes(arrRandom);
            // Each random byte picks one character by b % 57, giving a 10-character password. For
            // example, byte 60 gives index 3, which is 'D'.
            string strNew = new string(arrRandom.Select(b => strChars[b % strChars.Length]).ToArray());
            // The hash is stored before _Current is set, so the returned password is valid for Set
            // immediately.
            ScProduct.ScSubKeyValueSet(_SubKey, _Value, Hash(strNew));
            _Current = strNew;
            return strNew;
        }

        /// <summary>Fragt das Passwort ab und meldet mit ihm an (ein leeres meldet niemanden an)</summary>
        public static bool Login()
        {
            using (OVLogin oDialog = new OVLogin())
                return oDialog.ShowDialog() == DialogResult.OK && oDialog.Password != "" && Set(oDialog.Password);
        }

        private static string Hash(string strPassword)
        {
            using (SHA256 oSha = SHA256.Create())
                return string.Concat(oSha.ComputeHash(Encoding.UTF8.GetBytes(strPassword)).Select(b => b.ToString("x2")));
        }
    }

    /// <summary>Anmeldung am Objektprofilsystem</summary>
    public class OVLogin : StdModal
    {
        private TextBox edtPassword;

        public OVLogin()
        {
            Text = Properties.Version.Name + "-Objektprofilsystem: Anmeldung";
            ClientSize = new Size(300, 90);
            Label lblPassword = new Label { Text = "Passwort:", Location = new Point(10, 16), AutoSize = true };
            edtPassword = new TextBox { Location = new Point(90, 12), Width = 200, UseSystemPasswordChar = true };
            // pbAccept, pbCancel and pbHelp come from StdModal. They are only moved here into one
            // row below the text box, within the 300-pixel client width.
            pbAccept.Location = new Point(10, 55);
            pbCancel.Location = new Point(106, 55);
            pbHelp.Location = new Point(202, 55);
            Controls.AddRange(new Control[] { lblPassword, edtPassword });
        }

        /// <summary>Das eingegebene Passwort</summary>
        public string Password { get { return edtPassword.Text; } }
    }
}
