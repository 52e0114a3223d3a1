/*
 * Holds one valve record and converts it to and from a semicolon-separated row in strCsvHead
 * order. The record has an index, an enable state, a display name, 16 flag bits, and the Zeit,
 * Ventil, Ventil2, Vol, VolTimeout, Sensor, Sensor2 and ExtGeraet numbers. Default supplies the
 * starting values; both constructors call it, and so does fromCSV when no column map is given.
 * Copy duplicates another valve field by field. fromCSV finds each column through an index map:
 * either the caller's, or a static one built once from strCsvHead and shared by all instances.
 * CompareTo sorts valves by Index.
 */
namespace Kassa
{
    using System;
    using System.Collections;

    public class StammGetrVentil : IStamm, IComparable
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
        /// The named flag properties each read and write one bit of Flags. VE_ENA is bit 0 and
        /// UNTEREN through GE_REIN are bits 1 to 8, which leaves bits 9 to 15 without a property.
        /// </summary>
        public bool UNTEREN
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

        public bool UNTERFL
        {
            get
            {
                return this.Flags[2];
            }
            set
            {
                this.Flags[2] = value;
            }
        }

        public bool HANDENA
        {
            get
            {
                return this.Flags[3];
            }
            set
            {
                this.Flags[3] = value;
            }
        }

        public bool UNTERST
        {
            get
            {
                return this.Flags[4];
            }
            set
            {
                this.Flags[4] = value;
            }
        }

        public bool HALTST
        {
            get
            {
                return this.Flags[5];
            }
            set
            {
                this.Flags[5] = value;
            }
        }

        public bool GE_CRDC
        {
            get
            {
                return this.Flags[6];
            }
            set
            {
                this.Flags[6] = value;
            }
        }

        public bool GE_LITR
        {
            get
            {
                return this.Flags[7];
            }
            set
            {
                this.Flags[7] = value;
            }
        }

        public bool GE_REIN
        {
            get
            {
                return this.Flags[8];
            }
            set
            {
                this.Flags[8] = value;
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
                return 60;
            }
        }

        public int Min
        {
            get
            {
                return 0;
            }
        }

        public bool VE_ENA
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
        /// The section name is built per machine from Globals.MachinePC and returned by Section
        /// only for LayoutFilter.local.
        /// </summary>
        public static string strSection
        {
            get
            {
                return ("GetrVentil - " + Globals.MachinePC);
            }
        }

