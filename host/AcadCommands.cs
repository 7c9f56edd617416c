// The host example's part of AutoCAD's own commands, those StadtCAD sends to the command line (SendStringToExecute):
// CUILOAD <file>, CUIUNLOAD <menu group>, and a system variable's name followed by its new value (WSCURRENT, CMDECHO,
// FILEDIA...). As on AutoCAD's command line a blank ends an input (a file name may stand in quotes), except for the value of
// a text variable, which is the rest of the line; an input missing from the line is the next input line. Several commands
// may follow in one line ("_CUILOAD "acad.cuix" FILEDIA 1"). They print nothing unless they fail.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.ApplicationServices;

namespace AcadHost
{
    public static class AcadCommands
    {
        /// <summary>Runs the line if it starts with one of these commands; false if it does not.</summary>
        public static bool Run(string line)
        {
            int pos = 0;
            string name = Next(line, ref pos, false);
            if (name == null || !IsCommand(name)) return false;
            while (name != null)
            {
                if (!IsCommand(name))
                {
                    Console.Out.WriteLine("Unbekannter Befehl \"" + name.ToUpperInvariant() + "\".  Drücken Sie F1, um Hilfe zu erhalten.");
                    return true;
                }
                string cmd = Name(name);
                try
                {
                    if (cmd == "CUILOAD") Application.MenuGroups.Load(Input(line, ref pos, false));
                    else if (cmd == "CUIUNLOAD") Application.MenuGroups.Item(Input(line, ref pos, false)).Unload();
                    else
                    {
                        object old = Application.GetSystemVariable(cmd);
                        string value = Input(line, ref pos, old is string);
                        Application.SetSystemVariable(cmd, old is string ? value
                            : old is double ? (object)double.Parse(value, CultureInfo.InvariantCulture)
                            : old is int ? (object)int.Parse(value, CultureInfo.InvariantCulture) : short.Parse(value, CultureInfo.InvariantCulture));
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ArgumentException || ex is InvalidOperationException || ex is FormatException || ex is OverflowException)
                {
                    Console.Out.WriteLine("; " + cmd + ": " + ex.Message);
                    return true;
                }
                name = Next(line, ref pos, false);
            }
            return true;
        }

        static string Name(string word) { return word.TrimStart('_', '.').ToUpperInvariant(); }

        static bool IsCommand(string word)
        {
            string name = Name(word);
            if (name == "CUILOAD" || name == "CUIUNLOAD") return true;
            try { Application.GetSystemVariable(name); return true; }
            catch (Autodesk.AutoCAD.Runtime.Exception) { return false; }
        }

        // the next input of the line, else the next input line
        static string Input(string line, ref int pos, bool restOfLine)
        {
            string word = Next(line, ref pos, restOfLine);
            return word ?? Application.Input.ReadLine() ?? "";
        }

        // the next word (to a blank; in quotes a file name with blanks), or the rest of the line; null at the end
        static string Next(string line, ref int pos, bool restOfLine)
        {
            while (pos < line.Length && line[pos] == ' ') pos++;
            if (pos >= line.Length) return null;
            if (restOfLine)
            {
                string rest = line.Substring(pos).Trim();
                pos = line.Length;
                return rest;
            }
            StringBuilder sb = new StringBuilder();
            bool quoted = false;
            for (; pos < line.Length && (quoted || line[pos] != ' '); pos++)
                if (line[pos] == '"') quoted = !quoted;
                else sb.Append(line[pos]);
            return sb.ToString();
        }
    }
}
