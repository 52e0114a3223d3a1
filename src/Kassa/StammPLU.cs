/*
 * Holds one article record and converts it to and from a twelve-column CSV row in the fixed order
 * of strCsvHead. The row holds the identity (Index, Enable, Value), a 32-bit flag set, a
 * department index, four price levels, the unit, the barcode and the name. Default fills every
 * field for an index; the constructors run it, and so does fromCSV when it reads a row in the
 * default layout, after which it overwrites whatever columns the row supplies. Copy duplicates the
 * flag and price arrays. The PL_ and nPreis properties are named views onto single flag bits and
 * price slots.
 */
namespace Kassa
{
    using System;
    using System.Collections;


    #region PLU
    /// <summary>
    /// One article (PLU). Index is 0-based; Value is the article number that receipts and keys
    /// carry (Value = Index + 1 by default). Prices are in cents, one per price level.
    /// </summary>
    public class StammPLU : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "PLU";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Value;Flags;Sparte;Preis1;Preis2;Preis3;Preis4;Einheit;Barcode;Name";

        /// <summary>
        /// Column map for the default layout. It is built on the first fromCSV call that gets a
        /// null map and is then shared by every StammPLU.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;
        private string strDisplay;

        /// <summary>
        /// Index der Sparte (0-based)
        /// </summary>
        public int nSparte;
        /// <summary>
        /// Preise der Preisebenen 1 bis 4 in Cent
        /// </summary>
        public int[] Preis;
        public string Einheit;
        public string Barcode;
        /// <summary>
        /// Has 32 bits after Default; bits 0 to 5 back the PL_ properties.
        /// </summary>
        public BitArray Flags;

        /// <summary>
        /// Orders by Index only; the article number and the other fields play no part.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammPLU(_Index);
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

        /// <summary>
        /// Upper bound reported to callers; Min is 0, and neither Default nor fromCSV checks an
        /// index against these bounds.
        /// </summary>
        public int Max
        {
            get
            {
                return 50000;
            }
        }

        /// <summary>
        /// Writes through this property are ignored; Index changes only through Default, fromCSV
        /// and Copy.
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
        /// Artikelnummer
        /// </summary>
        public int Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        /// <summary>
        /// The article belongs to the PLU section only for the local filter; other filters get
        /// null.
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
        /// A negative index becomes 0. Example: Default(4) gives Index 4, Value 5, Display "PLU 5",
        /// department 0, all four prices 0, an empty unit and barcode, and all 32 flags false.
        /// Default creates new arrays, so arrays handed out earlier are replaced, not cleared.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            Flags = new BitArray(32);
            Flags.SetAll(false);

