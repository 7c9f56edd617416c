/*
 * Lists the installed font families and maps a font name to a full font file path. GetFontFileName
 * finds the file name in the first of four registry Fonts keys that opens, then joins it with
 * Path, which resolves the fonts folder through FileSystem.GetKnownPath on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using Microsoft.Win32;
using System.IO;
using braraVia.Common;

namespace braraVia.Common
{
    public static class Fonts
    {
        /// <summary>
        /// Returns an array containing all FontsFamilies installed on a system
        /// </summary>
        public static FontFamily[] Families { get { return FontFamily.Families; } }

        /// <summary>
        /// Returns a <see cref="List{T}"/> containing all <see cref="FontFamily.Name"/> values installed on a system
        /// </summary>
        public static List<string> FamilyNames
        {
            get
            {
                // A new list is built from all installed families on every read, so each
                // IsInstalled call rebuilds it.
                List<string> lst = new List<string>();
                foreach (FontFamily ff in Families) lst.Add(ff.Name);
                return lst;
            }
        }

        /// <summary>
        /// Returns the file name for a font given
        /// </summary>
        /// <param name="strFontName">The font name</param>
        /// <returns></returns>
        public static string GetFontFileName(string strFontName)
        {
            RegistryKey k = Registry.LocalMachine;
            // Checken wir, suchen unter Vista, XP und 2000!
            RegistryKey k1 = k.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");
            // The keys are tried in order and only the first that opens is searched, even if it
            // lacks the font.
            if (k1 == null) k1 = k.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Fonts");
            if (k1 == null) k1 = k.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows NT\\CurrentVersion\\Fonts");
            if (k1 == null) k1 = k.OpenSubKey("SOFTWARE\\Wow6432Node\\Microsoft\\Windows\\CurrentVersion\\Fonts");

            if (k1 != null)
            {
                string upFontName = strFontName.ToUpper();
                string fontFile = null;
                string upKey = null;
                string Key = null;
                string[] names = k1.GetValueNames();
                for (int i = 0; i < names.Length; i++)
                {
                    Key = names[i];
                    // A value name such as "Arial (TrueType)" is cut before the parenthesis,
                    // trimmed and upper-cased to ARIAL, so the lookup ignores case and the suffix;
                    // names without a parenthesis are only upper-cased.
                    if (Key.Contains('(')) upKey = Key.Substring(0, Key.IndexOf('(')).Trim().ToUpper();
                    else upKey = Key.ToUpper();
                    if (upFontName == upKey)
                    {
                        // The first matching value wins and the loop stops there.
                        fontFile = k1.GetValue(Key).ToString();
                        break;
                    }
                }
                k1.Close();
                // A relative value is joined to the fonts folder; an empty or missing value gives
                // null.
                if (fontFile != null && fontFile != "")
                    fontFile = System.IO.Path.Combine(Path, fontFile);
                else
                    fontFile = null;
                return fontFile;
            }
            else return null;
        }

        /// <summary>
        /// List.Contains compares family names exactly and case-sensitively, unlike
        /// GetFontFileName.
        /// </summary>
        public static bool IsInstalled(string strFont)
        {
            return FamilyNames.Contains(strFont);
        }

        public static string Path
        {
            get
            {
                return FileSystem.GetKnownPath(FileSystem.KnownFolder.Fonts, FileSystem.CSIDL.CSIDL_FONTS);
            }
        }
    }
}
