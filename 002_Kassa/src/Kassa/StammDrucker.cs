namespace Kassa
{
    using System;


    #region Drucker
    /// <summary>
    /// One printer of the register (numbered 1-based by Value; FileStamm.Init creates printer 0). Only the IStamm members are used.
    /// </summary>
    public class StammDrucker : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "Drucker";
        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Value";

        /// <summary>
        /// Column map for the default header, built once and shared by all instances.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;

        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammDrucker(_Index);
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
                return 10;
            }
        }

        /// <summary>
        /// Index cannot be set from outside. Only Default, fromCSV and Copy change it.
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
            set
            {
                _Value = value;
            }
        }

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

        public void Default(int i)
        {
            if (i < 0) i = 0;

            _Enable = true;
            _Index = i;
            _Value = i + 1;
            Exist = true;
        }

        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2}",
                _Index,
                _Enable,
                _Value);
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            // A null ind means the row follows strCsvHead exactly, and the element is reset to
            // defaults for the index read from it.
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
            // Without an Index column the index comes from Value minus 1.
            if (ind[off] >= 0)
            {
                //Index
                if (str.Length > ind[off])
                {
                    i = helper.Ziff(str[ind[off]], 0);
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

            Exist = true;
        }

        public void Copy(IStamm o)
        {
            StammDrucker s = o as StammDrucker;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
        }

        #endregion //Daten

        public StammDrucker()
        {
            Default(0);
        }

        public StammDrucker(int s)
        {
            Default(s);
        }
    }

    #endregion //Drucker
}
