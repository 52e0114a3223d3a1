/*
 * Holds one key/value record of the KassaFinanz settings section and converts it to and from a
 * semicolon-separated CSV line of index, key name and value. Each record is identified by its Key
 * member, whose number doubles as the record index used for sorting. Construction and fromCSV both
 * pass through Default, which resets the value through getDefault before any parsed text is
 * applied. Aktiv and KassaServer are kept as 0/1 in _Value and written as False/True. FO_BENID and
 * FO_PIN go through Crypt.crypt_icm and Base32 on write and read, and all other keys carry their
 * text in strValue.
 */
using System;

namespace Kassa
{
    /// <summary>
    /// !class StammKassaFO
    /// ! @ingroup Stamm !@
    /// @details Datnesatz für KassaFinanz-Amt-Online-Stammsätze<br/>
    /// 
    /// z.B.:<br/>
    ///    <CODE>
    ///02;Key;Value                     ->head                                                   <br/>
    ///1;Aktiv;True                     ->enabled = Int                                          <br/>
    ///2;Workstation;True               ->enabled = Bool, default                                <br/>
    ///3;KassaServer;True               ->enabled = Int   true = Protocol 1, false = Protocol 2  <br/>
    ///4;StartBeleg;0                   ->enabled = Int                                          <br/>
    ///5;MonatsBeleg;0                  ->enabled = Int                                          <br/>
    ///6;JahresBeleg;0                  ->enabled = Int                                          <br/>
    ///7;SchlussBeleg;0                 ->enabled = Int                                          <br/>
    ///8;Registrierung;0                ->enabled = Int                                          <br/>
    ///9;Ausfall;                       -> int Störung, date Datum Ausfall, time Zeit Ausfall    <br/>
    ///10;Ausfall_begin;                -> int Störung, date Datum Ausfall, time Zeit Ausfall    <br/>
    ///11;Ausfall_ende;                 -> int Störung, date Datum Ausfall, time Zeit Ausfall    <br/>
    ///12;Wiederinbetrieb;              -> int Störung, date Datum Ausfall, time Zeit Ausfall    <br/>
    ///13;Ausserbetrieb;                -> int                                                   <br/>
    ///14;Kundeninfo;Die-Kassa          -> string                                                <br/>
    ///15;FA_Nummer;12                  -> int                                                   <br/>
    ///16;ST_Nummer;45                  -> int                                                   <br/>
    ///17;PAKET_NR;1                    -> string                                                <br/>
    ///18;FO_TID;                       -> string                                                <br/>
    ///19;FO_BENID;                     utf8->string     der Schlüssel für TID und PIN            <br/>
    ///20;FO_PIN;                       -> string            der Schlüssel für TID und PIN        <br/>
    ///----------------------------------------------------------------------------------------   <br/>
    /// </code>
    /// </summary>

    public class StammKassaFO : IStamm, IComparable 
    {
        /// <summary>
        /// Returned by Section only for LayoutFilter.local; every other filter gets null.
        /// </summary>
        public const string strSection = "KassaFinanz";
        /// <summary>
        /// Serves as both the full and the short CSV header, since toCSVKurz writes the same
        /// columns as toCSV.
        /// </summary>
        public const string strCsvHead = @"Index;Key;Value";

        /// <summary>
        /// Passed together with strFOIV to every crypt_icm call in toCSV and fromCSV, so writing
        /// and reading FO_BENID and FO_PIN always use the same pair.
        /// </summary>
        private string strFOpwd = "FO_KEY_PLACEHOLDER";
        private string strFOIV  = "FO_IV_PLACEHOLDER";