        /// <summary>
        /// Orders valves by ascending Index. other must implement IStamm, or the cast throws
        /// InvalidCastException.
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
        /// Copies every field of o, which must be a StammGetrVentil. Flags is rebuilt from the
        /// source array, so the two valves never share flag bits. Exist is copied too; Default does
        /// not set it.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammGetrVentil tventil = o as StammGetrVentil;
            this.Exist = tventil.Exist;
            this._Index = tventil._Index;
            this._Enable = tventil._Enable;
            this._Value = tventil._Value;
            this.strDisplay = tventil.strDisplay;
            this.LstDisplay = tventil.LstDisplay;
            this.Flags = new BitArray(tventil.Flags);
            this.Zeit = tventil.Zeit;
            this.Ventil = tventil.Ventil;
            this.Ventil2 = tventil.Ventil2;
            this.Vol = tventil.Vol;
            this.VolTimeout = tventil.VolTimeout;
            this.Sensor = tventil.Sensor;
            this.Sensor2 = tventil.Sensor2;
            this.ExtGeraet = tventil.ExtGeraet;
        }

        /// <summary>
        /// Resets every field except Exist for slot i, with negative i treated as 0. Value and
        /// Ventil are both i + 1, Value names the display text, and only slots 0 to 5 get ExtGeraet
        /// 1. Example: i = 4 gives Value 5, "Ventil 5", Ventil 5 and ExtGeraet 1; i = 9 gives Value
        /// 10, Ventil 10 and ExtGeraet 0. A newly built valve has Exist false until Copy or fromCSV
        /// sets it.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0)
            {
                i = 0;
            }
            // Sixteen bits, all cleared. fromCSV parses the Flags column to this length.
            this.Flags = new BitArray(0x10);
            this.Flags.SetAll(false);
            this._Enable = false;
            this._Index = i;
            this._Value = i + 1;
            this.strDisplay = "Ventil " + this._Value.ToString();
            this.LstDisplay = this.strDisplay;
            this.Zeit = 30;
            this.Ventil = i + 1;
            this.Ventil2 = 0;
            this.Vol = 0;
            this.VolTimeout = 0;
            this.Sensor = 0;
            this.Sensor2 = 0;
            this.ExtGeraet = (i < 6) ? 1 : 0;
        }

        /// <summary>
        /// Fills the valve from one split row. ind gives, relative to off, the position in str of
        /// each strCsvHead column, with a negative entry meaning the column is absent. A field is
        /// read only when its entry is non-negative and str is long enough; otherwise it keeps its
        /// value. Only a null ind resets the valve through Default first, so with a caller's map,
        /// missing columns keep earlier values.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = ind == null;
            if (ind == null)
            {
                // Built once from strCsvHead and cached in the static HeadInd for every instance.
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(this.CsvHead, this.CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }
            int i = 0;
            // Index comes from the Index column. Without it, the Value column two places on is
            // used, minus one when positive: Value 7 gives Index 6, and Value 0 leaves i at 0.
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
            // Default runs after i is known, so the reset matches the row's slot, including its
            // Ventil and ExtGeraet rules.
            off++;
            if (bDefault)
            {
                this.Default(i);
            }
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this._Enable = CSV.Bool(str[ind[off]], this._Enable);
            }
            // Skips the Enable and Value columns. Value is not read and keeps Default's i + 1 or
            // its earlier value.
            off++;
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.strDisplay = helper.Str(str[ind[off]]);
            }
            off++;
            // Names over 50 characters are cut to their first 50 before LstDisplay copies them.
            if (this.strDisplay.Length > 50)
            {
                this.strDisplay = this.strDisplay.Substring(0, 50);
            }
            this.LstDisplay = this.strDisplay;
            // Flags are parsed to the current length, 16 after Default. Without that column the
            // flags stay as they were and the valve is enabled instead.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Flags = helper.BitArray(str[ind[off]], this.Flags.Length);
            }
            else
            {
                this.Enable = true;
            }
            off++;
            // Zeit passes 0 as the second argument, although Default starts Zeit at 30. VolTimeout
            // below passes 30, although Default starts it at 0.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Zeit = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            // The header's Ventil1 column feeds the Ventil field; the Ventil2 column follows.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Ventil = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Ventil2 = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Vol = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.VolTimeout = helper.Ziff(str[ind[off]], 30);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Sensor = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.Sensor2 = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                this.ExtGeraet = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            // Any parsed row marks the valve as existing, which Default never does.
            this.Exist = true;
        }

        /// <summary>
        /// Creates a fresh valve for _Index through Default, for code that holds only an IStamm.
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammGetrVentil(_Index);
        }

        /// <summary>
        /// Only LayoutFilter.local maps to a section; other filters get null.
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
        /// Writes the thirteen fields in strCsvHead order, separated by semicolons. Flags and the
        /// number fields are formatted through helper.
        /// </summary>
        public string toCSV()
        {
            return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12}", new object[] { this._Index, this._Enable, this._Value, this.strDisplay, helper.BitArray(this.Flags), helper.Ziff(this.Zeit), helper.Ziff(this.Ventil), helper.Ziff(this.Ventil2), helper.Ziff(this.Vol), helper.Ziff(this.VolTimeout), helper.Ziff(this.Sensor), helper.Ziff(this.Sensor2), helper.Ziff(this.ExtGeraet) });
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
        /// The short row equals the full row, matching CsvHeadKurz.
        /// </summary>
        public string toCSVKurz()
        {
            return this.toCSV();
        }

        public const string strCsvHead = "Index;Enable;Value;Name;Flags;Zeit;Ventil1;Ventil2;Vol;VolTimeout;Sensor;Sensor2;ExtGeraet";
        /// <summary>
        /// Column map for strCsvHead, built lazily in fromCSV and shared by every valve.
        /// </summary>
        private static int[] HeadInd;
        private string strDisplay;
        /// <summary>
        /// Kept equal to strDisplay by Default and fromCSV; the Display setter leaves it alone.
        /// </summary>
        public string LstDisplay;
        private bool _Enable;
        private int _Value;
        private int _Index;
        public int Ventil;
        public int Ventil2;
        public int Vol;
        public int VolTimeout;
        public int Sensor;
        public int Sensor2;
        public int ExtGeraet;
        public int Zeit;
        public BitArray Flags;

        /// <summary>
        /// Both constructors set the valve up through Default, for slot 0 or for slot s.
        /// </summary>
        public StammGetrVentil()
        {
            this.Default(0);
        }

        public StammGetrVentil(int s)
        {
            this.Default(s);
        }
    }
}
