// Stand-in for the ArcShapeFile library: the attribute fields of a shapefile (its .dbf table) and their values.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ArcShapeFile
{
    /// <summary>An attribute field; Value is written into the record of the next CreateShape().</summary>
    public class Field
    {
        internal readonly string Name;
        internal readonly eFieldType Type;
        internal readonly int Length;
        internal readonly int Decimals;

        internal Field(string name, eFieldType type, int length, int decimals)
        {
            Name = name;
            Type = type;
            Length = length;
            Decimals = decimals;
        }

        /// <summary>The value of the next record (null writes an empty value).</summary>
        public object Value { get; set; }

        internal char DbfType
        {
            get
            {
                switch (Type)
                {
                    case eFieldType.shpNumeric: return 'N';
                    case eFieldType.shpDate: return 'D';
                    case eFieldType.shpBoolean: return 'L';
                    case eFieldType.shpMemo: return 'M';
                    default: return 'C';
                }
            }
        }

        /// <summary>The field's text in a record (memo fields: the text that goes into the .dbt).</summary>
        internal string Format()
        {
            object v = Value;
            switch (Type)
            {
                case eFieldType.shpNumeric:
                    {
                        if (!TryToDouble(v, out double d) || double.IsNaN(d) || double.IsInfinity(d))
                            return new string(' ', Length);
                        string s = d.ToString("F" + Decimals, CultureInfo.InvariantCulture);
                        return s.Length > Length ? new string('*', Length) : s.PadLeft(Length);
                    }
                case eFieldType.shpDate:
                    return TryToDate(v, out DateTime dt) ? dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) : new string(' ', 8);
                case eFieldType.shpBoolean:
                    return ToLogical(v).ToString();
                case eFieldType.shpMemo:
                    return v == null ? "" : System.Convert.ToString(v, CultureInfo.InvariantCulture);
                default:
                    {
                        string s = v == null ? "" : System.Convert.ToString(v, CultureInfo.InvariantCulture);
                        return s.Length > Length ? s.Substring(0, Length) : s.PadRight(Length);
                    }
            }
        }

        private static bool TryToDouble(object v, out double d)
        {
            d = 0.0;
            switch (v)
            {
                case null: return false;
                case bool b: d = b ? 1.0 : 0.0; return true;
                case string s:
                    s = s.Trim();
                    return s.Length > 0 &&
                        (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d) ||
                         double.TryParse(s, NumberStyles.Float, CultureInfo.GetCultureInfo("de-DE"), out d));
                case IConvertible c:
                    try { d = c.ToDouble(CultureInfo.InvariantCulture); return true; }
                    catch (Exception) { return false; }
                default: return false;
            }
        }

        private static bool TryToDate(object v, out DateTime dt)
        {
            dt = DateTime.MinValue;
            switch (v)
            {
                case null: return false;
                case DateTime d: dt = d; return true;
                case string s:
                    s = s.Trim();
                    return s.Length > 0 &&
                        (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ||
                         DateTime.TryParse(s, CultureInfo.GetCultureInfo("de-DE"), DateTimeStyles.None, out dt) ||
                         DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt));
                default: return false;
            }
        }

        private static char ToLogical(object v)
        {
            switch (v)
            {
                case null: return '?';
                case bool b: return b ? 'T' : 'F';
                case string s:
                    s = s.Trim();
                    if (s.Length == 0) return '?';
                    if ("TtYyJj1".IndexOf(s[0]) >= 0) return 'T';
                    if ("FfNn0".IndexOf(s[0]) >= 0) return 'F';
                    return '?';
                default:
                    return TryToDouble(v, out double d) ? (d != 0.0 ? 'T' : 'F') : '?';
            }
        }
    }

    /// <summary>The attribute fields of the shapefile, in the order of the .dbf table.</summary>
    public class Fields
    {
        internal const int MaxNameLength = 10;
        internal readonly List<Field> List = new List<Field>();

        internal Fields() { }

        /// <summary>Adds a field; length and decimals count for text and numeric fields (date 8, logical 1, memo 10).</summary>
        public void Add(string name, eFieldType type, int length, int decimals = 0)
        {
            string key = Key(name);
            if (key.Length == 0)
                throw new ArgumentException("Feldname fehlt.", nameof(name));
            if (this[key] != null)
                throw new ArgumentException("Das Feld " + key + " gibt es schon.", nameof(name));
            switch (type)
            {
                case eFieldType.shpText:
                    if (length < 1 || length > 254)
                        throw new ArgumentOutOfRangeException(nameof(length), length, "Textfelder sind 1 bis 254 Zeichen lang.");
                    decimals = 0;
                    break;
                case eFieldType.shpNumeric:
                    if (length < 1 || length > 20)
                        throw new ArgumentOutOfRangeException(nameof(length), length, "Zahlenfelder sind 1 bis 20 Zeichen lang.");
                    if (decimals < 0 || decimals > 15 || (decimals > 0 && decimals > length - 2))
                        throw new ArgumentOutOfRangeException(nameof(decimals), decimals, "Zu viele Nachkommastellen für die Feldlänge.");
                    break;
                case eFieldType.shpDate: length = 8; decimals = 0; break;
                case eFieldType.shpBoolean: length = 1; decimals = 0; break;
                case eFieldType.shpMemo: length = 10; decimals = 0; break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, "Unbekannter Feldtyp.");
            }
            List.Add(new Field(key, type, length, decimals));
        }

        /// <summary>The field of that name (case does not matter), or null.</summary>
        public Field this[string name]
        {
            get
            {
                string key = Key(name);
                return List.Find(f => string.Equals(f.Name, key, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal void ResetValues()
        {
            foreach (Field f in List)
                f.Value = null;
        }

        private static string Key(string name)
        {
            string key = (name ?? "").Trim();
            return key.Length > MaxNameLength ? key.Substring(0, MaxNameLength) : key;
        }
    }
}