        /// <summary>
        /// StammKassaFO.Key - für alle Schlüssel
        /// </summary>
        public enum Key
        {
            /// <summary>
            /// Numbering starts at 1, so each member's value equals its row number in the table
            /// above; Index reads and writes this number directly.
            /// </summary>
            Aktiv = 1,        //L:20|FF! = True/False  Protocol 1.0/2.0   Backup-Workstation Anlagendaten
            Workstation,      //L:21|FF! = True/False  Workstation
            KassaServer,      //L:22|FF! = True/False  KassaServer  [run | sync to server, sync from Server]
            StartBeleg,       //L:23|DF    --.--.----  default 01.03.2004 Datum der Inbetriebnahme der kasse
            MonatsBeleg,      //L:24| 3FF!  --.--.----  Datum des letzten Monatsbeleges,jedes einzelne für einen Monat
            JahresBeleg,      //L:25| 4FF!  --.--.----  Datum des letzten Jahresbeleges,jedes einzelne für ein Jahr
            SchlussBeleg,     //L:26| 2FF!  --.--.----  Datum der letzten Schlieung
            Registrierung,    //L:27| 1FF!  --.--.---- change Datum Datum der letzten Regisrtierung, als CD signiert, wenn != lfd2reg.rtf vom Anbieter signiert.
            Ausfall,          //L:28| FFF   --.--.---- change Datum Datum des Ausfalles der FO-Verbindung Füllung
            Ausfall_begin,    //L:29|p:09  --.--.---- change Datum Datum des Ausfalles der FO-Verbindung
            Ausfall_ende,     //L:30|p:09  --.--.---- change Datum Datum der Behebung des Ausfalles der FO-Verbindung
            Wiederinbetrieb,  //L:31|p:09  FFF   --.--.---- change Datum Datum der Wiederinbetriebnahme
            Ausserbetrieb,    //L:32|p:09  FFF   --.--.---- change Datum Datum der Ausserbetriebnahme
            Kundeninfo,       //L:33|DF    "Die Kassa"
            FA_Nummer,        //L:34|p:21  5056                eindeutige Identifikation (bis 10 Stellen) des Finanzamts, an das diese FO-Übertragung gesendet wird
		    ST_Nummer,      //L:35|p:20  45                  Int,    eindeutige Identifikation der im Rahmen der FO-Übertragung gemeldeten Steuerpflichtigen (0-999)
            PAKET_NR,       //L:36|p:20  1                   0< N <64   fortlaufende Paketnummer (wiederholt sich nach 63) dabei übertragener Signaturschlüssel A
            FO_TID,         //L:37|p:20  der Schlüssel für TID und PIN, String (verschlüsselt)
            FO_BENID,       //L:38|p:20  der Schlüssel für TID und PIN, int (verschlüsselt)
            FO_PIN,         //L:39|p:20  der Schlüssel für TID und PIN, int (verschlüsselt) 

            /// <summary>
            /// Follows FO_PIN and therefore has the value 21; getDefault handles it in its default
            /// branch.
            /// </summary>
            unknown
        }

        public int CompareTo(object other) 
        {
         // Orders records by Index only. For example, FA_Nummer (15) against ST_Nummer (16) gives
         // -1. other must implement IStamm, otherwise the cast throws InvalidCastException.
         if (this.Index < ((IStamm)other).Index) return -1 ;
         if (this.Index > ((IStamm)other).Index) return 1 ;
         return 0 ;
       }
    /// <summary>
    /// Factory for the IStamm interface: builds a fresh record already reset to the defaults of the
    /// key numbered _Index.
    /// </summary>
    public IStamm neu(int _Index) {return new StammKassaFO(_Index) ; }

    /// <summary>
    /// Numeric or flag value; for Aktiv and KassaServer, 0 means False and any other number means
    /// True in toCSV.
    /// </summary>
    private int _Value;
    private Key _Key;
    /// <summary>
    /// Text value for all keys that are not flags, and the plain (decrypted) text for FO_BENID and
    /// FO_PIN. getDefault never leaves it null.
    /// </summary>
    public string strValue;        // String 

    public StammKassaFO() : base()
    {
           // Index 0 names no Key member, so getDefault takes its default branch. toCSV then
           // writes an empty key column, because Enum.GetName returns null for an undefined value.
           Default(0);
    }

    public StammKassaFO(int _Index) : base()
    {
           Default(_Index);
    }

    public StammKassaFO(Key key) : base() 
    {
        Default(key);
    }

    /// <summary>
    /// Both setters discard their value, so every record reports as existing and enabled.
    /// </summary>
    public bool Exist{get => true ; set {} }
    public bool Enable { get => true; set { } }
    /// <summary>
    /// Casts straight to and from Key, so Index and the key always agree; setting Index changes the
    /// key.
    /// </summary>
    public int Index { get => (int) _Key; set { _Key = (Key) value; } }
    public int Min {  get => 0 ; }
    public int Max {  get => -1 ; }
    public int Value { get => _Value; set { _Value = value ; } }

