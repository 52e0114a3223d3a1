/*
 * Holds one record of the Sparte section: index, enable state, value, four tax rates, a MwstTyp, a
 * display name and a 32-bit flag set. Default seeds a record from its index. toCSV writes the
 * fields in the column order of strCsvHead, and fromCSV reads a split row back through a column
 * index map, with fallbacks for absent columns. Named boolean properties map to fixed bits of
 * Flags, and SP_BARTYP and SP_DRUCK_FL combine several of those bits. Records order by Index
 * through CompareTo.
 */
namespace Kassa
{
    using System;
    using System.Linq;
    using System.Windows.Forms;


    #region Sparte
    public class StammSparte : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "Sparte";
        public const string strCsvHead = "Index;Enable;Value;Flags;MWST;BEDG;ALKST;GEST;MWST_TYP;Name";
        public const string strFlagHead = "";

        /// <summary>
        /// Column map built once by matching strCsvHead against itself and shared by all instances;
        /// fromCSV uses it when the caller passes no map, so row positions then follow header
        /// order.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;
        private string strDisplay;

        // Steuer in Hundertstelprozent 
        public int nMWST;
        public int nBEDG;
        public int nGEST;
        public int nALKST;

        public MwstTyp mwstTyp;
        /// <summary>
        /// Default allocates it with 32 bits; the SP_ properties address bits 0 to 8 and 20 to 31
        /// directly.
        /// </summary>
        public System.Collections.BitArray Flags;

