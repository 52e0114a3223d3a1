using System;
using System.Globalization;

namespace Kassa
{
    /// <summary>
    /// Field readers for the ';'-separated rows of the master data (*.prg) and the receipt files.
    /// Each reader returns the given default when the text is empty or cannot be read.
    /// </summary>
    public static class CSV
    {
        /// <summary>
        /// Position of the column name in a ';'-separated header line, or -1.
        /// </summary>
        public static int ElementPos(string line, string name)
        {
            return Array.FindIndex(line.Split(';'), s => string.Equals(s.Trim(), name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Number of ';'-separated columns of a line.
        /// </summary>
        public static int ElementAnz(string line)
        {
            return line.Split(';').Length;
        }

        /// <summary>
        /// Maps the columns of head onto a header line read from a file: ind[k] is the position in
        /// line of the k-th column of head, -1 if line lacks it. The line may be separated by ';'
        /// or tab (imports). Returns true when line holds at least one column of head.
        /// </summary>
        public static bool CSV_offsets(string head, string line, out int[] ind)
        {
            string[] arrHead = head.Split(';');
            string[] arrLine = line.Split(';', '\t');
            bool bFound = false;

            ind = new int[arrHead.Length];
            for (int k = 0; k < arrHead.Length; k++)
            {
                string name = arrHead[k].Trim();
                ind[k] = Array.FindIndex(arrLine, s => string.Equals(s.Trim(), name, StringComparison.OrdinalIgnoreCase));
                bFound |= ind[k] >= 0;
            }

            return bFound;
        }

        /// <summary>
        /// "True"/"False" in any case, or a number (not 0 = true).
        /// </summary>
        public static bool Bool(string str, bool bDefault)
        {
            if (str == null)
            {
                return bDefault;
            }
            if (bool.TryParse(str.Trim(), out bool b))
            {
                return b;
            }
            if (int.TryParse(str.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                return n != 0;
            }
            return bDefault;
        }

        public static int Int(string str, int nDefault)
        {
            if (str != null && int.TryParse(str.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
            {
                return n;
            }
            return nDefault;
        }

        /// <summary>
        /// Reads Color.Name as written by the Stamm classes: a known colour name ("Cornsilk",
        /// "ButtonFace") or the hexadecimal ARGB value of any other colour ("ffa8ffa8").
        /// </summary>
        public static System.Drawing.Color Color(string str, System.Drawing.Color colDefault)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return colDefault;
            }
            str = str.Trim();
            if (str.Length == 8 && int.TryParse(str, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int argb))
            {
                return System.Drawing.Color.FromArgb(argb);
            }
            System.Drawing.Color col = System.Drawing.Color.FromName(str);
            return col.IsKnownColor ? col : colDefault;
        }

        /// <summary>
        /// An enum value by its name (any case) or its number; a text that names no value of T
        /// yields the default.
        /// </summary>
        public static T Enum<T>(string str, T eDefault) where T : struct, System.Enum
        {
            if (str != null && System.Enum.TryParse(str.Trim(), true, out T e) && System.Enum.IsDefined(typeof(T), e))
            {
                return e;
            }
            return eDefault;
        }
    }
}
