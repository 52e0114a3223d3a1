/*
 * Holds the settings of one ECR terminal entry: its type, enable state, receipt print options, IP
 * address and port, TID, password, code page, timeout, TIP value and a 32-bit flag set. Both
 * constructors run Default, which fills every field, so Flags exists before fromCSV or any flag
 * property touches it. toCSV writes the fields in the column order of strCsvHead, and fromCSV
 * reads them back through a column-index map. That map is either supplied by the caller or built
 * once from the same header. Test checks the entry fetched from Globals.StammDaten for
 * command-line use, and CompareTo orders entries by Index.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Kassa
{
    public class StammECR : IStamm, IComparable
    {
        public enum ECRTyp
        {
            none, SIX, ZVT, HOBEX_ZVT, HOBEX_TECS
        }

        #region Static

        /// <summary>
        /// strCsvHead lists 17 columns, and toCSV and fromCSV must follow exactly this order.
        /// </summary>
        public const string
            strSection = "ECR-Terminal",
            strCsvHead = "Index;Enable;Value;Name;Flags;ECRTyp;DruCard;DruCardW;DruMerchant;DruMerchantW;IP;Port;TID;PW;CodePage;Timeout;TIP",
            strFlagHead = "";

        /// <summary>
        /// Built on the first fromCSV call that gets no map, by matching CsvHead against itself,
        /// then shared by every instance.
        /// </summary>
        private static int[] HeadInd = null; // Index-Array von CSV_Head

        #endregion Static

        #region CommandLine

        /// <summary>
        /// The checks run in a fixed order: licence, then a defined type, then a listed type, then
        /// enabled. The first failing check sets strMeldung and returns false. A negative nIndex is
        /// treated as 0.
        /// </summary>
        public static bool Test(int nIndex, out string strMeldung)
        {
            strMeldung = "";
            if (!Globals.IsECR())
            {
                strMeldung = "ECR Lizenz fehlt";
                return false;
            }

            if (nIndex < 0) nIndex = 0;
            StammECR re = Globals.StammDaten.getStammECR(nIndex, false);
            if (re == null || re.ecrTyp == ECRTyp.none)
            {
                strMeldung = "Kein ECR Terminal definiert";
                return false;
            }

            switch (re.ecrTyp)
            {
                case ECRTyp.SIX:
                case ECRTyp.ZVT:
                case ECRTyp.HOBEX_ZVT:
                case ECRTyp.HOBEX_TECS:

                    break;


                default:
                    strMeldung = string.Format("{0} nicht implementiert", re.ecrTyp);
                    return false;
            }

            if (!re.Enable)
            {
                strMeldung = re.Display + " nicht aktiv";
                return false;
            }

            return true;
        }

        #endregion CommandLine

        #region IComparable Member

        /// <summary>
        /// Orders entries by Index only. other is cast to IStamm, so a non-IStamm argument throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index)
                return -1;
            else if (Index > ((IStamm)other).Index)
                return 1;
            else
                return 0;
        }

        #endregion IComparable Member

        #region IStamm Member

        /// <summary>
        /// Factory used through the interface: it returns a fresh entry already filled by
        /// Default(_Index).
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammECR(_Index);
        }

        bool _Enable;
        int _Value;
        int _Index;
        string strDisplay;

        public bool Exist { get; set; }

        /// <summary>
        /// Setting this property also writes flag bit 0 (ECR_ENA). Default, fromCSV and Copy assign
        /// _Enable directly and leave the bit as it is.
        /// </summary>
        public bool Enable { get { return _Enable; } set { ECR_ENA = _Enable = value; } }

        public int Min { get { return (0); } }

        public int Max { get { return (10); } }

        /// <summary>
        /// Assignments through this property are ignored. The index changes only in Default,
        /// fromCSV and Copy.
        /// </summary>
        public int Index { get { return _Index; } set { } }

        public ECRTyp ecrTyp;

        public int Value { get { return _Value; } set { _Value = value; } }

        public string lstDisplay;

        public int DruMerchant, DruMWidth;

        public int DruCardHolder, DruCWidth;

        public string strIP;

        public int nPort;

        public string strTID;

        public string strPW;

        public int nCodePage;

        public int nTimeout;

        public int TIP_Plu;

        /// <summary>
        /// Only the local filter gets the "ECR-Terminal" section name; any other filter gets null.
        /// </summary>
        public string Section(LayoutFilter filt) { return (filt == LayoutFilter.local) ? strSection : null; }
        public bool bLayout { get { return (false); } }
        public bool bLocalFile { get { return (false); } }
        public string CsvHead { get { return (strCsvHead); } }
        public string CsvHeadKurz { get { return (strCsvHead); } }
        public string CsvFlagHead { get { return (strFlagHead); } }

        public BitArray Flags;

        public string toCSVKurz() { return (toCSV()); }

        /// <summary>
        /// Example: Default(2) gives Index 2, Value 3 and Display "ECR 3". Default(-5) is treated
        /// as Default(0), giving Value 1 and "ECR 1". All 32 flag bits start false, even though
        /// _Enable is true.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;
            Flags = new BitArray(32); // Alle Bits auf 'False' initialisieren        
            Flags.SetAll(false);
            _Enable = true;
            _Index = i;
            _Value = i + 1;
            strDisplay = "ECR " + _Value.ToString();
            lstDisplay = strDisplay;
            ecrTyp = ECRTyp.none;
            DruCardHolder = 0; DruCWidth = 60;
            DruMerchant = 0; DruMWidth = 60;
            strIP = "localhost";
            nPort = 20008;
            strTID = "";
            strPW = "";
            nCodePage = 1;
            nTimeout = 18000;
            TIP_Plu = 0;

            Exist = true;
        }

        /// <summary>
        /// Flags goes out as whatever helper.BitArray produces, and the type goes out by its enum
        /// name, not its number.
        /// </summary>
        public string toCSV()
        {
            return (String.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12};{13};{14};{15};{16}",
               _Index, _Enable, _Value, strDisplay,
               helper.BitArray(Flags),
               Enum.GetName(typeof(ECRTyp), ecrTyp),
               DruCardHolder, DruCWidth,
               DruMerchant, DruMWidth,
               strIP, nPort, strTID, strPW,
               nCodePage, nTimeout, TIP_Plu
               ));
        }

        /// <summary>
        /// off is the position in ind of the Index column. Each later column is one step further,
        /// so off must be advanced once per header column even when a column is skipped.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            // Defaults are applied only when no map is given. With a caller's map, fields missing
            // from the row keep their current values instead.
            bool bDefault = ind == null;
            if (ind == null)
            {
                if (HeadInd == null)
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                ind = HeadInd;
            }

            int i = 0;
            // The row's Index column is used if it is mapped. Otherwise Value minus one is used,
            // e.g. Value "3" gives Index 2, and Value 0 or less leaves i at 0.
            if (ind[off] >= 0)
            {
                if (str.Length > ind[off])
                {
                    i = helper.Ziff(str[ind[off]]);
                    _Index = i;
                }
            }
            else if ((ind[off + 2] >= 0) && (str.Length > ind[off + 2]))
            {
                i = helper.Ziff(str[ind[off + 2]]);
                if (i > 0)
                {
                    i--;
                    _Index = i;
                }
            }
            off++;
            // This comes after the index is read, so Default(i) keeps that index and sets Value to
            // i + 1.
            if (bDefault)
                Default(i);

            // Each field is changed only when its column is mapped (index >= 0) and exists in this
            // row. A short row leaves the trailing fields unchanged.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            off++;

            // The Value column is stepped over without being read, so Value comes from Default or
            // from the earlier state.
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                strDisplay = helper.Str(str[ind[off]]);
            off++;

            // Names longer than 50 characters are cut to 50, and the list text is reset to follow
            // them.
            if (strDisplay.Length > 50) strDisplay = strDisplay.Substring(0, 50);
            lstDisplay = strDisplay;

            // The current Flags length (32 after Default) is passed on, so Flags must already
            // exist when a map is supplied.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
                Flags = helper.BitArray(str[ind[off]], Flags.Length);
            off++;

            // The type is parsed by name, with ECRTyp.none passed as the alternative.
            if ((ind[off] >= 0) && (str.Length > ind[off]))
                ecrTyp = CSV.Enum<ECRTyp>(str[ind[off]], ECRTyp.none);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                DruCardHolder = CSV.Int(str[ind[off]], DruCardHolder);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                DruCWidth = CSV.Int(str[ind[off]], DruCWidth);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                DruMerchant = CSV.Int(str[ind[off]], DruMerchant);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                DruMWidth = CSV.Int(str[ind[off]], DruMWidth);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                strIP = helper.Str(str[ind[off]]);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                nPort = CSV.Int(str[ind[off]], nPort);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                strTID = helper.Str(str[ind[off]]);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                strPW = helper.Str(str[ind[off]]);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                nCodePage = CSV.Int(str[ind[off]], nCodePage);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                nTimeout = CSV.Int(str[ind[off]], nTimeout);
            off++;

            if ((ind[off] >= 0) && (str.Length > ind[off]))
                TIP_Plu = CSV.Int(str[ind[off]], TIP_Plu);
            off++;

            Exist = true;
        }

        /// <summary>
        /// o is cast with as, and every field is read from the result, so o must be a StammECR.
        /// Flags gets its own BitArray copy, so later flag changes on either entry do not reach the
        /// other.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammECR oECR = o as StammECR;

            Exist = oECR.Exist;
            _Index = oECR._Index;
            _Enable = oECR._Enable;
            _Value = oECR._Value;
            strDisplay = oECR.strDisplay;
            lstDisplay = strDisplay;
            Flags = new BitArray(oECR.Flags);
            ecrTyp = oECR.ecrTyp;
            DruCardHolder = oECR.DruCardHolder;
            DruCWidth = oECR.DruCWidth;
            DruMerchant = oECR.DruMerchant;
            DruMWidth = oECR.DruMWidth;
            strIP = oECR.strIP;
            nPort = oECR.nPort;
            strTID = oECR.strTID;
            strPW = oECR.strPW;
            nCodePage = oECR.nCodePage;
            nTimeout = oECR.nTimeout;
            TIP_Plu = oECR.TIP_Plu;
        }

        #endregion IStammMember

        public string Display { get { return (strDisplay); } set { strDisplay = value; } }

        /// <summary>
        /// Code page 17 maps to 0xfe and 18 maps to 0xff. Any other value is cast to byte as it is,
        /// e.g. the default 1 gives 1.
        /// </summary>
        public byte CharSet
        {
            get
            {
                if (nCodePage == 17) return 0xfe;
                if (nCodePage == 18) return 0xff;
                return (byte)nCodePage;
            }
        }

        #region Flags

        /// <summary>
        /// Bits 0 to 17 have names here, and bits 18 to 31 of the 32 created by Default have none.
        /// Bit 0 is also written by the Enable setter.
        /// </summary>
        public bool ECR_ENA { get { return (Flags[0]); } set { Flags[0] = value; } }
        public bool DR_CARD_KOPIE { get { return (Flags[1]); } set { Flags[1] = value; } }
        public bool DR_MERCHANT_KEIN_DRUCK { get { return (Flags[2]); } set { Flags[2] = value; } }
        public bool DR_MERCHANT_KOPIE { get { return (Flags[3]); } set { Flags[3] = value; } }
        public bool DR_CARD_PROT { get { return (Flags[4]); } set { Flags[4] = value; } }
        public bool DR_MERCHANT_PROT { get { return (Flags[5]); } set { Flags[5] = value; } }
        public bool DLG_AUTOSTART { get { return (Flags[6]); } set { Flags[6] = value; } }
        public bool DLG_AUTOCLOSE { get { return (Flags[7]); } set { Flags[7] = value; } }
        public bool CREDIT { get { return (Flags[8]); } set { Flags[8] = value; } }
        public bool DR_CARD_HEADER { get { return (Flags[9]); } set { Flags[9] = value; } }
        public bool DR_MERCHANT_HEADER { get { return (Flags[10]); } set { Flags[10] = value; } }
        public bool DR_CARD_ANPASSEN { get { return (Flags[11]); } set { Flags[11] = value; } }
        public bool DR_MERCHANT_ANPASSEN { get { return (Flags[12]); } set { Flags[12] = value; } }
        public bool DR_CARD_KEIN_DRUCK { get { return (Flags[13]); } set { Flags[13] = value; } }
        public bool HOBEX_SSL { get { return (Flags[14]); } set { Flags[14] = value; } }

        public bool DR_CARD_KURZ { get { return (Flags[15]); } set { Flags[15] = value; } }
        public bool DR_LINE_REVERSE { get { return (Flags[16]); } set { Flags[16] = value; } }
        public bool DLG_CLOSENOERR { get { return (Flags[17]); } set { Flags[17] = value; } }
        #endregion Flags



        #region ctor's

        /// <summary>
        /// Running Default here makes sure Flags and every setting exist before any other member is
        /// used.
        /// </summary>
        public StammECR() { Default(0); }

        public StammECR(int s) { Default(s); }

        #endregion ctor's
    }



}
