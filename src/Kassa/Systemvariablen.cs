/*
 * Represents one program setting per StammSystem instance. A Key selects the setting, and the key
 * decides where its value is held: an int, a string, a 32-bit flag array, a Color, a CtrlColor, or
 * one of the scanner, mobile, XML-import or mail setup objects. Default(key) resets the instance
 * and fills in the defaults for that key. fromCSV reads an "Index;Key;Value" row by first calling
 * Default and then parsing the value column the way the key requires, and toCSV writes the same
 * encoding back. Keys are split into global ones (section "System") and local ones (a per-machine
 * section), and toCSV emits a row only when the instance's bLocal matches the key's scope.
 * CtrlColor and ScannerSetup serialize to comma-separated strings, and MailCredentials joins its
 * fields with semicolons before encrypting them and encoding the result as Base32.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;


namespace Kassa
{
    #region StammSystem
    /// <summary>
    /// One setting row for the IStamm storage; instances sort by Index, which is simply the integer
    /// value of the key.
    /// </summary>
    public class StammSystem : IStamm, IComparable
    {
        /// <summary>
        /// Marks an instance as belonging to the local (per-machine) file. It drives Section,
        /// bLocalFile and the scope filter in toCSV, and neu carries it over to new instances.
        /// </summary>
        public bool bLocal = false;
        const string strSectionName = "System";
        const string strLocalName = "Local";
        static public string strSection
        {
            get { return strSectionName; }
        }
        /// <summary>
        /// Local section name: with a layout machine name "A" the result is "LocalA", with no
        /// separator; without one it falls back to "Local - " followed by Globals.MachinePC.
        /// </summary>
        static public string strSectionLocal
        {
            get
            {
                string strLayout = Globals.LayoutMachineName();
                if (!string.IsNullOrEmpty(strLayout))
                    return StammSystem.strLocalName + strLayout;
                else
                    return StammSystem.strLocalName + " - " + Globals.MachinePC;
            }
        }
        /// <summary>
        /// Section name used for local instances when the mobile layout filter is requested.
        /// </summary>
        static public string strSectionMobile
        {
            get
            {
                return StammSystem.strLocalName + " - Mobile";
            }
        }
        /// <summary>
        /// Picks the section a key is stored under from its scope alone, independent of any
        /// instance's bLocal.
        /// </summary>
        static public string keySection(Key k)
        {
            if (IsGlobal(k))
                return StammSystem.strSection;
            else
                return StammSystem.strSectionLocal;
        }
        /// <summary>
        /// Scope is decided purely by the numeric value of the key, so declaration order in Key
        /// matters.
        /// </summary>
        static public bool IsGlobal(Key k)
        {
            // AbrMachineName is 54; keys from 1 to 53 are local and everything from 54 up is
            // global, except SeiteStartLocal. For example DisplayHoehe (37) is local and
            // DisplayHoeheGlobal is global. Aliases share their original's value and therefore its
            // scope: AnzZiffern_X_Mobile equals AnzZiff_X and is global.
            return (int)k >= (int)Key.AbrMachineName && k != Key.SeiteStartLocal;
        }
        // Key names of the newer version are aliases (below unknown) of the older values; a key
        // is written under its first declared name, so each setting keeps one name in the file.
        static string KeyName(Key k)
        {
            // Sorting fields by MetadataToken yields declaration order, and FirstOrDefault then
            // returns the first field with a matching value. For example TagAbschluss wins over
            // Abr_Tag_Abschluss. A value with no declared field yields null.
            return typeof(Key).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .OrderBy(f => f.MetadataToken).FirstOrDefault(f => (Key)f.GetValue(null) == k)?.Name;
        }
        /// <summary>
        /// Orders by Index, that is by key value; other must be an IStamm, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public int CompareTo(Object other)
        {
            if (Index < ((IStamm)other).Index)
                return -1;
            else if (Index > ((IStamm)other).Index)
                return 1;
            else
                return 0;
        }
        /// <summary>
        /// The index argument is not used; the new instance gets the parameterless defaults plus
        /// this instance's bLocal flag.
        /// </summary>
        public IStamm neu(int _Index)
        {
            return new StammSystem() { bLocal = this.bLocal };
        }

        public bool Exist { get { return true; } set { } }
        public bool Enable { get { return true; } set { } }
        /// <summary>
        /// Index mirrors SysProgKey and assignments are discarded, so an instance's position
        /// changes only when its key changes.
        /// </summary>
        public int Index { get { return (int)SysProgKey; } set { } }
        public int Min { get { return 0; } }
        public int Max { get { return 0; } }
        int _Value;
        public int Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        /// <summary>
        /// For the local filter, global instances map to "System" and local ones to the per-machine
        /// section. For the mobile filter only local instances get a section and global ones return
        /// null, and every other filter returns null.
        /// </summary>
        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local)      
            {
                if (this.bLocal == false)
                    return strSection;
                else return strSectionLocal;
            }
            else if (filt == LayoutFilter.mobile)
            {
                if (this.bLocal == false)
                    return null;
                else return strSectionMobile; ;
            }
            return null;
        }
        public bool bLayout { get { return true; } }
        public bool bLocalFile { get { return bLocal; } }
        public const string strLayoutName = "LayoutZiff";
        /// <summary>
        /// Header for the three columns that toCSV writes and fromCSV reads.
        /// </summary>
        public const string strCsvHead = "Index;Key;Value";
        public string CsvHead { get { return strCsvHead; } }
        public string CsvHeadKurz { get { return strCsvHead; } }
        public string CsvFlagHead { get { return ""; } }
        public string toCSVKurz() { return toCSV(); }
        /// <summary>
        /// Casts the raw index straight to a Key; values outside the declared members reach the
        /// default branch of getDefault.
        /// </summary>
        public void Default(int i)
        {
            Default((Key)i);
        }

        /// <summary>
        /// Order matters here. SysProgKey must be set before getDefault, which switches on it, and
        /// Flags must exist before getDefault, which writes the Abr_* bits for the flag keys.
        /// getDefault also sets strValue and, for some keys, creates the mail, scanner, mobile or
        /// XmlImport object.
        /// </summary>
        public void Default(Key key)
        {
            Index = (int)key;
            // 32 bits cover every flag property, which use bits 0 to 26.
            Flags = new BitArray(32);
            Flags.SetAll(false);
            SysProgKey = key;
            _Value = getDefault();
            BackColor = getDefaultBackColor();
            // Every key ends up with a CtrlColor built for it, so ctrlColor is not null after
            // Default.
            ctrlColor = new CtrlColor(key);
        }
        /// <summary>
        /// Returns an empty string when the instance's scope differs from the key's: a local
        /// instance holding a global key and a global instance holding a local key are both
        /// skipped. This lets the same collection be written to both files, each receiving only its
        /// own rows.
        /// </summary>
        public string toCSV()
        {
            if ((bLocal != !IsGlobal(SysProgKey)))
                return "";

            // The value column depends on the key. DlgBackColor keys write the color name, the
            // three flag keys write the bit array through helper.BitArray, and string and password
            // keys write strValue raw. Mail credentials are encrypted, scanner, mobile and
            // XML-import keys use their ToString, and layout and color keys use
            // CtrlColor.ToString. Everything else writes the int Value.
            return
            string.Format("{0};{1};{2}",
                    Index,                                          // int
                    KeyName(SysProgKey),                                   // key -> string
                    SysProgKey == Key.DlgBackColor || SysProgKey == Key.DlgBackColorGlobal ?
                        BackColor.Name :
                            SysProgKey == Key.TagAbschluss ?
                                helper.BitArray(Flags) :
                            SysProgKey == Key.MonAbschluss ?
                                helper.BitArray(Flags) :
                            SysProgKey == Key.AbrechnungAnsicht ?
                                helper.BitArray(Flags) :
                            SysProgKey == Key.AbrMachineName ||
                            SysProgKey == Key.AbrPWD ||
                            SysProgKey == Key.BonPWD ||
                            SysProgKey == Key.ProgPWD ||
                            SysProgKey == Key.KassenID ||
                            SysProgKey == Key.ExportPfad ||
                            SysProgKey == Key.AfterExport ||
                            SysProgKey == Key.ExportFTPCredentials ||
                            SysProgKey == Key.OnScreen ||
                            SysProgKey == Key.UID_Nummer ?
                                strValue :
                            SysProgKey == Key.ExportMailCredentials ? mail.Encrypt() :
                            SysProgKey == Key.Scanner1 ? scanner.ToString() :
                            SysProgKey == Key.Scanner2 ? scanner.ToString() :
                            SysProgKey == Key.Mobile ? mobile.ToString() :
                            SysProgKey == Key.XML_Import ? XmlImport.ToString() :
                            SysProgKey == Key.BackColor ||
                                SysProgKey == Key.BackColorGlobal ||
                                SysProgKey == Key.DisplayLayout ||
                                SysProgKey == Key.DisplayLayoutGlobal ||
                                SysProgKey == Key.TrainingLayout ||
                                SysProgKey == Key.TrainingLayoutGlobal ||
                                SysProgKey == Key.BonListLayout ||
                                SysProgKey == Key.BonListLayoutFertig ||
                                SysProgKey == Key.BonListSelLayout ||
                                SysProgKey == Key.BonListLayoutGlobal||
                                SysProgKey == Key.BonListLayoutFertigGlobal  ||
                                SysProgKey == Key.BonListSelLayoutGlobal  ||
                                SysProgKey == Key.DlgButtonColor              ||
                                SysProgKey == Key.DlgButtonColorGlobal
                                ? ctrlColor.ToString() :
                            Value.ToString()
                );
        }
        /// <summary>
        /// str is the already split row and off points at the Index column. The Index column is
        /// skipped because Index is derived from the key.
        /// </summary>
        public void fromCSV(string[] str, int off, int[] ind)
        {
            off++;
            // Each CSV helper call here passes the current value as its second argument.
            SysProgKey = CSV.Enum<Key>(str[off++], SysProgKey);
            // Default runs once the key is known, so the value column is parsed into a freshly
            // reset instance. Parts the row leaves out keep their defaults, and the setup objects
            // (mail, scanner, mobile, XmlImport) already exist before their FromString or Decrypt
            // is called.
            Default(SysProgKey);
            // A row with only Index and Key keeps every default for that key.
            if (str.Length > off)
            {
                if (SysProgKey == Key.DlgBackColor || SysProgKey == Key.DlgBackColorGlobal)
                {
                    // DlgBackColor keys store a single color in BackColor, not in ctrlColor,
                    // matching what toCSV writes for them.
                    BackColor = CSV.Color(str[off++], BackColor);
                }
                else
                    if (SysProgKey == Key.BackColor ||
                        SysProgKey == Key.BackColorGlobal ||
                        SysProgKey == Key.DisplayLayout ||
                        SysProgKey == Key.DisplayLayoutGlobal ||
                        SysProgKey == Key.TrainingLayout ||
                        SysProgKey == Key.TrainingLayoutGlobal ||
                        SysProgKey == Key.BonListLayout ||
                        SysProgKey == Key.BonListLayoutFertig ||
                        SysProgKey == Key.BonListSelLayout ||
                        SysProgKey == Key.BonListLayoutGlobal ||
                        SysProgKey == Key.BonListLayoutFertigGlobal ||
                        SysProgKey == Key.BonListSelLayoutGlobal)
                {
                    // Layout and color keys hold background, foreground, border and font in one
                    // comma-separated field.
                    ctrlColor.FromString(str[off++]);
                }
                else if (SysProgKey == Key.DlgButtonColor ||
                        SysProgKey == Key.DlgButtonColorGlobal)
                    ctrlColor.FromString(str[off++]);
                else
                    if (SysProgKey == Key.ExportMailCredentials)
                        mail.Decrypt(str[off++]);
                    else
                        if (SysProgKey == Key.Scanner1)
                            scanner.FromString(str[off++]);
                        else
                            if (SysProgKey == Key.Scanner2)
                                scanner.FromString(str[off++]);
                            else
                                if (SysProgKey == Key.Mobile)
                                    mobile.FromString(str[off++]);
                                else
                                    if (SysProgKey == Key.XML_Import)
                                        XmlImport.FromString(str[off++]);
                                    else
                                        if (SysProgKey == Key.TagAbschluss || SysProgKey == Key.MonAbschluss ||
                                            SysProgKey == Key.AbrechnungAnsicht)
                                            Flags = helper.BitArray(str[off++], Flags.Length);
                                        else
                                            if (SysProgKey == Key.AbrMachineName ||
                                                SysProgKey == Key.KassenID ||
                                                SysProgKey == Key.ExportPfad ||
                                                SysProgKey == Key.ExportFTPCredentials ||
                                                SysProgKey == Key.UID_Nummer ||
                                                SysProgKey == Key.OnScreen ||
                                                SysProgKey == Key.AfterExport)
                                            {
                                                // If the row has one more field after a non-empty
                                                // value, that following field replaces it. For
                                                // example "54;AbrMachineName;A;B" leaves strValue
                                                // "B", while "54;AbrMachineName;;B" leaves it empty.
                                                strValue = str[off++];
                                                if (str.Length > off && strValue.Length > 0)
                                                    strValue = str[off];
                                            }
                                            else
                                                if (SysProgKey == Key.AbrPWD ||
                                                    SysProgKey == Key.BonPWD ||
                                                    SysProgKey == Key.ProgPWD)
                                                {
                                                    // Same next-field rule as above; in addition, a
                                                    // stored "0" turns into an empty password string.
                                                    strValue = str[off++];
                                                    if (str.Length > off && strValue.Length > 0)
                                                        strValue = str[off];
                                                    if (strValue == "0")
                                                        strValue = "";
                                                }
                                                else
                                                    Value = CSV.Int(str[off++], Value);
            }
        }
        /// <summary>
        /// o must be a StammSystem; otherwise the "as" cast yields null and the first member access
        /// throws.
        /// </summary>
        public void Copy(IStamm o)
        {
            StammSystem other = o as StammSystem;
            Exist = other.Exist;
            Index = other.Index;
            Enable = other.Enable;
            _Value = other._Value;
            // Flags and ctrlColor are duplicated into new objects, so later edits to the copy do
            // not reach the source.
            Flags = new BitArray(other.Flags);
            SysProgKey = other.SysProgKey;
            BackColor = other.BackColor;
            ctrlColor = new CtrlColor(other.ctrlColor);
            strValue = other.strValue;
            // The mail, scanner, mobile and XmlImport objects are assigned by reference, so both
            // instances share them after the copy.
            mail = other.mail;
            scanner = other.scanner;
            mobile = other.mobile;
            XmlImport = other.XmlImport;
            bLocal = other.bLocal;
        }

        /// <summary>
        /// AUTO is 0, the value getDefault returns for kelEnde.
        /// </summary>
        public enum KelEnde { AUTO, BAR, NUMART}
        /// <summary>
        /// Members without explicit values are numbered upward from 1, so a member's position is
        /// its stored number. Inserting a member shifts every later value, which moves keys across
        /// the AbrMachineName boundary in IsGlobal and changes the Index written to existing files.
        /// Aliases must stay after unknown so that KeyName keeps choosing the original names.
        /// </summary>
        public enum Key : int
        {
            SeiteAnzLocal = 1,      // ints
            SeiteTabVorhLocal,      // Wert
            SeiteTabLinksLocal, 
            LayoutLocal,            // System.Windows.Forms.Padding str
            SeiteStart,             // Wert

            TabHoehe,               // TabHoehe Wert
            TabFont,                // ''
            BackColor,              // 
            DlgBackColor,           // 
            DlgButtonColor,         // 
            SplitterWaagrecht,      // Wert
            SplitterSenkrecht,      // Wert

            MainIsMaximized,        // WertAppFenster
            MainPosX,               // Wert
            MainPosY,               // Wert
            MainWidth,              // Wert
            MainHeight,             // Wert

            TastenTon,              // bool

            SperrSchirm,            // Wert

            KellPflicht,            // TR-Auswertungen neu     entfällt
            SchlPflicht,            // TR-Auswertungen neu     entfällt
            kelEnde,                // TR-Auswertungen neu     

            AnzZiff_Xlocal,         // int disp. Tasten                     entfällt
            AnzZiff_Ylocal,         // int disp. Tasten                     entfällt
            DefBediener,            // int def. Flags => eintl. Fenster
            VK_Stelle,              // int virt.Kasse

            TastLocal,              // str .._Tag muss entfallen
            DruckLocal,             // str
            TastPreis,              // str
            TastPluNr,              // str
            ExtLocal,               // str
            AusfallMelden,          // str
            Bonliste,               // str

            Scanner1,               //  = 34,
            Scanner2,               //  = 35,

            DisplayLayout,          // Datei
            DisplayHoehe,           // Wert
            DisplayZeilen,          // 0, 1, ...

            TrainingLayout,         //      
            BonListLayout,          //      
            BonListLayoutFertig,    //      
            BonListSelLayout,       //      

            BonListHoehe,           //      Größe der Bonliste
            BonListZeilen,          //      Anz Zeilen der Bonliste
            BonListEinzelPreis,     //      0 = ArtNetto sonst ArtBrutto
            SchlossDrucker,         //      0 = none, 1 = Tag, 2 = Mon

            BonAufAbrDruck,         //      Bon mitdrucken

            AbrechnungDrucker,      //      0 = none, 1 = Default, 2 = Einzel, 3 = Verteiler, 4 = 58mm; alt: 5 58mm-Einzel, 6 58mm-Verteiler ab 11 = verwendung gespeicherte Layouts: System.Windows.Forms.Padding wert
            AbrechnungDrucker2,     //      0 ja/nein, 1 = TR-Kassenbericht 2 = TR-Schlussbon
            LagerDrucker,           //      0 = none, 1 = Standard , 2 = Inventur,   3...5 TR-Auswertungen 

            LastBeleg,              //      Wert

            OSKStart,               //      "OSK", "TAST", "TISCH", "TASTUS ->", "TASTUS <-"

            PLU_NeuOffset,          //      PluNr für Neu

            /// <summary>
            /// First global key, value 54; IsGlobal compares against it.
            /// </summary>
            AbrMachineName,         // string

            TagAbschluss,           // Flags
            MonAbschluss,           // Flags
            TagEnde,                // int  0 = "Mitternacht", 1 = "nach Abschluss"
            TagEnde24h,             // bool false = "0 .. 7 Uhr", true = "0 .. 24 Uhr"
            AfterExport,            // string
            UID_Nummer,             // Ust-ID-Nummer
            RabattRundung,          // int

            AnzZiff_X,              // int
            AnzZiff_Y,              // int

            SeiteTabVorh,           // int
            SeiteTabLinks,          // int
            Layout,                 //      System.Windows.Forms.Padding str
            SeiteAnz,               // int neue Seiten

            KassenID,               // String

            KelDienstAbr,           // 0 Kellner immer abr.pflichtig, 1 = nur DienstAbr

            BonPWD,                 // String
            AbrPWD,                 // String
            ProgPWD,                // String

            BonlisteUmdrehen,       // bool

            ExportPfad,             // String
            ExportMailCredentials,  // mail Value
            ExportFTPCredentials,   // string

            Mobile,                 // mobile Value
            OnScreen,               // string

            SplitMode,              // int APP-SplitterAnzahl
            XML_Import,             // XmlImport Value

            Netto,                  // int Nettomodus

            LagerDruck,             // bool
            LagerBelegAuto,         // bool

            AbrechnungAnsicht,      // Flags

            TabHoeheGlobal,         // TabHoehe Wert
            TabFontGlobal,          // ''

            BackColorGlobal,
            DlgBackColorGlobal,
            DlgButtonColorGlobal,

            SplitterWaagrechtGlobal,// Wert
            SplitterSenkrechtGlobal,// Wert

            DisplayLayoutGlobal,    //      Datei
            DisplayHoeheGlobal,     //      Wert
            DisplayZeilenGlobal,    //      0, 1, ...

            TrainingLayoutGlobal,   //      
            BonListLayoutGlobal,    // 
            BonListLayoutFertigGlobal, //
            BonListSelLayoutGlobal,    //      

            BonListHoeheGlobal,        // int Größe der Bonliste
            BonListZeilenGlobal,       // int Anz Zeilen der Bonliste
            BonListEinzelPreisGlobal,  // int 0 = ArtNetto sonst ArtBrutto
            ExportUTF8,             // bool

            KelAbschluss,             // bool

            /// <summary>
            /// Its value lies in the global range, but IsGlobal names it explicitly so it is still
            /// treated as local.
            /// </summary>
            SeiteStartLocal,        // Wert

            /// <summary>
            /// Last member that receives its own number; every name after it reuses an earlier
            /// value.
            /// </summary>
            unknown,                //

            // names of the newer version: same settings, same values (global from AbrMachineName up)
            AnzZiffern_X_Local = AnzZiff_Xlocal, AnzZiffern_X_Mobile = AnzZiff_X, AnzZiffern_Y_Local = AnzZiff_Ylocal, AnzZiffern_Y_Mobile = AnzZiff_Y,
            BonListeEinPreisLocal = BonListEinzelPreis, BonListeEinPreisMobile = BonListEinzelPreisGlobal,
            BonlisteHoeheLocal = BonListHoehe, BonlisteHoeheMobile = BonListHoeheGlobal, BonlisteZeilenLocal = BonListZeilen, BonlisteZeilenMobile = BonListZeilenGlobal,
            DisplayHoeheLocal = DisplayHoehe, DisplayHoeheMobile = DisplayHoeheGlobal, DisplayZeilenLocal = DisplayZeilen, DisplayZeilenMobile = DisplayZeilenGlobal,
            DlgButtonFarbeLocal = DlgButtonColor, DlgButtonFarbeMobile = DlgButtonColorGlobal, DlgHintergrundLocal = DlgBackColor, DlgHintergrundMobile = DlgBackColorGlobal,
            HintergrundLocal = BackColor, HintergrundMobile = BackColorGlobal, LayoutTypeLocal = LayoutLocal, LayoutTypeMobile = Layout, SeiteAnzMobile = SeiteAnz,
            SeitenLeisteFontLocal = TabFont, SeitenLeisteFontMobile = TabFontGlobal, SeitenLeisteHoeheLocal = TabHoehe, SeitenLeisteHoeheMobile = TabHoeheGlobal,
            SeitenLeiste_LinksLocal = SeiteTabLinksLocal, SeitenLeiste_LinksMobile = SeiteTabLinks, SeitenLeiste_VorhandenLocal = SeiteTabVorhLocal, SeitenLeiste_VorhandenMobile = SeiteTabVorh,
            SplitterHorLocal = SplitterWaagrecht, SplitterHorMobile = SplitterWaagrechtGlobal, SplitterVertLocal = SplitterSenkrecht, SplitterVertMobile = SplitterSenkrechtGlobal,
            Abr_Tag_Abschluss = TagAbschluss, Abr_Monat_Abschluss = MonAbschluss
        };

        #region Member

        // bei Kopien in anderen Kellnern vorsicht! lassen.
        StammSystem.Key SysProgKey;

        /// <summary>
        /// Text form of the value for string and password keys. getDefault clears it first, so keys
        /// without a string default end up with "".
        /// </summary>
        public string strValue;

        #region Flags
         /// <summary>
         /// One array serves all three flag groups; TagAbschluss, MonAbschluss and
         /// AbrechnungAnsicht each read and write the whole array, not just their own bits.
         /// </summary>
         BitArray Flags;
        #endregion

        /// <summary>
        /// The key can only be changed through Default or fromCSV; values assigned here are
        /// dropped.
        /// </summary>
        public StammSystem.Key key
        {
            get { return SysProgKey; }
            set { }
        }

        #region BonAuswahl bzw. Display
        /// <summary>
        /// Filled in by getDefaultBackColor for every key, but written and read only for the
        /// DlgBackColor keys.
        /// </summary>
        public System.Drawing.Color BackColor
        { get; set; }
        #endregion

        #region TagAbschluss
        /// <summary>
        /// Bits 0 to 9. For the three flag keys getDefault sets bits 0, 1, 5 and 6 and leaves the
        /// rest false.
        /// </summary>
        public bool Abr_BonNum { 
            get { return Flags[0]; } 
            set { Flags[0] = value; } }
        public bool Abr_Sparten {
            get { return Flags[1]; }
            set { Flags[1] = value; } }
        public bool Abr_KellAlle {
            get { return Flags[2]; }
            set { Flags[2] = value; }
        }
        public bool Abr_KellSpa { 
            get { return Flags[3]; }
            set { Flags[3] = value; } }
        public bool Abr_Detail {
            get { return Flags[4]; }
            set { Flags[4] = value; } }
        public bool Abr_Backup {
            get { return Flags[5]; }
            set { Flags[5] = value; } }
        public bool Abr_Auto {
            get { return Flags[6]; }
            set { Flags[6] = value; } }
        public bool Abr_Schank {
            get { return Flags[7]; }
            set { Flags[7] = value; } }
        public bool Abr_Druck {
            get { return Flags[8]; }
            set { Flags[8] = value; } }
        public bool Abr_NurTagende {
            get { return Flags[9]; }
            set { Flags[9] = value; } }
        #endregion

        #region AbrechnungAnsicht
        /// <summary>
        /// Bits 10 to 23, stored in the same array as the Abr_* bits.
        /// </summary>
        public bool Export_Einzelbon {
            get { return Flags[10]; }
            set { Flags[10] = value; } }
        public bool Export_Bediener {
            get { return Flags[11]; }
            set { Flags[11] = value; } }
        public bool Export_Journal {
            get { return Flags[12]; }
            set { Flags[12] = value; } }
        public bool Export_Detail {
            get { return Flags[13]; }
            set { Flags[13] = value; } }
        public bool Export_Sparten {
            get { return Flags[14]; }
            set { Flags[14] = value; } }
        public bool Export_SubDirs {
            get { return Flags[15]; }
            set { Flags[15] = value; } }
        public bool KassaServer {
            get { return Flags[16]; }
            set { Flags[16] = value; } }
        public bool Export_PerMail {
            get { return Flags[17]; }
            set { Flags[17] = value; } }
        public bool Export_PerFtp {
            get { return Flags[18]; }
            set { Flags[18] = value; } }
        public bool Export_ETresor {
            get { return Flags[19]; }
            set { Flags[19] = value; } }
        public bool Export_AfterExport {
            get { return Flags[20]; }
            set { Flags[20] = value; } }
        public bool Export_LFD_CSV {
            get { return Flags[21]; }
            set { Flags[21] = value; } }
        public bool Export_XML {
            get { return Flags[22]; }
            set { Flags[22] = value; } }
        public bool GutscheinDetail {
            get { return Flags[23]; }
            set { Flags[23] = value; } }
        #endregion

        #region AbrechnungAnsicht
        /// <summary>
        /// Bits 24 to 26 complete the bits in use out of the 32 allocated.
        /// </summary>
        public bool Abr_NullBon {
            get { return Flags[24]; }
            set { Flags[24] = value; }
        }
        public bool Abr_ECRAbre {
            get { return Flags[25]; }
            set { Flags[25] = value; }
        }
        public bool SendGutschein {
            get { return Flags[26]; }
            set { Flags[26] = value; } }
        #endregion

        /// <summary>
        /// After Default, mail, scanner, mobile and XmlImport hold an object only when the key
        /// needs one; for other keys they keep whatever they held before.
        /// </summary>
        public MailCredentials mail;
        public CtrlColor ctrlColor;
        public ScannerSetup scanner = null;
        public MobileSetup mobile = null;
        public XML_ImportSetup XmlImport = null;

        #endregion

        #region c'tor + getDefault
        /// <summary>
        /// Default(0) runs with an undeclared key value, so the instance holds generic defaults
        /// until fromCSV assigns a real key.
        /// </summary>
        public StammSystem()
        {
            bLocal = false;
            Default(0);
        }
        /// <summary>
        /// bLocal is set before Default, although Default does not read it.
        /// </summary>
        public StammSystem(StammSystem.Key key, bool _bLocal)
        {
            bLocal = _bLocal;
            Default(key);
        }
        /// <summary>
        /// Returns the default int for the current key and, as side effects, sets strValue, the
        /// default flag bits, or creates a setup object. For example KassenID returns 0 with
        /// strValue "KAS-01", and DruckLocal returns 1 with strValue "True".
        /// </summary>
        public int getDefault()
        {
            strValue = "";

            switch (SysProgKey)
            {
                case Key.SeiteAnzLocal:
                case Key.SeiteAnz:
                    return 10;
                case Key.SeiteTabVorhLocal:
                case Key.SeiteTabVorh:
                    return 1;
                case Key.LayoutLocal:
                case Key.Layout:
                    return 0;  // System.Windows.Forms.Padding
                case Key.SeiteStart:
                    return 0;
                case Key.TabHoehe:
                case Key.TabHoeheGlobal:
                    return 80;
                case Key.TabFont:
                case Key.TabFontGlobal:
                    return 4;
                case Key.DlgBackColor:
                case Key.DlgBackColorGlobal:
                    return 0;
                case Key.DlgButtonColor:
                case Key.DlgButtonColorGlobal:
                    return 0;
                case Key.SplitterWaagrecht:
                case Key.SplitterWaagrechtGlobal:
                    return 350;
                case Key.SplitterSenkrecht:
                case Key.SplitterSenkrechtGlobal:
                    return 540;
                case Key.MainIsMaximized:
                    return 1;
                case Key.MainPosX:
                    return 30;
                case Key.MainPosY:
                    return 30;
                case Key.MainWidth:
                    return 750;
                case Key.MainHeight:
                    return 550;
                case Key.TagEnde:
                    return 0;   // Mitternacht
                case Key.TastenTon:
                    return 1;
                case Key.RabattRundung:
                    return 0;  // keine Rundung
                case Key.UID_Nummer:
                    strValue = "";
                    return 0;  // Ust-ID nummer
                case Key.AnzZiff_X:
                    return 7;
                case Key.AnzZiff_Y:
                    return 4;
                case Key.KassenID:
                    strValue = "KAS-01";
                    return 0;
                case Key.SperrSchirm:
                    return 0;

                // Writes into Flags, which Default allocates just before this call.
                case Key.TagAbschluss:
                case Key.MonAbschluss:
                case Key.AbrechnungAnsicht:
                    Abr_BonNum      = true;
                    Abr_Auto        = true;
                    Abr_Sparten     = true;
                    Abr_KellAlle    = false;
                    Abr_KellSpa     = false;
                    Abr_Detail      = false;
                    Abr_Backup      = true;
                    return 0;
                case Key.KellPflicht:
                    return 0;
                case Key.SchlPflicht:
                    return 0;
                case Key.KelDienstAbr:
                    return 0;
                case Key.kelEnde:
                    return 0;    // Auto Ziffernblock
                case Key.BonPWD:
                    return 0;
                case Key.AbrPWD:
                    return 0;
                case Key.ProgPWD:
                    return 0;
                case Key.OSKStart:
                    return 1;
                case Key.PLU_NeuOffset:
                    return 0;
                case Key.BonlisteUmdrehen:
                    return 1;
                case Key.AnzZiff_Xlocal:
                    return 7;
                case Key.AnzZiff_Ylocal:
                    return 4;
                case Key.DefBediener:
                    return 0;
                case Key.AbrMachineName:
                    return 0;
                case Key.VK_Stelle:
                    return 1;
                case Key.TastLocal:
                case Key.TastPluNr:
                case Key.ExtLocal:
                case Key.BonAufAbrDruck:
                case Key.TagEnde24h:
                case Key.LagerDruck:
                    // These keys keep a boolean as text, so strValue "False" goes together with
                    // the int 0.
                    strValue = "False";
                    return 0;
                case Key.AfterExport:
                    strValue = "";
                    return 0;
                case Key.DruckLocal:
                case Key.TastPreis:
                case Key.AusfallMelden:
                case Key.Bonliste:
                case Key.BonListEinzelPreis:
                case Key.LagerBelegAuto:
                case Key.BonListEinzelPreisGlobal:
                    // The same text and int pairing as above, here "True" with 1.
                    strValue = "True";
                    return 1;
                case Key.SchlossDrucker:
                    return 1;
                case Key.AbrechnungDrucker:
                    return 1;
                case Key.AbrechnungDrucker2:
                    return 0;
                case Key.LagerDrucker:
                    return 1;
                case Key.BonListHoehe:
                case Key.BonListHoeheGlobal:
                    return 10;
                case Key.BonListZeilen:
                case Key.BonListZeilenGlobal:
                    return 1;
                case Key.DisplayHoehe:
                case Key.DisplayHoeheGlobal:
                    return 50;
                case Key.DisplayZeilen:
                case Key.DisplayZeilenGlobal:
                    return 1;
                case Key.ExportMailCredentials:
                    // mail is created only for this key; Decrypt and Encrypt in fromCSV and toCSV
                    // rely on it.
                    mail = new MailCredentials();
                    return 0;
                case Key.Scanner1:
                case Key.Scanner2:
                    // Both scanner keys share the one scanner field, and a new ScannerSetup is
                    // created each time either key is defaulted.
                    scanner = new ScannerSetup();
                    return 0;
                case Key.Mobile:
                    mobile = new MobileSetup();
                    return 0;
                case Key.XML_Import:
                    XmlImport = new XML_ImportSetup();
                    return 0;

                case Key.BackColor:
                case Key.DisplayLayout:
                case Key.TrainingLayout:
                case Key.BonListLayout:
                case Key.BonListLayoutFertig:
                case Key.BonListSelLayout:
                case Key.BackColorGlobal:
                case Key.DisplayLayoutGlobal:
                case Key.TrainingLayoutGlobal:
                case Key.BonListLayoutGlobal:
                case Key.BonListLayoutFertigGlobal:
                case Key.BonListSelLayoutGlobal:
                    ctrlColor = new CtrlColor(SysProgKey);
                    return 0;
                case Key.SplitMode:
                    return 0;
                case Key.Netto:
                    strValue = "False";
                    return 0;
                case Key.SeiteStartLocal:
                    return 0;

                default:
                    return 0;
            }
        }

        /// <summary>
        /// Cornsilk for the BackColor keys, Moccasin for the DlgBackColor keys and SandyBrown for
        /// the DlgButtonColor keys; every other key gets the system ButtonFace color.
        /// </summary>
        public Color getDefaultBackColor()
        {
            if (SysProgKey == Key.BackColor || SysProgKey == Key.BackColorGlobal)
                return Color.Cornsilk;
            if (SysProgKey == Key.DlgBackColor || SysProgKey == Key.DlgBackColorGlobal)
                return Color.Moccasin;
            if (SysProgKey == Key.DlgButtonColor || SysProgKey == Key.DlgButtonColorGlobal)
                return Color.SandyBrown;
            return SystemColors.ButtonFace;
        }
        #endregion
    };
    #endregion
    #region ctrlColor
    /// <summary>
    /// Colors and font size for one layout element, with defaults that depend on the key it was
    /// created for.
    /// </summary>
    public class CtrlColor
    {
        public Color BackGround;
        public Color ForeGround;
        public Color Border;
        public int nFont;
        Kassa.StammSystem.Key sysKey;
        public CtrlColor(Kassa.StammSystem.Key _sysKey)
        {
            sysKey = _sysKey;
            Default();
        }
        public CtrlColor(CtrlColor c)
        {
            sysKey = c.sysKey;
            BackGround = c.BackGround;
            ForeGround = c.ForeGround;
            Border = c.Border;
            nFont = c.nFont;
        }
        /// <summary>
        /// nFont starts at 3. For example TrainingLayout gets a Navy background with PaleGoldenrod
        /// text, and keys without a special case get WhiteSmoke on WindowText. The border is always
        /// WindowFrame.
        /// </summary>
        public void Default()
        {
            nFont = 3;
            BackGround = sysKey == StammSystem.Key.DisplayLayout ? Color.PaleGoldenrod :
                            sysKey == StammSystem.Key.DisplayLayoutGlobal ? Color.PaleGoldenrod :
                            sysKey == StammSystem.Key.TrainingLayout ? Color.Navy :
                            sysKey == StammSystem.Key.TrainingLayoutGlobal ? Color.Navy :
                            sysKey == StammSystem.Key.BonListSelLayout ? Color.RoyalBlue :
                            sysKey == StammSystem.Key.BonListSelLayoutGlobal ? Color.RoyalBlue :
                            sysKey == StammSystem.Key.BonListLayoutFertig ? Color.LightGray :
                            sysKey == StammSystem.Key.BonListLayoutFertigGlobal ? Color.LightGray :
                                                        Color.WhiteSmoke;
            ForeGround = sysKey == StammSystem.Key.DisplayLayout ? Color.Black :
                            sysKey == StammSystem.Key.DisplayLayoutGlobal ? Color.Black :
                            sysKey == StammSystem.Key.TrainingLayout ? Color.PaleGoldenrod :
                            sysKey == StammSystem.Key.TrainingLayoutGlobal ? Color.PaleGoldenrod :
                            sysKey == StammSystem.Key.BonListSelLayout ? Color.WhiteSmoke :
                            sysKey == StammSystem.Key.BonListSelLayoutGlobal ? Color.WhiteSmoke :
                                                        SystemColors.WindowText;
            Border = SystemColors.WindowFrame;
        }
        /// <summary>
        /// Writes "font,background,foreground,border", with a negative font written as 3. Defaults
        /// for DisplayLayout give "3,PaleGoldenrod,Black,WindowFrame".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3}",
                                nFont < 0 ? 3 :nFont,
                                BackGround.Name,
                                ForeGround.Name,
                                Border.Name);
        }
        /// <summary>
        /// Resets to the key's defaults first, so an empty string leaves pure defaults.
        /// </summary>
        public void FromString(string str)
        {
            Default();
            if (string.IsNullOrEmpty(str)) return;
            string[] strValue = str.Split(',');
            if (strValue == null) return;
            // A single field is read as the background color alone, and foreground and border are
            // forced to Black.
            if (strValue.Length == 1)
            {
                BackGround = CSV.Color(strValue[0], BackGround);
                ForeGround = Color.Black;
                Border = Color.Black;
                return;
            }
            if (strValue.Length < 2) return;
            int i = 0;
            // Fields are read by position; any missing trailing fields keep their defaults, and a
            // negative font becomes 3.
            if (i < strValue.Length) nFont = CSV.Int(strValue[i++], nFont);
            nFont = nFont < 0 ? 3 : nFont;
            if (i < strValue.Length) BackGround = CSV.Color(strValue[i++], BackGround);
            if (i < strValue.Length) ForeGround = CSV.Color(strValue[i++], ForeGround);
            if (i < strValue.Length) Border = CSV.Color(strValue[i++], Border);
        }

        /// <summary>
        /// Overwrites this instance in place, including the key that Default uses.
        /// </summary>
        public void Copy(CtrlColor other)
        {
            sysKey = other.sysKey;
            BackGround = other.BackGround;
            ForeGround = other.ForeGround;
            Border = other.Border;
            nFont = other.nFont;
        }

    };
    #endregion
    #region ScannerSetup
    /// <summary>
    /// Serial scanner and scale settings, stored as nine comma-separated fields in the order
    /// ToString writes them.
    /// </summary>
    public class ScannerSetup
    {
        public bool bEnable;
        public string ComPort = "";
        public int Baud = 9600;
        public System.IO.Ports.Parity parity;
        public string Prefix = "";

        public bool bWaageEna;
        public string WaageFormat = "";
        public int WaagePLUOffset;

        public bool IsSparte;

        public void Default()
        {
            bEnable = false;
            ComPort = "";
            Baud = 9600;
            parity = System.IO.Ports.Parity.None;
            Prefix = "";

            bWaageEna = false;
            WaageFormat = "21AAAABBBBBC";
            WaagePLUOffset = 0;
            IsSparte = false;
        }

        /// <summary>
        /// The field order here must match the read order in FromString. Booleans are written as
        /// lowercase "true" or "false", and parity by its enum name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8}",
                    bEnable ? "true" : "false",
                    ComPort,
                    Baud,
                    Enum.GetName(typeof(System.IO.Ports.Parity), parity),
                    Prefix,
                    bWaageEna ? "true" : "false",
                    WaageFormat,
                    WaagePLUOffset,
                    IsSparte ? "true" : "false"
             );
        }

        /// <summary>
        /// Resets to defaults first. With fewer than four fields nothing is read; the first four
        /// fields are required and the remaining five are optional, read by position.
        /// </summary>
        public void FromString(string str)
        {
            Default();
            if (string.IsNullOrEmpty(str)) return;
            string[] strValue = str.Split(',');
            if (strValue == null) return;
            if (strValue.Length < 4) return;
            int i = 0;
            bEnable = CSV.Bool(strValue[i++], bEnable);
            ComPort = strValue[i++];
            Baud = CSV.Int(strValue[i++], Baud);
            parity = CSV.Enum<System.IO.Ports.Parity>(strValue[i++], parity);
            if (strValue.Length > i) Prefix = strValue[i++];
            if (strValue.Length > i) bWaageEna = CSV.Bool(strValue[i++], bWaageEna);
            if (strValue.Length > i) WaageFormat = strValue[i++];
            if (strValue.Length > i) WaagePLUOffset = CSV.Int(strValue[i++], WaagePLUOffset);
            if (strValue.Length > i) IsSparte = CSV.Bool(strValue[i++], IsSparte);
        }


    };
    #endregion
    #region MailCredentials
    /// <summary>
    /// Mail export settings, stored as a single encrypted Base32 string inside one CSV field.
    /// </summary>
    public class MailCredentials
    {
        /// <summary>
        /// Encrypt and Decrypt both pass this constant and Globals.AES_KEY to Crypt.crypt_icm.
        /// </summary>
        const string strFOIV = "IV_PLACEHOLDER_IV_PLACEHOLDER_32";

        /// <summary>
        /// Also sets the field defaults, including port 25.
        /// </summary>
        void Init()
        {
            Ena = false;
            MailAddress = "";
            MailAbsender = "";
            ServerAddr = "";
            ServerPort = 25;
            SSL = false;
            AnmeldeName = "";
            Kennwort = "";
        }
        /// <summary>
        /// Reverses Encrypt: Base32 decoding, then the crypt_icm call, then UTF-8 decoding, then a
        /// split on ';'. Any exception during this resets every field to the Init values.
        /// </summary>
        public void Decrypt(string strEncrypted)
        {
            Init();
            int i = 0;
            try
            {
                string[] str = Encoding.UTF8.GetString(Crypt.crypt_icm(Base32.ToBytes(strEncrypted), strFOIV, Globals.AES_KEY)).Split(';');
                // i advances after each line whether or not the field exists, so every field keeps
                // its fixed position. Missing trailing fields keep the Init values.
                if (str.Length > i) Ena = CSV.Bool(str[i], false); i++;
                if (str.Length > i) MailAddress = str[i]; i++;
                if (str.Length > i) MailAbsender = str[i]; i++;
                if (str.Length > i) ServerAddr = str[i]; i++;
                if (str.Length > i) ServerPort = CSV.Int(str[i], 25); i++;
                if (str.Length > i) SSL = CSV.Bool(str[i], false); i++;
                if (str.Length > i) AnmeldeName = str[i]; i++;
                if (str.Length > i) Kennwort = str[i]; i++;
            }
            catch (System.Exception)
            {
                Init();
            }
        }

        /// <summary>
        /// Joins the eight fields with ';' in the order Decrypt reads them, then transforms the
        /// UTF-8 bytes with crypt_icm and encodes the result as Base32 text.
        /// </summary>
        public string Encrypt()
        {
            try
            {
                string str = string.Format("{0};{1};{2};{3};{4};{5};{6};{7}", Ena, MailAddress, MailAbsender, ServerAddr, ServerPort, SSL, AnmeldeName, Kennwort);
                string strEncrypted = Base32.ToString(Crypt.crypt_icm(Encoding.UTF8.GetBytes(str), strFOIV, Globals.AES_KEY));
                return strEncrypted;
            }
            catch (System.Exception ex)
            {
                return ex.Message;
            }
        }
        public bool Ena;
        public string MailAddress = "";
        public string MailAbsender = "";
        public string ServerAddr = "";
        public int ServerPort = 25;
        public bool SSL;
        public string AnmeldeName = "";
        public string Kennwort = "";

    }
}
#endregion
