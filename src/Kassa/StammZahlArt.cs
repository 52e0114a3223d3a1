/*
 * StammZahlArt holds the settings of one payment type and moves them to and from one
 * semicolon-separated CSV line. Default fills in every field from a position: the index, a Value
 * of index plus one, the booking kind and a default name. fromCSV finds each column through an
 * index table, takes the index from the Index column or else from Value minus one, and then lays
 * each column that is present over the current fields. toCSV writes the same ten columns in the
 * order of strCsvHead. Copy takes over every field and gives Flags its own new array.
 */
namespace Kassa
{
    using System;
    using System.Collections;


    #region ZahlArt
    /// <summary>
    /// One payment type. FileStamm.Init creates one entry per ZahlArt value with Index ==
    /// (int)ZahlArt; zahlArt is the kind it books as, so several entries (e.g. two card types)
    /// may share one kind and differ in Display.
    /// </summary>
    public class StammZahlArt : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "ZahlArt";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Value;Flags;ZahlArt;Drucker;Drucker2;BelegKreis;ZwSumme;Name";

        /// <summary>
        /// Default names in ZahlArt order (none, BAR, KARTE, BANKCARD, CREDITCARD, GUTSCHEIN,
        /// EINLADUNG, RECHNUNG, LIEFERSCHEIN).
        /// </summary>
        private static readonly string[] arrDefName = { "Keine", "Bar", "Karte", "Bankomat", "Kreditkarte", "Gutschein", "Einladung", "Rechnung", "Lieferschein" };

        /// <summary>
        /// Column positions for strCsvHead, built by the first fromCSV call that gets no table and
        /// then shared by every instance.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;
        private string strDisplay;

        public ZahlArt zahlArt;
        /// <summary>
        /// Drucker für den Beleg, 0 = keiner
        /// </summary>
        public int Drucker;
        public int Drucker2;
        public int BelegKreis;
        /// <summary>
        /// Zwischensummengruppe in der Abrechnung
        /// </summary>
        public int ZwSumme;
        public BitArray Flags;

        public int CompareTo(object other)
        {
            // Sorts entries by Index alone, so two entries with the same Index compare as equal.
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammZahlArt(_Index);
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
                // This is the number of ZahlArt values, not the highest value.
                return Enum.GetValues(typeof(ZahlArt)).Length;
            }
        }

        public int Index
        {
            get
            {
                return _Index;
            }
            // Assignments here are dropped; _Index changes only through Default, fromCSV and Copy.
            set
            {
            }
        }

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

        public string Section(LayoutFilter filt)
        {
            // Only the local filter gets a section name; every other filter gets null.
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

        public void Default(int i)
        {
            // A negative position is treated as 0.
            if (i < 0) i = 0;

            // Sixteen bits; fromCSV reads the Flags column with this length, so a longer flag
            // string is cut to 16 bits.
            Flags = new BitArray(16);
            Flags.SetAll(false);

            _Enable = true;
            _Index = i;
            // Value is one above the index, for example index 2 gives Value 3; fromCSV undoes this
            // when it has only a Value column.
            _Value = i + 1;
            // A position that is not a defined ZahlArt value books as none.
            zahlArt = Enum.IsDefined(typeof(ZahlArt), i) ? (ZahlArt)i : ZahlArt.none;
            // A position past the name table gets a numbered name, for example index 9 gives
            // "ZahlArt 10".
            strDisplay = (i < arrDefName.Length) ? arrDefName[i] : "ZahlArt " + _Value;
            Drucker = 0;
            Drucker2 = 0;
            BelegKreis = 0;
            ZwSumme = 0;
            Exist = true;
        }

        public string toCSV()
        {
            // Flags are written as a string of '0' and '1', bit 0 first, and the kind is written
            // by its enum name.
            return string.Format
                ("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}",
                _Index,
                _Enable,
                _Value,
                helper.BitArray(Flags),
                Enum.GetName(typeof(ZahlArt), zahlArt),
                Drucker,
                Drucker2,
                BelegKreis,
                ZwSumme,
                strDisplay);
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            // Fields are reset to their defaults only when the cached table is used; with a table
            // from the caller, any missing column keeps the value it already had.
            bool bDefault = (ind == null);
            if (ind == null)
            {
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }

            // If neither the Index nor the Value column can be read, i stays 0 and _Index is not
            // changed here.
            int i = 0;
            // Without an Index column the index comes from Value minus 1.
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
                // A Value of 0 or an unreadable Value leaves i at 0; a Value of "3" gives index 2.
                if (i > 0)
                {
                    i -= 1;
                    _Index = i;
                }
            }

            // off moves forward one column per field in header order; an entry of -1 in ind means
            // that column is absent.
            off++;
            // Default runs after the index has been found, because it sets _Index and the default
            // name from i.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // Each reader is given the current value, which after Default is the default
                // value.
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
                // The string is read with the current length of Flags, and a missing character
                // counts as an unset bit.
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            }

            off++;
            //ZahlArt
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                zahlArt = CSV.Enum<ZahlArt>(str[ind[off]], zahlArt);
            }

            off++;
            //Drucker
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                Drucker = CSV.Int(str[ind[off]], Drucker);
            }

            off++;
            //Drucker2
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                Drucker2 = CSV.Int(str[ind[off]], Drucker2);
            }

            off++;
            //BelegKreis
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                BelegKreis = CSV.Int(str[ind[off]], BelegKreis);
            }

            off++;
            //ZwSumme
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                ZwSumme = CSV.Int(str[ind[off]], ZwSumme);
            }

            off++;
            //Name
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // helper.Str trims the text and removes surrounding quotes.
                strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // Names longer than 50 characters are cut to their first 50 characters.
            if (strDisplay.Length > 50)
            {
                strDisplay = strDisplay.Substring(0, 50);
            }
            Exist = true;
        }

        public void Copy(IStamm o)
        {
            // If o is not a StammZahlArt, s is null and the next line throws a
            // NullReferenceException.
            StammZahlArt s = o as StammZahlArt;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            // The copy gets a new bit array, so later flag changes do not reach the source.
            Flags = new BitArray(s.Flags);

            zahlArt = s.zahlArt;
            Drucker = s.Drucker;
            Drucker2 = s.Drucker2;
            BelegKreis = s.BelegKreis;
            ZwSumme = s.ZwSumme;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region ZahlArtinfo

        /// <summary>
        /// Beleg wird mit Kopie gedruckt
        /// </summary>
        public bool BELEG_KOPIE
        {
            get
            {
                // These flags are bits 0 to 2 of the Flags CSV column; for example
                // "0100000000000000" turns on only ECR_TERMINAL.
                return Flags[0];
            }
            set
            {
                Flags[0] = value;
            }
        }

        /// <summary>
        /// Zahlung über das Kartenterminal (ECR)
        /// </summary>
        public bool ECR_TERMINAL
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

        /// <summary>
        /// Belege dieser Zahlart sind nicht Teil der RKSV-Aufzeichnung
        /// </summary>
        public bool KEINE_RKSV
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

        #endregion // ZahlArtinfo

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

        public StammZahlArt()
        {
            // Without an argument the entry starts as position 0, named "Keine".
            Default(0);
        }

        public StammZahlArt(int s)
        {
            Default(s);
        }
    }

    #endregion //ZahlArt
}
