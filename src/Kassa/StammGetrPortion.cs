/*
 * Holds one drink-portion record and converts it to and from a semicolon-separated row whose
 * column order is strCsvHead. The record has an index, an enable state, a display name, 16 flag
 * bits, and the PluIndex, Ventil, Zeit, Beig and Nach numbers. Default sets the starting values
 * for a slot; both constructors call it, and so does fromCSV when no column map is passed. Copy
 * duplicates another record field by field. fromCSV finds each column through an index map: either
 * the caller's, or a static one built once from strCsvHead and shared by all instances. CompareTo
 * orders records by Index.
 */
namespace Kassa
{
    using System;
    using System.Collections;

    public class StammGetrPortion : IStamm, IComparable
    {
        public bool Enable
        {
            get
            {
                return this._Enable;
            }
            set
            {
                this._Enable = value;
            }
        }

        public bool Exist { get; set; }

        /// <summary>
        /// Bit 0 of Flags; Default clears it along with the other 15 bits.
        /// </summary>
        public bool GE_ENA
        {
            get
            {
                return this.Flags[0];
            }
            set
            {
                this.Flags[0] = value;
            }
        }

        /// <summary>
        /// Bit 1 of Flags.
        /// </summary>
        public bool GE_FAKTOR
        {
            get
            {
                return this.Flags[1];
            }
            set
            {
                this.Flags[1] = value;
            }
        }

        public string Display
        {
            get
            {
                return this.strDisplay;
            }
            set
            {
                this.strDisplay = value;
            }
        }

        public int Index
        {
            get
            {
                return this._Index;
            }
            set
            {
            }
        }

        public int Max
        {
            get
            {
                return -1;
            }
        }

        public int Min
        {
            get
            {
                return 0;
            }
        }

        public int Value
        {
            get
            {
                return this._Value;
            }
            set
            {
                this._Value = value;
            }
        }

        /// <summary>
        /// The section name is built per machine from Globals.MachinePC. Section hands it out only
        /// for LayoutFilter.local.
        /// </summary>
        public static string strSection
        {
            get
            {
                return ("GetrPortion - " + Globals.MachinePC);
            }
        }

        /// <summary>
        /// Orders records by ascending Index, so sorting a collection puts them in slot order.
        /// other must implement IStamm, or the cast throws InvalidCastException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (this.Index < ((IStamm) other).Index)
            {
                return -1;
            }
            if (this.Index > ((IStamm) other).Index)
            {
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Copies every field of o, which must be a StammGetrPortion. Flags gets a new BitArray
        /// built from the source, so later flag changes on either record do not reach the other.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammGetrPortion tportion = o as StammGetrPortion;
            this.Exist = tportion.Exist;
            this._Index = tportion._Index;
            this._Enable = tportion._Enable;
            this._Value = tportion._Value;
            this.strDisplay = tportion.strDisplay;
            this.LstDisplay = tportion.LstDisplay;
            this.Flags = new BitArray(tportion.Flags);
            this.Ventil = tportion.Ventil;
            this.Zeit = tportion.Zeit;
            this.Beig = tportion.Beig;
            this.Nach = tportion.Nach;
            this.PluIndex = tportion.PluIndex;
        }

        /// <summary>
        /// Resets every field for slot i, with negative i treated as 0. Value is i + 1 and names
        /// the display text. Only slots 0 to 5 exist, and only they get a Ventil equal to their
        /// Value. Example: i = 2 gives Value 3, "Getraenk 3", Ventil 3 and Exist true; i = 7 gives
        /// Value 8, Ventil 0 and Exist false.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0)
            {
                i = 0;
            }
            // Sixteen bits, all cleared. fromCSV later parses the Flags column to this same
            // length.
            this.Flags = new BitArray(0x10);
            this.Flags.SetAll(false);
            this._Enable = false;
            this._Index = i;
            this._Value = i + 1;
            this.strDisplay = "Getraenk " + this._Value.ToString();
            this.LstDisplay = this.strDisplay;
            this.PluIndex = -1;
            this.Ventil = (i < 6) ? (i + 1) : 0;
            this.Zeit = 30;
            this.Beig = 0;
            this.Nach = 0;
            this.Exist = i < 6;
        }

