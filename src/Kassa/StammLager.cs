/*
 * Holds one stock link between a sold article and the stock article it draws from, with a quantity
 * factor in thousandths per sold piece. Default gives an enabled link with both article numbers 0
 * and a factor of 1000, which is one stock piece per sold piece. toCSV writes the fields in
 * strCsvHead order. fromCSV reads them either by that order after a reset or through a column map
 * that overwrites only the columns present. Records are ordered and addressed by Index, since
 * Value is always 0 and the article numbers are plain fields.
 */
namespace Kassa
{
    using System;


    #region Lager
    /// <summary>
    /// Stock link: selling the article PLU books Faktor thousandths of the stock article LagerPLU
    /// (both are article numbers, StammPLU.Value). One article may have several links.
    /// </summary>
    public class StammLager : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "LagerPLU";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;PLU;LagerPLU;Faktor";

        /// <summary>
        /// Column offsets built once from strCsvHead by the first fromCSV call without a map, then
        /// shared by every instance.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Index;

        /// <summary>
        /// verkaufter Artikel
        /// </summary>
        public int PLU;
        /// <summary>
        /// abgebuchter Lagerartikel
        /// </summary>
        public int LagerPLU;
        /// <summary>
        /// Menge in Tausendstel je verkauftem Stück, 1000 = 1 Stück
        /// </summary>
        public int Faktor;

        /// <summary>
        /// Orders links by Index only, so several links of one article sort by their own indices
        /// and not by PLU.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammLager(_Index);
        }

        public bool Exist { get; set; }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                _Enable = value;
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
                return 50000;
            }
        }

        /// <summary>
        /// Writes are ignored, so the index changes only through Default, fromCSV or Copy.
        /// </summary>
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
            }
        }

        /// <summary>
        /// A link has no number of its own; writes are ignored.
        /// </summary>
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

        /// <summary>
        /// Links belong only to the local filter, and every other filter gets null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local) return strSection;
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
        /// A negative index is clamped to 0. With a Faktor of 1000, each sold piece books one stock
        /// piece; a Faktor of 250 would need four sold pieces to book 1000 thousandths, which is
        /// one stock piece.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            _Enable = true;
            _Index = i;
            PLU = 0;
            LagerPLU = 0;
            Faktor = 1000;
            Exist = true;
        }

        /// <summary>
        /// Columns follow strCsvHead, so fromCSV without a map reads this output back unchanged.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4}",
                _Index,
                _Enable,
                PLU,
                LagerPLU,
                Faktor);
        }

        /// <summary>
        /// ind maps each column, counted from off in strCsvHead order, to a position in str, and a
        /// negative entry means absent. Without ind, the cached HeadInd is used and Default resets
        /// the record first. With ind, fields whose column is absent keep their current values.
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
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }

            off++;
            //PLU
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                PLU = CSV.Int(str[ind[off]], PLU);
            }

            off++;
            //LagerPLU
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                LagerPLU = CSV.Int(str[ind[off]], LagerPLU);
            }

            off++;
            //Faktor
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The current Faktor is passed as the fallback, so with no usable value the 1000
                // set by Default stays after a reset.
                Faktor = CSV.Int(str[ind[off]], Faktor);
            }
            off++;

            Exist = true;
        }

        /// <summary>
        /// o must be a StammLager, since the as-cast result is dereferenced at once. All fields are
        /// value types, so the copy shares nothing with the source.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammLager s = o as StammLager;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            PLU = s.PLU;
            LagerPLU = s.LagerPLU;
            Faktor = s.Faktor;
        }

        #endregion //Daten

        /// <summary>
        /// Both constructors go through Default, so a new link starts enabled with a factor of
        /// 1000.
        /// </summary>
        public StammLager()
        {
            Default(0);
        }

        public StammLager(int s)
        {
            Default(s);
        }
    }

    #endregion //Lager
}
