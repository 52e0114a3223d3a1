/*
 * Describes one numbered screen font by family name, point size and style, with defaults by index
 * from a fixed size table. The same class serves two sections: Section returns "Font" for the
 * local filter and "Font - Mobile" for the mobile filter. toCSV and fromCSV round-trip the four
 * fields in strCsvHead order, where fromCSV either resets by Default first or, with a column map,
 * overwrites only the columns it finds. GetFont turns the stored values into a
 * System.Drawing.Font, scaled by a factor.
 */
namespace Kassa
{
    using System;
    using System.Drawing;


    #region Font
    /// <summary>
    /// One of the numbered fonts of the screen (FileStamm.Init creates 8 for the register and 8 for
    /// the mobile devices). Size is in points.
    /// </summary>
    public class StammFont : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "Font";
        /// <summary>
        /// Evaluates to "Font - Mobile", which Section returns for LayoutFilter.mobile.
        /// </summary>
        public const string strSectionMobile = strSection + " - Mobile";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Name;Size;Style";

        /// <summary>
        /// Default sizes of fonts 0 to 7
        /// </summary>
        private static readonly int[] arrDefSize = { 8, 10, 12, 14, 16, 20, 24, 32 };

        /// <summary>
        /// Column offsets built once from strCsvHead by the first fromCSV call without a map, then
        /// shared by every instance.
        /// </summary>
        private static int[] HeadInd;

        private int _Index;

        public string FontName;
        public int nSize;
        public FontStyle Style;

        /// <summary>
        /// Orders records by Index only, and other must be an IStamm.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammFont(_Index);
        }

        public bool Exist { get; set; }

        /// <summary>
        /// A font is always usable; writes are ignored.
        /// </summary>
        public bool Enable
        {
            get
            {
                return true;
            }
            set
            {
            }
        }

        public int Min
        {
            get
            {
                return 0;
            }
        }

        public int Max
        {
            get
            {
                return 8;
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            // Writes are ignored, so the index changes only through Default, fromCSV or Copy.
            set
            {
            }
        }

        public int Value
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local) return strSection;
            else if (filt == LayoutFilter.mobile) return strSectionMobile;
            else return null;
        }

        public bool bLayout
        {
            get
            {
                return false;
            }
        }

        public bool bLocalFile
        {
            get
            {
                return false;
            }
        }

        public string CsvHead
        {
            get
            {
                return strCsvHead;
            }
        }

        public string CsvHeadKurz
        {
            get
            {
                return strCsvHead;
            }
        }

        public string CsvFlagHead
        {
            get
            {
                return "";
            }
        }

        public string toCSVKurz()
        {
            return toCSV();
        }

        /// <summary>
        /// The size comes from arrDefSize by index, and an index past the table takes the last
        /// entry. For example, i=3 gives 14 and i=9 gives 32. A negative index is clamped to 0
        /// first.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            _Index = i;
            FontName = "Arial";
            nSize = (i < arrDefSize.Length) ? arrDefSize[i] : arrDefSize[arrDefSize.Length - 1];
            Style = FontStyle.Regular;
            Exist = true;
        }

        /// <summary>
        /// Style is written by the enum's ToString, so a combined style appears as "Bold, Italic".
        /// Because it contains no semicolon, it stays one column.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3}",
                _Index,
                FontName,
                nSize,
                Style);
        }

        /// <summary>
        /// Works like the other master records: without ind, the cached offsets and Default are
        /// used; with ind, only the columns present overwrite current values. A blank or whitespace
        /// name keeps the current name, which is "Arial" after Default.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = (ind == null);
            if (ind == null)
            {
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }

            int i = 0;
            //Index
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                i = helper.Ziff(str[ind[off]], 0);
            }

            off++;
            // Must follow the index read because Default sets _Index, and must precede the other
            // columns or it would overwrite them.
            if (bDefault) Default(i);
            //Name
            if ((ind[off] >= 0) && (str.Length > ind[off]) && (str[ind[off]].Trim().Length > 0))
            {
                FontName = str[ind[off]].Trim();
            }

            off++;
            //Size
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nSize = CSV.Int(str[ind[off]], nSize);
            }

            off++;
            //Style
            // Parsed directly, since a combined style such as "Bold, Italic" is no single value.
            FontStyle fs;
            // Case-insensitive parse of the trimmed text. An unparsable style leaves Style
            // unchanged.
            if ((ind[off] >= 0) && (str.Length > ind[off]) && Enum.TryParse(str[ind[off]].Trim(), true, out fs))
            {
                Style = fs;
            }
            off++;

            Exist = true;
        }

        /// <summary>
        /// o must be a StammFont, since the as-cast result is dereferenced at once.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammFont s = o as StammFont;

            Exist = s.Exist;

            _Index = s._Index;
            FontName = s.FontName;
            nSize = s.nSize;
            Style = s.Style;
        }

        #endregion //Daten

        /// <summary>
        /// The font scaled by fFaktor (1 = stored size).
        /// </summary>
        public Font GetFont(float fFaktor)
        {
            // The point size is nSize times fFaktor, so 12 with a factor of 1.5 gives 18 points.
            // Each call creates a new Font, which is IDisposable and owned by the caller.
            return new Font(FontName, nSize * fFaktor, Style);
        }

        public StammFont()
        {
            Default(0);
        }

        public StammFont(int s)
        {
            Default(s);
        }
    }

    #endregion //Font
}