    /// <summary>
    /// Call from TextFileIO in klassa kassa
    /// </summary>
    /// <param name="filt">LayoutFilter</param>
    /// <returns>Section</returns>
    public string Section(LayoutFilter filt) { return (filt == LayoutFilter.local) ? strSection : null; }
    public bool bLayout { get => false ; }
    public bool bLocalFile { get => false ;}
    /// <summary>
    /// column name of csv table
    /// </summary>
    public string CsvHead { get => strCsvHead ; }
    /// <summary>
    /// for short form
    /// </summary>
    public string CsvHeadKurz { get => strCsvHead ; }
    /// <summary>
    /// Records of this type have no flag columns, so the flag header is empty.
    /// </summary>
    public string CsvFlagHead { get => "" ; }

    /// <summary>
    /// Short from to (CSV) String
    /// </summary>
    /// <returns>String</returns>
    public string toCSVKurz() { return toCSV() ; }

    /// <summary>
    /// default for ConfigFile: default for unknown (not set) Keys
    /// </summary>
    /// default:  Nummern und empfohlene Schlüssel zu den einzelnen Datenstrukturen(Feldern) oder -sätzen sowie Prüfstellen
    /// zur Absicherung der Datenkonsistenz (Prüfsummen- oder Kontrollsummenbildung)
    /// !param i : Key-Nummer
    public void Default(int i) { Default((Key) i); }

    /// <summary>
    /// default for ConfigFile: default for unknown (not set) Keys
    /// </summary>
    /// Nummern und empfohlene Schlüssel zu den einzelnen Datenstrukturen(Feldern) oder -sätzen sowie Prüfstellen
    /// zur Absicherung der Datenkonsistenz (Prüfsummen- oder Kontrollsummenbildung)
    /// !param key : Key
    public void Default(Key key) 
    { 
        // getDefault switches on _Key, so the key has to be set before it is called.
        Index = (int)key  ;
        _Key  = key       ;
        // getDefault also overwrites strValue, so Default discards any previous text as well as
        // the number.
        _Value =  getDefault () ;
    }

    /// <summary>
    /// to (CSV) String 
    /// </summary>
    /// 
    /// <returns>String</returns>
    public string toCSV()
    {
       // Writes the line as index;name;value. For example, Aktiv with _Value 1 gives
       // "1;Aktiv;True", and a fresh Kundeninfo gives "14;Kundeninfo;Die-Kassa". FO_BENID and
       // FO_PIN are UTF-8 encoded, passed through crypt_icm and written in Base32; an empty value
       // stays empty.
       return string.Format("{0};{1};{2}"
            ,Index  
            ,Enum.GetName(typeof(Key),_Key)
            ,(_Key == Key.Aktiv || _Key == Key.KassaServer) ?
               ((_Value == 0) ? "False" : "True") : 
             (_Key == Key.FO_BENID || _Key == Key.FO_PIN) ? 
                 ((strValue.Length == 0) ? "" : Base32.ToString(Crypt.crypt_icm(System.Text.Encoding.UTF8.GetBytes(strValue),strFOIV,strFOpwd)))
               : strValue
        );
    }

    /// <summary>
    /// filled from (CSV) String 
    /// </summary>
    /// 
    /// <param name="str" > String[] des CSV-Satzs</param>
    /// <param name="off" > Offset 2 Spalte des Keys im String[]</param>
    /// <param name="ind" > int[] der gesetzten Keys</param>
    public  void fromCSV (string[] str , int off, int[] ind)
    {
      // off points one column before the key. With off 0 and {"19","FO_BENID","X"}, the key is
      // read from str[1] and the value from str[2], leaving off at 3.
      off ++                                                  ;
      _Key = CSV.Enum<Key>(str[off++], _Key)                  ;

      // Resets to the key's defaults, so a line without a value column keeps them; for example,
      // PAKET_NR keeps "1" and Kundeninfo keeps "Die-Kassa".
      Default(_Key)                                           ;

      // The value column is optional; when it is missing, strValue keeps the default that Default
      // just set.
      if (str.Length > off) strValue = str[off++]             ;

      // Only the exact text "True" gives 1; "true", an empty value or anything else gives 0.
      if (_Key == Key.Aktiv || _Key == Key.KassaServer) 
            _Value = (strValue == "True") ? 1 : 0             ;
      // Empty values are left as they are, matching toCSV, which writes an empty value column for
      // empty FO_BENID or FO_PIN.
      if (strValue.Length > 0) 
      {
        // Reverses toCSV: Base32 text to bytes, the same crypt_icm call with the same IV and key,
        // then UTF-8 decoding back into strValue.
        if (_Key == Key.FO_BENID || _Key == Key.FO_PIN) 
                                                              strValue = System.Text.Encoding.UTF8.GetString(
                                                              Crypt.crypt_icm(Base32.ToBytes(strValue),strFOIV,strFOpwd));
      }
    }

