namespace Kassa
{
    using System;


    #region Seite
    /// <summary>
    /// One key page of the layout. Its keys are the page keys TastOff to TastOff + 119
    /// (FileStamm.getStammTaste: TastOff + y*10 + x). Like the keys, the page section carries the
    /// layout machine name, and the mobile layout has its own section.
    /// </summary>
    public class StammSeite : IStamm, IComparable
    {
        #region Daten
        private const string strSectionName = "Seite";
        /// <summary>
        /// Keys per page
        /// </summary>
        private const int nSeiteLaenge = 120;

        public static string strSection
        {
            get
            {
                return strSectionName + Globals.LayoutMachineName();
            }
        }

        public const string strSectionMobile = strSectionName + " - Mobile";

        /// <summary>
        /// fromCSV reads the columns by position from this order.
        /// </summary>
        public const string strCsvHead = "Index;Enable;Value;TastOff;Text";

        /// <summary>
        /// Column map for the default header, built once and shared by all instances.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Value;
        private int _Index;

        /// <summary>
        /// Index der ersten Taste der Seite
        /// </summary>
        public int TastOff;
        public string Text;

        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammSeite(_Index);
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
                return 15;
            }
        }

        /// <summary>
        /// Index cannot be set from outside. Only Default, fromCSV, fromCSV_B24 and Copy change it.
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
            else if (filt == LayoutFilter.mobile) return strSectionMobile;
            else return null;
        }

        public bool bLayout
        {
            get
            {
                return true;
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
            TastOff = i * nSeiteLaenge;
            Text = "Seite " + _Value;
            Exist = true;
        }

        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4}",
                _Index,
                _Enable,
                _Value,
                TastOff,
                Text);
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
            //TastOff
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                TastOff = CSV.Int(str[ind[off]], TastOff);
            }

            off++;
            //Text
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                Text = helper.Str(str[ind[off]]);
            }
            off++;

            Exist = true;
        }

        /// <summary>
        /// Takes a page from a B24 key export (header B24KEYLEVEL;B24KEYNR;B24KEYTYPE;
        /// B24FUNCTIONTYPE;B24FUNCTIONCODE;B24DISPLAYTEXT;...). Only page keys (type "A", function
        /// "L") give a page: the function code is the page number, which is also the key box its
        /// keys were read into by StammTaste.fromCSV_B24, and the display text is its name. Every
        /// other row returns false.
        /// </summary>
        public bool fromCSV_B24(string[] str, int off, int[] ind)
        {
            string strType = "";
            string strMode = "";
            string strText = "";
            int nSeite = -1;

            // B24KEYLEVEL and B24KEYNR are not needed for the page itself.
            off += 2;
            if (ind[off] >= 0 && str.Length > ind[off]) strType = str[ind[off]].Trim();
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) strMode = str[ind[off]].Trim();
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) nSeite = CSV.Int(str[ind[off]], nSeite);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) strText = helper.Str(str[ind[off]]).Trim();
            ++off;

            if (strType != "A" || strMode != "L" || nSeite < 0)
                return false;

            Default(nSeite);
            if (strText.Length > 0)
                Text = strText;
            return true;
        }

        public void Copy(IStamm o)
        {
            StammSeite s = o as StammSeite;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            _Value = s._Value;
            TastOff = s.TastOff;
            Text = s.Text;
        }

        #endregion //Daten

        public StammSeite()
        {
            Default(0);
        }

        public StammSeite(int s)
        {
            Default(s);
        }
    }

    #endregion //Seite
}