        /// <summary>
        /// Orders records by ascending Index; equal indices compare as 0, and other must be an
        /// IStamm.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammSparte(_Index);
        }

        /// <summary>
        /// Default sets this true for indices below 5, every fromCSV call sets it true, and Copy
        /// takes it over.
        /// </summary>
        public bool Exist { get; set; }

        /// <summary>
        /// Sparte genutzt
        /// </summary>
        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                // Also writes flag bit 0 (SP_ENA); Default and fromCSV assign _Enable without
                // touching that bit.
                SP_ENA = _Enable = value;
            }
        }

        /// <summary>
        /// Min aktueller Wert
        /// </summary>
        public int Min
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Max aktueller Wert
        /// </summary>
        public int Max
        {
            get
            {
                // Upper bound 0xF0, i.e. 240.
                return 0xF0;
            }
        }

        /// <summary>
        /// Index des Datenelements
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
        /// Wert des Datenelements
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



        public string Section(LayoutFilter filt)
        {
            // Only the local layout filter maps to the Sparte section; any other filter yields
            // null.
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
                return strFlagHead;
            }
        }

        /// <summary>
        /// The short and full CSV forms are identical for this record.
        /// </summary>
        public string toCSVKurz()
        {
            return toCSV();
        }

        public void Default(int i)
        {
            // Negative indices are clamped to 0.
            if (i < 0) i = 0;
         
            Flags = new System.Collections.BitArray(32);
            Flags.SetAll(false);

            // Example: i = 0 gives enabled, Value 1, "Sparte 1", nMWST 2000 (20.00 %),
            // MwstTyp.Normal and Exist; i = 1 gives Value 2, "Sparte 2" and nMWST 1000; i = 5
            // gives disabled, nMWST 0, NormalNachsicht and Exist false. All flags start cleared.
            _Enable = (i < 5);
            _Index = i;
            _Value = i + 1;
            strDisplay = "Sparte " + _Value;
            nMWST = (i == 1 ? 1000 : (i == 0) ? 2000 : 0);
            nBEDG = 0;
            nALKST = 0;
            nGEST = 0;
            mwstTyp = (i < 5) ? MwstTyp.Normal : MwstTyp.NormalNachsicht;
            Exist = (i < 5);
        }

        public string toCSV()
        {
            // Ten fields in the same order as strCsvHead, so fromCSV with the default map reads
            // the row back; tax rates pass through helper.Ziff2Komm with a comma and the flags
            // through helper.BitArray.
            return string.Format
                ("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}",
                _Index,
                _Enable,
                _Value,
                helper.BitArray(Flags),
                helper.Ziff2Komm(nMWST, ','),
                helper.Ziff2Komm(nBEDG, ','),
                helper.Ziff2Komm(nALKST, ','),
                helper.Ziff2Komm(nGEST, ','),
                Enum.GetName(typeof(MwstTyp), mwstTyp),
                strDisplay);
        }

        /// <summary>
        /// str is the split row, off is the position in ind of the Index column, and ind maps each
        /// header column to a row position, negative when the column is absent. Without a map, the
        /// cached header map is used and the record is first reset through Default, so absent
        /// columns take their defaults. With a map, absent columns keep the current values, except
        /// that a missing Flags column turns Enable and SP_BON on and missing MWST and MWST_TYP
        /// columns set 2000 and Normal.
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
            // The index comes from the Index column, or failing that from the Value column minus
            // one, e.g. Value "3" gives index 2; a Value of 0 or less keeps i at 0 and leaves
            // _Index unchanged.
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
            // The reset runs after the index is known, so the defaults (tax rate, enable state,
            // type) are those of that index, and before the remaining columns overwrite them.
            if (bDefault) Default(i);
            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }

            off++;
            //Value

            off++;
            // Flags
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The current Flags length is passed as the width.
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            }
            else
            {
                // Rows without a Flags column get SP_ENA, Enable and SP_BON set on top of the
                // existing bits.
                Enable = true;
                SP_BON = true;
            }

            off++;
            // MWST
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nMWST = helper.Ziff2Komm(str[ind[off]]);
            }
            else
            {
                // An absent MWST column means 2000, the 20.00 % rate, even when a map is supplied.
                nMWST = 2000;
            }

            off++;
            // BEDG
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nBEDG = helper.Ziff2Komm(str[ind[off]]);
            }

            off++;
            // ALKST
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nALKST = helper.Ziff2Komm(str[ind[off]]);
            }

            off++;
            // GEST
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                nGEST = helper.Ziff2Komm(str[ind[off]]);
            }

            off++;
            //MWST_TYP
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                mwstTyp = parseEnum.mwstTyp(str[ind[off]]);
            }
            else
            {
                mwstTyp = MwstTyp.Normal;
            }

            off++;
            //Display
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // The display text is capped at 50 characters, whatever its source.
            if (strDisplay.Length > 50)
            {
                strDisplay = strDisplay.Substring(0, 50);
            }
            // Any parsed row marks the record as present, including indices of 5 and above that
            // Default marks as absent.
            Exist = true;
        }

        /// <summary>
        /// Copies field by field and clones Flags into a new BitArray, so later flag changes on
        /// either record do not affect the other; o must be a StammSparte.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammSparte s = o as StammSparte;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            Flags = new System.Collections.BitArray(s.Flags);

            nMWST = s.nMWST;
            nBEDG = s.nBEDG;
            nALKST = s.nALKST;
            nGEST = s.nGEST;

            mwstTyp = s.mwstTyp;
            strDisplay = s.strDisplay;
        }

        #endregion //Daten

        #region Sparteninfo

        /// <summary>
        /// Sparte ist aktiviert und wird in der Kasse angeboten
        /// </summary>
        public bool SP_ENA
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
        /// Sparte ist nicht Teil der RKSV-Aufzeichnung
        /// </summary>
        private bool SP_KEINE_RKSV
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
        /// Sparte ist nicht Teil der RKSV-Aufzeichnung (Kassa)
        /// </summary>
        private bool SP_KEINE_RKSV2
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
        /// Sparte hat einen negativen Betrag
        /// </summary>
        public bool SP_BETRAG_NEG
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
        /// Sparte ist frei
        /// </summary>
        public bool SP_Frei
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

        public bool SP_Nummern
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

        public bool SP_AutoNum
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

        public bool SP_Export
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

        public bool SP_NETTO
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

        public bool SP_NAME_GROSS
        {
            get
            {
                return Flags[20];
            }
            set
            {
                Flags[20] = value;
            }
        }

        /// <summary>
        /// Bit 21; fromCSV sets it when a row has no Flags column.
        /// </summary>
        public bool SP_BON
        {
            get
            {
                return Flags[21];
            }
            set
            {
                Flags[21] = value;
            }
        }

        #endregion

        #region Mwst-Typ, Flags

        public bool SP_DR1
        {
            get
            {
                return Flags[22];
            }
            set
            {
                Flags[22] = value;
            }
        }
        public bool SP_DR2
        {
            get
            {
                return Flags[23];
            }
            set
            {
                Flags[23] = value;
            }
        }
        public bool SP_DR3
        {
            get
            {
                return Flags[24];
            }
            set
            {
                Flags[24] = value;
            }
        }
        public bool SP_DR4
        {
            get
            {
                return Flags[25];
            }
            set
            {
                Flags[25] = value;
            }
        }
        public bool SP_DR5
        {
            get
            {
                return Flags[26];
            }
            set
            {
                Flags[26] = value;
            }
        }
        public bool SP_DR6
        {
            get
            {
                return Flags[27];
            }
            set
            {
                Flags[27] = value;
            }
        }
        public bool SP_DR7
        {
            get
            {
                return Flags[28];
            }
            set
            {
                Flags[28] = value;
            }
        }
        public bool SP_DR8
        {
            get
            {
                return Flags[29];
            }
            set
            {
                Flags[29] = value;
            }
        }
        public bool SP_DR9
        {
            get
            {
                return Flags[30];
            }
            set
            {
                Flags[30] = value;
            }
        }
        public bool SP_DR10
        {
            get
            {
                return Flags[31];
            }
            set
            {
                Flags[31] = value;
            }
        }
        /// <summary>
        /// Flags SP_DR1 bis SP_DR10 an ihren Bitpositionen 22 bis 31
        /// </summary>
        public uint SP_DRUCK_FL
        {
            get
            {
                // Example: with SP_DR1 and SP_DR3 set, the result has bits 22 and 24, i.e.
                // 0x01400000; all other flags are masked out.
                uint res = 0;
                for (int i = 0; i < 10; i++)
                {
                    if (Flags[22 + i])
                    {
                        res |= (1U << (22 + i));
                    }
                }
                return res;
            }
        }
        public BarTyp SP_BARTYP
        {
            get
            {
                // Bits 1 and 2 encode the type: neither set is BAR, bit 1 alone is GUTSCHEIN, and
                // both set is KASSA; bit 2 alone also reads as BAR.
                if (SP_KEINE_RKSV)
                {
                    if (SP_KEINE_RKSV2)
                        return BarTyp.KASSA;
                    return BarTyp.GUTSCHEIN;
                }
                else
                    return BarTyp.BAR;
            }
            set
            {
                // Only the three named values change the bits; any other value leaves them as they
                // are.
                switch (value)
                {
                case BarTyp.BAR:
                    SP_KEINE_RKSV = false;
                    SP_KEINE_RKSV2 = false;
                    break;
                case BarTyp.GUTSCHEIN:
                    SP_KEINE_RKSV = true;
                    SP_KEINE_RKSV2 = false;
                    break;
                case BarTyp.KASSA:
                    SP_KEINE_RKSV = true;
                    SP_KEINE_RKSV2 = true;
                    break;
                }
            }
        }

        #endregion // Mwst-Typ, Flags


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

        public StammSparte()
        {
            // Gives the index 0 defaults: enabled with the 20.00 % rate.
            Default(0);
        }

        public StammSparte(int s)
        {
            Default(s);
        }

        #region Static
        public enum BarTyp
        {
            BAR = 0,
            GUTSCHEIN = 1,
            KASSA = 2
        }

        static StammSparte()
        {
        }
        #endregion
    }

    #endregion //Sparte
}
