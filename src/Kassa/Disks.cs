/*
 * Aggregates receipt lines (Bon) into stock rows, tax rows and payment-type rows, and runs the
 * day, month and operator closings. LagerItem, SteuerItem and ZahlArtItem are each built from a
 * Bon and then take further Bons or items through Add. SteuerItemList and ZahlArtItemList look for
 * a matching row with Equals or EQ, then add into that row or append a new one.
 * TagMonatAbre.Abrechnen checks the last stored receipt, asks for confirmation and runs AbrThread
 * on a worker thread while a progress dialog blocks the caller; without a GUI it runs inline. Both
 * threads share static fields: the dialog, the running flag and the result flag, which the worker
 * sets and Abrechnen returns.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Kassa
{
  /// <summary>
  /// One stock row: an opening count (Anfang), additions (Zugang) and removals (Abgang) for one PLU
  /// and name, and for one date when rows are kept per day.
  /// </summary>
  public class LagerItem
  {
    public enum Typ { Head, Zeile, Filter };
    public Typ typ;
    
    public int Year, Month, Day;
    public int PluNummer;

    /// <summary>
    /// The counters are plain units until STK3KOM is set, and thousandths after that; Add converts
    /// whenever one side is in thousandths and the other is not.
    /// </summary>
    public long Anfang, Zugang, Abgang;

    public long Endstand { get { 
      // A row with no opening and no additions reports 0 even after removals, e.g. Anfang 0,
      // Zugang 0, Abgang 5 gives 0, not -5.
      if( Anfang == 0 && Zugang == 0 ) return 0;
      return Anfang + Zugang - Abgang; }
    }
    public string Name;

    public bool STK3KOM;

    public LagerItem() 
    { typ = Typ.Zeile; Year = 0; Month = 0; Day = 0; PluNummer = 0;
      Anfang = 0; Zugang = 0; Abgang = 0; Name = "";STK3KOM = false;
    }

    public LagerItem(LagerItem other) 
    { typ = other.typ ;
      Year = other.Year; Month = other.Month; Day = other.Day; PluNummer = other.PluNummer;
      Anfang = other.Anfang; Zugang = other.Zugang; Abgang = other.Abgang; STK3KOM = other.STK3KOM;
      Name = other.Name; }

    /// <summary>
    /// A non-stock Bon counts only as a removal. A stock Bon adds to Zugang for a LagEin line or to
    /// Anfang for a LagUeb line, and any other stock line leaves all three counters at 0.
    /// </summary>
    public LagerItem(Bon bon) 
    { typ = bon.ZeileArt==Bon.Zeile.Filter ? Typ.Filter : Typ.Zeile;
      Year = bon.Year; Month = bon.Month; Day = bon.Day; PluNummer = bon.Plu;
      Anfang = 0; Zugang = 0; Abgang = 0;
      if(bon.bonArt != Bon.BonArt.Lager)
        Abgang = bon.Stk;
      else
      { if(bon.ZeileArt==Bon.Zeile.LagEin)  
          Zugang = bon.Stk;
        if(bon.ZeileArt==Bon.Zeile.LagUeb)  
          Anfang = bon.Stk;
      }
      STK3KOM = bon.PL_STK3KOM;
      Name = bon.Text;
    }

    /// <summary>
    /// A filter row holds the filter text in Name and zero counters; LagerList_Sort places these
    /// rows apart from data rows.
    /// </summary>
    public LagerItem(string strFilter) 
    { typ = Typ.Filter;
      Year = 0; Month = 0; Day = 0; PluNummer = 0;
      Anfang = 0; Zugang = 0; Abgang = 0;
      Name = strFilter;
    }

    /// <summary>
    /// Each text property picks the three-decimal formatter when STK3KOM is set, so a counter is
    /// shown in whichever unit Add has scaled the row to.
    /// </summary>
    public string strAnfang { get { return STK3KOM ? helper.Ziff3Komm(Anfang) : helper.Ziff(Anfang); } }
    public string strZugang  { get { return STK3KOM ? helper.Ziff3Komm(Zugang) : helper.Ziff(Zugang); } }
    public string strAbgang  { get { return STK3KOM ? helper.Ziff3Komm(Abgang) : helper.Ziff(Abgang); } }
    public string strEndstand  { get { return STK3KOM ? helper.Ziff3Komm(Endstand) : helper.Ziff(Endstand); } }

    /// <summary>
    /// The date counts only when rows are kept per day (bTaeglich); PLU and name must always match,
    /// and the name match is exact and case-sensitive. This overload compares against a given PLU
    /// and name instead of the Bon's own.
    /// </summary>
    public bool IsEqual(Bon bon, int nPlu, string strName, bool bTaeglich) 
    {
      if(bTaeglich)
      {
        if(this.Year != bon.Year) return false;
        if(this.Month != bon.Month) return false;
        if(this.Day != bon.Day) return false;
      }
      if(this.PluNummer != nPlu) return false;
      if(this.Name != strName) return false;

      return true;
    }
    public bool IsEqual(Bon bon, bool bTaeglich) 
    {
      if(bTaeglich)
      {
        if(this.Year != bon.Year) return false;
        if(this.Month != bon.Month) return false;
        if(this.Day != bon.Day) return false;
      }
      if(this.PluNummer != bon.Plu) return false;
      if(this.Name != bon.Text) return false;

      return true;
    }

    /// <summary>
    /// Aligns units before adding. If the row is in thousandths and the Bon is not, the caller's
    /// Bon is changed: its flag is set and Stk 2 becomes 2000. If only the Bon is in thousandths,
    /// the row's three counters are multiplied by 1000 instead.
    /// </summary>
    public void Add(Bon bon) 
    { 
      if(this.STK3KOM && !bon.PL_STK3KOM)
      { bon.PL_STK3KOM = true;
        bon.Stk *= 1000;
      }
      else if(!this.STK3KOM && bon.PL_STK3KOM)
      { this.STK3KOM = true;
        Anfang *= 1000; Zugang *= 1000; Abgang *= 1000;
      }

      // The counter is chosen as in the Bon constructor; a stock Bon that is neither LagEin nor
      // LagUeb adds nothing.
      if(bon.bonArt != Bon.BonArt.Lager)
        Abgang += bon.Stk;
      else
      { if(bon.ZeileArt==Bon.Zeile.LagEin)  
          Zugang += bon.Stk;
        if(bon.ZeileArt==Bon.Zeile.LagUeb)  
          Anfang += bon.Stk;
      }
    }
  }

  /// <summary>
  /// Orders stock rows by date when bTaeglich is set, then by PLU or by name. With Sort.NAME, PLU
  /// breaks ties between equal names.
  /// </summary>
  public class LagerList_Sort:IComparer<LagerItem>
  { 
    public bool bAscending = true;
    public enum Sort { PLU, NAME };

    public bool bTaeglich;
    public Sort sort;
 
    public int Compare(LagerItem x, LagerItem y) 
    {
      // Swapping x and y reverses every rule below, including the null and filter rules, so with
      // bAscending false null and filter rows come last.
      LagerItem a = bAscending ? x : y;
      LagerItem b = bAscending ? y : x;

      if(a == null) return b == null ? 0 : -1;
      if(b == null) return 1;

      // Filter rows sort before all others; two filter rows are equal.
      if(a.typ==LagerItem.Typ.Filter) return b.typ==LagerItem.Typ.Filter ? 0 : -1;
      if(b.typ==LagerItem.Typ.Filter) return 1;

      if(bTaeglich)
      {
        // Subtraction is used as the result, e.g. years 2023 and 2024 give -1; only the sign
        // matters to the caller.
        if(a.Year != b.Year)
          return a.Year - b.Year;
        if(a.Month != b.Month)
          return a.Month - b.Month;
        if(a.Day != b.Day)
          return a.Day - b.Day;
      }

      // With Sort.PLU, rows whose PLUs are equal compare as equal even when their names differ.
      if(sort == Sort.PLU && a.PluNummer != b.PluNummer)
        return a.PluNummer - b.PluNummer;

      if(sort == Sort.NAME)
      {
      int nCompare = a.Name.CompareTo(b.Name);
      if(nCompare != 0) return nCompare;
      else if(a.PluNummer != b.PluNummer)
        return a.PluNummer - b.PluNummer;
      }
    
      return 0;
    }
  }

  /// <summary>
  /// One tax row per tax type, rate and cash kind. Net and gross inputs go into separate
  /// accumulators and are converted only when Netto, Brutto or Steuer is read.
  /// </summary>
  public class SteuerItem:IComparable,IEquatable<SteuerItem>
  {
    public int MWST;
    public MwstTyp Typ;
    private long m_Netto;
    private long m_Brutto;
    public BarTyp barTyp;

    /// <summary>
    /// Netto is the stored net part plus the stored gross part converted with the rate; Brutto does
    /// the same the other way round. Steuer adds the tax of each part and passes a flag for which
    /// side it starts from.
    /// </summary>
    public long Netto { get { return m_Netto + helper.toNetto(m_Brutto,MWST); } }
    public long Brutto { get { return helper.toBrutto(m_Netto,MWST) + m_Brutto; } }
    public long Steuer { get { return helper.MWST(m_Netto,MWST,true) + helper.MWST(m_Brutto,MWST,false); } }
    public bool bHeader;
    public bool bString;
    /// <summary>
    /// Any cash kind other than UNBAR and SONSTIGE, including BAR, is shown as "bar".
    /// </summary>
    public string strBarTyp { 
      get
      {
        switch(barTyp)
        {
          default:         return "bar";
          case BarTyp.UNBAR: return "unbar";
          case BarTyp.SONSTIGE: return "sonstige";
        }
      }
    }

    public SteuerItem() 
    { MWST = 0; Typ = MwstTyp.Normal;
      m_Netto = 0; m_Brutto = 0;
      barTyp = BarTyp.BAR;
    }

    /// <summary>
    /// The amount goes into the net or the gross accumulator, as _bNetto says; the other one stays
    /// 0.
    /// </summary>
    public SteuerItem(int _MWST,MwstTyp _Typ,long _Betrag,bool _bNetto) 
    { 
    barTyp = BarTyp.BAR;
    MWST = _MWST; Typ = _Typ; helper.MWST(_Betrag,MWST,_bNetto);
      if(_bNetto) m_Netto = _Betrag;
      else m_Brutto = _Betrag;
    }

    /// <summary>
    /// A text-only row: bString makes every str property return the given strings, and the numeric
    /// fields are left unset.
    /// </summary>
    public SteuerItem(string _strTyp, string _strMWST, string _strNetto, string _strSteuer, string _strBrutto)
    {
      bString = true;

      m_strTyp    = _strTyp;
      m_strMWST   = _strMWST;
      m_strNetto  = _strNetto;
      m_strSteuer = _strSteuer;
      m_strBrutto = _strBrutto;
    }

    string m_strTyp;
    string m_strMWST;
    string m_strNetto;
    string m_strSteuer;
    string m_strBrutto;

    public string strTyp   { get { return bString ? m_strTyp : TypString; } }
    public string strMWST  { get { return bString ? m_strMWST  : helper.Ziff2Komm(MWST,',') + '%'; } }
    public string strNetto { get { return bString ? m_strNetto : helper.Ziff2Komm(Netto,',') + '€'; } }
    public string strSteuer{ get { return bString ? m_strSteuer : helper.Ziff2Komm(Steuer,',') + '€'; } }
    public string strBrutto{ get { return bString ? m_strBrutto : helper.Ziff2Komm(Brutto,',') + '€'; } }

    public SteuerItem(Bon b)
    {
      barTyp = BarTyp.BAR;
      // Bons of kind Kassa or Gutschein are booked as "sonstige"; all others start as cash.
      if (b.bonArt == Bon.BonArt.Kassa || b.bonArt == Bon.BonArt.Gutschein)
        barTyp = BarTyp.SONSTIGE;

      MWST = b.MWST; Typ = b.mwstTyp;
      
      // The Bon's own PL_NETTO flag picks both the amount that BetragPreis returns and the
      // accumulator it goes into.
      long zBetrag = b.BetragPreis(b.PL_NETTO);
      if(b.PL_NETTO) 
        m_Netto = zBetrag;
      else m_Brutto = zBetrag;
    }

    /// <summary>
    /// Only the two amounts are added; rate, type and cash kind stay those of this row, so callers
    /// merge only rows that Equals matches.
    /// </summary>
    public void Add(SteuerItem item) 
    {
      m_Netto += item.m_Netto;
      m_Brutto += item.m_Brutto;
    }

    public int TypValue { get { return (int)(this.Typ); } }
    /// <summary>
    /// Maps the type's numeric value to a letter, e.g. 0 gives "A" and 2 gives "C".
    /// </summary>
    public string TypString { get { return ((char)('A' + (int)Typ)).ToString(); } }

    #region IComparable Member

    /// <summary>
    /// Sorts by type ascending, then by rate descending; cash kind is not compared, so rows that
    /// Equals tells apart can still compare as 0. Passing anything but a SteuerItem throws
    /// InvalidCastException from the cast.
    /// </summary>
    public int CompareTo(object other)
    {
        if ((int)(this.Typ) < (int)(((SteuerItem)other).Typ)) return -1;
        if ((int)(this.Typ) > (int)(((SteuerItem)other).Typ)) return 1;
        if (this.MWST > ((SteuerItem)other).MWST) return -1;
        if (this.MWST < ((SteuerItem)other).MWST) return 1;
        return 0;
    }

    #endregion
    #region IEquatable<SteuerItem> Member

    /// <summary>
    /// The match rule that SteuerItemList.AddItem uses to merge rows: type, rate and cash kind must
    /// all agree.
    /// </summary>
    public bool Equals(SteuerItem other)
    {
        return this.Typ == other.Typ && this.MWST == other.MWST && this.barTyp == other.barTyp;
    }

    #endregion
  }

  public class SteuerItemList:List<SteuerItem>
  {
    /// <summary>
    /// Scans for the first row that Equals the new item and adds its amounts into it; otherwise the
    /// item itself is stored, so later merges change the caller's object.
    /// </summary>
    public void AddItem(SteuerItem steItem) 
    {
        SteuerItem item = this.Find(delegate(SteuerItem s) { return s.Equals(steItem); });
        if (item != null)
            item.Add(steItem);
        else
            this.Add(steItem);
    }

    /// <summary>
    /// Gathers every row's net or gross total into a BetragArr, keyed by tax type; rows of the same
    /// type but with a different rate or cash kind go to the same key.
    /// </summary>
    public BetragArr Sum(bool bNetto)
    {
        BetragArr result = new BetragArr();
        this.ForEach(delegate(SteuerItem s) { result.Add(s.Typ, bNetto ? s.Netto : s.Brutto); });
        return result;
    }
  }
                 
  /// <summary>
  /// Options for one closing run. nKellner always starts at 0 and is set by the caller: 0 means all
  /// operators, and a negative value is used as its absolute operator number.
  /// </summary>
  public class AbrParam
  {
    public int nKellner;
    public bool bGui;
    public bool bBackup;
    public bool bSchank;
    public bool bECR;
    public bool bAbrDru;
    
    public AbrParam(bool _Gui) 
    { nKellner = 0; bGui = _Gui;
      bBackup = false; 
      bSchank = false; 
      bECR = false;
      bAbrDru = false;
    }

    public AbrParam(StammSystem AbrFlgs,bool _Gui) 
    { nKellner = 0; bGui = _Gui;
      bBackup = AbrFlgs.Abr_Backup; 
      bSchank = AbrFlgs.Abr_Schank; 
      bECR = AbrFlgs.Abr_ECRAbre;
      bAbrDru = AbrFlgs.Abr_Druck;
    }
  }

  public class TagMonatAbre
  {
    public enum ABR{ Wechsel, Tag, Monat, TagDet, KelSpa, KelDet, TagSpa,TagLag,KelLag,ECR,Kel
    };

    /// <summary>
    /// Static state that the UI thread and the worker share, since one closing runs at a time: the
    /// parent window, the progress dialog, the completion event and the result flag.
    /// </summary>
    public static System.Windows.Forms.IWin32Window winParent = null;
    static private MyMessageBox dlgFortschritt = null;

    static System.Threading.AutoResetEvent ExpFertig = null;
    static bool bAbrResult = false;
    /// <summary>
    /// Marked volatile because the flag is read and written from the caller and the worker thread.
    /// </summary>
    static public volatile bool bIsAbrRunning = false;

    /// <summary>
    /// Passes export messages to the progress dialog while it is still open and signals ExpFertig
    /// once the export reports that it has finished.
    /// </summary>
    static void OnExportProgress(object sender, ExportEventArgs e)
    {
      if(dlgFortschritt?.IsDisposed == true) dlgFortschritt = null;
      dlgFortschritt?.AddText(e.strMeldung,e.bLog);
      if(e.bFertig)
        ExpFertig?.Set();
    }

    /// <summary>
    /// Returns false at once while another closing is running. Every early return below clears
    /// bIsAbrRunning again, so a failed check does not block the next call.
    /// </summary>
    public static bool Abrechnen(ABR abrMode,AbrParam param)
    {
      if(bIsAbrRunning ) return false;
      bIsAbrRunning = true;
      bAbrResult = false;

      if(param.bGui)
      {
        DateTime dt;
        // A jump in system time stops the run before any dialog is shown; only the log records the
        // two times.
        if(Globals.BonDaten.Zeitsprung(out dt))
        {
          Globals.KassaLog.Fatal(
          string.Format(
            "Abrechnen({0},{1}...)\nZeitsprung: SystemZeit Fehler \nAktuell = {2:yyyy-MM-dd HH:mm:ss}\nVergleich = {3:yyyy-MM-dd HH:mm:ss}",
              abrMode,param.nKellner,DateTime.Now,dt));
          bIsAbrRunning = false;
          return false;
        }

        // Uses the month file for now, with the configured end-of-day, or the last month file that
        // exists when that one is missing.
        string strLastMonthToProcess = Globals.BonDaten.MonatFileName(Globals.StammDaten.TagEnde,Globals.StammDaten.TagEnde24h,DateTime.Now); 
        if(!File.Exists(strLastMonthToProcess))
          strLastMonthToProcess = Globals.BonDaten.LastExistingMonth(false,strLastMonthToProcess);

        Bon bon = FileBon.LastBon(strLastMonthToProcess,FileBon.LastFilter.egal);
        // With no stored receipt at all, the last kind counts as MonUnbar, so Kel, Tag and Monat
        // all report that the closing has already been done.
        Bon.BonArt lastBonArt = bon==null ? Bon.BonArt.MonUnbar : bon.bonArt;

        if(abrMode==ABR.Kel || abrMode==ABR.Tag || abrMode==ABR.Monat)
        {
          // Transfer and start receipts mean nothing has been booked since, so there is nothing to
          // close.
          if(lastBonArt==Bon.BonArt.Uebertrag || lastBonArt==Bon.BonArt.Start)
          {
            MyMessageBox.Show(winParent,"Keine Abrechnungsdaten vorhanden",
                            System.Windows.Forms.MessageBoxButtons.OK);
            bIsAbrRunning = false;
            return false;
          }

          if(abrMode==ABR.Kel)
          {
            // Blocked when this operator was closed last or any day or month closing is newer.
            // When lastBonArt came from a null Bon it is MonUnbar, so bon.Bediener is never read.
            if( (lastBonArt==Bon.BonArt.Kel && bon.Bediener==param.nKellner)
             || lastBonArt==Bon.BonArt.Tag || lastBonArt==Bon.BonArt.Monat
             || lastBonArt==Bon.BonArt.TagUnbar || lastBonArt==Bon.BonArt.MonUnbar)
            {
              MyMessageBox.Show(winParent,"Die Bediener Abrechnung ist bereits erfolgt",
                              System.Windows.Forms.MessageBoxButtons.OK);
              bIsAbrRunning = false;
              return false;
            }
          }

          if(abrMode==ABR.Tag)
          {
            if( lastBonArt==Bon.BonArt.Tag
             || lastBonArt==Bon.BonArt.Monat
             || lastBonArt==Bon.BonArt.TagUnbar 
             || lastBonArt==Bon.BonArt.MonUnbar)
            {
              MyMessageBox.Show(winParent,"Die Tagesabrechung ist bereits erfolgt",
                              System.Windows.Forms.MessageBoxButtons.OK);
              bIsAbrRunning = false;
              return false;
            }
          }

          if(abrMode==ABR.Monat)
          {
            // A month closing is blocked only by a month closing, so it may follow a day closing.
            if(lastBonArt==Bon.BonArt.Monat || lastBonArt==Bon.BonArt.MonUnbar)
            {
              MyMessageBox.Show(winParent,"Die Monatsabrechung ist bereits erfolgt",
                              System.Windows.Forms.MessageBoxButtons.OK);
              bIsAbrRunning = false;
              return false;
            }
          }
        }

        string strMessage = null;
        // Only the modes listed get a confirmation text; any other mode shows an error and ends
        // the run.
        switch(abrMode)
        {
          default: MyMessageBox.Show(winParent,"ungültige Abrechnung Anforderung (Mode = "+Enum.GetName(typeof(ABR),abrMode)+")",
                                    System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore);
                    bIsAbrRunning = false;
                    return false;
          case ABR.Monat:   strMessage = "Monat - Abschluss\nAusführen?"; break;
          case ABR.Tag:     strMessage = "Tag - Abschluss\nAusführen?"; break;
          case ABR.Kel:     strMessage = string.Format("Bediener {0} - Abschluss\nAusführen?",param.nKellner); break;

          case ABR.TagSpa:  strMessage = "Tag - Abrechnung\nAusführen?"; break;
          case ABR.TagDet:  strMessage = "Tag Detail - Abrechnung\nAusführen?"; break;
          case ABR.TagLag:  strMessage = "Tag Lager - Abrechnung\nAusführen?"; break;

          case ABR.KelSpa:  strMessage = string.Format("Bediener {0} - Abrechnung\nAusführen?",param.nKellner); break;
          case ABR.KelDet:  strMessage = string.Format("Bediener {0} Detail - Abrechnung\nAusführen?",param.nKellner); break;
          case ABR.KelLag:  strMessage = string.Format("Bediener {0} Lager - Abrechnung\nAusführen?",param.nKellner); break;

         case ABR.ECR: strMessage = "ECR Abschuss\nAusführen?"; break;

        }

        // Anything but Yes cancels the run before the worker starts.
        if( MyMessageBox.Show(winParent,strMessage ?? "ungültige Abrechnung Anforderung (Mode = "+Enum.GetName(typeof(ABR),abrMode)+")",strMessage == null 
          ? System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore : System.Windows.Forms.MessageBoxButtons.YesNo) != System.Windows.Forms.DialogResult.Yes)
        {
          bIsAbrRunning = false;
          return false;
        }

        // The dialog is made before the worker starts because AbrThreadEinzel returns false at
        // once in GUI mode when no open dialog exists.
        dlgFortschritt = new MyMessageBox();
        dlgFortschritt.bNoTimeout = true;
        dlgFortschritt.butEvent.Reset();

        // aktMonth is passed as null, so the worker picks the month file again itself.
        System.Threading.Thread AbreThread = new System.Threading.Thread(()=>{ AbrThread(abrMode,null,param);});
        AbreThread.Start();

        // Blocks here while the worker runs and reports into the dialog. A closed dialog stops
        // the worker at its next step, and the result is read once it has ended.
        dlgFortschritt.MessageBox(winParent,null,System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore);
        AbreThread.Join();
      }
      else
      {
        // Without a GUI the closing runs on the calling thread, and the result comes from
        // bAbrResult, as in the GUI path.
        AbrThread(abrMode,null,param);
      }
      bIsAbrRunning = false;

      return bAbrResult;
    }
      
    /// <summary>
    /// A month closing runs a day closing first, then the month closing, but the second step only
    /// when there is no GUI or the dialog is still open. The result is that of the last step that
    /// ran.
    /// </summary>
    static bool AbrThread(ABR abrMode,string aktMonth,AbrParam param)
    {
      bool bOk = AbrThreadEinzel(abrMode==ABR.Monat ? ABR.Tag : abrMode,aktMonth,param);
      if(abrMode == ABR.Monat)
      {
         if(!param.bGui || dlgFortschritt?.IsDisposed == false)
           bOk = AbrThreadEinzel(abrMode,aktMonth,param);
      }
      return bOk;
    }

    /// <summary>
    /// In GUI mode, true when the dialog has been closed or any of its buttons has been pressed;
    /// without a GUI it always returns false.
    /// </summary>
    static bool DlgAbort(bool bGui)
    {
      if(!bGui)
        return false;

      if(dlgFortschritt?.IsDisposed == true) dlgFortschritt = null;
      if(dlgFortschritt == null)
        return true;

      if(dlgFortschritt.butEventResult == System.Windows.Forms.DialogResult.None)
        return false;

      return true;
    }

    /// <summary>
    /// Shows the reason with an OK button when the dialog is still open. It always returns false,
    /// so callers can end with "return Abort(...)" as a failed result.
    /// </summary>
    static bool Abort(bool bGui,string strText)
    {
      if(!bGui)
        return false;

      if(dlgFortschritt?.IsDisposed == true) 
        dlgFortschritt = null;

      if(dlgFortschritt == null)
        return false;

      dlgFortschritt.butEvent.Reset();
      dlgFortschritt.SetButton(System.Windows.Forms.MessageBoxButtons.OK);
      dlgFortschritt.AddText(strText,true);
      while(dlgFortschritt?.Visible == true)
      {
        if(dlgFortschritt?.butEvent.WaitOne(10) == false)
          break;
      }
      return false;
    }
 
    /// <summary>
    /// Runs one closing step. bAbrResult is cleared first and set to true only after every step has
    /// passed, so any early return or exception leaves it false.
    /// </summary>
    static bool AbrThreadEinzel(ABR abrMode,string aktMonth,AbrParam param)
    { 
      // The import/export folder is created before any step that may write to it.
      if(!Directory.Exists(Globals.StammDaten.ImportExportPfadLang))
        Directory.CreateDirectory(Globals.StammDaten.ImportExportPfadLang);
   
      List<string> MonatList = new List<string>();

      Globals.KassaLog.InfoFormat(@"AbrThreadEinzel: {0}, Bediener:{1}, GUI:{2}, AbrDru:{3}, Backup:{4}, Schank:{5}, {6}",
              Enum.GetName(typeof(ABR),abrMode),param.nKellner,
              param.bGui,param.bAbrDru,param.bBackup,param.bSchank,aktMonth);

      bAbrResult = false;

      try
      {
        if(dlgFortschritt?.IsDisposed == true)
          dlgFortschritt = null;

        if(param.bGui)
        {
          // In GUI mode a missing or closed dialog means the user has already left, so nothing is
          // done.
          if(dlgFortschritt?.IsDisposed ?? true)
            return false;

          if(abrMode == ABR.Tag)      dlgFortschritt?.AddText("Tag - Abschluss",true);
          if(abrMode == ABR.Monat)    dlgFortschritt?.AddText("Monat - Abschluss",true);
          if(abrMode == ABR.Kel)      dlgFortschritt?.AddText(string.Format("Bediener {0} - Abschluss",param.nKellner),true);
        }

        // Operator modes limit the run to one operator and skip the all-operator reports below.
        bool bOnlyOwnBediener =      abrMode == ABR.Kel 
                                  || abrMode == ABR.KelSpa 
                                  || abrMode == ABR.KelDet || abrMode == ABR.KelLag;
        DateTime dt;

        // The time check is repeated here because the non-GUI path of Abrechnen does not make it.
        if(Globals.BonDaten.Zeitsprung(out dt))
        {
          Globals.KassaLog.Fatal(
          string.Format(
            "AbrThreadEinzel({0},{1}...)\nZeitsprung: SystemZeit Fehler \nAktuell = {2:yyyy-MM-dd HH:mm:ss}\nVergleich = {3:yyyy-MM-dd HH:mm:ss}",
              abrMode,param.nKellner,DateTime.Now,dt));

          return Abort(param.bGui,"Zeitsprung");
        }

        // A month file passed in is used as given; otherwise the current one is used, or the last
        // existing one when the current file is missing.
        if(string.IsNullOrEmpty(aktMonth))
          aktMonth = Globals.BonDaten.MonatFileName(Globals.StammDaten.TagEnde,Globals.StammDaten.TagEnde24h,DateTime.Now); 

        if(!File.Exists(aktMonth))
          aktMonth = Globals.BonDaten.LastExistingMonth(false,aktMonth);

        if(string.IsNullOrEmpty(aktMonth))
          return Abort(param.bGui,"Keine lfd Daten vorh.");

        AbrFilter AMF = new AbrFilter();

        AMF.abrMode = abrMode;
        AMF.strMonate = new string[]{aktMonth};
        string strText;
        // A non-positive operator number is passed as 0, i.e. all operators; a null result means
        // there are no data or the closing exists already.
        if(FileBon.FindLastAbre(aktMonth,abrMode,param.nKellner <= 0 ? 0 : param.nKellner,out strText) == null)
        {
          Globals.KassaLog.InfoFormat(@"FindLastAbre: {0}, {1}, Bediener:{2} {3}",aktMonth,
                    Enum.GetName(typeof(ABR),abrMode),
                    param.nKellner,strText);

          return Abort(param.bGui,"Keine Daten oder Abrechnung bereits vorh.");
        }

        if(abrMode!= ABR.Monat)
        {
          
          AMF.bAbLetzterAbr = (Globals.StammDaten.KellDienstAbr || param.nKellner <= 0) ? true : false;
          AMF.bAbLetzterAbr = true;
          // Every mode except Monat counts from the last closing; a negative nKellner becomes 0,
          // so this filter covers all operators.
          AMF.nBediener = (param.nKellner <= 0) ? 0 : param.nKellner;
        }
        else if(bOnlyOwnBediener)
        {
          return Abort(param.bGui,"Keine Daten oder Abrechnung bereits vorh.");
        }
        else
          AMF.bAbLetzterAbr = false;

        // Month closings read the month settings and all other modes the day settings; an operator
        // closing then sets its own fixed options below.
        StammSystem SysSet = Globals.StammDaten.getStammSystem(abrMode==ABR.Monat 
          ? StammSystem.Key.Abr_Monat_Abschluss  
          : StammSystem.Key.Abr_Tag_Abschluss,false);

        if(abrMode == ABR.Kel)
        {
          SysSet.Abr_Backup = false; 
          SysSet.Abr_BonNum = false; 
          SysSet.Abr_Druck = true; 
          SysSet.Abr_ECRAbre = false;
          SysSet.Abr_KellAlle = false; 
          SysSet.Abr_KellSpa = false; 
          SysSet.Abr_NullBon = false; 
          SysSet.Abr_NurTagende = false; 
          SysSet.Abr_Schank = true; 
          SysSet.Abr_Sparten = true;
        }

        if(param.nKellner != 0)
        {
          int nKellner = param.nKellner < 0 ? -param.nKellner : param.nKellner;
          StammBediener kellner = Globals.StammDaten.getStammKellner(nKellner,false,true);
          if(kellner==null) new StammBediener(nKellner-1);
        }

        if(DlgAbort(param.bGui))
          return false;

        // The operator reports run when there is a GUI or when printing is on in the settings.
        if(param.bGui || SysSet.Abr_Druck)
        {
          if(SysSet.Abr_KellAlle && !bOnlyOwnBediener)
          {
            if(abrMode == ABR.Tag || abrMode == ABR.Monat)
            {
              Globals.KassaLog.InfoFormat("AbrThreadEinzel: Bediener Liste");
              dlgFortschritt?.AddText("Bediener Liste",false);
              bool bWrongFilter = false;
              // Operator 0 is named "Direkt Verkauf"; the other names come from the operator
              // master data.
              List<BedienerItem> BedienerList = FileBon.getBedienerList(AMF,ref bWrongFilter);
              for(int i=0;i < BedienerList.Count;i++)
              {
                if(BedienerList[i].nBediener == 0)
                  BedienerList[i].Name = "Direkt Verkauf";
                else
                  BedienerList[i].Name = Globals.StammDaten.getStammKellnerDisplay(BedienerList[i].nBediener);
              }
              int nCount = BedienerList.Count;
            }
          }
        }

        if(DlgAbort(param.bGui))
          return false;

        if(param.bGui || SysSet.Abr_Druck)
        {
          if(SysSet.Abr_KellSpa && !bOnlyOwnBediener)
          {
            if(abrMode == ABR.Tag || abrMode == ABR.Monat)
            {
              Globals.KassaLog.InfoFormat("AbrThreadEinzel: Bediener Einzeln");
              dlgFortschritt?.AddText("Bediener Einzeln",false);
              int i;
              // Checks operator slots 0 to 249 and runs a sales-category report for each one that
              // exists, is enabled and has an internal key.
              for(i=0;i < 250;i++)
              {
                StammBediener kel = Globals.StammDaten.getStammKellner(i,false,false);
                if(kel != null && kel.Exist && kel.Enable && kel.schlTyp==StammBediener.SchlTyp.UsedIntern)
                {
                  AMF.nBediener = kel.Value;
                  AMF.bGutscheinDetail = true;
                  Globals.BonDaten.SpartenAbr(AMF,false,false,null);
                }
              }
              // The operator filter is reset so that later use of AMF covers all operators again.
              AMF.nBediener = 0;
            }
          }
        }

        if(DlgAbort(param.bGui))
          return false;

        if(param.bGui)
        {
          // Timeouts are allowed again so that the final wait below can end.
          dlgFortschritt.bNoTimeout = false;

          dlgFortschritt?.butEvent.Reset();
          dlgFortschritt?.SetButton(System.Windows.Forms.MessageBoxButtons.OK);
          dlgFortschritt?.AddText("Abrechnung Fertig",true);

          // Each wait lasts up to 40 seconds for a button press; if none comes, the dialog is
          // closed and the loop ends.
          while((dlgFortschritt?.Visible ?? false) == true)
          {
            if(dlgFortschritt?.butEvent.WaitOne(40000) == false)
            {
              dlgFortschritt?.Close();
              break;
            }
          }
        }
      }
      catch(Exception e_one)
      {
        // Errors are logged, and the closing counts as failed.
        Globals.KassaLog.ErrorFormat(@"AbrThreadEinzel: Exception: "+e_one.Message);
        return false;
      }
      bAbrResult = true;
      return true;
    }
  }

  /// <summary>
  /// One payment-type row: type, cash kind, display text and amount. Rows merge by type and text,
  /// with two wildcard cash kinds.
  /// </summary>
  public class ZahlArtItem:IComparable,IEquatable<ZahlArtItem>
  {
    public ZahlArt zahlArt;
    public ECRArt ecrArt;
    public BarTyp barTyp;
    public long Betrag;
    public bool bHeader;
    public string Text;
    public int BelegNr;
    public int ZwSumme;

    public ZahlArtItem() 
    { zahlArt = ZahlArt.BAR; 
      ecrArt = ECRArt.Kauf;
      barTyp = BarTyp.BAR; 
      Text = Enum.GetName(typeof(ZahlArt),zahlArt);
      Betrag = 0; 
      BelegNr = 0; 
      ZwSumme = 0; 
    }

    public ZahlArtItem(Bon bon,bool bIgnoreGutscheinNummer) 
    {
      string strText = bon.Text;
      // Cuts a voucher number off from the '<' on, together with the one character before it, e.g.
      // "Gutschein <12>" has '<' at 10 and becomes "Gutschein".
      if(!string.IsNullOrEmpty(strText) && bIgnoreGutscheinNummer)
      { int nPos = strText.IndexOf('<'); 
        if(nPos >= 0) strText = strText.Substring(0,Math.Max(nPos-1,0)); }

      zahlArt = bon.zahlArt; 
      // The Bon text is used only for payment-type and end-of-receipt lines; for other lines, or
      // an empty text, the enum name is used.
      Text = !string.IsNullOrEmpty(strText)  
          && (bon.ZeileArt == Bon.Zeile.ZahlArt || bon.ZeileArt == Bon.Zeile.BonEnde) ? strText : Enum.GetName(typeof(ZahlArt),zahlArt);

      Betrag = bon.Betrag(false);
      BelegNr = bon.BelegNummer; 
      barTyp = bon.barTyp;
    }

    public ZahlArtItem(ZahlArt _zahlArt, BarTyp _barTyp,long _Betrag,string _Text) 
    { 
      zahlArt = _zahlArt; 
      barTyp = _barTyp;
      if(!string.IsNullOrEmpty(_Text))
        Text = _Text; 
      else
        Text = Enum.GetName(typeof(ZahlArt),zahlArt);
      Betrag = _Betrag;
      BelegNr = 0; 
    }

    /// <summary>
    /// Adds only the amount; type, text and cash kind stay those of this row.
    /// </summary>
    public void Add(ZahlArtItem item)
    {
       Betrag += item.Betrag;
    }

    #region IComparable Member
    public int CompareTo(object other)
    {
        // Orders by the numeric value of the payment type alone, so rows of the same type compare
        // as equal whatever their text.
        return (int)(this.zahlArt) - (int)(((ZahlArtItem)other).zahlArt);
    }
    #endregion

    #region IEquatable<ZahlArtItem> Member

    public bool Equals(ZahlArtItem other)
    {
        // Not symmetric: a row with cash kind unbekannt matches any cash kind in the other row,
        // and the other row's alle matches any cash kind in this one, but not the other way round.
        return this.zahlArt == other.zahlArt && this.Text == other.Text 
          && (this.barTyp == other.barTyp || this.barTyp == BarTyp.unbekannt || other.barTyp==BarTyp.alle);
    }

    /// <summary>
    /// Same rule as Equals, but bIgnoreBarTyp lets a caller merge rows whatever their cash kind.
    /// </summary>
    public bool EQ(ZahlArtItem other,bool bIgnoreBarTyp)
    {
        return this.zahlArt == other.zahlArt && this.Text == other.Text 
          && (bIgnoreBarTyp || this.barTyp == other.barTyp || this.barTyp == BarTyp.unbekannt || other.barTyp==BarTyp.alle);
    }
    #endregion
  }

  public class ZahlArtItemList:List<ZahlArtItem>
  {
    /// <summary>
    /// Adds into the first row that matches by EQ, or appends the item itself; with bIgnoreBarTyp,
    /// rows that differ only in cash kind are merged.
    /// </summary>
    public void AddItem(ZahlArtItem zaItem,bool bIgnoreBarTyp=false) 
    {
        ZahlArtItem item = this.Find(delegate(ZahlArtItem s) { return s.EQ(zaItem,bIgnoreBarTyp); });
        if (item != null)
            item.Add(zaItem);
        else
            this.Add(zaItem);
    }

    /// <summary>
    /// Orders by the payment type's numeric value; List.Sort is not stable, so rows of the same
    /// type may change their order.
    /// </summary>
    public void SortTyp()
    {
      this.Sort(delegate(ZahlArtItem x, ZahlArtItem y) { return (int)x.zahlArt - ((int)y.zahlArt); } );
    }
  }
}
