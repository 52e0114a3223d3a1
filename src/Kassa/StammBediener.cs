/*
 * Holds one operator record of the master data, with its CSV form and its login and permission
 * flags. Both constructors and neu go through Default, so Index, Value and the name start
 * consistent: Index i gives Value i + 1. toCSV writes the columns in strCsvHead order, and fromCSV
 * reads them back through a column map, either the caller's map from a header line or the shared
 * HeadInd built from strCsvHead. The KB_ properties read and write fixed bit positions of the
 * 16-bit Flags array, and bNurEigene combines several of them for one area kind.
 */
namespace Kassa
{
    using System;
    using System.Collections;
    using System.Drawing;


    #region Bediener
    /// <summary>
    /// One operator (waiter, "Kellner"). Index is 0-based and Value = Index + 1 is the operator
    /// number stored in the receipts; FileStamm looks operators up by either.
    /// </summary>
    public class StammBediener : IStamm, IComparable
    {
        #region Daten
        /// <summary>
        /// Returned by Section only for the local layout; FileStamm groups the operator records
        /// under this name.
        /// </summary>
        public const string strSection = "Bediener";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Value;Flags;SchlTyp;TiLow;TiHigh;Dallas;PIN;KelColor;KelFontColor;Name";

        /// <summary>
        /// Art der Anmeldung des Bedieners
        /// </summary>
        public enum SchlTyp
        {
            UsedIntern,
            UsedExtern
        }

        /// <summary>
        /// Column map of strCsvHead matched against itself, built on the first fromCSV call without
        /// a map and then shared by every instance.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;
        private string strDisplay;

        /// <summary>
        /// Written to the CSV by its enum name, and read back with the current value as fallback.
        /// </summary>
        public SchlTyp schlTyp;
        /// <summary>
        /// Tischbereich des Bedieners; nur wirksam, wenn TiLow kleiner als TiHigh ist
        /// </summary>
        public int TiLow;
        public int TiHigh;
        /// <summary>
        /// Dallas-Schlüssel (12 oder 16 Zeichen)
        /// </summary>
        public string Dallas;
        public string PIN;
        public Color KelColor;
        public Color KelFontColor;
        public BitArray Flags;

        /// <summary>
        /// Orders records by Index only. The argument is cast to IStamm, so any record type
        /// compares, and anything else throws InvalidCastException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        /// <summary>
        /// Gives a fresh default record, e.g. neu(3) has Index 3, Value 4 and the name "Bediener
        /// 4".
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammBediener(_Index);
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
        /// Operator numbers run from 0 to 249.
        /// </summary>
        public int Max
        {
            get
            {
                return 250;
            }
        }

        /// <summary>
        /// The setter ignores its value, so Index changes only through Default, fromCSV or Copy.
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

        public int Value
        {
            get
            {
                return _Value;
            }
            // Set independently of Index, so nothing here keeps Value equal to Index + 1 after a
            // set or a CSV read.
            set
            {
                _Value = value;
            }
        }

        /// <summary>
        /// Operators belong only to the local layout; the mobile filter gets null.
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
        /// A negative index is clamped to 0. With every flag cleared, no login method (KB_DALLAS,
        /// KB_PIN) is active. Colors default to white background and black text.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            // Sixteen bits; the KB_ properties use positions 0 to 10 and the rest stay free.
            Flags = new BitArray(16);
            Flags.SetAll(false);

            _Enable = true;
            _Index = i;
            _Value = i + 1;
            strDisplay = "Bediener " + _Value;
            schlTyp = SchlTyp.UsedIntern;
            TiLow = 0;
            TiHigh = 0;
            Dallas = "";
            PIN = "";
            KelColor = Color.White;
            KelFontColor = Color.Black;
            Exist = true;
        }

