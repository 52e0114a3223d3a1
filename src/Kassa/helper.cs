using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace Kassa
{
    /// <summary>
    /// Small conversions shared by the register files: amounts in cents and quantities in
    /// thousandths as text, VAT arithmetic (rates in 1/100 %), flag strings, fonts, colours and
    /// key text. Also serves MobileSetup (written there as Transfer.helper).
    /// </summary>
    public static class helper
    {
        //------------------------------------------------------
        // Zahlen
        //------------------------------------------------------
        public static string Ziff(long z)
        {
            return z.ToString(CultureInfo.InvariantCulture);
        }

        public static int Ziff(string str)
        {
            return Ziff(str, 0);
        }

        /// <summary>
        /// Whole number from text; empty or invalid text gives nDefault.
        /// </summary>
        public static int Ziff(string str, int nDefault)
        {
            int n;
            if (str != null && int.TryParse(str.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return n;
            return nDefault;
        }

        /// <summary>
        /// Cents as text with two decimals and the given decimal sign, no thousands separator:
        /// 123456 gives "1234,56", -5 gives "-0,05".
        /// </summary>
        public static string Ziff2Komm(long z, char cKomma)
        {
            string strVz = z < 0 ? "-" : "";
            ulong u = (ulong)(z < 0 ? -z : z);
            return string.Format(CultureInfo.InvariantCulture, "{0}{1}{2}{3:00}", strVz, u / 100, cKomma, u % 100);
        }

        /// <summary>
        /// Text with up to two decimals to cents ("20,00" gives 2000, "12" gives 1200);
        /// invalid text gives 0.
        /// </summary>
        public static int Ziff2Komm(string str)
        {
            long l;
            if (str != null && LANTAZO.tryZiff2Komm(str.Trim(), out l))
                return (int)l;
            return 0;
        }

        /// <summary>
        /// Thousandths as text with three decimals: 1250 gives "1,250".
        /// </summary>
        public static string Ziff3Komm(long z)
        {
            string strVz = z < 0 ? "-" : "";
            ulong u = (ulong)(z < 0 ? -z : z);
            return string.Format(CultureInfo.InvariantCulture, "{0}{1},{2:000}", strVz, u / 1000, u % 1000);
        }

        //------------------------------------------------------
        // Mehrwertsteuer, nMWST in 1/100 % (2000 = 20 %)
        //------------------------------------------------------
        static long Runden(decimal d)
        {
            return (long)Math.Round(d, MidpointRounding.AwayFromZero);
        }

        public static long toNetto(long nBrutto, int nMWST)
        {
            return Runden((decimal)nBrutto * 10000m / (10000m + nMWST));
        }

        public static long toBrutto(long nNetto, int nMWST)
        {
            return nNetto + Runden((decimal)nNetto * nMWST / 10000m);
        }

        /// <summary>
        /// Tax contained in (bNetto false) or on top of (bNetto true) the amount.
        /// </summary>
        public static long MWST(long nBetrag, int nMWST, bool bNetto)
        {
            if (bNetto)
                return Runden((decimal)nBetrag * nMWST / 10000m);
            return nBetrag - toNetto(nBetrag, nMWST);
        }

        //------------------------------------------------------
        // Texte
        //------------------------------------------------------
        /// <summary>
        /// A text field as read from a CSV line: trimmed, surrounding quotes removed, doubled
        /// quotes undone; null gives "".
        /// </summary>
        public static string Str(string str)
        {
            if (str == null)
                return "";
            str = str.Trim();
            if (str.Length >= 2 && str[0] == '"' && str[str.Length - 1] == '"')
                str = str.Substring(1, str.Length - 2).Replace("\"\"", "\"");
            return str;
        }

        /// <summary>
        /// Lines of a display text. Line breaks are real ones or the written "\n" of stored texts;
        /// without bMehrzeilig the text stays one line with the breaks as blanks.
        /// </summary>
        public static string[] Split(string strText, bool bMehrzeilig)
        {
            string[] arrUmbruch = new string[] { "\\n", "\r\n", "\n" };
            if (strText == null)
                return new string[0];
            if (!bMehrzeilig)
                return new string[] { string.Join(" ", strText.Split(arrUmbruch, StringSplitOptions.None)) };
            return strText.Split(arrUmbruch, StringSplitOptions.None);
        }

        /// <summary>
        /// "key":value followed by cSep; strings, enums and dates are quoted and escaped, numbers
        /// and bools written invariant.
        /// </summary>
        public static string JSON_KeyValue(string strKey, object value, char cSep)
        {
            string strVal;
            if (value == null)
                strVal = "null";
            else if (value is bool)
                strVal = (bool)value ? "true" : "false";
            else if (value is DateTime)
                strVal = JSON_String(((DateTime)value).ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            else if (value is Enum || value is string || value is char)
                strVal = JSON_String(value.ToString());
            else if (value is IFormattable)
                strVal = ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            else
                strVal = JSON_String(value.ToString());
            return JSON_String(strKey) + ":" + strVal + cSep;
        }

        static string JSON_String(string str)
        {
            StringBuilder sb = new StringBuilder("\"");
            foreach (char c in str)
            {
                if (c == '"' || c == '\\')
                    sb.Append('\\').Append(c);
                else if (c < ' ')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.Append('"').ToString();
        }

        //------------------------------------------------------
        // Base64 (Text <-> Text)
        //------------------------------------------------------
        // ISO-8859-1 maps every byte to one char and back, so key bytes survive the trip.
        static readonly Encoding encLatin1 = Encoding.GetEncoding("ISO-8859-1");

        public static string Base64Encode(string str)
        {
            return Convert.ToBase64String(encLatin1.GetBytes(str ?? ""));
        }

        public static string Base64Decode(string strBase64)
        {
            return encLatin1.GetString(Convert.FromBase64String(strBase64 ?? ""));
        }

        //------------------------------------------------------
        // Flags als Text: ein '0'/'1' je Bit, Bit 0 zuerst
        //------------------------------------------------------
        public static string BitArray(BitArray flags)
        {
            StringBuilder sb = new StringBuilder();
            if (flags != null)
                foreach (bool b in flags)
                    sb.Append(b ? '1' : '0');
            return sb.ToString();
        }

        /// <summary>
        /// Reads nSize bits from text written by BitArray(BitArray); missing or other characters
        /// count as 0.
        /// </summary>
        public static BitArray BitArray(string str, int nSize)
        {
            BitArray ret = new BitArray(nSize);
            for (int i = 0; str != null && i < nSize && i < str.Length; i++)
                ret[i] = str[i] == '1';
            return ret;
        }

        //------------------------------------------------------
        // Fonts und Farben
        //------------------------------------------------------
        public static string Font(Font font)
        {
            if (font == null)
                return "";
            return TypeDescriptor.GetConverter(typeof(Font)).ConvertToInvariantString(font);
        }

        /// <summary>
        /// Font from text written by Font(Font); empty or invalid text gives fontDefault.
        /// </summary>
        public static Font Font(string str, Font fontDefault)
        {
            if (string.IsNullOrEmpty(str))
                return fontDefault;
            try
            {
                return (Font)TypeDescriptor.GetConverter(typeof(Font)).ConvertFromInvariantString(str) ?? fontDefault;
            }
            catch (Exception)
            {
                return fontDefault;
            }
        }

        /// <summary>
        /// Colour from its name ("Navy") or from hex ARGB/RGB as Color.Name writes custom colours
        /// ("ff102030", "#102030"); anything else gives Color.Empty.
        /// </summary>
        public static Color GetColorFromString(string str)
        {
            if (string.IsNullOrEmpty(str))
                return Color.Empty;
            str = str.Trim();
            string strHex = str.TrimStart('#');
            int nArgb;
            if ((strHex.Length == 6 || strHex.Length == 8) &&
                int.TryParse(strHex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out nArgb))
            {
                if (strHex.Length == 6)
                    nArgb |= unchecked((int)0xff000000);
                return Color.FromArgb(nArgb);
            }
            Color col = Color.FromName(str);
            return col.IsKnownColor ? col : Color.Empty;
        }

        /// <summary>
        /// Lightens (fCorrection &gt; 0, towards white) or darkens (&lt; 0, towards black) a colour
        /// by the given share, -1 to 1; alpha stays.
        /// </summary>
        public static Color SetColorCorrection(Color col, float fCorrection)
        {
            float r = col.R, g = col.G, b = col.B;
            if (fCorrection < 0)
            {
                fCorrection = 1 + fCorrection;
                r *= fCorrection; g *= fCorrection; b *= fCorrection;
            }
            else
            {
                r += (255 - r) * fCorrection; g += (255 - g) * fCorrection; b += (255 - b) * fCorrection;
            }
            return Color.FromArgb(col.A, (int)r, (int)g, (int)b);
        }
    }
}
