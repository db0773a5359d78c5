/*
 * Reads an ini-style file of key = value lines into memory and keeps every line, so Save can write
 * the file back in its original order with its comments. Callers read and change values by
 * case-insensitive key. Each parsed line is one LineInfo object, held both in paramLines in file
 * order and in parameters under its upper-cased key. Because both hold the same object, SetValue
 * changes made through the dictionary appear in what Save writes. The setters mark the object
 * dirty, and Save writes only then.
 */
using System.IO;
using System;
using System.Collections.Generic;

namespace nortero.IO
{
	/// <summary>
	/// Class to read and save .ini files
    /// </summary>
	public class ConfigFile
	{
		private string			        filename;       // name of the cfg-file
		private DateTime		        dtFile;         // modified date of the file
        private bool                    isNewFile;      // nicht existierende Datei für Schreibzugriffe!
        private bool                    isDirty;        // true, falls geändert aber noch nicht gespeichert

        /// <summary>
        /// Keys are stored upper-cased, and every lookup upper-cases the caller's name, which makes
        /// keys case-insensitive.
        /// </summary>
        private Dictionary<string, LineInfo> parameters;    // Liste aller Paramter -> Zeile mit Value Zeiger
        private List<LineInfo>          paramLines;     // Liste der gelesen Paramter-Zeilen incl. Bemerkungen

		// Constructor
		public ConfigFile()
        {
            Init(string.Empty);
        }

        public ConfigFile(string filename)
        {
            Init(filename);
        }

        /// <summary>
        /// Reads the file at once. A missing or empty filename leaves an empty config flagged as
        /// new, so the getters return their defaults.
        /// </summary>
        private void Init(string filename)
        {
            this.filename = filename;
            parameters = new Dictionary<string, LineInfo>();
            paramLines = new List<LineInfo>();
            isDirty = false;
            ReadFromFile();
        }

        /// <summary>
        /// Filename
        /// </summary>
        public string Filename
        {
            get { return filename; }
            // Setting a new filename rereads from disk and clears the dirty flag, so unsaved
            // SetValue changes are dropped.
            set 
            { 
                filename = value;
                ReadFromFile();
                isDirty = false;
            }
        }

        public bool IsNewFile
        {
            get { return isNewFile; }
        }

        public bool IsDirty
        {
            get { return isDirty; }
        }

        /// <summary>
        /// Einleser für die gesamte Datei incl. Parameter-Behandlung
        /// und Merken von Kommentaren.
        /// </summary>
        private void ReadFromFile()
        {
            if (filename == null || filename.Length == 0 ||
                !File.Exists(filename))
            {
                // clear config -> library will use default settings
                paramLines.Clear();
                parameters.Clear();
                isNewFile = true;
                return;
            }
            isNewFile = false;

            // clear config
            paramLines.Clear();
            parameters.Clear();

            dtFile = File.GetLastWriteTime(filename);
            string[] lines = File.ReadAllLines(filename);
            for (int i = 0; i < lines.Length; i++)
            {
                string l = lines[i];
                LineInfo line = new LineInfo();
                l = SkipWhite(l);

                // Comment lines keep their text with leading whitespace removed, so Save writes
                // them without indentation.
                if (l.StartsWith(";"))
                {
                    // comment line
                    line.text = l;
                    paramLines.Add(line);
                }
                else
                {
                    // parameter line
                    string orgline = lines[i];
                    int pos = orgline.IndexOf("=");
                    line.text = lines[i];

                    // pos > 0 requires at least one character before '='. A line with no '=', or
                    // one that starts with it, is kept for Save but gets no key. For example, "
                    // Port = 80" stores key PORT, value 80 and equalPos 6.
                    if (pos > 0)
                    {
                        string key = orgline.Substring(0, pos).Trim().ToUpper();
                        string val = orgline.Substring(pos + 1).Trim();
                        line.name = key;
                        line.value = val;
                        line.equalPos = pos;
                        // A key given twice takes its later value; both lines stay for Save.
                        parameters[key] = line;
                    }

                    paramLines.Add(line);
                }
            }
        }