        /// <summary>
        /// Uses the same column order as strCsvHead, so the line reads back with fromCSV(parts, 0,
        /// null). Colors go out by Color.Name and Flags in the helper.BitArray text form.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}",
                _Index,
                _Enable,
                _Value,
                helper.BitArray(Flags),
                Enum.GetName(typeof(SchlTyp), schlTyp),
                TiLow,
                TiHigh,
                Dallas,
                PIN,
                KelColor.Name,
                KelFontColor.Name,
                strDisplay);
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            // Only with the own column order is the record reset to defaults first. With a header
            // map, columns that the header lacks keep whatever the record already held.
            bool bDefault = (ind == null);
            if (ind == null)
            {
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }

            // i stays 0 when the map has neither an Index nor a Value column, or when the Value is
            // 0 or less; in those cases _Index is left unchanged.
            int i = 0;
            // Without an Index column the index comes from the operator number: Value 3 gives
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
                if (i > 0)
                {
                    i -= 1;
                    _Index = i;
                }
            }

            off++;
            // Runs after the index is read so that Default keeps it; Default also sets Value to i
            // + 1 as a fallback for a missing Value column.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // Each column is read only if the map has it and the split line is long enough. A
                // missing or unparsable entry keeps the current value, which is passed to the CSV
                // helper as its fallback.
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
                // Parsed to the current flag length of 16, so the bit positions of the KB_
                // properties stay valid.
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            }

            off++;
            //SchlTyp
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                schlTyp = CSV.Enum<SchlTyp>(str[ind[off]], schlTyp);
            }

            off++;
            //TiLow
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                TiLow = CSV.Int(str[ind[off]], TiLow);
            }

            off++;
            //TiHigh
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                TiHigh = CSV.Int(str[ind[off]], TiHigh);
            }

            off++;
            //Dallas
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // Surrounding blanks are trimmed from the key and from the PIN below.
                Dallas = str[ind[off]].Trim();
            }

            off++;
            //PIN
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                PIN = str[ind[off]].Trim();
            }

            off++;
            //KelColor
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                KelColor = CSV.Color(str[ind[off]], KelColor);
            }

            off++;
            //KelFontColor
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                KelFontColor = CSV.Color(str[ind[off]], KelFontColor);
            }

            off++;
            //Name
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // The name is cut to 50 characters, whether it came from the line or from Default.
            if (strDisplay.Length > 50)
            {
                strDisplay = strDisplay.Substring(0, 50);
            }
            // Any parsed line marks the record as existing, even when it gave only defaults.
            Exist = true;
        }

        public void Copy(IStamm o)
        {
            // o must be a StammBediener; for any other type the cast gives null, and the next line
            // throws NullReferenceException.
            StammBediener s = o as StammBediener;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            // A new BitArray is made so that changing a flag on one record does not change the
            // other.
            Flags = new BitArray(s.Flags);

            schlTyp = s.schlTyp;
            TiLow = s.TiLow;
            TiHigh = s.TiHigh;
            Dallas = s.Dallas;
            PIN = s.PIN;
            KelColor = s.KelColor;
            KelFontColor = s.KelFontColor;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region Bedienerinfo

        /// <summary>
        /// Anmeldung mit Dallas-Schlüssel
        /// </summary>
        public bool KB_DALLAS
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

        /// <summary>
        /// Anmeldung mit PIN
        /// </summary>
        public bool KB_PIN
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
        /// Bons des Bedieners sind Hausbons
        /// </summary>
        public bool KB_HAUS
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

        /// <summary>
        /// Bereichstasten in den Farben des Bedieners
        /// </summary>
        public bool KB_COLOR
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
        /// Bediener darf nur die Bereichsarten benutzen, deren KB_NUREIGENE_* gesetzt ist
        /// </summary>
        public bool KB_BEREICH_LIMIT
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
        /// Bits 5 to 8 hold one own-areas-only flag each for Tisch, Kunde, Zimmer and Auftrag, and
        /// bNurEigene reads them.
        /// </summary>
        public bool KB_NUREIGENE_TISCH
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

        public bool KB_NUREIGENE_KUNDE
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

        public bool KB_NUREIGENE_ZIMMER
        {
            get
            {
                return Flags[7];
            }
            set
            {
                Flags[7] = value;
            }
        }

        public bool KB_NUREIGENE_AUFTR
        {
            get
            {
                return Flags[8];
            }
            set
            {
                Flags[8] = value;
            }
        }

        /// <summary>
        /// Bediener darf nur auf vorhandene Tische bonieren
        /// </summary>
        public bool KB_NURVORH_TISCH
        {
            get
            {
                return Flags[9];
            }
            set
            {
                Flags[9] = value;
            }
        }

        /// <summary>
        /// Schankbursch: darf auch auf fremde Tische bonieren
        /// </summary>
        public bool KB_SCHANK_BURSCH
        {
            get
            {
                return Flags[10];
            }
            set
            {
                Flags[10] = value;
            }
        }

        /// <summary>
        /// Bediener darf in dieser Bereichsart nur eigene Bereiche bearbeiten. The same test as
        /// FileBon.AskBereich: with KB_BEREICH_LIMIT the KB_NUREIGENE_* flags name the allowed area
        /// kinds instead, and a Schankbursch may use any table.
        /// </summary>
        public bool bNurEigene(BereichArt art)
        {
            // With the limit set, these flags instead name the allowed area kinds. So for any area
            // kind, this own-areas test then returns false.
            if (KB_BEREICH_LIMIT)
            {
                return false;
            }
            switch (art)
            {
            case BereichArt.Tisch:
                // E.g. KB_NUREIGENE_TISCH set gives true, but with KB_SCHANK_BURSCH also set it
                // gives false, so any table may be used.
                return KB_NUREIGENE_TISCH && !KB_SCHANK_BURSCH;
            case BereichArt.Kunde:
                return KB_NUREIGENE_KUNDE;
            case BereichArt.Zimmer:
                return KB_NUREIGENE_ZIMMER;
            case BereichArt.Auftrag:
                return KB_NUREIGENE_AUFTR;
            // Other area kinds have no own-only flag and are never restricted here.
            default:
                return false;
            }
        }

        #endregion // Bedienerinfo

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
        /// Index 0, Value 1, name "Bediener 1".
        /// </summary>
        public StammBediener()
        {
            Default(0);
        }

        public StammBediener(int s)
        {
            Default(s);
        }

        #region Static
        /// <summary>
        /// True when there is no operator or the record is marked as not existing.
        /// </summary>
        public static bool IsNullOrEmpty(StammBediener b)
        {
            // Default and fromCSV set Exist true, so it is false only after the setter or Copy
            // sets it so.
            return (b == null) || !b.Exist;
        }
        #endregion
    }

    #endregion //Bediener
}