        /// <summary>
        /// Fills the record from one split row. ind gives, relative to off, the position in str of
        /// each strCsvHead column, with a negative entry meaning the column is absent. A field is
        /// read only when its entry is non-negative and str is long enough, so short rows leave
        /// later fields as they were. Only a null ind resets the record through Default; with a
        /// caller's map, missing columns keep their earlier values.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = ind == null;
            if (ind == null)
            {
                // The default map is built once from strCsvHead and cached in the static HeadInd
                // for every instance.
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(this.CsvHead, this.CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }
            int i = 0;
            // Index comes from the Index column. Without it, the Value column two places further
            // on is used and reduced by one when positive: Value 4 gives Index 3, while Value 0
            // leaves i at 0.
            if (ind[off] >= 0)
            {
                if (str.Length > ind[off])
                {
                    i = helper.Ziff(str[ind[off]], 0);
                    _Index = i;
                }
            }
            else if ((ind[off + 2] >= 0) && (str.Length > ind[off + 2]))
            {
                i = helper.Ziff(str[ind[off + 2]], 0);
                if (i > 0)
                {
                    i--;
                    this._Index = i;
                }
            }
            // Default runs only after i is known, so the reset uses the row's slot and its Value,
            // name and Exist rules.
            off++;
            if (bDefault)
            {
                this.Default(i);
            }
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this._Enable = CSV.Bool(str[ind[off]], this._Enable);
            }
            // These two steps move past the Enable and Value columns. Value is not read, so it
            // keeps Default's i + 1 or its earlier value.
            off++;
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // Names longer than 50 characters are cut to their first 50, and LstDisplay is then
            // set to the result.
            if (this.strDisplay.Length > 50)
            {
                this.strDisplay = this.strDisplay.Substring(0, 50);
            }
            this.LstDisplay = this.strDisplay;
            // The Flags column is parsed to the current flag count, which is 16 after Default.
            // Without that column the flags stay unchanged and the record is enabled instead.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Flags = helper.BitArray(str[ind[off]], this.Flags.Length);
            }
            else
            {
                this.Enable = true;
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.PluIndex = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Ventil = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            // Zeit passes 30 as the second argument, the same figure Default gives it, while the
            // other number columns pass 0.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Zeit = helper.Ziff(str[ind[off]], 30);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Beig = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Nach = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            // Any parsed row marks the record as existing, even slots 6 and above that Default
            // creates as non-existing.
            this.Exist = true;
        }

        /// <summary>
        /// Lets code holding an IStamm create a fresh record of this type for _Index, set up
        /// through Default.
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammGetrPortion(_Index);
        }

        /// <summary>
        /// Only the local layout filter has a section; every other filter gets null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local)
            {
                return strSection;
            }
            return null;
        }

        /// <summary>
        /// Writes the ten fields in strCsvHead order, separated by semicolons. Flags and the number
        /// fields are formatted through helper.
        /// </summary>
        public string toCSV()
        {
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9}", new object[] { this._Index, this._Enable, this._Value, this.strDisplay, helper.BitArray(this.Flags), helper.Ziff(this.PluIndex), helper.Ziff(this.Ventil), helper.Ziff(this.Zeit), helper.Ziff(this.Beig), helper.Ziff(this.Nach) });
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

        public string CsvFlagHead
        {
            get
            {
                return "";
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

        /// <summary>
        /// The short row is the full row, just as CsvHeadKurz returns the full header.
        /// </summary>
        public string toCSVKurz()
        {
            return this.toCSV();
        }

        public const string strCsvHead = "Index;Enable;Value;Name;Flags;Plu;Ventil;Zeit;Beig;Nach";
        public const string strSectionLocal = null;
        public const string strSectionMobile = null;
        /// <summary>
        /// Column map for strCsvHead, built lazily by fromCSV and shared by every instance.
        /// </summary>
        private static int[] HeadInd;
        private string strDisplay;
        /// <summary>
        /// Default and fromCSV keep this in step with strDisplay; the Display setter does not
        /// update it.
        /// </summary>
        public string LstDisplay;
        private bool _Enable;
        private int _Value;
        private int _Index;
        public int PluIndex;
        public int Ventil;
        public int Zeit;
        public int Beig;
        public int Nach;
        public BitArray Flags;

        /// <summary>
        /// Both constructors leave the record in Default's state, for slot 0 or for slot s.
        /// </summary>
        public StammGetrPortion()
        {
            this.Default(0);
        }

        public StammGetrPortion(int s)
        {
            this.Default(s);
        }
    }
}