            _Enable = true;
            _Index = i;
            _Value = i + 1;
            strDisplay = "PLU " + _Value;
            nSparte = 0;
            Preis = new int[4];
            Einheit = "";
            Barcode = "";
            Exist = true;
        }

        /// <summary>
        /// Writes the columns in strCsvHead order. The flags go through helper.BitArray and each
        /// price through helper.Ziff2Komm with a comma; fromCSV reads them back with the matching
        /// helper overloads.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}",
                _Index,
                _Enable,
                _Value,
                helper.BitArray(Flags),
                nSparte,
                helper.Ziff2Komm(Preis[0], ','),
                helper.Ziff2Komm(Preis[1], ','),
                helper.Ziff2Komm(Preis[2], ','),
                helper.Ziff2Komm(Preis[3], ','),
                Einheit,
                Barcode,
                strDisplay);
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = (ind == null);
            if (ind == null)
            {
                // The map is computed once and reused for every later default-layout row.
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }

            int i = 0;
            // Without an Index column the index comes from the article number: Value 3 gives
            // Index 2.
            if (ind[off] >= 0)
            {
                //Index
                if (str.Length > ind[off])
                {
                    i = helper.Ziff(str[ind[off]], 0);
                    _Index = i;
                }
            }
            else if (ind[off + 2] >= 0)
            {
                //Wert
                if (str.Length > ind[off + 2]) i = helper.Ziff(str[ind[off + 2]], 0);
                // i stays 0 when Value is 0 or does not parse, and _Index then keeps its value.
                if (i > 0)
                {
                    i -= 1;
                    _Index = i;
                }
            }

            off++;
            // The reset runs after the index is read, so Default receives it and the following
            // columns overwrite the defaults. With a map from the caller, fields without a column
            // keep their previous values.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }

            off++;
            //Value
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Value = CSV.Int(str[ind[off]], _Value);
            }

            off++;
            //Flags
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // Reads the flags at the current width, which is 32 after Default.
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            }

            off++;
            //Sparte
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nSparte = CSV.Int(str[ind[off]], nSparte);
            }

            off++;
            //Preis1 bis Preis4
            for (int p = 0; p < Preis.Length; p++, off++)
            {
                if ((ind[off] >= 0) && (str.Length > ind[off]))
                {
                    // The loop's own increment moves off once per price, so after Preis4 it
                    // already points at Einheit.
                    Preis[p] = helper.Ziff2Komm(str[ind[off]]);
                }
            }

            //Einheit
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // No off++ comes before this column, because the price loop has already advanced
                // off to it.
                Einheit = helper.Str(str[ind[off]]);
            }

            off++;
            //Barcode
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The barcode is only trimmed, not passed through helper.Str like the text
                // columns.
                Barcode = str[ind[off]].Trim();
            }

            off++;
            //Name
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // The 50-character cut runs even when the row has no Name column, so an existing
            // longer Display is shortened as well.
            if (strDisplay.Length > 50)
            {
                strDisplay = strDisplay.Substring(0, 50);
            }
            Exist = true;
        }

        /// <summary>
        /// The source must be a StammPLU. The strings are shared, which does no harm because
        /// strings are immutable.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammPLU s = o as StammPLU;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            // Copies the arrays so the two instances do not share flags or prices.
            Flags = new BitArray(s.Flags);
            Preis = (int[])s.Preis.Clone();

            nSparte = s.nSparte;
            Einheit = s.Einheit;
            Barcode = s.Barcode;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region Preise

        /// <summary>
        /// nPreis1 to nPreis4 read and write Preis[0] to Preis[3] directly, so they rely on the
        /// four-slot array that Default and Copy create.
        /// </summary>
        public int nPreis1
        {
            get
            {
                return Preis[0];
            }
            set
            {
                Preis[0] = value;
            }
        }

        public int nPreis2
        {
            get
            {
                return Preis[1];
            }
            set
            {
                Preis[1] = value;
            }
        }

        public int nPreis3
        {
            get
            {
                return Preis[2];
            }
            set
            {
                Preis[2] = value;
            }
        }

        public int nPreis4
        {
            get
            {
                return Preis[3];
            }
            set
            {
                Preis[3] = value;
            }
        }

        #endregion // Preise

        #region PLU-Info

        /// <summary>
        /// Preisebene 1 bis 4 (BonListe.setPreisEbene)
        /// </summary>
        public bool PL_PR1
        {
            get
            {
                return Flags[0];
            }
            set
            {
                Flags[0] = value;
            }
        }

        public bool PL_PR2
        {
            get
            {
                return Flags[1];
            }
            set
            {
                Flags[1] = value;
            }
        }

        public bool PL_PR3
        {
            get
            {
                return Flags[2];
            }
            set
            {
                Flags[2] = value;
            }
        }

        public bool PL_PR4
        {
            get
            {
                return Flags[3];
            }
            set
            {
                Flags[3] = value;
            }
        }

        /// <summary>
        /// Verkauf wird über die LagerPLU-Verknüpfung vom Lager abgebucht
        /// </summary>
        public bool PL_LAGER
        {
            get
            {
                return Flags[4];
            }
            set
            {
                Flags[4] = value;
            }
        }

        /// <summary>
        /// Artikel wird im Lager geführt (Lagerzugänge)
        /// </summary>
        public bool PL_LAGER_EIN
        {
            get
            {
                return Flags[5];
            }
            set
            {
                Flags[5] = value;
            }
        }

        #endregion // PLU-Info

        #region Display

        public string Display
        {
            get
            {
                return strDisplay;
            }
            set
            {
                strDisplay = value;
            }
        }

        #endregion // Display

        /// <summary>
        /// Creates record 0: Value 1, name "PLU 1", enabled.
        /// </summary>
        public StammPLU()
        {
            Default(0);
        }

        public StammPLU(int s)
        {
            Default(s);
        }
    }

    #endregion //PLU
}
