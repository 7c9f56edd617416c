using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;

namespace braraVia.Common
{
    /// <summary>Nachsichtige Umwandlungen für Werte aus Datenbanken, Registry und COM</summary>
    public static class Convert
    {
        /// <summary>Ganzzahl eines Werts; 0, wenn er keine ist</summary>
        public static int ToInt(this object oVal)
        {
            if (oVal == null || oVal is DBNull) return 0;
            if (oVal is bool) return (bool)oVal ? 1 : 0;
            // Strings are rounded with Math.Round, which rounds halves to even: "2.5" gives 2 and
            // "3.5" gives 4.
            if (oVal is string) oVal = Math.Round(ToNumber((string)oVal));
            // Values that do not convert, or do not fit in an int, give 0 instead of throwing.
            try { return System.Convert.ToInt32(oVal, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>Zahl eines Werts; 0, wenn er keine ist</summary>
        public static double ToDouble(this object oVal)
        {
            if (oVal == null || oVal is DBNull) return 0;
            if (oVal is string) return ToNumber((string)oVal);
            try { return System.Convert.ToDouble(oVal, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>Text eines Werts, "" für keinen, auf Wunsch ohne Leerzeichen am Rand</summary>
        public static string ToString(this object oVal, bool bTrim)
        {
            string strRet = oVal == null || oVal is DBNull ? "" : System.Convert.ToString(oVal, CultureInfo.InvariantCulture);
            return bTrim ? strRet.Trim() : strRet;
        }

        /// <summary>Die erste Zahl im Text (Dezimalpunkt oder -komma); 0, wenn keine darin steht</summary>
        public static double ToNumber(string strVal)
        {
            // Only the first number is taken, with at most one separator and no exponent. "ca.
            // -12,5 mm" gives -12.5, "1.234,5" gives 1.234, ".5" gives 5.
            Match oMatch = Regex.Match(strVal ?? "", @"-?\d+([.,]\d+)?");
            return oMatch.Success ? double.Parse(oMatch.Value.Replace(',', '.'), CultureInfo.InvariantCulture) : 0;
        }

        /// <summary>Gleiche Werte, auch über Zahlentypen hinweg</summary>
        public static bool IsEqual(object oVal1, object oVal2)
        {
            // Two nulls are equal, and null never equals a value.
            if (oVal1 == null || oVal2 == null) return oVal1 == oVal2;
            if (oVal1.Equals(oVal2)) return true;
            // If either side is a string, both are compared as trimmed text, so 5 and " 5" are
            // equal.
            if (oVal1 is string || oVal2 is string) return oVal1.ToString().Trim() == oVal2.ToString().Trim();
            // Other convertible values are compared as doubles, so int 1 and double 1.0 are equal.
            if (oVal1 is IConvertible && oVal2 is IConvertible)
                return ToDouble(oVal1) == ToDouble(oVal2);
            return false;
        }

        /// <summary>Vergleich zweier Texte, wahlweise ohne Groß- und Kleinschreibung</summary>
        public static int CompareTo(string strVal1, string strVal2, bool bIgnoreCase)
        {
            // Null is compared as "", and the order depends on the current culture.
            return string.Compare(strVal1 ?? "", strVal2 ?? "", bIgnoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture);
        }

        /// <summary>Bild eines Icons aus den Ressourcen</summary>
        public static Image RessourceImage(Icon oIcon)
        {
            return oIcon.ToBitmap();
        }
    }
}