        /// <summary>
        /// Re-saves the whole config file
        /// </summary>
        public void Save()
        {
            // Nothing is written when no filename is set or nothing has changed since the last
            // read or save.
            if (filename == null || filename.Length == 0 || !IsDirty)
                return;

            string path = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);

            // Overwrites the file with every kept line, comments and keyless lines included, in
            // their stored order.
            StreamWriter writer = new StreamWriter(filename);
            foreach (LineInfo s in paramLines)
                writer.WriteLine(s.text);
            writer.Close();
            isDirty = false;
        }

        /// <summary>
        /// Skips all white-spaces
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private string SkipWhite(string s)
        {
            // Any character at or below the space counts as white, control characters included; an
            // all-white line yields an empty string.
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] > ' ')
                    return s.Substring(i);
            }
            return string.Empty;
        }

		public string GetString(string param)
		{
            return GetString(param, string.Empty);
		}

        public string GetString(string param, string defaultValue)
        {
            if (parameters.ContainsKey(param.ToUpper()))
                return parameters[param.ToUpper()].value;
            return defaultValue;
        }

        public int GetInt(string param, int defaultValue)
        {
            // A missing key yields the default's text, which converts back to the default. Text
            // that is not a valid Int32, such as "abc" or "99999999999", also returns the default.
            string r = GetString(param, defaultValue.ToString());

            try 
            { 
                return Convert.ToInt32(r); 
            }
            catch (FormatException) 
            { }
            catch (OverflowException)
            { }
            return defaultValue;
        }

        public bool GetBool(string param, bool defaultValue)
        {
            string r = GetString(param, defaultValue ? "1" : "0");
            // Matching is exact and case-sensitive: "1", "on", "true", "y" or "j" give true, while
            // "TRUE", "yes" or "0" give false.
            if (r == "1" || r == "on" || r == "true" ||
                r == "y" || r == "j")
                return true;
            return false;
        }

        public void SetValue(string param, int value)
        {
            SetValue(param, value.ToString());
        }

        public void SetValue(string param, bool value)
        {
            if (value) SetValue(param, "1");
            else SetValue(param, "0");
        }

        public void SetValue(string param, string value)
        {
            if (parameters.ContainsKey(param.ToUpper()))
            {
                // modify
                if (parameters[param.ToUpper()].value != value)
                {
                    var l = parameters[param.ToUpper()];
                    l.value = value;
                    
                    // recalculate position of '='
                    string line = l.text;
                    // Rewrites the line by keeping everything up to the first non-white character
                    // after '=' and replacing the rest with the new value. For example, in "Host =
                    // old" the '=' is at 5, so the scan stops at 7. The kept prefix is "Host =  ",
                    // and the line becomes "Host =  new". Any text after the old value is replaced
                    // as well.
                    int equalPos = l.equalPos + 1;
                    for (; equalPos < line.Length; equalPos++)
                    {
                        if (line[equalPos] > ' ')
                            break;
                    }
                    if (equalPos <= line.Length)
                        line = line.Substring(0, equalPos);

                    line += value;

                    l.text = line;
                    isDirty = true;
                }
            }
            else
            {
                // add
                LineInfo line = new LineInfo();
                // A new key is appended to the end of the file as "name = value", keeping the
                // caller's spelling in the line text.
                line.name = param;
                line.value = value;
                line.text = param + " = " + value;
                line.equalPos = param.Length + 2;
                parameters.Add(param.ToUpper(), line);
                paramLines.Add(line);
                isDirty = true;
            }
        }


        /// <summary>
        /// One stored line. Name and value stay null for comment lines and keyless lines, and for
        /// lines read from the file, equalPos is the index of '=' in text.
        /// </summary>
        private class LineInfo
        {
            public string name;
            public string value;
            public string text;
            public int equalPos;
        }
	}
}
