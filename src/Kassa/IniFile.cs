/*
 * Reads and writes INI-style settings files in UTF-8, made of bracketed sections with "key =
 * value" lines, and moves values between such a section and the public fields of a settings
 * object. The usual round trip is MakeDict turning an object's fields into strings, Save writing
 * them as one section, Read filling a dictionary of known keys from that section, and ParseDict
 * setting the fields back from it. Read and Exist accept a section name with or without brackets,
 * while Save always adds the brackets itself. Save holds its file with FileShare.None while it
 * reads and rewrites it.
 */
namespace Kassa
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    class IniFile
    {
        /// <summary>
        /// Erfragen den FileName von der IniDatei. ??? Ersetzt ".vshost" ???
        /// </summary>
        public static string getFileName()
        {
            string execFile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            int x = execFile.IndexOf(".vshost");
            if (x > 0)
            {
                execFile = execFile.Substring(0, x) + ".exe";
            }

            return Path.Combine(Path.GetDirectoryName(execFile), Path.GetFileNameWithoutExtension(execFile)) + ".ini";
        }
        /// <summary>
        /// Prüfen ob eine Section exisitiert
        /// </summary>
        public static bool Exist(string strIniFile, string Section)
        {
            foreach (var zl in SafeReadWrite.Read(strIniFile, System.Text.Encoding.UTF8))
            {
                if (zl.Contains("["))
                {
                    // The whole header must match, ignoring case, with or without brackets in
                    // Section.
                    if (zl.Trim().Equals(Section.StartsWith("[") ? Section : "[" + Section + "]", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Einlesen der Settings aus der IniFile und abfüllen im Dictionary
        /// </summary>
        public static Dictionary<string, string> Read(string strIniFile, string Section, Dictionary<string, string> val)
        {
            if (!Section.StartsWith("["))
            {
                Section = "[" + Section + "]";
            }

            var lines = SafeReadWrite.Read(strIniFile, System.Text.Encoding.UTF8);
            bool readval = false;

            foreach (var zl in lines)
            {
                // Any line holding "[" ends the current section. Reading starts after a line that
                // begins with the bracketed section name, ignoring case, and that header line
                // itself is skipped.
                if (zl.Contains("["))
                {
                    readval = false;
                    if (zl.StartsWith(Section, StringComparison.InvariantCultureIgnoreCase))
                    {
                        readval = true;
                        continue;
                    }
                }
                if (readval)
                {
                    // Only the first "=" separates, so a value may itself hold "=".
                    string[] s = zl.Split("=".ToCharArray(), 2);
                    if (s.Length >= 2)
                    {
                        // Keys and values are trimmed, so " Name = Kasse 1 " sets the entry "Name"
                        // to "Kasse 1".
                        if (readval && val.ContainsKey(s[0].Trim()))
                        {
                            val[s[0].Trim()] = s[1].Trim();
                        }
                    }
                }
            }
            return val;
        }
        /// <summary>
        /// Abgefüllt im Dictionary Settings in die IniFile schreiben
        /// </summary>
        public static void Save(string strIniFile, string Section, Dictionary<string, string> val)
        {
            Stream IniFileStream = null;
            try
            {
                // found_section records whether the section appeared anywhere in the file, so a
                // missing one can be appended after the copied lines.
                bool found_section = false;
                List<string> lines = new List<string>();
                // A missing file is created empty by OpenOrCreate. If Open yields null, nothing is
                // written and no error is raised.
                IniFileStream = SafeReadWrite.Open(strIniFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if (IniFileStream != null)
                {
                    StreamReader readFile = new StreamReader(IniFileStream, new System.Text.UTF8Encoding(false));
                    bool found_ourSection = false;
                    string zeile = string.Empty;

                    while ((zeile = readFile.ReadLine()) != null)
                    {
                        if (zeile.Contains("["))
                        {
                            found_ourSection = false;
                            // The whole matching section is replaced by the dictionary contents,
                            // and its old lines are dropped by found_ourSection. Only the header
                            // of this very section matches, ignoring case.
                            if (zeile.Trim().Equals("[" + Section + "]", StringComparison.InvariantCultureIgnoreCase))
                            {
                                found_ourSection = true;
                                lines.Add(zeile);
                                foreach (KeyValuePair<string, string> kv in val)
                                {
                                    lines.Add(kv.Key + " = " + kv.Value);
                                }
                                found_section = true;
                                continue;
                            }
                        }
                        // Lines outside the section are copied unchanged into lines, in their
                        // order.
                        if (!found_ourSection)
                        {
                            if (zeile.Length == 0)
                            {
                                lines.Add("");
                            }
                            else
                            {
                                lines.Add(zeile);
                            }
                        }
                    }
                    // The same stream is rewound and overwritten in place rather than reopened, so
                    // the exclusive hold on the file lasts through the whole rewrite.
                    IniFileStream.Seek(0, SeekOrigin.Begin);
                    StreamWriter writeFile = new StreamWriter(IniFileStream, new System.Text.UTF8Encoding(false));
                    {
                        for (int i = 0; i < lines.Count; i++)
                        {
                            writeFile.WriteLine(lines[i]);
                        }

                        // A section not found is appended after one empty line, as "[" + Section +
                        // "]" followed by the dictionary entries.
                        if (found_section == false)
                        {
                            writeFile.WriteLine("");
                            writeFile.WriteLine("[" + Section + "]");
                            foreach (KeyValuePair<string, string> kv in val)
                            {
                                writeFile.WriteLine(kv.Key + " = " + kv.Value);
                            }
                        }
                        writeFile.Flush();
                        // Cuts the file at the end of the new text; without this, the tail of a
                        // longer old file would remain after the new content.
                        IniFileStream.SetLength(IniFileStream.Position);
                        IniFileStream.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure closes the stream and is rethrown with file, section and original
                // message in the text, and the original exception as the inner one.
                IniFileStream?.Close();
                throw new Exception(string.Format("IniFile Save({0},{1}) {2}", strIniFile, Section, ex.Message), ex);
            }
        }
        /// <summary>
        /// generiert eine Liste aus der Variable
        /// </summary>
        /// <returns>erzeugt Dictionary</returns>
        public static Dictionary<string, string> MakeDict(object Vars)
        {
            // Each public field becomes one entry keyed by its field name. A Color is stored by
            // its Name, which is the color's name for known colors and an eight-digit hex ARGB
            // string for an opaque unnamed one, such as "ff0098fe". Other values use ToString,
            // with null stored as an empty string; a bool becomes "True" or "False", which
            // ParseDict reads back.
            var castDic = new Dictionary<string, string>();
            foreach (FieldInfo field in Vars.GetType().GetFields())
            {
                if (field.IsPublic)
                {
                    object v = field.GetValue(Vars);
                    if (field.FieldType == typeof(System.Drawing.Color))
                    {
                        castDic.Add(field.Name, ((Color)v).Name);
                    }
                    else
                    {
                        castDic.Add(field.Name, (v ?? string.Empty).ToString());
                    }
                }
            }
            return castDic;
        }
		/// <summary>
		/// ParseDict  Einlesen von Dictionary in Settings Variable
		/// </summary>
        public static object ParseDict( Dictionary<string, string> dict, object Vars)
        {
            // Sets each public field whose name is a key in dict, converting the text by the
            // field's type. Fields without a key, of another type, or whose int or long text fails
            // to parse keep their value. Changes go to the object passed in, which is also
            // returned; for a boxed struct only that returned box carries them.
            int i = 0;
            long l = 0;
            foreach (FieldInfo field in Vars.GetType().GetFields())
            {
                if (field.IsPublic)
                {
                    if (dict.ContainsKey(field.Name))
                    {
                        string val = dict[field.Name];
                        if (field.FieldType == typeof(string))
                        {
                            field.SetValue(Vars, val);
                        }
                        else if (field.FieldType == typeof(int))
                        {
                            if (Int32.TryParse(val, out i))
                            {
                                field.SetValue(Vars, i);
                            }
                        }
                        else if (field.FieldType == typeof(long))
                        {
                            if (Int64.TryParse(val, out l))
                            {
                                field.SetValue(Vars, l);
                            }
                        }
                        else if (field.FieldType == typeof(bool))
                        {
                            // Only the exact text "True" gives true; "true", "1" or any other text
                            // sets false.
                            field.SetValue(Vars, (val == "True"));
                        }
                        else if (field.FieldType == typeof(System.Drawing.Color))
                        {
                            // Eight hex digits are read as one packed ARGB int: "ff0098fe" parses
                            // to -16738050, and Color.FromArgb turns that into A=255, R=0, G=152,
                            // B=254.
                            if (val.Length == 8 && Int32.TryParse(val, NumberStyles.HexNumber, new CultureInfo("en-US"), out i))
                            {
                                field.SetValue(Vars, Color.FromArgb(i));
                            }
                            else
                            {
                                // Handles the text Color.ToString gives for an unnamed color, such
                                // as "Color [A=255, R=0, G=152, B=254]": the substring starts at
                                // index 7, right after "Color [", and drops the final "]", leaving
                                // "A=255, R=0, G=152, B=254" to split at the commas.
                                if (val.Contains("A=") && val.Length > 14) // [A=0, R=0, G=152, B=254]
                                {
                                    string[] argstrings = val.Substring("A=0, R=".Length, val.Length - "A=0, R=".Length - 1).Split(",".ToCharArray());
                                    // Fewer than three parts leaves the field unchanged.
                                    if (argstrings.Length < 3)
                                    {
                                        continue;
                                    }
                                    // A component that is missing or fails to parse stays 0, and
                                    // the alpha part is not read, so the resulting color is
                                    // opaque.
                                    int r = 0, g = 0, b = 0;
                                    for (i = 0; i < argstrings.Length; i++)
                                    {
                                        if (argstrings[i].Contains("R="))
                                        {
                                            Int32.TryParse(argstrings[i].Substring(argstrings[i].IndexOf('=') + 1), out r);
                                        }
                                        else if (argstrings[i].Contains("G="))
                                        {
                                            Int32.TryParse(argstrings[i].Substring(argstrings[i].IndexOf('=') + 1), out g);
                                        }
                                        else if (argstrings[i].Contains("B="))
                                        {
                                            Int32.TryParse(argstrings[i].Substring(argstrings[i].IndexOf('=') + 1), out b);
                                        }
                                    }
                                    field.SetValue(Vars, Color.FromArgb(r, g, b));
                                    continue;
                                }
                                // Any other text is taken as a color name, first unwrapped from
                                // the "Color [Red]" form that Color.ToString gives for named
                                // colors.
                                if (val.StartsWith("Color ["))
                                {
                                    val = val.Substring("Color [".Length, val.Length - "Color [".Length - 1);
                                }
                                field.SetValue(Vars, Color.FromName(val));
                            }
                        }
                    }
                }
            }
            return Vars;
        }
    }

}
