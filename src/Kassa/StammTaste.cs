/*
 * Describes one on-screen key of a layout: its function id (KeyID), value, mode, colours, text,
 * font, size, position and a bit set of options. There are two kinds of key, chosen by IsZiff.
 * Plain keys get defaults from Default. Ziff keys get defaults from DefaultZiff, which uses the
 * fixed default_Ziff table of DefZi entries. A key is saved with toCSV as one semicolon row in
 * strCsvHead order and rebuilt by fromCSV, which resets the key to its defaults from the row's
 * index and then overrides each column present. fromCSV_B24 builds a key from a row of a different
 * column layout, converting its position into an index and resolving its article number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

namespace Kassa
{
    /// <summary>
    /// One default entry for a Ziff key. For ZIFF the given digit is stored minus one, so
    /// DefZi(ZIFF, 1) has Val 0 and DefZi(ZIFF, 0) has Val -1.
    /// </summary>
    class DefZi
    {
        KEY.ID KeyID;
        int nVal;
        public int Mode;
        /// <summary>
        /// Picks a colour string per key id, either a named colour or a hex string, and parses it
        /// with helper.GetColorFromString. Any id not listed here gets "ButtonFace".
        /// </summary>
        public static System.Drawing.Color DefColor(KEY.ID _ID)
        {
            string col = "ButtonFace";
            if (_ID == KEY.ID.ZIFF || _ID == KEY.ID.COMMA || _ID == KEY.ID.MULTIPLY) col = "ffa8ffa8";
            else if (_ID == KEY.ID.UP || _ID == KEY.ID.DOWN || _ID == KEY.ID.HAUS) col = "Silver";
            else if (_ID == KEY.ID.STORNO || _ID == KEY.ID.ENDE) col = "fffb4a46";
            else if (_ID == KEY.ID.BAR) col = "ffffff9d";
            else if (_ID == KEY.ID.PROG) col = "ffb9b9ff";
            else if (_ID == KEY.ID.ABR) col = "Aqua";
            else if (_ID == KEY.ID.TRAINING) col = "Navy";
            return helper.GetColorFromString(col);
        }
        public DefZi(
            KEY.ID _ID = KEY.ID.none,
            int v = 0,
            int m = 0
            )
        {
            KeyID = _ID;
            nVal = (_ID == KEY.ID.ZIFF ? v - 1 : v);
            Mode = m;
        }
        public KEY.ID ID
        {
            get
            {
                return KeyID;
            }
        }
        public int Val
        {
            get
            {
                return nVal;
            }
        }
    }
    
    public class StammTaste : IStamm, System.IComparable
    {
        /// <summary>
        /// Column map built from CsvHead against itself on the first fromCSV call without a map. It
        /// is static, so every instance shares it.
        /// </summary>
        private static int[] HeadInd = null;

        private const String strSectionNameFix = "FIX-Taste";
        private const String strSectionNameZiff = "Ziff-Taste";

        /// <summary>
        /// Kept apart from Enable. Default ties it to the index, DefaultZiff ties it to the table
        /// entry, and both CSV readers set it to true.
        /// </summary>
        public bool Exist { get; set; }

#region IStamm Members

        /// <summary>
        /// Appends Globals.LayoutMachineName(), so each value it returns gives the plain keys their
        /// own section name.
        /// </summary>
        public static String strSection
        {
            get
            {
                return strSectionNameFix+ Globals.LayoutMachineName();
            }
        }
        public static String strSectionZiff

        {
            get
            {
                return strSectionNameZiff + Globals.LayoutMachineName();
            }
        }

        /// <summary>
        /// Orders keys by Index only. The argument is cast to IStamm, so an argument of another
        /// type throws InvalidCastException and null throws NullReferenceException.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return 1;
            return 0;
        }

        /// <summary>
        /// Created with 15 bits by Default and DefaultZiff. The properties below use bits 0 to 10.
        /// </summary>
        private BitArray Flags;

        public bool TEXT_UEBERNAHME { get { return Flags[0]; } set { Flags[0] = value; } }
        public bool FREITEXT { get { return Flags[1]; } set { Flags[1] = value; } }
        public bool TRANSPARENT { get { return Flags[2]; } set { Flags[2] = value; } }
        public bool KEIN_RAND { get { return Flags[3]; } set { Flags[3] = value; } }
        public bool ABRUNDUNG { get { return Flags[4]; } set { Flags[4] = value; } }
        public bool RUND { get { return Flags[5]; } set { Flags[5] = value; } }
        public bool KEIN_PREIS { get { return Flags[6]; } set { Flags[6] = value; } }
        public bool NUR_CHEF_BEDIENER { get { return Flags[7]; } set { Flags[7] = value; } }
        public bool BEREICH_LISTE { get { return Flags[8]; } set { Flags[8] = value; } }
        public bool KUNDENTEXT { get { return Flags[9]; } set { Flags[9] = value; } }
        public bool NR_LINKS { get { return Flags[10]; } set { Flags[10] = value; } }

        private bool _Enable;
        private int _Value;
        private int _Index;

        public KEY.ID KeyID;
        public int Mode;
        public int nFont;
        public Color BackColor;
        public Color ForeColor;
        public Color BorderColor;
        public String Text;

        public int SizeX;
        public int SizeY;
        public int PosX;
        public int PosY;

        /// <summary>
        /// The can* properties only report whether an option applies to the current KeyID (and, for
        /// FREITEXT, the Mode). They neither read nor change Flags.
        /// </summary>
        public bool canFREITEXT
        {
            get
            {
                if (KeyID == KEY.ID.Termin && Mode == (int)KEY.TerminTasteModes.Zahlung) return true;
                else return false;
            }             
        }
        public bool canKUNDENTEXT
        {
            get
            {
                if (KeyID == KEY.ID.FIX_BEREICH || KeyID == KEY.ID.BEREICH || KeyID == KEY.ID.ABSCHLUSS  ) return true;
                else return false;
            }
        }
        public bool canPREIS
        {
            get
            {
                if (KeyID == KEY.ID.FIX_ARTIKEL ||
                    KeyID == KEY.ID.FIX_BEREICH ||
                    KeyID == KEY.ID.FIX_BEDIENER ||
                    KeyID == KEY.ID.VAR_BEDIENER
                    )
                    return true;
                else
                    return false;
            }
        }
        public bool canBEREICH_LISTE
        {
            get
            {
                if (KeyID == KEY.ID.FIX_BEREICH ||
                    KeyID == KEY.ID.BEREICH ||
                    KeyID == KEY.ID.ABSCHLUSS ||
                    KeyID == KEY.ID.BAR ||
                    KeyID == KEY.ID.BEDIENER ||
                    KeyID == KEY.ID.FIX_BEDIENER ||
                    KeyID == KEY.ID.VAR_BEDIENER ||
                    KeyID == KEY.ID.SPLIT ||
                    KeyID == KEY.ID.STORNO ||
                    KeyID == KEY.ID.ENTER
                    )
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// The new key has the same kind (IsZiff) as this one, with defaults for the given index.
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammTaste(_Index, IsZiff);
        }
        public bool Enable { get { return _Enable; } set { _Enable = value; } }
        public int Min { get { return 0; } }
        public int Max { get { return (IsZiff ? 200 : 4800);  } }
        public int Index { get { return _Index; } set { _Index = value; } }
        public int Value { get { return _Value; } set { _Value = value; } }

        

        /// <summary>
        /// The local filter uses the names that include the machine name. The mobile filter uses
        /// the bare base name plus " - Mobile". Any other filter returns null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local)
                return IsZiff ? strSectionZiff : strSection;
            else if (filt == LayoutFilter.mobile)
                return (IsZiff ? strSectionNameZiff : strSectionNameFix) + " - Mobile";
            else 
                return null;
        }

        public Boolean bLayout { get { return true; } }
        public Boolean bLocalFile { get { return false; } }

        public string CsvHead
        {
            get
            {
                return strCsvHead;
            }
        }

        /// <summary>
        /// The short header and toCSVKurz are the same as the full forms, so both row forms can be
        /// read the same way.
        /// </summary>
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
        /// Resets a plain key: clears all 15 bits, then sets only ABRUNDUNG, TEXT_UEBERNAHME and
        /// BEREICH_LISTE.
        /// </summary>
        public void Default(int i)
        {
            Flags = new BitArray(15);
            Flags.SetAll(false);

            ABRUNDUNG = true;
            TEXT_UEBERNAHME = true;
            BEREICH_LISTE = true;

            // Only the first 50 indices exist: Default(49) exists and is enabled, Default(50) is
            // neither.
            Exist = i < 50;
            Mode = 0;
            IsZiff = false;
            // The index is also passed as the value, so a fresh key gets Value equal to its
            // position. Init enables the key, so Enable is set after it.
            Init(i, KEY.ID.none, i, 0, "");
            Enable = i < 50;
            // Init has just set the system colours, so the colours are set again here. KeyID is
            // none at this point, so DefColor yields ButtonFace.
            BackColor = DefZi.DefColor(KeyID);
            ForeColor = Color.Black;
            BorderColor = Color.Black;

            SizeX = 1;
            SizeY = 1;
            PosX = 0;
            PosY = 0;
        }

        /// <summary>
        /// Fifteen columns, in the same order toCSV writes them and fromCSV steps through them with
        /// off. Changing one of the three orders without the others shifts every later column.
        /// </summary>
        public const String strCsvHead =
            "Index;" +
            "Enable;" +
            "KeyID;" +
            "Value;" +
            "Mode;" +
            "Font;" +
            "BackColor;" +
            "ForeColor;" +
            "Text;" +
            "DoubleX;" +
            "DoubleY;" +
            "PosX;" +
            "PosY;" +
            "Flags;" +
            "BorderColor"
            ;
        /// <summary>
        /// Value is written one higher for FIX_ARTIKEL and PREIS, and fromCSV subtracts the one
        /// again, e.g. 4 is written as "5" and read back as 4. Sizes below 1 are written as 1.
        /// Colours are written by Color.Name.
        /// </summary>
        public String toCSV()
        {
            return String.Format(
                "{0};" +
                "{1};" +
                "{2};" +
                "{3};" +
                "{4};" +
                "{5};" +
                "{6};" +
                "{7};" +
                "{8};" +
                "{9};" +
                "{10};" +
                "{11};" +
                "{12};" +
                "{13};" +
                "{14}",
            _Index,
            _Enable, 
            System.Enum.GetName(typeof(KEY.ID),KeyID),
            ((KeyID == KEY.ID.FIX_ARTIKEL ) || ( KeyID == KEY.ID.PREIS)) ? _Value + 1 : _Value, //für Abwärtskompatibilität bei importieren
            Mode,
            nFont,
            BackColor.Name, 
            ForeColor.Name,
            Text,
            SizeX <1 ? 1: SizeX, 
            SizeY<1? 1: SizeY,
            PosX,
            PosY,
            helper.BitArray(Flags),
            BorderColor.Name
            );

        }
        /// <summary>
        /// str holds one row and ind maps each header column, from position off, to a field in str.
        /// A negative entry means the column is absent. Index is read first because Default or
        /// DefaultZiff resets every field for that index; each later column then overrides its
        /// default. Every read checks both the map entry and the row length, so a missing column or
        /// a short row keeps the default. off advances once per column even when nothing is read.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bUseDefaultInd = false;

            if (ind == null)
            {
                if (HeadInd == null)
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                ind = HeadInd;
                bUseDefaultInd = true;
            }
            if (ind[off] >= 0 && str.Length > ind[off]) Index = helper.Ziff(str[ind[off]], 0);
            ++off;
            if (!IsZiff)
                Default(Index);
            else
                DefaultZiff(Index);
            // Only a row shorter than 13 fields, read with the built-in map, takes the bVorVers13
            // path. On that path several key names become a KeyID, and some of them also give a
            // mode in nMode, which is applied at the Mode column.
            Boolean bVorVers13 = ((str.Length < 13) && bUseDefaultInd);
            int nMode = -1;
            
            if (ind[off] >= 0 && str.Length > ind[off]) _Enable = CSV.Bool( str[ind[off]], _Enable);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                // Rewrites the caller's array in place before the name is parsed, on either path.
                if (str[ind[off]]=="TILI")
                {
                    str[ind[off]] = "DRUCK_LISTE";    
                }
                
                if (bVorVers13)
                {
                    if (str[ind[off]] == "KELLNER")
                    {
                        KeyID = KEY.ID.BEDIENER;
                    }
                    else
                    if (str[ind[off]] == "FIX_PLU")
                    {
                        KeyID = KEY.ID.FIX_ARTIKEL;
                        nMode = (int)KEY.ArtikelTasteModes.Menge;
                    }
                    else
                    if (str[ind[off]] == "FIX_SPA")
                    {
                        KeyID = KEY.ID.FIX_ARTIKEL;
                        nMode = (int)KEY.ArtikelTasteModes.Sparte;
                    }
                    else
                    if (str[ind[off]] == "FIX_BEI")
                    {
                        KeyID = KEY.ID.FIX_ARTIKEL;
                        nMode = (int)KEY.ArtikelTasteModes.Bediener;
                    }
                    else
                    if (str[ind[off]] == "AUFTRAG")
                    {
                        KeyID = KEY.ID.BEREICH;
                        nMode = (int)BereichArt.Auftrag;
                    }
                    else
                        if (str[ind[off]] == "ZIMMER")
                        {
                            KeyID = KEY.ID.BEREICH;
                            nMode = (int)BereichArt.Zimmer;
                        }
                        else
                            if (str[ind[off]] == "KUNDE")
                            {
                                KeyID = KEY.ID.BEREICH;
                                nMode = (int)BereichArt.Kunde;
                            }
                            else
                                if (str[ind[off]] == "TISCH")
                                {
                                    KeyID = KEY.ID.BEREICH;
                                    nMode = (int)BereichArt.Tisch;
                                }
                                else
                                    if (str[ind[off]] == "FIX_TISCH")
                                    {
                                        KeyID = KEY.ID.FIX_BEREICH;
                                        nMode = (int)BereichArt.Tisch;
                                    }
                    else
                        KeyID = CSV.Enum<KEY.ID>(str[ind[off]], KeyID);
                }
                else
                    KeyID = CSV.Enum<KEY.ID>(str[ind[off]], KeyID);
            }

            ++off;
            // For example, a bVorVers13 row with "FIX_SPA" and value 3 gives KeyID FIX_ARTIKEL and
            // Value 2 here, and Mode Sparte at the next column.
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                Value = CSV.Int(str[ind[off]], Value);
                if (KeyID == KEY.ID.FIX_ARTIKEL || KeyID == KEY.ID.PREIS)
                {
                    if (Value > 0)
                        Value--;    //Wert von CSV enth. +1
                }
            }
            ++off;
            // On the bVorVers13 path without a mode from the name, a KeyID whose KeyCnv has Modes
            // takes its mode from the value column, and Value becomes 0.
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                if ( !bVorVers13 )
                {
                    Mode = CSV.Int(str[ind[off]], Mode);
                }
                else if(nMode>=0 )
                {
                    Mode = nMode;
                }
                else
                {
                    KeyCnv kcnv = KEY.KeyCnvFromID(KeyID);
                    if (kcnv!= null && kcnv.Modes != null )
                    {
                        Mode = Value;
                        Value = 0;
                    }
                }
            }
            // A negative mode from any path falls back to 0.
            if (Mode < 0) Mode = 0;
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                nFont = CSV.Int(str[ind[off]], nFont);
                // The font number is capped at 8 and has no lower bound.
                if (nFont > 8) nFont = 8;
            }
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) BackColor = helper.GetColorFromString(str[ind[off]]);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) ForeColor = helper.GetColorFromString(str[ind[off]]);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) Text = helper.Str(str[ind[off]]);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) SizeX = CSV.Int(str[ind[off]], SizeX);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) SizeY = CSV.Int(str[ind[off]], SizeY);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                PosX = CSV.Int(str[ind[off]], PosX);
                // The values -1, 0 and 1 all become 0, while -2 or 2 are kept.
                if (PosX >= -1 && PosX <= 1) PosX = 0; //Wert von alter Version, evtl. Layout anpassen !!!
            }
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off])
            {
                PosY = CSV.Int(str[ind[off]], PosY);
                if (PosY >= -1 && PosY <= 1) PosY = 0; //Wert von alter Version, evtl. Layout anpassen !!!
            }
            ++off;
            // Flags.Length is passed, so the array stays at 15 bits.
            if (ind[off] >= 0 && str.Length > ind[off]) Flags = helper.BitArray(str[ind[off]], Flags.Length);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) BorderColor = helper.GetColorFromString(str[ind[off]]);
            ++off;

            Exist = true;
        }


        /// <summary>
        /// Reads a row whose columns, in ind order, are a box number, a position, a type, a mode,
        /// an article number, a quantity text, two skipped columns and a name. Returns false, and
        /// sets nothing, when the position is 0. It also returns false for a key that is not SEITE
        /// and has article number 0, after the defaults have already been applied. Otherwise the
        /// key is filled and true is returned.
        /// </summary>
        public bool fromCSV_B24(string[] str, int off, int[] ind)
        {
            int nCbox = 0;
            int nPos = 101;
            string strType = "";
            string strMode = "";
            string strBez = "";
            string strMenge = "";
            int nArt = 0;

            if (ind[off] >= 0 && str.Length > ind[off]) nCbox = CSV.Int(str[ind[off]], nCbox);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) nPos = CSV.Int(str[ind[off]], nPos);
            ++off;
            if (nPos == 0)
                return false;
            if (ind[off] >= 0 && str.Length > ind[off]) strType = str[ind[off]].Trim();
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) strMode = str[ind[off]].Trim();
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) nArt= CSV.Int( str[ind[off]], nArt);
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) strMenge= helper.Str(str[ind[off]]).Trim();
            ++off;
            ++off;
            ++off;
            if (ind[off] >= 0 && str.Length > ind[off]) strBez = helper.Str(str[ind[off]]).Trim();
            ++off;

            // Convert
            nPos = nPos - 101;
            // Each block of seven source positions becomes the first seven slots of a block of
            // ten, and each box adds 120. For example, box 1 at position 116: 116 - 101 = 15, 15 /
            // 7 * 10 + 15 % 7 = 21, plus 120 gives index 141.
            nPos = nPos / 7 * 10 + nPos % 7;

            nPos = nPos + nCbox * 10 * 12;
            
            Index = nPos;
            if (!IsZiff)
                Default(Index);
            else
                DefaultZiff(Index);
            // Now fill the properties
            Enable = (nArt != 0);
            // Type "A" with mode "L" gives SEITE, type "A" otherwise gives FIX_ARTIKEL, and any
            // other type gives none.
            KeyID = (strType != "A") ? KEY.ID.none : (strMode == "L" ? KEY.ID.SEITE : KEY.ID.FIX_ARTIKEL);
            Mode = 0;
            Value = nArt;


            if (KeyID == KEY.ID.SEITE)
            {
                // A SEITE key uses the quantity column as its label and returns true even when its
                // article number is 0, in which case it stays disabled.
                Text = strMenge;
            }
            else
            {
                if (nArt == 0)
                    return false;

                // On a match, Value becomes the index of the found article. An unknown article
                // still yields a key, but disabled and with a marker after its name.
                StammPLU plu = Globals.StammDaten.getStammPLU(Value, false, true);
                if (plu != null)
                {
                    Value = plu.Index;
                    Text = strBez;
                }
                else
                {
                    Enable = false;
                    Text = strBez + "?nicht vorh.";
                }
            }


            // These two settings override what Default or DefaultZiff set.
            TEXT_UEBERNAHME = false;
            nFont = 2;

            Exist = true;
            return true;
        }


        public string SectionZiff {
            get
            {
                return strSectionZiff;
            }
        }

        /// <summary>
        /// Forty entries in four groups of ten, numbered 0 to 39 by the trailing comments. An index
        /// beyond the list gets an empty DefZi and does not exist. Digits are given as shown on the
        /// key, and DefZi stores them minus one.
        /// </summary>
        private static readonly List<DefZi> default_Ziff = new List<DefZi>{
            new DefZi(KEY.ID.UP,            0,0), //0
            new DefZi(KEY.ID.ZIFF,          1,0), //1
            new DefZi(KEY.ID.ZIFF,          2,0), //2
            new DefZi(KEY.ID.ZIFF,          3,0), //3
            new DefZi(KEY.ID.ABR,           0,0), //4
            new DefZi(KEY.ID.TRAINING,      0,0), //5
            new DefZi(KEY.ID.ENDE,          0,0), //6
            new DefZi(KEY.ID.none,          0,0), //7
            new DefZi(KEY.ID.none,          0,0), //8
            new DefZi(KEY.ID.none,          0,0), //9

            new DefZi(KEY.ID.CLR,           0,0), //10
            new DefZi(KEY.ID.ZIFF,          4,0), //11
            new DefZi(KEY.ID.ZIFF,          5,0), //12
            new DefZi(KEY.ID.ZIFF,          6,0), //13
             new DefZi(KEY.ID.ABR,          0,(int)KEY.AbrModes.List),  //14
            new DefZi(KEY.ID.HAUS,          0,(int)KEY.HausModes.Tisch), //15
            new DefZi(KEY.ID.PROG,          0,0), //16
            new DefZi(KEY.ID.none,          0,0), //17
            new DefZi(KEY.ID.none,          0,0), //18
            new DefZi(KEY.ID.none,          0,0), //19

            new DefZi(KEY.ID.DRUCK_LISTE,   0,0), //20
            new DefZi(KEY.ID.ZIFF,          7,0), //21
            new DefZi(KEY.ID.ZIFF,          8,0), //22
            new DefZi(KEY.ID.ZIFF,          9,0), //23
            new DefZi(KEY.ID.ABR,           0,(int)KEY.AbrModes.AZeit), //24
            new DefZi(KEY.ID.none,          0,0), //25
            new DefZi(KEY.ID.PROG,          0,(int)KEY.ProgModes.Stop), //26
            new DefZi(KEY.ID.none,          0,0), //27
            new DefZi(KEY.ID.none,          0,0), //28
            new DefZi(KEY.ID.none,          0,0), //29

            new DefZi(KEY.ID.DOWN,          0,0), //30
            new DefZi(KEY.ID.MULTIPLY,      0,0), //31
            new DefZi(KEY.ID.ZIFF,          0,0), //32
            new DefZi(KEY.ID.COMMA,         0,0), //33
            new DefZi(KEY.ID.BAR,           0,0), //34
            new DefZi(KEY.ID.none,          0,0), //35
            new DefZi(KEY.ID.NULLBON,       0,0), //36
            new DefZi(KEY.ID.none,          0,0), //37
            new DefZi(KEY.ID.none,          0,0), //38
            new DefZi(KEY.ID.none,          0,0)  //39
            };

        private bool _IsZiff;
        public bool IsZiff
        {
            get { return _IsZiff; }
            set { _IsZiff = value; }
        }

        /// <summary>
        /// The parameterless and the one-argument constructors always make a plain key.
        /// </summary>
        public StammTaste() { Default(0); }
        public StammTaste(int Index) { Default(Index); }
        public StammTaste(int Index, bool bIsZiff){ IsZiff = bIsZiff; if (!bIsZiff) Default(Index); else DefaultZiff(Index);}
        /// <summary>
        /// Sets the system colours, enables the key, and chooses font 5 for Ziff keys and 3
        /// otherwise. This means IsZiff must be set before the call, as Default and DefaultZiff
        /// both do.
        /// </summary>
        public void Init(int nIndex, KEY.ID id, int nVal, int nMode, string strBez)
        {
            BackColor = SystemColors.ButtonFace;
            ForeColor = SystemColors.WindowText;
            BorderColor = SystemColors.WindowFrame;
            Enable = true;
            Index = nIndex;
            KeyID = id;
            Value = nVal;
            Text = strBez;
            nFont = IsZiff ? 5 : 3;
            Mode = nMode;
        }
        /// <summary>
        /// Copies the function, text, colours, font and flags, but not the size, position or
        /// IsZiff. The flags are cloned, so the two keys do not share bits. With bMitIndex false,
        /// this key keeps its own Index.
        /// </summary>
        public void Copy(StammTaste other ,bool bMitIndex=true)
        {
            this.Enable = other.Enable;
            this.Exist = other.Exist;
            if( bMitIndex )
                this.Index = other.Index;
            this.BackColor = other.BackColor;
            this.ForeColor = other.ForeColor;
            this.BorderColor = other.BorderColor;
            this.KeyID = other.KeyID;
            this.Value = other.Value;
            this.Text = other.Text;
            this.nFont = other.nFont;
            this.Mode = other.Mode;
            this.Flags = (BitArray)other.Flags.Clone();
        }

        /// <summary>
        /// taste.Mode selects one list in Bereiche. The key is matched against a Bereich built from
        /// that mode, Value + 1 (e.g. 5 for Value 4) and the key text, and the match also includes
        /// nBediener when that kind of Bereich has BEDIENER_EXTRA. If Mode is out of range or the
        /// text is empty, nBereichIndex keeps the caller's value and decides the branch below, so a
        /// caller wanting no match in that case must pass a negative value. colBK and colFont
        /// change only on a match.
        /// </summary>
        public static string GetBereichColors(StammTaste taste, int nBediener, List<BereichBed>[] Bereiche, ref int nBereichIndex, ref Color colBK, ref Color colFont, out string strKunde)
        {
            string strBetrag = "";
            strKunde = "";
            if (taste.Mode >= 0 && taste.Mode < Bereiche.Length)
            {
                string strBereich = Globals.StammDaten.Taste_BereichText(taste);
                if (strBereich != "")
                {
                    Bereich cmp = new Bereich((BereichArt)taste.Mode, taste.Value + 1, strBereich);
                    var stammBereich = Globals.StammDaten.getStammBereich(taste.Mode, false);
                    if (stammBereich != null && stammBereich.BEDIENER_EXTRA)
                        cmp.Kel = nBediener;
                    nBereichIndex = Bereiche[taste.Mode].FindIndex(f => f.bereich.Equals(cmp, false));
                }
            }
            if (nBereichIndex >= 0)
            {
                BereichBed bb = Bereiche[taste.Mode][nBereichIndex];
                if (!taste.KEIN_PREIS)
                    strBetrag = bb.strBetrag;
                if (Globals.IsGastro() && taste.KUNDENTEXT)
                    strKunde = bb.strKunde;
                // The background comes from helper.SetColorCorrection on the key colour. If the
                // entry has a Bediener with KB_COLOR, that Bediener's colours replace both
                // colours.
                colBK = helper.SetColorCorrection(taste.BackColor, 0.6f);
                if (bb.Bediener > 0)
                {
                    StammBediener bed = Globals.StammDaten.getStammKellner(bb.Bediener, false, true);
                    if (!StammBediener.IsNullOrEmpty(bed) && bed.KB_COLOR)
                    {
                        colBK = bed.KelColor;
                        colFont = bed.KelFontColor;
                    }
                }
            }
            return strBetrag;
        }

        /// <summary>
        /// A full copy, including size and position, with a new BitArray built from the other key's
        /// flags. The argument is cast with as, so anything other than a StammTaste gives null, and
        /// reading Exist then throws NullReferenceException. IsZiff is not copied.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammTaste other = o as StammTaste;
            this.Exist = other.Exist;
           
			this._Index=other._Index;
			this._Enable= other._Enable;
			this._Value= other._Value;
            this.Flags = new BitArray(other.Flags);
            this.KeyID = other.KeyID ;
            this.Mode = other.Mode;
            this.nFont = other.nFont ;
            this.BackColor = other.BackColor ;
            this.ForeColor = other.ForeColor ;
            this.Text = other.Text ;
            this.SizeX = other.SizeX ;
            this.SizeY = other.SizeY ;
            this.PosX = other.PosX ;
            this.PosY = other.PosY ;
            this.BorderColor = other.BorderColor;
        }
        /// <summary>
        /// Resets a Ziff key from its table entry. Exist follows whether the entry's ID is not
        /// none.
        /// </summary>
        public void DefaultZiff(int i)
        {
            Flags = new BitArray(15);
            Flags.SetAll(false);
            
            BEREICH_LISTE = true;

            IsZiff = true;

            DefZi z;
            if (i < default_Ziff.Count)
            {
                z = default_Ziff[i];
                Exist = z.ID != KEY.ID.none;
            }
            else
            {
                z = new DefZi();
                Exist = false;
            }
            this.Mode = 0;
            // The label is the digit for ZIFF entries, e.g. entry 1 has Val 0 and is shown as "1",
            // and entry 32 has Val -1 and is shown as "0". Any other entry uses KEY.Display for
            // its id and mode.
            Init(i,
                z.ID,
                z.Val,
                z.Mode,
                z.ID == KEY.ID.ZIFF ? (z.Val + 1).ToString() : KEY.Display(z.ID, z.Mode)
                );
            BackColor = DefZi.DefColor(this.KeyID);
            ForeColor = z.ID == KEY.ID.ENDE || z.ID == KEY.ID.TRAINING ? Color.LightYellow : Color.Black;
            // Digit, MULTIPLY, COMMA, UP and DOWN keys keep font 5 from Init, and all other keys
            // get font 2.
            if (z.ID != KEY.ID.ZIFF && z.ID != KEY.ID.MULTIPLY && z.ID != KEY.ID.COMMA && z.ID != KEY.ID.UP && z.ID != KEY.ID.DOWN)
                nFont = 2;

            // BAR is the only default key two units wide. Position -1 is written by toCSV as it
            // is, but fromCSV turns -1 into 0.
            SizeX = (z.ID == KEY.ID.BAR ? 2 : 1);
            SizeY = 1;
            PosX = -1;
            PosY = -1;
            res = 0;
        }
        public int res;
#endregion
    }
}
