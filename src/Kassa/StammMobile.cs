/*
 * Holds one mobile-device entry and converts it to and from a semicolon-separated row in
 * strCsvHead order. The entry has an index, an enable state, a display name, an IP address text,
 * Bediener and Drucker numbers, and eight flag bits. Default sets the starting values; every
 * constructor calls it, and so does fromCSV when no column map is given. The copying constructor
 * runs Default first so that Copy has a Flags array to fill. fromCSV uses either the caller's
 * column map or a static one built once from strCsvHead and shared by all instances.
 */
using System;
using System.Collections;

namespace Kassa
{
    public class StammMobile : IStamm, IComparable
    {
        public const string strSection = "Mobile";
        public const string strCsvHead = "Index;Enable;Value;Name;IP_Addresse;Bediener;Drucker;Flags";
        /// <summary>
        /// Column map for strCsvHead, built lazily by fromCSV and shared by every instance.
        /// </summary>
        private static int[] HeadInd;
        private bool _Enable;
        private int _Value;
        private int _Index;
        private string strDisplay;
        public string LstDisplay;
        public string strIP;
        public int Drucker;
        public int Bediener;
        /// <summary>
        /// Eight bits after Default. Being private, it is set only by Default, Copy and fromCSV.
        /// </summary>
        private BitArray Flags;

        /// <summary>
        /// Orders entries by ascending Index. other must implement IStamm, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (this.Index < ((IStamm)other).Index)
            {
                return -1;
            }
            if (this.Index > ((IStamm)other).Index)
            {
                return 1;
            }
            return 0;
        }

        public IStamm neu(int _Index)
        {
            return new StammMobile(_Index);
        }

        public bool Exist { get; set; }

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
                return Stamm.MAXMOBILE;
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
        /// The section is the fixed name "Mobile" for the local filter, with no machine part; other
        /// filters get null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local)
            {
                return strSection;
            }
            return null;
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
            return this.toCSV();
        }

        /// <summary>
        /// Copies o, which must be a StammMobile. LstDisplay comes from the copied name, not from
        /// o's LstDisplay. Flags are copied bit by bit into this entry's own array, so its length
        /// stays 8 after Default. Nothing is copied when Flags is null, and o.Flags needs at least
        /// as many bits.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammMobile mobile = o as StammMobile;
            this.Exist = mobile.Exist;
            this._Index = mobile._Index;
            this._Enable = mobile._Enable;
            this._Value = mobile._Value;
            this.strDisplay = mobile.strDisplay;
            this.LstDisplay = this.strDisplay;
            this.strIP = mobile.strIP;
            this.Drucker = mobile.Drucker;
            this.Bediener = mobile.Bediener;
            int i = 0;
            while (i < ((this.Flags != null) ? this.Flags.Length : 0))
            {
                this.Flags[i] = mobile.Flags[i];
                i++;
            }
        }

        /// <summary>
        /// Unlike the drink records, a negative i is not clamped here. Only slots 0 to 9 start
        /// enabled and existing, and Value is i + 1 and names the display text. Example: i = 3
        /// gives Value 4, "Handy 4", and Enable and Exist true; i = 12 gives Value 13, and Enable
        /// and Exist false.
        /// </summary>
        public void Default(int i)
        {
            this.Flags = new BitArray(8);
            this.Flags.SetAll(false);
            this._Enable = i < 10;
            this._Index = i;
            this._Value = i + 1;
            this.strDisplay = "Handy " + this._Value.ToString();
            this.strIP = "";
            this.Drucker = 1;
            this.Bediener = 0;
            this.LstDisplay = this.strDisplay;
            this.Exist = i < 10;
        }

        /// <summary>
        /// Writes eight fields in strCsvHead order. The name is trimmed, the IP text is written as
        /// stored, and Bediener comes before Drucker as in the header.
        /// </summary>
        public string toCSV()
        {
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7}", new object[] { this._Index, this._Enable, this._Value, this.strDisplay.Trim(), this.strIP, this.Bediener, this.Drucker, helper.BitArray(this.Flags) });
        }

        /// <summary>
        /// Fills the entry from one split row through the column map ind, whose negative entries
        /// mark absent columns. A field is read only when its column exists and str is long enough;
        /// otherwise it keeps its value. A null ind resets the entry through Default before the
        /// other fields are read.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = ind == null;
            if (ind == null)
            {
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(this.CsvHead, this.CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }
            int i = 0;
            // Index comes from the Index column, or else from Value minus one when Value is
            // positive: Value 2 gives Index 1.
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
            // Default runs once i is known, so a missing column falls back to that slot's
            // defaults.
            off++;
            if (bDefault)
            {
                this.Default(i);
            }
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this._Enable = CSV.Bool(str[ind[off]], this._Enable);
            }
            off++;
            // Unlike the drink records, this entry reads its Value column, so a row's Value
            // overrides the i + 1 set by Default.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this._Value = CSV.Int(str[ind[off]], this._Value);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The name is cut to 50 characters only when the column is present.
                this.strDisplay = helper.Str(str[ind[off]]);
                if (this.strDisplay.Length > 50)
                {
                    this.strDisplay = this.strDisplay.Substring(0, 50);
                }
            }
            off++;
            this.LstDisplay = this.strDisplay;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // The IP text is stored as read, without passing through helper.Str as the name
                // does.
                this.strIP = str[ind[off]];
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Bediener = CSV.Int(str[ind[off]], this.Bediener);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Drucker = CSV.Int(str[ind[off]], this.Drucker);
            }
            off++;
            // Flags are parsed to the current length, 8 after Default. A missing column leaves the
            // flags and Enable unchanged.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Flags = helper.BitArray(str[ind[off]], this.Flags.Length);
            }
            off++;
            // Any parsed row marks the entry as existing, even slots 10 and above.
            this.Exist = true;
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

        public StammMobile()
        {
            this.Default(0);
        }

        public StammMobile(int s)
        {
            this.Default(s);
        }

        /// <summary>
        /// Default(0) runs first so Flags holds eight bits before Copy fills it bit by bit.
        /// </summary>
        public StammMobile(StammMobile other)
        {
            this.Default(0);
            this.Copy(other);
        }
    }
}
