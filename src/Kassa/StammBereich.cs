/*
 * Holds the settings of one area kind: enable state, a 16-bit flag set whose bits 0 to 6 are
 * exposed as named properties, the 1-based receipt printer, the payment kind that closes the area
 * and a display name. Default fills every field, and both constructors call it, so Flags exists
 * before any flag property is read. toCSV writes the fields in strCsvHead order. fromCSV reads
 * them back in one of two ways: by that fixed order after resetting to defaults, or through a
 * caller-given column map that overwrites only the columns present. Copy duplicates another
 * instance field by field and clones the flag bits.
 */
namespace Kassa
{
    using System;
    using System.Collections;


    #region Bereich
    /// <summary>
    /// Settings of one area kind. Index == (int)BereichArt; FileStamm.Init creates
    /// Stamm.MAXBEREICH entries.
    /// </summary>
    public class StammBereich : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "Bereich";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Flags;Drucker;ZahlArt;Name";

        /// <summary>
        /// Column offsets built once from strCsvHead by the first fromCSV call without a map, then
        /// shared by every instance.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Index;
        private string strDisplay;
        private ZahlArt _ZahlArt;

        /// <summary>
        /// Bondrucker des Bereichs (1-based), 0 = keiner
        /// </summary>
        public int Drucker;
        public BitArray Flags;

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
            return new StammBereich(_Index);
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
                return Stamm.MAXBEREICH;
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
        /// An area kind has no number of its own; writes are ignored.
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
        /// Area records belong only to the local filter, and every other filter gets null.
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
        /// A negative index is clamped to 0. The name is the BereichArt name when i is a defined
        /// member; otherwise it is "Bereich " plus i+1, so an undefined i of 12 gives "Bereich 13".
        /// Flags must be created before the flag properties below, since they index into it.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            Flags = new BitArray(16);
            Flags.SetAll(false);

            _Enable = true;
            _Index = i;
            strDisplay = Enum.IsDefined(typeof(BereichArt), i) ? Enum.GetName(typeof(BereichArt), i) : "Bereich " + (i + 1);
            _ZahlArt = ZahlArt.BAR;
            Drucker = 0;
            // Areas close with the day and month end and may be opened empty unless set otherwise.
            TAGABSCHLUSS = true;
            MONABSCHLUSS = true;
            LEER_BELEGEN = true;
            Exist = true;
        }

        /// <summary>
        /// Columns follow strCsvHead. Flags go through helper.BitArray, and the payment kind is
        /// written as its enum name, which fromCSV parses back.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4};{5}",
                _Index,
                _Enable,
                helper.BitArray(Flags),
                Drucker,
                Enum.GetName(typeof(ZahlArt), _ZahlArt),
                strDisplay);
        }

        /// <summary>
        /// ind maps each column, counted from off in strCsvHead order, to a position in str, and a
        /// negative entry means the column is absent. Without ind, the cached HeadInd is used and
        /// the record is reset by Default. With ind, Default is not called, so missing or absent
        /// columns keep the current values. Each present column passes its current value as the
        /// fallback.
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
            // Runs only after the index is read, because Default sets _Index; it must also precede
            // the other columns or it would overwrite them.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }

            off++;
            //Flags
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The bit count is taken from the current Flags, which is 16 after Default.
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            }

            off++;
            //Drucker
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                Drucker = CSV.Int(str[ind[off]], Drucker);
            }

            off++;
            //ZahlArt
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _ZahlArt = CSV.Enum<ZahlArt>(str[ind[off]], _ZahlArt);
            }

            off++;
            //Name
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // Names are cut to 50 characters, so a 60-character name keeps its first 50.
            if (strDisplay.Length > 50)
            {
                strDisplay = strDisplay.Substring(0, 50);
            }
            Exist = true;
        }

        /// <summary>
        /// o must be a StammBereich, since the as-cast result is dereferenced at once. Flags gets a
        /// new BitArray so the two records do not share bits.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammBereich s = o as StammBereich;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            Flags = new BitArray(s.Flags);

            Drucker = s.Drucker;
            _ZahlArt = s._ZahlArt;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region Bereichinfo

        /// <summary>
        /// Offene Bereiche werden beim Tagesabschluss geschlossen
        /// </summary>
        public bool TAGABSCHLUSS
        {
            // Bit 0 of Flags. The flag properties use fixed bits 0 to 6, and toCSV and fromCSV
            // store them by position, so moving a bit would misread saved flags.
            get
            {
                return Flags[0];
            }
            set
            {
                Flags[0] = value;
            }
        }

        /// <summary>
        /// Offene Bereiche werden beim Monatsabschluss geschlossen
        /// </summary>
        public bool MONABSCHLUSS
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
        /// Bons des Bereichs gehen an den Bereichsdrucker (Drucker)
        /// </summary>
        public bool BONDRUCKER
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

        public bool BELEG_KOPIE
        {
            get
            {
                // Bit 3 of Flags.
                return Flags[3];
            }
            set
            {
                Flags[3] = value;
            }
        }

        /// <summary>
        /// Bereichstasten zeigen nur die Nummer, ohne Bereichsnamen
        /// </summary>
        public bool KEINE_BEZ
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
        /// Ein leerer (neuer) Bereich darf belegt werden
        /// </summary>
        public bool LEER_BELEGEN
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

        /// <summary>
        /// Jeder Bediener hat eigene Bereiche gleicher Nummer
        /// </summary>
        public bool BEDIENER_EXTRA
        {
            get
            {
                return Flags[6];
            }
            set
            {
                Flags[6] = value;
            }
        }

        /// <summary>
        /// Zahlart, mit der ein Bereich abgeschlossen wird, aus Globals.StammDaten; null, wenn
        /// es sie dort nicht gibt.
        /// </summary>
        public StammZahlArt zahlArt
        {
            get
            {
                // Casts the payment kind to its int number for the lookup. The result is also null
                // when Globals.StammDaten itself is null.
                return Globals.StammDaten?.getStammZahlArt((int)_ZahlArt, false);
            }
        }

        #endregion // Bereichinfo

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
        /// Both constructors go through Default, so no field is left unset.
        /// </summary>
        public StammBereich()
        {
            Default(0);
        }

        public StammBereich(int s)
        {
            Default(s);
        }
    }

    #endregion //Bereich
}