    /// <summary>
    /// Copy
    /// </summary>
    /// 
    /// <param name="o" >other: StammKassaFO</param>
    public void Copy(IStamm o)
    {
        // o is expected to be a StammKassaFO; the as-cast yields null for any other IStamm.
        StammKassaFO other = o as StammKassaFO;
        Exist       = other.Exist;
        // The Index setter also sets _Key, so the key is copied through this assignment.
        Index       = other.Index;
        _Value      = other._Value;
        strValue    = other.strValue;
    }

    public Key key  {get => _Key ;  set {}}

    /// <summary>
    /// get the default for the Key
    /// </summary>
    /// 
    /// <returns>int Defaultwert, in string strValue</returns>
    public int getDefault()
    {
      // Cleared first so that only Kundeninfo and PAKET_NR end up with non-empty default text;
      // every branch returns 0.
      strValue = "";
      switch (_Key)
      {
       case   Key.Aktiv:                       //L:20|FF! = True/False  Protocol 1.0/2.0   Backup-Workstation Anlagendaten
               return 0;                       //off;on

       case   Key.Workstation:                 //L:21|FF! = True/False  Workstation
               return 0;                       //off;on

       case   Key.StartBeleg:                  //L:23|DF    --.--.----  default 01.03.2004 Datum der Inbetriebnahme der kasse
               return 0;

       case   Key.Registrierung              :  //L:27| 1FF!  --.--.---- change Datum Datum der letzten Regisrtierung, als CD signiert, wenn != lfd2reg.rtf vom Anbieter signiert.
       case   Key.Ausfall                    :  //L:28| FFF   --.--.---- change Datum Datum des Ausfalles der FO-Verbindung Füllung
       case   Key.Ausfall_begin              :  //L:29|p:09  --.--.---- change Datum Datum des Ausfalles der FO-Verbindung
       case   Key.Ausfall_ende               :  //L:30|p:09  --.--.---- change Datum Datum der Behebung des Ausfalles der FO-Verbindung
       case   Key.Wiederinbetrieb            :  //L:31|p:09  FFF   --.--.---- change Datum Datum der Wiederinbetriebnahme
               return 0;

       case Key.Kundeninfo                   :  //L:33|DF    "Die Kassa"                                                                                        
                 // The only default text value apart from PAKET_NR; it is written back out
                 // unchanged by toCSV.
                 strValue = "Die-Kassa";         //L:33|DF    "Die Kassa"
                 return 0;

       case Key.Ausserbetrieb:                  //L:32|p:09  FFF   --.--.---- change Datum Datum der Ausserbetriebnahme
               return 0;

        case Key.FA_Nummer:                     //L:34|p:21  5056   eindeutige Identifikation (bis 10 Stellen) des Finanzamts, an das diese FO-Übertragung gesendet wird
                 return 0;
        case Key.ST_Nummer:                     //L:35|p:20  45 eindeutige Identifikation der im Rahmen der FO-Übertragung gemeldeten Steuerpflichtigen (0-999)
                 return 0;
        case Key.PAKET_NR:                      //L:36|p:20  1 0< N <64   fortlaufende Paketnummer (wiederholt sich nach 63) dabei übertragener Signaturschlüssel A
                 // The package number starts as the text "1" in strValue, while the returned
                 // number stays 0.
                 strValue = "1"  ;              //L:36|p:20  1 0< N <64   fortlaufende Paketnummer (wiederholt sich nach 63) dabei übertragener Signaturschlüssel A
                 return 0;

       // Keys not listed above, such as KassaServer, FO_TID, FO_PIN and unknown, get 0 and empty
       // text.
       default:
               return 0;
      }
    }
  }
}
