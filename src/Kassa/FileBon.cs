/*
 * Reads and writes the register's journal files, one per month, each holding a fixed-size header
 * followed by fixed-length binary records, or semicolon-separated text lines in text files, and
 * builds reports, area lists and receipt numbers from them. Writing goes through the instance
 * AddListe, which picks or creates the month file (MakeNewMonth runs pending day and month closes
 * first). It then hands over to the static AddListe, which numbers the lines from the last
 * numbered record, chains turnover and signature, and appends. Reading goes through readBonFile,
 * which pre-filters each raw record by its kind before parsing and then applies the AbrFilter; the
 * report builders group its output per department, article, stock article or waiter. The instance
 * field FileName is shared state: CheckIfMonatExists, AddListe and MakeNewMonth set it, and the
 * area and list methods read whatever file it names, with BereichAbschliessen using the
 * Globals.OffeneBons instance for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Net;

namespace Kassa
{
    public class FileBon
    {
        private static string[] strRech = new string[] { "Referenz", "Rechnung", "Recnung", "Rechnug", "Rchnung", "Rechning" };

        /// <summary>
        /// Column header of text journals and of exported CSV files. readBonFile locates the BonArt
        /// and BelegArt columns in it by name and counts its fields to reject short lines, and
        /// ExportEinzelBon writes it as the first line of every export.
        /// </summary>
        internal const string sBonKopf = "KassenID;BelegNummer;ReNummer;BelegDatum;BonDatum;AbrJahr;AbrMonat;AbrTag;BetragNormal;BetragErm1;BetragErm2;BetragNull;BetragBesonders;Umsatz;Preis;PreisEbene;MWST;MWSTTyp;BEDG;ALST;PRST;BonArt;BelegArt;ZahlArt;Flags;VK-Stelle;Dienst;Bediener;BedienerBon;NummerArt;Nummer;Res1;Sparte;Stk;Plu;Barcode;BonText;Rabatt;VollPreis;Einheit;MD5;CertSerial;Base64SignaturPrev;Base64Signatur;BelegKreis;MobileNr";
        /// <summary>
        /// Name of the master-data list that holds the StammSignatur entries; it is also the key
        /// passed to StammDaten.Save after an outage start or end has been recorded on an entry.
        /// </summary>
        private const string stStammSig = "Signatur";
        /// <summary>
        /// Provider name compared with StammSignatur.strAnbieter. An entry with this provider makes
        /// TestSig succeed without a reader, and makes Signiere fill in a random signature instead
        /// of using the card reader.
        /// </summary>
        private const string anbAT8 = "AT8";

        /// <summary>
        /// How AddListe treats a list: Beleg and BelegAuto number, chain and, in RKSV_Mode, sign
        /// the lines; Start opens the chain with number 1; NoSumm appends the lines unchanged and
        /// only exports them. BelegAuto also skips the clock check and, when the current month file
        /// is missing, writes into the newest existing month file.
        /// </summary>
        public enum BonArt { Beleg, NoSumm, Start, BelegAuto };
        /// <summary>
        /// Marker at the start of every binary journal. IsBinary compares the first
        /// BinHeadVersion.Length bytes of a file with it to tell binary files from text files.
        /// </summary>
        public const string BinHeadVersion = "Die-Kassa V 1.xx";
        /// <summary>
        /// Number of bytes before the first record. Records follow back to back, so record n starts
        /// at BinHeaderSize + n * Bon.SatzLaenge, and a whole binary file is BinHeaderSize plus a
        /// multiple of Bon.SatzLaenge long.
        /// </summary>
        public const int BinHeaderSize = 160;
        /// <summary>
        /// Answers of AskBereich about an area of kind Tisch, Kunde, Zimmer or Auftrag. IsTiAnt_OK
        /// accepts TIA_OK, TIA_LEER, TIA_NEU and TIA_TINUM as usable, and getTiantMessage turns
        /// each answer into display text.
        /// </summary>
        public enum TischAntwort { TIA_OK, TIA_TIDIS, TIA_EXDIS, TIA_NOTISCH, TIA_LEER, TIA_BESETZT, TIA_NOMEM, TIA_NEU, TIA_ZUKLEIN, TIA_ZUGROSS, TIA_ERROR, TIA_TIMEOUT,
            TIA_TINUM, TIA_TIGESP, TIA_NERLAUB, TIA_BLOCK};

        /// <summary>
        /// When set, the instance AddListe hands every list other than NoSumm to this thread,
        /// unless bForce is set, whenever the configured workstation is not this machine; nothing
        /// is then written locally.
        /// </summary>
        public static FileBonThread BonThread = null;
        /// <summary>
        /// Receiver of every Log message; while it is null, Log drops the messages.
        /// </summary>
        public static LogFormat logDelegate;

        public int FileTagEnde = 0;
        /// <summary>
        /// Name suffix shared by all month files, set to Mandant_KassenID.lfd by a Start list.
        /// MonatFileName prefixes it with year and month, and Zeitsprung and LastExistingMonth
        /// search the directory for "*_" plus this suffix.
        /// </summary>
        public string FileNameEnd;
        /// <summary>
        /// Directory of the journal files; MonatFileName combines every file name with it.
        /// </summary>
        public string FilePfadLFD;
        /// <summary>
        /// Full path of the file the instance currently works on. CheckIfMonatExists and the
        /// instance AddListe set it, MakeNewMonth saves and restores it around the closes it runs,
        /// and the area and list methods open whatever it holds.
        /// </summary>
        private string FileName;
        /// <summary>
        /// While true, the instance AddListe resolves FileName from the clock and creates the month
        /// file when it is missing; the constructor sets it to true.
        /// </summary>
        private bool bCheckMonth = true;

        // Dateiname erzeugen
        public bool FileName_Monat = false;

        #region Alles was sonst noch gebraucht werden könnte
        /// <summary>
        /// Selects which record LastBon returns when walking back from the end of a binary file.
        /// egal takes the last summary, day-close, AbrSum or Gutschein record; AbrTag the last day
        /// or month close or carry-over; AbrMon the last month close or carry-over; AbrKel also the
        /// given waiter's Kel close; BelegNr the last such record that has a receipt number.
        /// </summary>
        public enum LastFilter { egal, AbrTag, AbrMon, AbrKel, BelegNr };

        /// <summary>
        /// Operation for getByBereichNum. List only reads; Block and Unblock set or clear the block
        /// flag on the area's records; Remove deletes them from the file; Replace deletes them and
        /// appends the given lines.
        /// </summary>
        public enum BereichStatus { List, Block, Unblock, Replace, Remove, Leer, Blocked};

        /// <summary>
        /// Groups raw journal lines into receipts, lets the Beleg accumulator decide on each
        /// receipt, and returns the kept lines with the payment split removed from receipt ends.
        /// beleg is created when null and is carried across calls, so callers that loop over
        /// several month files pass the same instance and collect totals for all of them.
        /// </summary>
        public static List<Bon> EndbelegZahlart(List<Bon> tmpList, AbrFilter filter, ref Beleg beleg )
        {
            if (beleg == null)
            {
                beleg = new Beleg(-1, false);
            }
            List<Bon> retList = new List<Bon>();
            // Numbered lines get BelegKreis and ReNummer reset to 0 in the caller's list itself,
            // so a numbered receipt is keyed by its number alone. Only unnumbered lines
            // (BelegNummer 0) are still told apart by circle and invoice number. Example: lines
            // with number 57 and ReNummer 3 and 0 end up in one group.
            tmpList.ForEach(b => { if (b.BelegNummer != 0) { b.BelegKreis = 0; b.ReNummer = 0; } });
            // THAUS_RC is part of the key, so Haus lines form a group of their own even when they
            // share number, circle and invoice number with normal lines.
            var BelegGroup = tmpList.GroupBy(b => new {
                rechn = b.BelegNummer,
                kreis = b.BelegKreis,
                nr = b.ReNummer,
                haus = b.THAUS_RC });
            foreach (var belegZeilen in BelegGroup)
            {
                List<Bon> lstBon = belegZeilen.ToList();
                bool bTestText = true;
                // With a text filter a receipt is kept only if at least one of its non-junk lines
                // matches; without a filter every receipt passes this test.
                if (filter.strWildcard.Length > 0)
                {
                    bTestText = false;
                    foreach ( Bon b in belegZeilen )
                    {
                        if ( !b.Junk && filter.IsTextFilter(b))
                        {
                            bTestText = true;
                            break;
                        }
                    }
                }
                // beleg.Add is evaluated first, so it sees every group, including groups the text
                // filter rejects; only lines of groups accepted by both tests are returned.
                if ( beleg.Add( lstBon, filter.zahlArt, false ) && bTestText )
                {
                    foreach (Bon zeile in belegZeilen)
                    {
                        if ( !zeile.Junk )
                        {
                            // Junk lines are dropped entirely; item and other lines are passed on
                            // unchanged.
                            if ( zeile.ZeileArt != Bon.Zeile.BonEnde && zeile.ZeileArt != Bon.Zeile.BonKurz && zeile.ZeileArt != Bon.Zeile.BonEinzel )
                            {
                                retList.Add(zeile);
                            }
                            // End lines are still returned, but with their payment split cleared;
                            // the clearing changes the Bon objects in the caller's list as well.
                            if ( zeile.ZeileArt == Bon.Zeile.BonEnde || zeile.ZeileArt == Bon.Zeile.BonKurz || zeile.ZeileArt == Bon.Zeile.BonEinzel )
                            {
                                // kill Zahlart
                                zeile.arrZahlArt.Clear();
                                retList.Add(zeile);
                            }
                        }
                    }
                }
            }
            return retList;
        }

        /// <summary>
        /// Formats nothing itself; passes format and arguments on to logDelegate when one is set.
        /// </summary>
        private static void Log( string strFormat, params object[] args )
        {
            logDelegate?.Invoke( strFormat, args );
        }

        /// <summary>
        /// Builds the department report. It starts with text lines for the active filter, one line
        /// per enabled department, BAR and UNBAR tax-rate lines, and summary lines with the
        /// reserved numbers 251 to 256. It then adds the department and tax totals from all month
        /// files in filter.strMonate (or from parBonList), the payment types and the receipt
        /// counts. beleg is returned with its counts and payment totals; bWrongFilter is set when
        /// readBonFile returns true for any file.
        /// </summary>
        public static List<Bon> getSparteList( AbrFilter filter, ref bool bWrongFilter, out Beleg beleg, List<Bon> parBonList = null )
        {
            // Net or gross amounts are chosen once for the whole report from the master data flag;
            // the same flag goes into Beleg, PL_NETTO and every Betrag call.
            bool bNetto = Globals.StammDaten.sysNetto;
            beleg = new Beleg(-1, bNetto);

            List<Bon> retList = new List<Bon>();

            // Without a month list an empty list comes back; beleg has already been created at
            // that point.
            if ( filter.strMonate == null )
            {
                Log("getSparteList (null,{0}) - ungültiger Monat", filter.bTaeglich);
                return retList;
            }
            string strFilter = "";
            // One text line per filter criterion whose description is non-empty, so the report
            // shows what was filtered.
            foreach (AbrFilter.FilterText e in Enum.GetValues(typeof(AbrFilter.FilterText)))
            {
                strFilter = filter.getFilterText(e);
                if (strFilter.Length > 0 )
                {
                    retList.Add(new Bon(strFilter));
                }
            }
            Globals.StammDaten?.WithAll<StammSparte>( "Sparte", (spa) => {
                if ( spa.Exist && spa.Enable)
                {
                    Bon bonSpa = new Bon(spa.Index, spa.Display);
                    // Departments with a cash type other than the default become SpaKassa lines
                    // with KEIN_RKSV_RC set.
                    if ( spa.SP_BARTYP != default(StammSparte.BarTyp) )
                    {
                        bonSpa.ZeileArt = Bon.Zeile.SpaKassa;
                        bonSpa.KEIN_RKSV_RC = true;
                    }
                    bonSpa.MWST = spa.nMWST;
                    bonSpa.mwstTyp = spa.mwstTyp;
                    bonSpa.bonArt = Bon.BonArt.Bar;
                    retList.Add(bonSpa);
                    // A tax line pair is created only once per combination of mwstTyp and rate.
                    // The BAR line comes first, and the UNBAR line is a copy of it. Example: two
                    // departments at the same normal rate add one pair, and a third department at
                    // a reduced rate adds a second pair.
                    if ( retList.Find( b => b.ZeileArt == Bon.Zeile.SpaSteuer && b.mwstTyp == spa.mwstTyp && b.MWST == spa.nMWST ) == null )
                    {
                        Bon bonSpaMwst = new Bon(Bon.BonArt.Tag, Bon.Zeile.SpaSteuer,
                            string.Format("{0}: {1}", spa.mwstTyp, helper.Ziff2Komm(spa.nMWST, ',')), 0)
                        {
                            MWST = spa.nMWST,
                            mwstTyp = spa.mwstTyp,
                            barTyp = BarTyp.BAR
                        };
                        retList.Add( bonSpaMwst );
                        Bon bonSpaMwstU = new Bon(bonSpaMwst) { barTyp = BarTyp.UNBAR };
                        retList.Add(bonSpaMwstU);
                    }
                }
            } );
            // Summary lines are keyed by Sparte number: 251 "Verkauf" (or net sales), 254
            // "Storno", 255 "Haus", 256 "Training", 252 "Summe Sonstige" and 253 "Summe gesamt".
            // Which of them a journal line adds to is decided by IsEqualSparte in the loop below.
            retList.Add(new Bon(251, Globals.StammDaten.sysNetto ? "Summe Verkauf Netto" : "Verkauf"));
            retList.Add(new Bon(254, "Storno" ) );
            retList.Add(new Bon(255, "Haus" ) );
            retList.Add(new Bon(256, "Training" ) );
            retList.Add(new Bon(252, "Summe Sonstige"));
            retList.Add(new Bon(253, "Summe gesamt"));

            List<Bon> readArr = new List<Bon>();
            bWrongFilter = false;
            // Each month file is read from its start (FilePos 0) with abrTyp SPARTE. When
            // parBonList is given, no file is read and that list is used for every entry of
            // strMonate.
            foreach (string Monat in filter.strMonate)
            {
                readArr.Clear();
                if ( parBonList == null)
                {
                    filter.abrTyp = AbrTyp.SPARTE;
                    filter.FilePos = 0;
                    if (readBonFile(Monat, ref readArr, filter ))
                        bWrongFilter = true;

                    // Files with one particular month prefix get a correction: cash item lines
                    // with no text, no PLU or department flag and zero quantity are treated as
                    // receipt ends before grouping.
                    if (Path.GetFileName(Monat).StartsWith("2022_07"))
                        readArr.ForEach(b => { if (b.bonArt == Bon.BonArt.Bar && b.ZeileArt == Bon.Zeile.BonZeile && string.IsNullOrEmpty(b.Text) && !b.TPLU_RC && !b.TSPA_RC && b.Stk == 0) b.ZeileArt = Bon.Zeile.BonEnde; });
                }
                else
                {
                    // A fully set first day (year, month and day all non-zero) restricts
                    // parBonList to that day; otherwise the whole list is used.
                    if (filter.Tage.Count > 0 && filter.Tage[0].Year != 0 && filter.Tage[0].Month != 0 && filter.Tage[0].Day != 0 )
                        readArr = parBonList.FindAll( b => b.Year == filter.Tage[0].Year && b.Month == filter.Tage[0].Month && b.Day == filter.Tage[0].Day );
                    else
                        readArr = parBonList;

                }
                // From here on the lines are grouped by receipt and the payment splits of receipt
                // ends are cleared; beleg gathers counts and payments across all months.
                readArr = EndbelegZahlart( readArr, filter, ref beleg);
                for (int readIndex = 0; readIndex < readArr.Count; readIndex++)
                {
                    Bon bon = readArr[readIndex];
                    if ( bon.Bar || bon.ReLs )
                    {
                        // Change-given lines and junk lines never count. Training and Haus lines
                        // stay out of the department totals, but they still go through the
                        // summary-line step below.
                        if ( !bon.Junk && bon.ZeileArt != Bon.Zeile.Gegeben )
                        {
                            if (!bon.TRAIN_RC && !bon.THAUS_RC &&
                                ( bon.IsZeile || bon.ZeileArt == Bon.Zeile.BonEinzel || bon.ZeileArt == Bon.Zeile.Kassa || bon.ZeileArt == Bon.Zeile.Gutschein ) )
                            {
                                // An existing department line below 240 that IsEqualSparte matches
                                // collects the amount under its own tax type.
                                Bon bonSpa = retList.Find(b => 
                                    b.Sparte < 240 && b.IsZeile && b.IsEqualSparte(bon, filter.bTaeglich) );
                                if (bonSpa != null )
                                {
                                    bonSpa.betragArr.Add(bonSpa.mwstTyp, bon.Betrag(bNetto) );
                                }
                                else
                                {
                                    // A department without a matching line gets one on first use.
                                    // If the master data has no entry for it, a fresh StammSparte
                                    // built from the number supplies the display text, with
                                    // negative numbers taken as 0.
                                    StammSparte spa = Globals.StammDaten?.getStammSparte(bon.Sparte, false);
                                    if ( spa == null ) spa = new StammSparte(bon.Sparte < 0 ? 0 : bon.Sparte);
                                    bonSpa = new Bon(Bon.BonArt.Bar, bon.ZeileArt, spa.Display, 0)
                                    {
                                        Sparte = bon.Sparte, MWST = bon.MWST,
                                        mwstTyp = bon.mwstTyp, TPLU_RC = bon.TPLU_RC, TSPA_RC = bon.TSPA_RC,
                                        KEIN_RKSV_RC = bon.KEIN_RKSV_RC,
                                        PL_NETTO = bNetto
                                    };
                                    // Gutschein and Kassa lines become SpaKassa lines with
                                    // KEIN_RKSV_RC set; every other line becomes a SpaZeile.
                                    if (bon.ZeileArt == Bon.Zeile.Gutschein || bon.ZeileArt == Bon.Zeile.Kassa)
                                    {
                                        bonSpa.ZeileArt = Bon.Zeile.SpaKassa;
                                        bonSpa.KEIN_RKSV_RC = true;
                                    }
                                    else bonSpa.ZeileArt = Bon.Zeile.SpaZeile;
                                    bonSpa.Add(bon);
                                    bonSpa.betragArr.Add(bonSpa.mwstTyp, bon.Betrag(bNetto));
                                    retList.Add(bonSpa);
                                }
                            }
                            // Every line except receipt ends, short ends and payment lines feeds
                            // the tax and summary totals. The step works on a copy, so flag
                            // changes do not reach readArr.
                            if ( bon.ZeileArt != Bon.Zeile.BonEnde && bon.ZeileArt != Bon.Zeile.BonKurz && 
                                bon.ZeileArt != Bon.Zeile.ZahlArt )
                            {
                                // create Kalkulation (klonen)
                                Bon reTmp = new Bon(bon);
                                // For ReLs lines, KEIN_RKSV_RC on the copy follows whether a
                                // SpaZeile with the same department, tax type and rate already
                                // exists in the report at this point.
                                if ( reTmp.ReLs )
                                {
                                    if ( retList.Find( b => b.ZeileArt == Bon.Zeile.SpaZeile && b.Sparte == reTmp.Sparte && 
                                        b.mwstTyp == reTmp.mwstTyp && b.MWST == reTmp.MWST ) != null )
                                    {
                                        reTmp.KEIN_RKSV_RC = false;
                                    }
                                    else
                                    {
                                        reTmp.KEIN_RKSV_RC = true;
                                    }
                                }

                                if (!reTmp.THAUS_RC && !reTmp.TRAIN_RC )
                                {
                                    // Tax lines are matched by cash type as well, so one rate can
                                    // have a BAR and an UNBAR line. A combination that was not
                                    // prepared at the start, for example a rate no enabled
                                    // department uses, is created here. Stk counts the lines
                                    // added.
                                    Bon bonMwst = retList.Find( r => r.ZeileArt == Bon.Zeile.SpaSteuer && r.barTyp == reTmp.barTyp &&
                                        r.MWST == reTmp.MWST && r.mwstTyp == reTmp.mwstTyp );
                                    if ( bonMwst == null )
                                    {
                                        bonMwst = new Bon(Bon.BonArt.Tag, Bon.Zeile.SpaSteuer,
                                            string.Format("{0}: {1}", reTmp.mwstTyp, helper.Ziff2Komm(reTmp.MWST, ',')), 0)
                                        {
                                            MWST = reTmp.MWST,
                                            mwstTyp = reTmp.mwstTyp,
                                            barTyp = reTmp.barTyp
                                        };
                                        retList.Add(bonMwst);
                                    }
                                    if ( bonMwst != null )
                                    {
                                        bonMwst.betragArr.Add(reTmp.mwstTyp, reTmp.Betrag(bNetto) );
                                        bonMwst.Stk++;
                                    }
                                }
                                // Every summary line (Sparte 240 or above, not a tax line) that
                                // IsEqualSparte matches adds the amount under MwstTyp.Normal, so
                                // one journal line can count toward several summaries. PL_NETTO is
                                // set on all report lines on each pass.
                                for ( int retIndex = 0; retIndex < retList.Count; retIndex++ )
                                {
                                    Bon retBon = retList[retIndex];
                                    retBon.PL_NETTO = bNetto;
                                    if (retBon.ZeileArt != Bon.Zeile.SpaSteuer && retBon.Sparte >= 240 && retBon.IsZeile && retBon.IsEqualSparte(reTmp, filter.bTaeglich))
                                        retBon.betragArr.Add( MwstTyp.Normal, reTmp.Betrag(bNetto));
                                }
                            }
                        }
                    }
                }
            }

            // Without any SpaKassa line, the "Summe Sonstige" and "Summe gesamt" lines (252 and
            // 253) are dropped; Remove ignores the null when one of them is already gone.
            if ( retList.Find( b => b.ZeileArt == Bon.Zeile.SpaKassa) == null )
            {
                retList.Remove(retList.Find(b => b.Sparte == 252));
                retList.Remove(retList.Find(b => b.Sparte == 253));
            }
            // One ZahlArt line is added per payment type collected by Beleg, with its amount in
            // Umsatz.
            beleg.ZahlArten.ForEach(z => retList.Add(new Bon() { ZeileArt = Bon.Zeile.ZahlArt, barTyp = z.barTyp,
                TPLU_RC = false, TSPA_RC = false, Sparte = 0, MWST = 0, Text = z.Text, zahlArt = z.zahlArt, Umsatz = z.Betrag }));

            // The report kind follows filter.abrMode: Monat, Kel, or Tag for every other mode.
            Bon.BonArt bonArt = filter.abrMode == TagMonatAbre.ABR.Monat ? Bon.BonArt.Monat : 
                filter.abrMode == TagMonatAbre.ABR.Kel ? Bon.BonArt.Kel : Bon.BonArt.Tag;

            // Receipt and storno counts come from beleg, so they cover all months read; the number
            // appears in angle brackets in the text.
            retList.Add(new Bon(bonArt, Bon.Zeile.Text, string.Format("Anzahl Belege: <{0}>", beleg.nBelege),0){Bediener = filter.nBediener});
            retList.Add(new Bon(bonArt, Bon.Zeile.Text, string.Format("Anzahl Storno: <{0}>", beleg.nStoBelege),0){Bediener = filter.nBediener});
            // The final order is decided by BonList_Sort on TYP, so the order in which lines were
            // added above does not matter for the output.
            BonList_Sort sortBon = new BonList_Sort( BonList_Sort.Sort.TYP ) { bTaeglich = filter.bTaeglich };
            retList.Sort(sortBon);
            return retList;
        }

        /// <summary>
        /// Builds the article detail list, or with abrTyp LAGER the list by stock article, from all
        /// month files. Each kept line is merged into the DetailItem that IsEqual matches, or
        /// starts a new one, and the result is sorted by department. The filter is changed as a
        /// side effect: abrTyp becomes DETAIL unless it is DETAIL or LAGER, bFiltPreis is set, and
        /// FilePos is reset for each file.
        /// </summary>
        public static List<DetailItem> getDetailList( AbrFilter filter, ref bool bWrongFilter )
        {
            List<DetailItem> retList = new List<DetailItem>();
            List<Bon> readArr = new List<Bon>();
            if ( filter.strMonate == null )
            {
                Log("getDetailList (null,{0}) - ungültiger Monat", filter.bTaeglich);
                return retList;
            }
            if ( filter.abrTyp != AbrTyp.DETAIL && filter.abrTyp != AbrTyp.LAGER )
            {
                filter.abrTyp = AbrTyp.DETAIL;
            }
            filter.bFiltPreis = true;
            bWrongFilter = false;
            Beleg beleg = new Beleg(-1, Globals.StammDaten.sysNetto);
            foreach ( string Monat in filter.strMonate )
            {
                readArr.Clear();
                filter.FilePos = 0;
                if (readBonFile(Monat, ref readArr, filter ))
                    bWrongFilter = true;
                readArr = EndbelegZahlart( readArr, filter, ref beleg );
                for ( int readIndex = 0; readIndex < readArr.Count; readIndex++ )
                {
                    Bon bon = readArr[readIndex];
                    if ( bon.Bar || bon.ReLs )
                    {
                        // Payment lines and receipt ends carry totals, not articles, so only
                        // item-type lines are counted.
                        if ( bon.ZeileArt != Bon.Zeile.ZahlArt && bon.ZeileArt != Bon.Zeile.BonEnde && bon.ZeileArt != Bon.Zeile.BonKurz )
                        {
                            // In LAGER mode only PLU lines of articles marked PL_LAGER count. An
                            // article with stock links is replaced by its linked stock articles;
                            // one without links falls through and is counted as itself.
                            if (filter.abrTyp == AbrTyp.LAGER)
                            {
                                if (!bon.TPLU_RC)
                                    continue;
                                if (!(Globals.StammDaten.getStammPLU(bon.Plu, false, true)?.PL_LAGER ?? false))
                                    continue;
                                List<StammLager> lagerList = Globals.StammDaten.getStammLagerPLUs(bon.Plu);
                                if ( lagerList.Count > 0 )
                                {
                                    // Quantities are handled in thousandths: a plain quantity is
                                    // multiplied by 1000, and a quantity already in thousandths
                                    // (PL_STK3KOM) is used as it is.
                                    int nBonStk = bon.PL_STK3KOM ? bon.Stk : bon.Stk * 1000;
                                    lagerList.ForEach( l => {
                                            if ( l.Enable )
                                            {
                                                StammPLU lagerPLU = Globals.StammDaten.getStammPLU( l.LagerPLU, false, true );
                                                DetailItem lDet = retList.Find( 
                                                    r => r.IsEqual( bon, l.LagerPLU, (lagerPLU?.Display ?? ""), filter.bTaeglich) );
                                                if (lDet == null)
                                                {
                                                    // The stock quantity is (nBonStk * Faktor + 500) /
                                                    // 1000 in thousandths, rounded to the nearest
                                                    // thousandth for positive values. Example: 2 pieces
                                                    // give nBonStk 2000; with Faktor 500 the stock line
                                                    // gets (2000*500+500)/1000 = 1000, that is 1.000
                                                    // units.
                                                    lDet = new DetailItem
                                                    {
                                                        typ = DetailItem.Typ.Zeile,
                                                        Year = bon.Year, Month = bon.Month, Day = bon.Day,
                                                        PluNummer = l.LagerPLU,
                                                        Stk = ( nBonStk * l.Faktor + 500 ) / 1000,
                                                        STK3KOM = true, SpaNummer = bon.Sparte,
                                                        Name = (lagerPLU?.Display ?? ""),
                                                        STORNO = bon.TSTOR_RC, HAUS = bon.THAUS_RC,
                                                        TRAINING = bon.TRAIN_RC, bLager = true
                                                    };
                                                    retList.Add(lDet);
                                                }
                                                else
                                                {
                                                    // An item created earlier from a plain quantity is
                                                    // converted to thousandths before the addition, so
                                                    // all values on one item share one scale.
                                                    if (!lDet.STK3KOM)
                                                    {
                                                        lDet.Stk *= 1000;
                                                        lDet.STK3KOM = true;
                                                    }
                                                    lDet.Stk += (nBonStk * l.Faktor + 500) / 1000;
                                                }
                                            }
                                        }
                                        );
                                    // Once its stock links have been booked, the sold line itself
                                    // is not counted again.
                                    continue;
                                }
                            }
                            // A new item in LAGER mode is switched to thousandths at once, so its
                            // scale matches the linked stock items built above.
                            DetailItem det = retList.Find(r => 
                                r.IsEqual(bon, filter.bTaeglich, filter.abrTyp == AbrTyp.LAGER) );
                            if ( det == null )
                            {
                                DetailItem detNeu = new DetailItem(bon);
                                detNeu.bLager = filter.abrTyp == AbrTyp.LAGER;
                                if (detNeu.bLager && !detNeu.STK3KOM)
                                {
                                    detNeu.Stk *= 1000;
                                    detNeu.STK3KOM = true;
                                }
                                retList.Add(detNeu);
                            }
                            else
                            {
                                det.Add(bon);
                            }
                        }
                    }
                }
            }
            DetailItem.DetailList_Sort sortBon = new DetailItem.DetailList_Sort() { bTaeglich = filter.bTaeglich, sort = DetailItem.DetailList_Sort.Sort.SPA };
                retList.Sort(sortBon);
            return retList;
        }

        public FileBon()
        {
            bCheckMonth = true;
        }

        /// <summary>
        /// Returns the full path of the journal for the given time. With FileName_Monat the name is
        /// year_month_FileNameEnd, and hours before nTagEnde still belong to the previous day when
        /// TagEnde24h is set or nTagEnde is at most 12. Example: nTagEnde 4 and 02:30 on the first
        /// of a month give the previous month's file; nTagEnde 14 without TagEnde24h leaves 10:00
        /// on that day alone.
        /// </summary>
        public string MonatFileName(int nTagEnde, bool TagEnde24h, DateTime ForceDate)
        {
            string strFileName;

            if ( FileName_Monat )
            {
                if (ForceDate.Hour < nTagEnde)
                {
                    if (TagEnde24h || nTagEnde <= 12 )
                        ForceDate = ForceDate.AddDays( -1 );
                }
                strFileName = ForceDate.Year.ToString("0000") + @"_" + ForceDate.Month.ToString("00") + @"_" + FileNameEnd;
            }
            else
            {
                strFileName = FileNameEnd;
            }
            // Without FileName_Monat the bare FileNameEnd is used; either way the name is placed
            // in FilePfadLFD.
            strFileName = Path.Combine( FilePfadLFD, strFileName );

            return strFileName;
        }

        /// <summary>
        /// Sets FileName to the month file for the current time as a side effect, which the area
        /// and list readers rely on, and reports whether that file exists.
        /// </summary>
        public bool CheckIfMonatExists(int nTagEnde, bool TagEnde24h)
        {
            FileName = MonatFileName(nTagEnde, TagEnde24h, DateTime.Now);
            return File.Exists(FileName);
        }

        /// <summary>
        /// Detects a clock that went backwards. It returns true when the current month file name
        /// sorts before the newest existing month file, or when that file's last summary record
        /// lies more than two hours in the future. last receives that record's time, or now when
        /// there is none; with no directory or no month files the answer is false.
        /// </summary>
        public bool Zeitsprung(out DateTime last)
        {
            last = DateTime.Now;
            if (!System.IO.Directory.Exists(FilePfadLFD)) return false;
            string strTyp = "*_" + FileNameEnd;
            string[] strFileNames = Directory.GetFiles(FilePfadLFD, strTyp, SearchOption.TopDirectoryOnly);
            if (strFileNames.Length == 0) return false;
            if (strFileNames.Length != 0)
            {
                // Letzte Monatsdatei ermitteln
                Array.Sort(strFileNames, StringComparer.InvariantCulture);
                string strLast = Path.GetFileName(strFileNames[strFileNames.Length - 1]);
                string strNow = Path.GetFileName(MonatFileName(Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h, DateTime.Now));
                Bon lastBon = LastBon(strFileNames[strFileNames.Length - 1]);
                if (lastBon != null) last = lastBon.BelegDatumUhrzeit;
                // Only the first seven characters (year, underscore, month) are compared, so
                // string order equals time order. Example: a current name with an earlier
                // year_month than the newest file yields true.
                if (String.Compare(strNow.Substring(0, 7), strLast.Substring(0, 7)) < 0)
                {
                    Globals.KassaLog.Fatal(String.Format("Zeitsprung():\nAktuell = {0} {1:yyyy-MM-dd HH:mm:ss}\nLast = {2} {3:yyyy-MM-dd HH:mm:ss}", strNow, DateTime.Now, strLast, last));
                    return true;
                }
                // The two-hour margin lets small clock corrections pass before the last record
                // counts as lying in the future.
                if (last.AddHours(-2) > DateTime.Now)
                {
                    Globals.KassaLog.Fatal(String.Format("Zeitsprung(): SystemZeit Fehler \nAktuell = {0:yyyy-MM-dd HH:mm:ss}\nLast = {1:yyyy-MM-dd HH:mm:ss}", DateTime.Now, last));
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the newest month file whose full path sorts strictly before _FileName (FileName
        /// when empty). It returns an empty string when there is none, when the directory is
        /// missing and bMkDir is false, or when creating the directory fails. Because a new month's
        /// file does not exist yet, this finds the previous month.
        /// </summary>
        public string LastExistingMonth( bool bMkDir = false, string _FileName = "" )
        {
            if ( string.IsNullOrEmpty( _FileName ))
            {
                _FileName = FileName;
            }
            string strTyp = "*_" + FileNameEnd;
            string[] strFileNames;

            try
            {
                if (!System.IO.Directory.Exists(FilePfadLFD))
                {
                    if (bMkDir) Directory.CreateDirectory(FilePfadLFD);
                    else return "";
                }
            }
            catch (Exception ex)
            {
                Globals.KassaLog.Error( "FileBon.cs LastExistingMonth: " + ex.Message + "\n" + FilePfadLFD );
                return "";
            }

            strFileNames = Directory.GetFiles(FilePfadLFD, strTyp, SearchOption.TopDirectoryOnly);
            if (strFileNames.Length != 0)
            {
                // Letzte Monatsdatei ermitteln
                Array.Sort(strFileNames, StringComparer.InvariantCulture);

                for (int i = strFileNames.Length - 1; i >= 0; i--)
                {
                    // The files are compared as full paths in one directory, so the year_month
                    // prefix decides the order.
                    if ( String.Compare( strFileNames[i], _FileName ) < 0 )
                        return strFileNames[i];
                }
            }
            return "";
        }

        /// <summary>
        /// Creates the journal for a new month at FileName. The previous month file first gets any
        /// pending day close and month close. The new file then starts with the header, a
        /// carry-over record (Uebertrag) that continues the receipt number, turnover and signature
        /// chain, and one LagUeb record per stock item with opening stock or receipts. Returns
        /// whether a carry-over was written; an existing file at FileName is truncated.
        /// </summary>
        private bool MakeNewMonth()
        {
            Bon BonUebertrag = new Bon( Bon.BonArt.Uebertrag, Bon.Zeile.BonZeile, "", 0);
            List<LagerItem> lagerArr = new List<LagerItem>();
            bool bFound = false;
            string saveFileName = FileName;
            // bMkDir creates the journal directory if needed; the empty name makes the search
            // relative to the new FileName.
            string lastMonthFile = LastExistingMonth( true, "" );
            if ( lastMonthFile.Length > 0 )
            {
                Bon lastBon = LastBon(lastMonthFile);
                // A last record that is none, Start, any close kind or ECR needs no day close;
                // anything else means sales after the last close. BereicheSchliessen and a day
                // close then run, and FileName is put back afterwards so the new file stays the
                // target.
                if (lastBon != null && lastBon.bonArt != Bon.BonArt.none && lastBon.bonArt != Bon.BonArt.Start && !lastBon.bonArtAbr && lastBon.bonArt != Bon.BonArt.ECR )
                {
                    StammSystem stammSystem = Globals.StammDaten.getStammSystem(StammSystem.Key.TagAbschluss, false);
                    Log("MakeNewMonth(): Letzten Tag Abrechnen LastMon = {1} LastBon.bonArt = {0} ", 
                        Enum.GetName(typeof(Bon.BonArt), lastBon.bonArt), Path.GetFileName(lastMonthFile) );
                    AbrStatic.BereicheSchliessen(false, "MakeNewMonth");
                    TagMonatAbre.Abrechnen(TagMonatAbre.ABR.Tag, new AbrParam(false) { 
                        bAbrDru = stammSystem.Abr_Druck, bECR = stammSystem.Abr_ECRAbre });
                    // The last record is read again, so the month check below sees the day close
                    // that was just written.
                    lastBon = LastBon(lastMonthFile);
                    FileName = saveFileName;
                }
                // Unless the last record is empty, Start or a Monat close, a month close with
                // backup runs on the previous file.
                if (lastBon != null && lastBon.bonArt != Bon.BonArt.none && lastBon.bonArt != Bon.BonArt.Start && lastBon.bonArt != Bon.BonArt.Monat )
                {
                    StammSystem stammSystem = Globals.StammDaten.getStammSystem(StammSystem.Key.MonAbschluss, false);
                    Log("MakeNewMonth(): Letzten Monat Abrechnen LastMon = {1} LastBon.bonArt = {0} ", 
                        Enum.GetName(typeof(Bon.BonArt), lastBon.bonArt), Path.GetFileName(lastMonthFile));
                    AbrStatic.BereicheSchliessen(true, "MakeNewMonth");
                    TagMonatAbre.Abrechnen(TagMonatAbre.ABR.Monat, new AbrParam(false) { 
                        bBackup = true, bAbrDru = stammSystem.Abr_Druck, bECR = stammSystem.Abr_ECRAbre });
                    lastBon = LastBon(lastMonthFile);
                    FileName = saveFileName;
                }
                // A close record has no receipt number; the last numbered summary record is used
                // instead, so the carry-over continues the numbering.
                if ( lastBon != null && lastBon.BelegNummer == 0 )
                {
                    Bon lastNumBon = LastBon(lastMonthFile, LastFilter.BelegNr);
                    if (lastNumBon != null)
                    {
                        lastBon = lastNumBon;
                    }
                }
                // The carry-over copies receipt number, timestamp, amounts, cumulative turnover,
                // certificate serial and both signatures, so the first receipt of the new month
                // chains to the last one of the old month.
                if ( lastBon != null && lastBon.bonArt != Bon.BonArt.none )
                {
                    BonUebertrag.ZeileArt = Bon.Zeile.BonEinzel;
                    BonUebertrag.KassenID = lastBon.KassenID;
                    BonUebertrag.BelegNummer = lastBon.BelegNummer;
                    BonUebertrag.BelegDatumUhrzeit = lastBon.BelegDatumUhrzeit;
                    BonUebertrag.betragArr.Copy(lastBon.betragArr);
                    BonUebertrag.Umsatz = lastBon.Umsatz;
                    BonUebertrag.CertSerial = lastBon.CertSerial;
                    BonUebertrag.Base64SignaturPrev = lastBon.Base64SignaturPrev;
                    BonUebertrag.Base64Signatur = lastBon.Base64Signatur;
                    bFound = true;
                }
                // Closing stock of the previous month, computed by getLagerList over that single
                // file.
                AbrFilter lagerFilter = new AbrFilter() { abrTyp = AbrTyp.LAGER };
                lagerFilter.strMonate = new string[] { lastMonthFile };
                bool bWrongFilter = false;
                // Lager holen
                lagerArr = getLagerList(lagerFilter, ref bWrongFilter);
            }

            // Only the directory is created here; if that fails the method returns false and no
            // new file is made.
            if (!System.IO.File.Exists(FileName))
            {
                string pfad = Path.GetDirectoryName(FileName);
                try
                {
                    if ( !Directory.Exists(pfad) ) Directory.CreateDirectory(pfad);
                }
                catch( Exception ex )
                {
                    Globals.KassaLog.Error( "FileBon.cs MakeNewMonth: " + ex.Message + "\n" + pfad );
                    return false;
                }
            }
            // The file is opened exclusively and truncated; the header is written first, so record
            // 0 starts at BinHeaderSize.
            Stream iStream = SafeReadWrite.Open(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

            WriteBinHeader(iStream);

            if (bFound)
            {
                // The carry-over is written right after the header as record 0.
                byte[] bb = BonUebertrag.toBinary(0);
                iStream.Write(bb, 0, bb.Length);
            }

            DateTime dat = DateTime.Now;
            // Only items with opening stock or receipts are carried over. Their closing stock
            // Endstand becomes the LagUeb quantity, and STK3KOM tells whether it is in
            // thousandths.
            lagerArr.FindAll(l => l.Anfang != 0 || l.Zugang != 0).ForEach( e =>
            {
                Bon BonLAGU = new Bon()
                {
                    bonArt = Bon.BonArt.Lager,
                    ZeileArt = Bon.Zeile.LagUeb,
                    Stk = (int)( e.Endstand ),
                    PL_STK3KOM = e.STK3KOM,
                    Plu = e.PluNummer,
                    Text = e.Name,
                    BonDatum = dat
                };
                BonLAGU.setDate(dat, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h);
                BonLAGU.BelegDatumUhrzeit = dat;

                byte[] bb = BonLAGU.toBinary( 0 );
                iStream.Write(bb, 0, bb.Length);
            });

            iStream.Close();
            return bFound;
        }

        /// <summary>
        /// Decides from the raw record kind (BonArt, Zeile and waiter) whether readBonFile should
        /// parse a record at all; false skips it. The checks run in order: a text filter or abrTyp
        /// ALLES accepts everything; otherwise carry-over and list records are dropped and close
        /// records pass when reading from the last close. Stock report types accept only their own
        /// records, and the later blocks narrow the other types to the line kinds they use.
        /// </summary>
        private static bool readBonFile_preFilter( AbrFilter filter, Bon.BonArt bonArt, Bon.Zeile zeileArt, int nBediener )
        {

            if (filter.strWildcard.Length > 0)
                return true;

            if (filter.abrTyp == AbrTyp.ALLES)
                return true;

            if ( bonArt == Bon.BonArt.Uebertrag )
                return false;

            if ( bonArt == Bon.BonArt.Liste )
                return false;

            // When reading from the last close, day closes without a waiter, month closes, the
            // filter waiter's Kel closes and any record of the filter waiter must get through,
            // because readBonFile restarts its list at each close.
            if (filter.bAbLetzterAbr &&
                (((bonArt == Bon.BonArt.Tag || bonArt == Bon.BonArt.TagUnbar) && nBediener == 0) ||
                    (bonArt == Bon.BonArt.Kel && (filter.nBediener == nBediener))
                    || (filter.nBediener != 0 && filter.nBediener == nBediener) || bonArt == Bon.BonArt.Monat || bonArt == Bon.BonArt.MonUnbar))
                return true;

            // LAGER_ZUG wants stock receipts (LagEin) and carried stock (LagUeb); LAGER_ANF wants
            // only carried stock.
            if ( filter.abrTyp == AbrTyp.LAGER_ZUG || filter.abrTyp == AbrTyp.LAGER_ANF )
            {
                if (bonArt != Bon.BonArt.Lager)
                    return false;
                if (filter.abrTyp == AbrTyp.LAGER_ZUG && (zeileArt == Bon.Zeile.LagEin || zeileArt == Bon.Zeile.LagUeb))
                    return true;
                if (filter.abrTyp == AbrTyp.LAGER_ANF && zeileArt == Bon.Zeile.LagUeb)
                    return true;
                return false;
            }
            // LAGER also needs sales lines (BonZeile, BonEinzel), because sold quantities are
            // booked as stock going out.
            if (filter.abrTyp == AbrTyp.LAGER)
            {
                if (zeileArt == Bon.Zeile.LagEin || zeileArt == Bon.Zeile.LagUeb)
                    return true;
                if (zeileArt == Bon.Zeile.BonZeile || zeileArt == Bon.Zeile.BonEinzel)
                    return true;
                return false;
            }
            // Stock records are kept out of waiter, area, area list, department and daily-sum
            // reports, and allowed for every other type.
            if (bonArt == Bon.BonArt.Lager )
            {
                if (filter.abrTyp == AbrTyp.BEDIENER || filter.abrTyp == AbrTyp.BEREICHE ||
                    filter.abrTyp == AbrTyp.BEREICHLIST || filter.abrTyp == AbrTyp.SPARTE ||
                    filter.abrTyp == AbrTyp.SUMME_TAEGLICH )
                    return false;
                return true;
            }

            // Waiter reports skip every close and carry-over record and the stock movement lines.
            if ( filter.abrTyp == AbrTyp.BEDIENER )
            {
                switch( bonArt )
                {
                    case Bon.BonArt.Uebertrag:
                    case Bon.BonArt.Kel:
                    case Bon.BonArt.Tag:
                    case Bon.BonArt.TagUnbar:
                    case Bon.BonArt.Monat:
                    case Bon.BonArt.MonUnbar:
                        return false;
                    default:
                        if (zeileArt == Bon.Zeile.LagEin || zeileArt == Bon.Zeile.LagUeb)
                            return false;
                        break;
                }
            }

            // For these report types only item, summary, Info, Kunde, payment and ECR_TxId lines
            // pass; TextMono passes only for ECR records.
            if (( filter.abrTyp == AbrTyp.BEDIENER || filter.abrTyp == AbrTyp.BONLIST || filter.abrTyp == AbrTyp.BEREICHLIST ||
                filter.abrTyp == AbrTyp.DETAIL || filter.abrTyp == AbrTyp.LAGER || filter.abrTyp == AbrTyp.LAGER_ANF ||
                filter.abrTyp == AbrTyp.LAGER_ZUG || filter.abrTyp == AbrTyp.SPARTE) &&
                zeileArt != Bon.Zeile.Info && zeileArt != Bon.Zeile.Kunde && zeileArt != Bon.Zeile.BonEinzel &&
                zeileArt != Bon.Zeile.BonEnde && zeileArt != Bon.Zeile.BonKurz && zeileArt != Bon.Zeile.BonZeile && zeileArt != Bon.Zeile.Gutschein &&
                zeileArt != Bon.Zeile.Kassa && zeileArt != Bon.Zeile.SpaZeile && zeileArt != Bon.Zeile.SpaKassa && 
                zeileArt != Bon.Zeile.SpaSum && zeileArt != Bon.Zeile.AbrSum && zeileArt != Bon.Zeile.ZahlArt &&
                zeileArt != Bon.Zeile.ECR_TxId && (zeileArt != Bon.Zeile.TextMono || bonArt != Bon.BonArt.ECR )
                )
                return false;
            // Daily sums need only item and summary lines.
            if ( filter.abrTyp == AbrTyp.SUMME_TAEGLICH &&
                zeileArt != Bon.Zeile.BonEinzel && zeileArt != Bon.Zeile.BonEnde && zeileArt != Bon.Zeile.BonKurz &&
                zeileArt != Bon.Zeile.BonZeile && zeileArt != Bon.Zeile.Gutschein && zeileArt != Bon.Zeile.Kassa && zeileArt != Bon.Zeile.SpaZeile &&
                zeileArt != Bon.Zeile.SpaKassa && zeileArt != Bon.Zeile.SpaSum
                )
                return false;
            // The area list needs item lines plus the Head, Info, ZwSumme, ZwText, Kunde, Termin
            // and Adresse lines that describe an open area.
            if ( filter.abrTyp == AbrTyp.BEREICHE &&
                zeileArt != Bon.Zeile.BonEinzel && zeileArt != Bon.Zeile.BonZeile && zeileArt != Bon.Zeile.Gutschein && zeileArt != Bon.Zeile.Kassa  &&
                zeileArt != Bon.Zeile.Head && zeileArt != Bon.Zeile.Info && zeileArt != Bon.Zeile.ZwSumme && zeileArt != Bon.Zeile.ZwText &&
                zeileArt != Bon.Zeile.Kunde && zeileArt != Bon.Zeile.Termin && zeileArt != Bon.Zeile.Adresse
                )
                return false;
            return true;
        }

        /// <summary>
        /// True when the version text from the file header is below 2.41.2 or cannot be read, that
        /// is when it is empty, has fewer than three dot-separated parts, or has a non-numeric
        /// part. Example: "2.40.9" is true because 40 &lt; 41, "2.41.1" is true, and "2.41.2" and
        /// "3.00.0" are false. The result is passed to fromBinary.
        /// </summary>
        public static bool isV241( string strVer )
        {
            if (string.IsNullOrEmpty(strVer))
                return true;
            string[] ver = strVer.Split('.');
            if (ver.Length < 3)
                return true;
            int hig;
            if (!int.TryParse(ver[0], out hig))
                return true;
            if (hig < 2)
                return true;
            int mid;
            if (!int.TryParse(ver[1], out mid))
                return true;
            if (hig == 2 && mid < 41)
                return true;
            int low;
            if (!int.TryParse(ver[2], out low))
                return true;
            if (hig == 2 && mid == 41 && low < 2)
                return true;
            return false;
        }

        /// <summary>
        /// Appends to bonList the records of one journal file that pass the filter, in binary or
        /// text format. Binary reading starts at filter.FilePos when that lies inside the file,
        /// else right after the header, and the end position is stored back in FilePos so a later
        /// call can continue; callers that want the whole file reset FilePos to 0. A missing file
        /// leaves bonList unchanged, and an exception during the read is logged and keeps what was
        /// collected so far.
        /// </summary>
        public static bool readBonFile(string strMonat, ref List<Bon> bonList, AbrFilter filter)
        {
            if (bonList == null)
                bonList = new List<Bon>();

            if (!System.IO.File.Exists(strMonat)) return false;

            Bon bon = new Bon();

            bool bError = false;
            // IsBinary also cuts a trailing partial record off the file, and it returns the
            // version text that sets the two layout flags below.
            bool bIsBinary = IsBinary(strMonat, out string strVer);
            bool bV236 = strVer.Equals("2.36.00");
            bool bV241 = isV241( strVer );


            // Positions of the kind columns in the text header, used to pre-filter text lines
            // before parsing them fully.
            int ZeileArtStelle = CSV.ElementPos(sBonKopf, "BelegArt");
            int BonArtStelle = CSV.ElementPos(sBonKopf, "BonArt");
            int CSVcount = CSV.ElementAnz(sBonKopf);

            if ( !bIsBinary )
            {
                if (ZeileArtStelle < 0 || BonArtStelle < 0)
                    return false;
            }

            bool bALLE = filter.abrTyp == AbrTyp.ALLES;

            // The file is opened read-only while others may still write, so records appended
            // during the read are picked up because the loop rechecks the length on each pass.
            Stream iStream = SafeReadWrite.Open( strMonat, FileMode.Open, FileAccess.Read, FileShare.Write);
            try
            {
                if (iStream != null)
                {
                    int[] CSVoffsets = null;
                    StreamReader reader = new StreamReader(iStream);
                    if ( bIsBinary )
                    {
                        if (filter.FilePos != 0 && filter.FilePos < reader.BaseStream.Length )
                            reader.BaseStream.Position = filter.FilePos;
                        else
                            reader.BaseStream.Position = BinHeaderSize;
                    }
                    while (bIsBinary ? reader.BaseStream.Position < reader.BaseStream.Length : !reader.EndOfStream)
                    {
                        // alle Datensätze einzeln prüfen
                        int countRead = 0;
                        Bon.BonArt bonArtLine;
                        Bon.Zeile zeileArtLine;

                        if (bIsBinary)
                        {
                            // A partial record at the end stops the read instead of being parsed.
                            if ( reader.BaseStream.Length - reader.BaseStream.Position < Bon.SatzLaenge )
                                break;

                            // Index of the record in the file, passed to zeileArtFromRaw and
                            // fromBinary together with the version flags.
                            countRead = (int)(reader.BaseStream.Position - BinHeaderSize) / Bon.SatzLaenge;

                            byte[] data = new byte[Bon.SatzLaenge];
                            reader.BaseStream.Read(data, 0, data.Length);

                            bonArtLine = Bon.bonArtFromRaw(data);
                            zeileArtLine = Bon.zeileArtFromRaw(data, countRead, 1, bV236);
                            int nBediener = Bon.bedienerFromRaw(data);
                            // Cheap checks on the raw bytes come first, so most records are
                            // skipped without being parsed.
                            if (!readBonFile_preFilter(filter, bonArtLine, zeileArtLine, nBediener ) )
                            {
                                continue;
                            }

                            // For a single receipt, records with another raw receipt number are
                            // skipped here; Beleg 0 means no restriction.
                            if ( filter.abrTyp == AbrTyp.EINZELBON )
                            {
                                if ( filter.Beleg != 0 && filter.Beleg != Bon.belegNummerFromRaw(data) )
                                {
                                    continue;
                                }
                            }

                            // Abschlüsse immer lesen
                            bool bAbschluss = filter.bAbLetzterAbr &&
                                (((bonArtLine == Bon.BonArt.Tag || bonArtLine == Bon.BonArt.TagUnbar) && nBediener == 0) ||
                                 bonArtLine == Bon.BonArt.Monat || bonArtLine == Bon.BonArt.MonUnbar);
                            // Close records needed to restart the list are exempt from the waiter
                            // and area-number checks. Other records of another waiter or another
                            // area number are dropped; a filter waiter of 0 and an empty
                            // BereichNumTxt mean no restriction.
                            if (!bAbschluss)
                            {
                                if (filter.nBediener != 0 && filter.nBediener != nBediener) // nur Entnahmen des Bedieners
                                    continue;
                                if ( !string.IsNullOrEmpty(filter.BereichNumTxt) && filter.BereichNumTxt != Bon.bereichNumFromRaw(data) )
                                {
                                    continue;
                                }
                            }

                            bon = new Bon();
                            try
                            {
                                // A record that fails to parse is logged with its index and
                                // skipped.
                                bon.fromBinary(data, countRead, 0, bV236, bV241);
                            }

                            catch (Exception ex)
                            {
                                Log("ReadBonFile:: bon.fromBinary(item = {0}) {1} {2}", countRead, strMonat, ex.Message);
                                continue;
                            }
                        }
                        else
                        {
                            string tmpStr = string.Empty;
                            // lese normale Zeilen
                            tmpStr = reader.ReadLine();
                            // Empty lines are skipped. A line starting with the header text resets
                            // the column mapping passed to fromCSV, so a header appearing later in
                            // the file also takes effect.
                            if (tmpStr.Length == 0)
                                continue;
                            if (tmpStr.StartsWith("KassenID;"))
                            {
                                // KopfZeile
                                CSV.CSV_offsets(sBonKopf, tmpStr, out CSVoffsets);
                                continue;
                            }
                            if (!AbrFilter.IsData(tmpStr))
                            {
                                continue;
                            }
                            string[] parts = tmpStr.Split(";".ToCharArray());
                            // Lines may have up to six fields fewer than the header; shorter lines
                            // are skipped.
                            if (parts.Length + 6 < CSVcount)
                            {
                                // Zeile fehlen
                                continue;
                            }
                            // Lines with fewer than 44 fields take BonArt and BelegArt from one
                            // column to the left. Text lines are pre-filtered with waiter 0.
                            bonArtLine = Bon.parseBonArt( parts[parts.Length >= 44 ? BonArtStelle : BonArtStelle - 1] );
                            zeileArtLine = Bon.parseZeileArt(parts[parts.Length >= 44 ? ZeileArtStelle : ZeileArtStelle - 1]);
                            if (!readBonFile_preFilter(filter, bonArtLine, zeileArtLine, 0 )) 
                            {
                                continue;
                            }
                            bon = new Bon();
                            try
                            {
                                bon.fromCSV(parts, 0, CSVoffsets);
                            }

                            catch (Exception ex)
                            {
                                Log("ReadBonFile({0}) {1}\n{2}", strMonat, ex.Message, ex.StackTrace);
                                continue;
                            }
                        }
                        // bis zum letzten Tag/Mon/Kel Abschluss
                        if (filter.bAbLetzterAbr && (bon.bonArt == Bon.BonArt.Monat || bon.bonArt == Bon.BonArt.MonUnbar ||
                                                bon.bonArt == Bon.BonArt.Tag || bon.bonArt == Bon.BonArt.TagUnbar ||
                                                (bon.bonArt == Bon.BonArt.Kel && bon.Bediener == filter.nBediener &&
                                                 (filter.abrMode == TagMonatAbre.ABR.Kel ||
                                                  filter.abrMode == TagMonatAbre.ABR.KelDet || filter.abrMode == TagMonatAbre.ABR.KelSpa ||
                                                  filter.abrMode == TagMonatAbre.ABR.KelLag))))
                        {
                            // letzten Tag oder Mon Abschluss  in bonList löschen : das ist der Übertrag
                            if ((bon.BelegDatumUhrzeit < filter.timBisAbre) || filter.timBisAbre == new DateTime(0))
                            {
                                // When reading from the last close, each close record empties the
                                // list if it lies before timBisAbre, or always when timBisAbre is
                                // unset, so only records after the latest close remain. Close
                                // records are month and day closes, and in waiter modes the filter
                                // waiter's Kel close; none of them is ever added. Example: A, day
                                // close, B, C gives B and C.
                                bonList.Clear();
                            }
                            // A close at or after a set timBisAbre ends the read, so later records
                            // are ignored.
                            if ((bon.BelegDatumUhrzeit >= filter.timBisAbre) && filter.timBisAbre != new DateTime(0))
                            {
                                // da kommmen wir nicht weiter
                                break;
                            }
                            continue;
                        }
                        if (filter.abrTyp == AbrTyp.BONLIST)
                        {
                            if (zeileArtLine == Bon.Zeile.Info && bon.BelegNummer == 0) // keine NULL-Belege in Summen
                            {
                                continue;
                            }
                        }
                        // The detail report keeps PLU and department lines plus the payment and
                        // end lines that are needed to group receipts.
                        if ( filter.abrTyp == AbrTyp.DETAIL && !bon.TPLU_RC && !bon.TSPA_RC && bon.ZeileArt != Bon.Zeile.ZahlArt && 
                             bon.ZeileArt != Bon.Zeile.BonEnde )
                        {
                            continue;
                        }

                        // Lines flagged TBEI_RC are left out, except for ALLES and single-receipt
                        // reads.
                        if ( !bALLE && filter.abrTyp != AbrTyp.EINZELBON && bon.TBEI_RC )
                        {
                            continue;
                        }
                        // Stornierte Belege für Sparte, ReLs auch, für andere aber nicht
                        if (bon.Bar || bon.ReLs)
                        {
                            if ( bon.ZeileArt == Bon.Zeile.BonZeile || bon.ZeileArt == Bon.Zeile.BonEinzel ||
                                bon.ZeileArt == Bon.Zeile.Kassa || bon.ZeileArt == Bon.Zeile.Gutschein )
                            {
                                // Item-type cash and ReLs lines with a department outside 0 to 240
                                // are counted under department 0.
                                if (bon.Sparte < 0 || bon.Sparte > 240)
                                    bon.Sparte = 0;
                            }

                        }

                        // ALLES returns everything that passed the pre-filter, without applying
                        // the field filters below.
                        if (bALLE)
                        {
                            bonList.Add(bon);
                            continue;
                        }

                        // A negative Beleg or ReNum means no restriction; a ReNum match also needs
                        // the same BelegKreis.
                        if (filter.Beleg >= 0 && bon.BelegNummer != filter.Beleg)
                        {
                            continue;
                        }
                        if (filter.ReNum >= 0 && (bon.ReNummer != filter.ReNum || bon.BelegKreis != filter.BelegKreis ) )
                        {
                            continue;
                        }
                        // A set BelegDatum must equal the record time exactly, down to the tick.
                        if (filter.BelegDatum > new DateTime(0))
                        {
                            if (bon.BelegDatumUhrzeit != filter.BelegDatum)
                                continue;
                        }
                        if (filter.bBereich)
                        {
                            // An area filter with kind BAR accepts every area; any other kind
                            // needs bereich.Equals to match kind and BereichNumTxt.
                            if ( filter.bereichArt != BereichArt.BAR && !bon.bereich.Equals(filter.bereichArt, filter.BereichNumTxt, ""))
                                continue;
                        }
                        if (!filter.TestZeit(bon))
                            continue;
                        if (!filter.TestTage(bon))
                            continue;
                        // Close and ECR records bypass filter.Test. They are listed only when
                        // Sparte, nPLU, nVK, nPreisEbene, zahlArt and the area filter are unset
                        // and nBediener is unset or matches, and then only in the cases below;
                        // otherwise they are dropped.
                        if ( bon.bonArtAbr || bon.bonArt == Bon.BonArt.ECR )
                        {
                            if (!filter.bBereich && filter.Sparte < 0 && filter.nPLU <= 0 && filter.nVK < 0 && filter.nPreisEbene < 0 &&
                                filter.zahlArt == ZahlArt.none && (filter.nBediener <= 0 || bon.Bediener == filter.nBediener))
                            {
                                // ECR records go to single-receipt reads, and to Bon lists only
                                // when their text contains "Tagesabschluss".
                                if (bon.bonArt == Bon.BonArt.ECR)
                                {
                                    if (filter.abrTyp == AbrTyp.EINZELBON || (
                                        filter.abrTyp == AbrTyp.BONLIST && bon.Text.IndexOf("Tagesabschluss") >= 0 ))
                                    {
                                        bon.FileName = strMonat;
                                        bonList.Add(bon);
                                        continue;
                                    }
                                }
                                if (filter.abrTyp == AbrTyp.JOURNAL && bon.IsBonEnde() )
                                {
                                    bon.FileName = strMonat;
                                    bonList.Add(bon);
                                }
                                else if (filter.abrTyp == AbrTyp.EINZELBON || (filter.abrTyp == AbrTyp.BONLIST && bon.IsBonEnde() ) )
                                {
                                    // For Bon lists a close end line with Sparte 251 becomes an
                                    // AbrSum line, and only AbrSum lines are kept, each with its
                                    // file name; single-receipt reads keep every line.
                                    if (bon.ZeileArt == Bon.Zeile.BonEnde && bon.Sparte == 251)
                                        bon.ZeileArt = Bon.Zeile.AbrSum;
                                    if (bon.ZeileArt == Bon.Zeile.AbrSum)
                                        bon.FileName = strMonat;
                                    if (filter.abrTyp == AbrTyp.EINZELBON || bon.ZeileArt == Bon.Zeile.AbrSum)
                                        bonList.Add(bon);
                                }
                            }
                            continue;
                        }
                        if (!filter.Test(bon) || !filter.TestBediener(bon)) // filtert auch Storno, Bediener, Art, usw
                        {
                            continue;
                        }
                        bonList.Add(bon);
                    }
                    // Position after the last record read, for a later call that continues from
                    // there.
                    filter.FilePos = iStream.Position;
                    iStream.Close();
                }
            }
            catch (Exception ex)
            {
                iStream.Close();
                Log("readBonFile({0}) {1}\n{2}", strMonat, ex.Message, ex.StackTrace);
            }

            return bError;
        }

        private static void AddToResult(string strMonat, List<Bon> bonList, AbrFilter filter, List<Bon> listBeleg, bool bHAUS, List<ZahlArtItem> arrZahlArt, Bon bon )
        {
            if (filter.abrTyp == AbrTyp.BONLIST || filter.abrTyp == AbrTyp.EINZELBON || filter.abrTyp == AbrTyp.JOURNAL ||
                filter.abrTyp == AbrTyp.LAGER || filter.abrTyp == AbrTyp.LAGER_ANF || filter.abrTyp == AbrTyp.LAGER_ZUG || filter.abrTyp == AbrTyp.ALLES )
            {
                if (bon != null)
                {
                    // Einzelbelege am Schluss speichern und ersetzen
                    if (bon.ZeileArt == Bon.Zeile.BonEinzel && listBeleg.Count == 0)
                    {
                        bon.FileName = strMonat;
                        bonList.Add(bon);
                        return;
                    }
                    listBeleg.Add(new Bon(bon));
                }
                Bon pEndBon = listBeleg.Find(b => b.IsBonEnde() || b.ZeileArt == Bon.Zeile.BonEinzel);
                if (pEndBon == null)
                {
                    Bon zeileBon = listBeleg.Find(b => b.ZeileArt == Bon.Zeile.BonZeile);
                    if (zeileBon != null)
                    {
                        pEndBon = new Bon(zeileBon);
                        pEndBon.ZeileArt = Bon.Zeile.BonEnde;
                        listBeleg.Add(pEndBon);
                    }
                }
                if (pEndBon != null)
                {
                    pEndBon.FileName = strMonat;
                    if (bHAUS )
                    {
                        if (bon != null && !bon.THAUS_RC )
                        pEndBon.THAUS_RC = true;
                    }
                    if (pEndBon.ZeileArt != Bon.Zeile.BonEinzel) pEndBon.betragArr.Clear();
                    // Gesamtsumme der einzelnen Sparten bilden
                    foreach (Bon zeile in listBeleg)
                    {
                        if (zeile.ZeileArt != Bon.Zeile.ZahlArt)
                            zeile.zahlArt = pEndBon.zahlArt;    // Endsumme muss ohne sein
                        if (zeile.TPLU_RC || zeile.TSPA_RC)
                        {
                            if (zeile.ZeileArt != Bon.Zeile.BonEinzel)  pEndBon.betragArr.Add(zeile.betragArr);
                        }
                        if ( zeile.ZeileArt != Bon.Zeile.BonEnde && zeile.ZeileArt != Bon.Zeile.BonKurz && zeile.ZeileArt != Bon.Zeile.BonEinzel )
                        {
                            if (filter.abrTyp == AbrTyp.ALLES || filter.abrTyp == AbrTyp.EINZELBON || filter.abrTyp == AbrTyp.JOURNAL)
                            {
                                bonList.Add(zeile);
                            }
                        }
                    }
                    // Anzahl der Zeilen im Ende einfuegen
                    pEndBon.AnzZeilen = listBeleg.Count - 1;
                    if ( pEndBon.ZeileArt != Bon.Zeile.BonEinzel )
                    {
                        arrZahlArt.ForEach( z => { if ( z.Betrag != 0 ) pEndBon.arrZahlArt.Add(z.zahlArt, z.Betrag); });
                    }
                    bonList.Add(pEndBon);
                }
                else
                {
                    if (filter.abrTyp == AbrTyp.BONLIST )
                    {
                        BetragArr gesBetragArr = new BetragArr();
                        // pEndBon muss noch bestimmt werden falls der Beleg gesplittet wurde
                        Bon pEndBon2 = null;
                        foreach (Bon zeile in listBeleg)
                        {
                            if (pEndBon2 == null) 
                            {  
                                if (zeile.TPLU_RC || zeile.TSPA_RC)
                                    pEndBon2 = zeile;
                            }
                            if (zeile.TPLU_RC || zeile.TSPA_RC)
                            {
                                if (zeile.ZeileArt != Bon.Zeile.BonEinzel) gesBetragArr.Add(zeile.betragArr);
                            }
                        }
                        if ( pEndBon2 != null )
                        {
                            pEndBon2.FileName = strMonat;
                            pEndBon2.AnzZeilen = listBeleg.Count;
                            pEndBon2.betragArr.Copy(gesBetragArr);
                            bonList.Add(pEndBon2);
                        }
                    }
                    else
                    {
                        foreach (Bon zeile in listBeleg)
                        {
                            zeile.FileName = strMonat;
                            bonList.Add(zeile);
                        }
                    }

                }
            }
            else if (filter.abrTyp == AbrTyp.BEDIENER || filter.abrTyp == AbrTyp.ALLES ||
                filter.abrTyp == AbrTyp.BEREICHLIST || filter.abrTyp == AbrTyp.DETAIL || filter.abrTyp == AbrTyp.SPARTE )
            {
                long nSum = 0;
                foreach (Bon zeile in listBeleg)
                {
                    if (bon != null)
                    {
                        zeile.zahlArt = bon.zahlArt;
                    }
                    bonList.Add(zeile);
                    nSum += zeile.BetragGesamt;
                }
                if ( filter.abrTyp == AbrTyp.SPARTE )
                {
                    arrZahlArt.ForEach( z =>
                    {
                        Bon pEndBon1 = new Bon(Bon.BonArt.Bar, Bon.Zeile.ZahlArt, z.Text, 0)
                        {
                            zahlArt = z.zahlArt, BelegNummer = z.BelegNr
                        };
                        pEndBon1.arrZahlArt.Add(z.zahlArt, z.Betrag);
                        pEndBon1.Umsatz = z.Betrag;
                        bonList.Add(pEndBon1);
                        nSum -= z.Betrag;
                    });
                    if (nSum != 0)
                    {
                        ZahlArt za = (bon == null) ? ZahlArt.BAR : bon.zahlArt;
                        Bon pEndBon = new Bon(Bon.BonArt.Bar, Bon.Zeile.ZahlArt, Enum.GetName(typeof(ZahlArt), za),0)
                        {
                            zahlArt = za,
                            BelegNummer = ( bon == null ) ? 0 : bon.BelegNummer
                        };
                            pEndBon.Umsatz = nSum;
                        bonList.Add(pEndBon);
                    }
                }
            }
        }


        /// <summary>
        /// Returns the .lfd files of a directory sorted by name, or null when the path is empty or
        /// does not exist. The EndsWith check drops names that the wildcard also matches, such as
        /// longer extensions beginning with lfd.
        /// </summary>
        public static string[] getMonatFileNames(string strPath)
        {
            if (string.IsNullOrEmpty(strPath)) return null;
            string strTyp = "*.lfd";

            if (!Directory.Exists(strPath))
            {
                return null;
            }
            string[] strFileNames = System.IO.Directory.EnumerateFiles( strPath, strTyp, SearchOption.TopDirectoryOnly ).Where(s => s.EndsWith(".lfd")).ToArray();
            Array.Sort(strFileNames);
            return strFileNames;
        }

        public string getFileName()
        {
            return FileName;
        }

        /// <summary>
        /// Collects the records of every month file in filter.strMonate, each read from its start.
        /// For BONLIST the records are condensed by rawToBonList to one line per receipt and
        /// ordered by time. ALLES, JOURNAL and EINZELBON keep file order; every other type is
        /// sorted by BonList_Sort, with SPA_PLU_NAME for daily sums and TYP otherwise. An unset
        /// month list gives an empty list.
        /// </summary>
        public static List<Bon> getBonlist(AbrFilter filter )
        {
            List<Bon> retList = new List<Bon>();
            if (filter.strMonate == null)
            {
                Log("getBonlist (null) - kein Monat");
                return retList;
            }
            foreach ( string mon in filter.strMonate )
            {
                filter.FilePos = 0;
                List<Bon> tmpList = new List<Bon>();
                readBonFile( mon, ref tmpList, filter);
                if (filter.abrTyp == AbrTyp.BONLIST)
                {
                    // The text filter is applied again per receipt by rawToBonList, on top of
                    // readBonFile.
                    rawToBonList(tmpList, mon, Globals.StammDaten.sysNetto, filter.strWildcard).ForEach(b => retList.Add(b));
                }
                else
                {
                    retList.AddRange(tmpList);
                }
            }
            if (filter.abrTyp == AbrTyp.BONLIST)
            {
                retList = retList.OrderBy(b => b.BelegDatumUhrzeit.Ticks).ToList();
                return retList;
            }
            if (filter.abrTyp != AbrTyp.ALLES && filter.abrTyp != AbrTyp.JOURNAL && filter.abrTyp != AbrTyp.EINZELBON )
            {
                BonList_Sort sort = new BonList_Sort(filter.abrTyp == AbrTyp.SUMME_TAEGLICH ? BonList_Sort.Sort.SPA_PLU_NAME : BonList_Sort.Sort.TYP);
                retList.Sort(sort);
            }
            return retList;
        }

        /// <summary>
        /// Reads all lines of one receipt from the file stored in bonEnd.FileName, matched by
        /// receipt number, invoice number, circle and the exact timestamp. Lines of a close are
        /// sorted by type; other receipts stay in file order. Without a file name the list is
        /// empty.
        /// </summary>
        public List<Bon> getEinzelnenBon( Bon bonEnd )
        {
            List<Bon> retList = new List<Bon>();
            if (bonEnd.FileName == null)
                return retList;
            AbrFilter filter = new AbrFilter();
            filter.Beleg = bonEnd.BelegNummer;
            filter.ReNum = bonEnd.ReNummer;
            filter.BelegKreis = bonEnd.BelegKreis;
            filter.BelegDatum = bonEnd.BelegDatumUhrzeit;
            filter.abrTyp = AbrTyp.EINZELBON;
            readBonFile( bonEnd.FileName, ref retList, filter);
            if ( bonEnd.bonArtAbr )
            {
                BonList_Sort sortBon = new BonList_Sort( BonList_Sort.Sort.TYP );
                retList.Sort(sortBon);
            }
            return retList;
        }

        public static List<Bon> SpartenAbr(AbrFilter filter )
        {
            bool bWrongFilter = false;
            Beleg beleg;
            List<Bon> retList = getSparteList(filter, ref bWrongFilter, out beleg );

            Bon.BonArt bonArt = filter.abrMode == TagMonatAbre.ABR.Monat ? Bon.BonArt.Monat :
                filter.abrMode == TagMonatAbre.ABR.Kel ? Bon.BonArt.Kel : Bon.BonArt.Tag;

            // The name is "Bediener" for Kel mode or any positive waiter filter unless the mode is
            // Monat or Tag; other modes use their enum name.
            string sAbrTyp = filter.abrMode == TagMonatAbre.ABR.Monat ? "Monat" :
                filter.abrMode == TagMonatAbre.ABR.Tag ? "Tag" :
                (filter.abrMode == TagMonatAbre.ABR.Kel || filter.nBediener > 0) ? "Bediener" : Enum.GetName(typeof(TagMonatAbre.ABR), filter.abrMode);
            // Tag, Monat and Kel produce "Abschluss:", every other mode "Abrechnung:".
            Bon BonHead = new Bon(bonArt, Bon.Zeile.Head, sAbrTyp +
                ( filter.abrMode == TagMonatAbre.ABR.Tag || filter.abrMode == TagMonatAbre.ABR.Monat || filter.abrMode == TagMonatAbre.ABR.Kel ? "Abschluss: " : "Abrechnung: " ) +
                filter.getFilterDatum(), 0 ) { Bediener = filter.nBediener };
            retList.Insert(0, BonHead);
            retList.ForEach( bon =>
            {
                if (bon.Sparte == 251)
                    bon.ZeileArt = Bon.Zeile.AbrSum;
                bon.bonArt = bonArt;
                bon.Bediener = filter.nBediener;
            });
            BonList_Sort sortBon = new BonList_Sort(BonList_Sort.Sort.TYP);
            retList.Sort(sortBon);
            return retList;
        }

        /// <summary>
        /// Builds the close through the static SpartenAbr and, with bSave, writes it to the journal
        /// named by the last entry of filter.strMonate. A negative filter.nBediener means the
        /// settlement is done by waiter -nBediener for the whole register: the filter is set to 0
        /// and an info line naming that waiter is put first.
        /// </summary>
        public BonListe SpartenAbr( AbrFilter filter, bool bBonNum, bool bSave = true, BonListe listeECR = null )
        {
            int nBediener = filter.nBediener;
            // The filter is changed for the report; the original value decides below whether the
            // info line is added.
            if (filter.nBediener < 0)
                filter.nBediener = 0;

            BonListe retList = new BonListe(SpartenAbr(filter), false, false);

            if (bSave)
            {
                // The first line after sorting supplies kind, number, waiters, area and date for
                // the lines added here.
                Bon firstBon = retList[0];
                if (nBediener < 0)
                {
                    StammBediener kel = Globals.StammDaten.getStammKellner( 0 - nBediener, false, true );
                    Bon infoBon = new Bon(Bon.BonArt.Bar, Bon.Zeile.Info, string.Format( "Abrechnung durch Bediener:\n    {0} - {1}", (0 - nBediener), (kel?.Display ?? "") ), 0 )
                    {
                        bonArt = firstBon.bonArt,
                        KassenID = Globals.StammDaten.KassenID,
                        BelegNummer = firstBon.BelegNummer,
                        Bediener = firstBon.Bediener,
                        BedienerBon = firstBon.BedienerBon
                    };
                    infoBon.bereich.Copy(firstBon.bereich);
                    infoBon.setDate(firstBon.BelegDatumUhrzeit, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h);
                    retList.Insert(0, infoBon);
                }
                // ECR lines passed in are appended so they are written together with the close.
                if ( listeECR != null )
                {
                    listeECR.Bons.ForEach( b => retList.Add(b));
                }
                // With bBonNum or for month closes a BonEnde line of the close kind is added.
                // Otherwise, if the first line has neither invoice number nor circle, every line
                // gets a number from the "Abrechnung" counter and BelegKreis 1001.
                if (bBonNum || filter.abrMode == TagMonatAbre.ABR.Monat )
                {
                    Bon BonEnde = new Bon(firstBon.bonArt, Bon.Zeile.BonEnde, "", 0);
                    if ( filter.abrMode == TagMonatAbre.ABR.Kel )
                        BonEnde.Bediener = firstBon.Bediener;
                    retList.Add( BonEnde );
                }
                else
                {
                    if (firstBon.ReNummer == 0 && firstBon.BelegKreis == 0)
                    {
                        int nReNummer = (int)NeueBelegNummer(BereichArt.BAR, "Abrechnung");
                        retList.ForEach(b => { b.BelegKreis = 1001; b.ReNummer = nReNummer; });
                    }
                }
                // Only with bBonNum or in Kel mode is the close numbered and chained (Beleg);
                // otherwise it is appended unchanged (NoSumm). The file is given explicitly, so
                // the close lands in the month it covers.
                SignaturRet ret = AddListe( retList, ( bBonNum || filter.abrMode == TagMonatAbre.ABR.Kel ) ? BonArt.Beleg : BonArt.NoSumm, false, filter.strMonate.Last() );
                Globals.KassaLog.InfoFormat(ret.Message);
            }
            return retList;
        }

        /// <summary>
        /// Next number of the counter named by the area kind and an optional circle; see the string
        /// overload.
        /// </summary>
        public static long NeueBelegNummer(BereichArt art, string belegKreis = null, bool bLocal = false)
        {
            return NeueBelegNummer(Enum.GetName(typeof(BereichArt), art), belegKreis, bLocal, false, 0);
        }

        /// <summary>
        /// Takes back an allocation: the counter is decremented only if it still equals resetNum.
        /// </summary>
        public static long NeueBelegNummerRes( BereichArt art, string belegKreis, bool bLocal, long resetNum)
        {
            return NeueBelegNummer( Enum.GetName(typeof(BereichArt), art), belegKreis, bLocal, true, resetNum);
        }

        /// <summary>
        /// Returns the next number of the counter named by art and belegKreis. When AbrMachineName
        /// is set and is not this machine, KassaServer is set and bLocal is false, the server is
        /// asked. Otherwise the counter lives in a text file with the extension anr next to the
        /// open-bons file, held with exclusive access while it is read and rewritten.
        /// </summary>
        public static long NeueBelegNummer(string art, string belegKreis, bool bLocal, bool bReset, long resetNum)
        {
            StammSystem sysSt = Globals.StammDaten.getStammSystem(StammSystem.Key.TagAbschluss, false);
            if (!IsLocalHost(Globals.AbrMachineName) && !string.IsNullOrEmpty( Globals.AbrMachineName) && (sysSt.KassaServer != false && !bLocal)  )
            {
                long nRet = 0;
                MemoryStream sStream = new MemoryStream();
                // Command text is "BelegNummer;art;kreis;" or
                // "BelegNummerRes;art;kreis;resetNum;", padded with spaces so that the 32 bytes
                // written next exist.
                string strCmd = bReset ? string.Format("{0};{1};{2};{3};", "BelegNummerRes", art, belegKreis, resetNum) : "BelegNummer;" + art + ";" + belegKreis + ";";
                strCmd = strCmd.PadRight(32); // Mindestlänge
                byte[] arrCmd = Encoding.UTF8.GetBytes(strCmd);
                sStream.Write(arrCmd, 0, 32);
                string Error = "";
                // Kann Exception liefern
                MemoryStream iStream = FileBonThread.CallServer(Globals.AbrMachineName, sStream, strCmd, ref Error);
                // The reply's first eight bytes are the number as Int64 in BitConverter order; a
                // shorter reply or a conversion error gives 0.
                if (iStream.Length >= 8)
                {
                    try
                    {
                        nRet = BitConverter.ToInt64(iStream.GetBuffer(), 0);
                    }
                    catch (Exception e)
                    {
                        if ( bReset )
                        {
                            Log(String.Format("FileBonThread:CallServer NeueBelegNummer Reset({0}, \"{1}\", {2}, \"{3}\") {4} {5}", 
                                            art, belegKreis, resetNum, Globals.AbrMachineName, e.GetType(), e.Message));
                        }
                        else
                        {
                            Log(String.Format("FileBonThread:CallServer NeueBelegNummer({0}, \"{1}\", \"{2}\") {3} {4}",
                                art, belegKreis, Globals.AbrMachineName, e.GetType(), e.Message));
                        }
                    }
                }
                return nRet;
            }
            else
            {
                long nBelegnummer = 0;
                // Line key is "BelegKreis <kreis>: Nummer: " when a circle is given, else art (or
                // "BelegArt") followed by "Nummer: ". Example: art BAR without a circle uses the
                // line "BARNummer: 17"; the next call returns 18 and writes that value back.
                string strType = String.IsNullOrEmpty(belegKreis) ?
                    (String.IsNullOrEmpty(art) ? "BelegArt" : art) : @"BelegKreis " + belegKreis + @": ";
                strType += @"Nummer: ";
                string anrName = Path.ChangeExtension(Globals.OffeneBons.FileName, "anr");
                List<string> le = new List<string>();
                bool bFound = false;
                // Retries for up to five seconds while the file cannot be opened or written, for
                // example while another process holds it. If no attempt gets the file, 0 is
                // returned.
                DateTime last = DateTime.UtcNow.AddSeconds(5);
                while (DateTime.UtcNow < last)
                {
                    try
                    {
                        using (Stream outFile = File.Open(anrName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
                        {
                            StreamReader reader = new StreamReader(outFile);
                            string line = reader.ReadLine();
                            while (line != null)
                            {
                                // Every line is kept, and only the matching one gets the new
                                // value. A reset decrements only when the stored value equals
                                // resetNum. Example: with 18 stored, a reset with 18 gives 17, and
                                // a reset with 16 leaves 18.
                                if (line.StartsWith(strType))
                                {
                                    Int64.TryParse(line.Substring(strType.Length), out nBelegnummer);
                                    if (bReset)
                                    {
                                        if (nBelegnummer == resetNum)
                                            nBelegnummer--;
                                    }
                                    else
                                    {
                                        nBelegnummer++;
                                    }
                                    le.Add(strType + nBelegnummer.ToString());
                                    bFound = true;
                                }
                                else le.Add(line);
                                line = reader.ReadLine();
                            }
                            // A new counter starts at 1 (0 for a reset) and is appended as a new
                            // line.
                            if (!bFound)
                            {
                                if (!bReset)
                                    nBelegnummer++;
                                le.Add(strType + nBelegnummer.ToString());
                            }
                            // The whole file is rewritten from offset 0 and cut after the last
                            // line, since a reset can shorten a line.
                            outFile.Seek(0, SeekOrigin.Begin);
                            StreamWriter writer = new StreamWriter(outFile);
                            foreach (String lf in le) writer.WriteLine(lf);
                            writer.Flush();
                            outFile.SetLength(outFile.Position);
                            writer.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Log("NeueBelegNummer: ({0}) - {1}", strType, e.Message);
                        continue;
                    }
                    break;
                }

                return nBelegnummer;
            }
        }


        /// <summary>
        /// Tells AddListe whether a close can be signed. With no registered signature result or no
        /// reader, only an anbAT8 entry counts; with a reader, the signature list must hold at
        /// least one entry.
        /// </summary>
        private static bool TestSig()
        {
            SignaturRet ret = SignaturStatus.GetSignatur(CHECKSIG.registriert);
            if (ret == null)
            {
                return GetAnbieterAT8() != null;
            }
            if ( ret.reader == null )
            {
                return GetAnbieterAT8() != null;
            }
            if ( (Globals.StammDaten.getProgListElement(stStammSig)?.Daten.Count ?? 0) == 0 )
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// First entry of the signature list whose provider equals anbAT8, or null.
        /// </summary>
        private static StammSignatur GetAnbieterAT8()
        {
            ProgListElement lstSig = Globals.StammDaten.getProgListElement(stStammSig);
            if (lstSig != null && lstSig.Daten.Count > 0)
            {
                for (int i = 0; i < lstSig.Daten.Count; i++)
                {
                    StammSignatur sig = (StammSignatur)lstSig.Daten[i];
                    if (sig.strAnbieter == anbAT8)
                    {
                        return sig;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Signs a summary line and reports the outcome in SignaturRet. An anbAT8 provider gets
        /// random bytes as its signature, with no reader involved. With a reader and a signature
        /// entry, the JWS header and payload are signed on the card. With neither and
        /// bAllowAusfall, the line gets Bon.AusgefallenB64 and counts as successful but unsigned.
        /// An empty signature from the reader ends as failure even with bAllowAusfall.
        /// </summary>
        private static SignaturRet Signiere(Bon bon, bool bAllowAusfall)
        {
            SignaturRet ret = SignaturStatus.GetSignatur(CHECKSIG.registriert);
            ret.bon = bon;
            if (ret.sig == null)
            {
                ret.sig = GetAnbieterAT8();
            }
            if ((ret.sig?.strAnbieter ?? "") == anbAT8 )
            {
                // generiere Random Signatur
                var bytes = new byte[128];
                var random = new Random();
                random.NextBytes(bytes);
                string b64 = Convert.ToBase64String(bytes);
                bon.CertSerial = ret.sig.strAnbieter + ":" + @"DEADBEEF";
                bon.Base64Signatur = b64;
                ret.success = true;
                ret.signiert = true;
                return ret;
            }
            else
            {
                // CertSerial gets "provider:serial" of the entry before the payload is built and
                // signed.
                if ( ret.sig != null )
                    bon.CertSerial = ret.sig.strAnbieter + ":" + ret.sig.strSerial;
            }
            if (ret.reader != null && ret.sig != null )
            {
                // Bon.JWS_header muss konsistent wie Bon.JWS_payload sein!!!
                string data = Bon.JWS_header() + "." + bon.JWS_payload(false);
                string b64;
                // The card is connected exclusively for this one signature only and released right
                // after.
                ret.reader.Connect( ret.reader.ReaderName, SCard.SHARE.Exclusive, SCard.PROTOCOL.T1);
                ret.reader.Signiere( data, out b64 );
                ret.reader.Disconnect(SCard.DISCONNECT.Leave);
                if (!string.IsNullOrEmpty(b64))
                {
                    bon.Base64Signatur = b64;
                    ret.success = true;
                    ret.signiert = true;
                    return ret;
                }
            }
            else if ( bAllowAusfall )
            {
                bon.Base64Signatur = Bon.AusgefallenB64;
                ret.success = true;
                ret.signiert = false;
                ret.bon = bon;
                return ret;
            }
            ret.success = false;
            ret.signiert = false;
            return ret;
        }

        /// <summary>
        /// True for an empty name, for this machine's name or Globals.MachinePC (ignoring case),
        /// for a loopback address, or for an address that DNS returns for this machine's name.
        /// Decides between local work and calls to the register server or BonThread.
        /// </summary>
        public static bool IsLocalHost(string strWorkstation)
        {
            if (string.IsNullOrEmpty(strWorkstation))
            {
                return true;
            }
            IPAddress ipa;
            if (!IPAddress.TryParse(strWorkstation, out ipa) )
            {
                return (strWorkstation.Equals(Environment.MachineName, StringComparison.InvariantCultureIgnoreCase) ||
                    strWorkstation.Equals(Globals.MachinePC, StringComparison.InvariantCultureIgnoreCase)
                    );
            }

            if (IPAddress.IsLoopback(ipa))
            {
                return true;
            }

            System.Net.IPAddress[] addr = System.Net.Dns.GetHostAddresses(Environment.MachineName);
            foreach (var a in addr)
            {
                if (ipa.Equals(a))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Entry point for writing a list of lines. Lists other than NoSumm go to BonThread when
        /// one exists, bForce is false and the configured workstation is another machine. Otherwise
        /// FileName is resolved from _FileName, or from the clock (the first line's time with
        /// bKeepDate), and a missing month file is created after a clock check. Line dates are set
        /// to now unless bKeepDate, and the static AddListe writes.
        /// </summary>
        public SignaturRet AddListe( BonListe bonList, FileBon.BonArt art, bool bForce = false, string _FileName = "", bool bKeepDate = false )
        {
            DatenKassaFO kassaFO = new DatenKassaFO(Globals.StammDaten, null);
            SignaturRet ret = new SignaturRet();

            if (art != FileBon.BonArt.NoSumm && !bForce && FileBon.BonThread != null && !FileBon.IsLocalHost(kassaFO.Workstation))
            {
                return BonThread.AddListe(bonList, art);
            }

            if (bCheckMonth)
            {
                if (art == FileBon.BonArt.Start)
                {
                    // A Start list fixes the file suffix from Mandant and KassenID first, so
                    // MonatFileName below builds the right name.
                    FileNameEnd = Globals.Mandant + @"_" + kassaFO.KassenID + ".lfd";
                }
                FileName = string.IsNullOrEmpty(_FileName) ? MonatFileName(Globals.StammDaten?.TagEnde ?? 0, Globals.StammDaten?.TagEnde24h ?? false, bKeepDate ? bonList[0].BelegDatumUhrzeit : DateTime.Now) : _FileName;
                if (!File.Exists(FileName))
                {
                    // Found before MakeNewMonth creates the new file, so it names the previous
                    // month file.
                    string lastMon = LastExistingMonth( false, "" );
                    if ( art != FileBon.BonArt.BelegAuto )
                    {
                        // A clock that went back refuses the write, so no month file is created
                        // for a wrong date.
                        if (Globals.BonDaten.Zeitsprung( out DateTime last) )
                        {
                            ret.AddMessage(string.Format("Ungültige Systemzeit! Aktuell:{0:yyyy-MM-dd HH:mm:ss}, Letzte:{1:yyyy-MM-dd HH:mm:ss} ", DateTime.Now, last), true);
                            ret.signiert = false;
                            ret.success = false;
                            return ret;
                        }
                   
                        MakeNewMonth();
                    }
                    // BelegAuto lines are written into the newest existing month file instead of
                    // opening a new month; only when there is none is a new month created.
                    if (art == FileBon.BonArt.BelegAuto)
                    {
                        if (!string.IsNullOrEmpty(lastMon))
                        {
                            FileName = lastMon;
                        }
                        else
                        {
                            MakeNewMonth();
                        }
                    }
                }
            }

            if ( !bKeepDate )
            {
                DateTime datum = DateTime.Now;
                // One timestamp for all lines, so they share their date fields; carry-over lines
                // keep their own dates.
                bonList.ForEach(b => { if ( b.bonArt != Bon.BonArt.Uebertrag) b.setDate(datum, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h); });
            }
            string strKass = Globals.StammDaten.KassenID;
            bonList.ForEach(b => b.KassenID = strKass);
            ret = AddListe(FileName, bonList, art);
            return ret;
        }

        /// <summary>
        /// Returns the export directory for single receipts or areas and creates it. It returns an
        /// empty string when no export path is set, when single-receipt export is off, or, with
        /// sub-directories, when the list is null or empty. Receipts go to Belege, optionally under
        /// Year/Month/Day of the first line, and areas go to Bereiche.
        /// </summary>
        public static string ExportEinzelPfad(FileStamm StammDaten, BonListe bonList, bool bBereich)
        {
            string strPath = StammDaten.ImportExportPfadLang;

            // gesetzt und vorhanden ????
            if (string.IsNullOrEmpty(strPath))
            {
                return "";
            }
            StammSystem sysSt = StammDaten.getStammSystem(StammSystem.Key.TagAbschluss, false);

            if (!sysSt.Export_Einzelbon)
            {
                return "";
            }
            strPath = Path.Combine( strPath, bBereich ? @"Bereiche" : @"Belege" );
            if ( sysSt.Export_SubDirs && !bBereich )
            {
                if (bonList == null)
                    return "";
                if (bonList.Count < 1)
                    return "";
                strPath = Path.Combine(strPath, bonList[0].Year.ToString("0000"));
                strPath = Path.Combine(strPath, bonList[0].Month.ToString("00"));
                strPath = Path.Combine(strPath, bonList[0].Day.ToString("00"));
            }
            if ( !Directory.Exists( strPath ) )
            {
                Directory.CreateDirectory( strPath );
            }
            return strPath;
        }

        /// <summary>
        /// Writes the list as a CSV file headed by sBonKopf, in UTF-8 without BOM or code page 1252
        /// as configured, and returns its path. It returns an empty string when export is off or
        /// the list is empty. Receipt files are named by date, KassenID and receipt number; area
        /// files by KassenID and area name with '*' replaced by '-'. An error is logged and the
        /// built name is still returned.
        /// </summary>
        public static string ExportEinzelBon(FileStamm StammDaten, BonListe bonList, bool bBereich)
        {
            string strFileName = "";
            string strPath = FileBon.ExportEinzelPfad(StammDaten, bonList, bBereich);
            if (string.IsNullOrEmpty(strPath))
            {
                return "";
            }
            if (bonList.Count == 0)
            {
                return "";
            }
            try
            {
                string strBelegNr = "";
                if (!bBereich)
                {
                    strFileName = string.Format("{0:0000}-{1:00}-{2:00} {3}",
                        bonList[0].Year, bonList[0].Month, bonList[0].Day, bonList[0].KassenID);
                    // Example: receipt number 57 gives "... Beleg 00000057.csv"; an unnumbered
                    // list uses its kind and strBelegNum instead.
                    if (bonList[0].BelegNummer > 0 )
                    {
                        strBelegNr = string.Format("{0:00000000}", bonList[0].BelegNummer);
                    }
                    else
                    {
                        strBelegNr = string.Format("{0} {1}", bonList[0].bonArt, bonList[0].strBelegNum);
                    }
                    strFileName += @" Beleg " + strBelegNr + ".csv";
                }
                else
                {
                    strFileName = Globals.StammDaten.KassenID + @" " + bonList[0].bereich.Name.Replace('*', '-') + @".csv";
                }
                strFileName = Path.Combine( strPath, strFileName );
                strFileName.Replace('*', '-');
                // An existing file with the same name is overwritten, so exporting an area again
                // replaces its earlier state.
                Stream oStream = SafeReadWrite.Open(strFileName, FileMode.Create, FileAccess.Write, FileShare.None);
                StreamWriter writer = new StreamWriter( oStream, Globals.StammDaten.ExportUTF8 ? (Encoding)new UTF8Encoding( false ) : Encoding.GetEncoding(1252) );
                writer.WriteLine( sBonKopf );
                foreach (Bon bon in bonList.Bons)
                {
                    writer.WriteLine( bon.toCSV() );
                }
                writer.Flush();
                writer.Close();
                oStream.Close();
            }

            catch (Exception ex)
            {
                Globals.KassaLog.Error( "FileBon.cs ExportEinzelBon: " + ex.Message + "\n" + strPath + "\n" + strFileName );
            }

            return strFileName;
        }

        /// <summary>
        /// Appends a list to the journal at FileName. For Beleg and BelegAuto with a summary line
        /// it reads the last numbered summary record (EndBon), numbers every line EndBon's number
        /// plus 1 and extends EndBon's cumulative turnover; with RKSV_Mode it also chains and
        /// signs. Start numbers 1. NoSumm lists are exported and appended unchanged. A file shorter
        /// than the header is recreated as an empty binary file. The file stays exclusively open
        /// until the finally block, and exceptions become messages in the result.
        /// </summary>
        private static SignaturRet AddListe(string FileName, BonListe bonList, FileBon.BonArt art )
        {
            SignaturRet ret = new SignaturRet();
            Bon EndBon = new Bon(Bon.BonArt.none, Bon.Zeile.BonZeile, "", 0);
            Stream outFile = null;

            // EndBon aus Datei lesen
            // und Dateiversion checken
            try
            {
                if (!System.IO.File.Exists(FileName))
                {
                    string pfad = Path.GetDirectoryName(FileName);
                    if (!Directory.Exists(pfad)) Directory.CreateDirectory(pfad);
                }
                bool bIsBinary = false;

                // A close list (bonArtAbr) that cannot be signed is downgraded to NoSumm, so it is
                // written without numbering and signature and the result carries the message.
                if (art == FileBon.BonArt.Beleg)
                {
                    if (bonList.Find(b => b.bonArtAbr) != null && !TestSig())
                    {
                        art = FileBon.BonArt.NoSumm;
                        ret.Message = "Abrechnung OHNE Signatur";
                    }
                }
                if (art == FileBon.BonArt.Beleg || art == FileBon.BonArt.BelegAuto)
                {
                    outFile = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                    if (outFile == null)
                        return ret;

                    // IsBinary moves the stream position into the header; the seek to the end
                    // below sets the write position again.
                    bIsBinary = IsBinary(outFile, out string strVer);

                    // Only a file with at least a header can hold a last record; otherwise EndBon
                    // stays the empty line created above.
                    if (outFile.Length >= BinHeaderSize)
                    {
                        // letzten Datensatz lesen
                        if (!bIsBinary)
                        {
                            StreamReader reader = new StreamReader(outFile, Encoding.UTF8);
                            List<string> inLines = SafeReadWrite.ReadLines(reader, 8000);
                            reader.Close();
                            // Letzte Zeile in der Datei ermitteln
                            EndBon = FileBonCSV.LastBon(inLines);
                            // Closing the reader closed the file, so it is opened again for the
                            // append.
                            outFile = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                        }
                        else
                        {
                            // The BelegNr filter passes over unnumbered records such as closes, so
                            // numbering continues from the last numbered summary line.
                            EndBon = LastBon(outFile, LastFilter.BelegNr);
                        }
                    }
                    outFile.Seek(0, SeekOrigin.End);
                }
                else
                {
                    outFile = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    bIsBinary = IsBinary(outFile, out string strVer);
                    outFile.Seek(0, SeekOrigin.End);
                }

                // A file that is empty or too short is replaced by a fresh binary file holding
                // only the header, and from then on the list is written in binary.
                if (outFile.Length < BinHeaderSize)
                {
                    outFile.Close();
                    outFile = SafeReadWrite.Open(FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                    WriteBinHeader(outFile);
                    bIsBinary = true;
                }
                if (art == FileBon.BonArt.Start || art == FileBon.BonArt.Beleg || art == FileBon.BonArt.BelegAuto )
                {
                    if (Globals.StammDaten == null)
                    {
                        throw new ArgumentException("FileBon.AddList: StammDaten = NULL");
                    }
                    // Summenzeile finden : abrechnung
                    Bon zBon = bonList.Find(b => IsSummenZeile(b.bonArt, b.ZeileArt) );
                    // Lists without a summary line are appended without numbering, even for Beleg.
                    if (zBon != null)
                    {
                        ret.bon = zBon;
                        // A summary line more than two hours older than the last stored one means
                        // the clock went back, and nothing is written.
                        if ( EndBon.BelegDatumUhrzeit.AddHours(-2) > zBon.BelegDatumUhrzeit )
                        {
                            ret.AddMessage(string.Format("Ungültige Systemzeit! EndBon:{0:yyyy-MM-dd HH:mm:ss} - Bonsig:{1:yyyy-MM-dd HH:mm:ss}", EndBon.BelegDatumUhrzeit, zBon.BelegDatumUhrzeit), true);
                            ret.signiert = false;
                            ret.success = false;
                            return ret;
                        }

                        string KassenID = Globals.StammDaten.KassenID;

                        if ( string.IsNullOrEmpty(KassenID) )
                        {
                            ret.AddMessage("Keine gültige KassenID vergeben", true);
                            ret.signiert = false;
                            ret.success = false;
                            return ret;
                        }
                        bonList.ForEach(b => b.KassenID = KassenID);
                        switch( art )
                        {
                            case FileBon.BonArt.Start:
                                // Start sets number 1 on every line and opens the turnover chain
                                // at 0; the previous-signature value comes from
                                // LANTAZO.sigNaechsterBeleg of KassenID. Without a successful
                                // signature nothing is written.
                                bonList.ForEach(b => b.BelegNummer = 1);
                                zBon.Umsatz = 0;

                                zBon.Base64SignaturPrev = LANTAZO.sigNaechsterBeleg(KassenID); // Lantazo sig init
                                ret = Signiere( zBon, false );
                                if (!ret.success || !ret.signiert)
                                {
                                    return ret;
                                }
                                break;
                            case FileBon.BonArt.BelegAuto:
                            case FileBon.BonArt.Beleg:
                                BetragArr cmpArr = new BetragArr();
                                // Sum check: the PLU and department lines, leaving out Gutschein
                                // and Kassa lines, must add up to both the summary line's amount
                                // split and its total. A mismatch is only logged.
                                bonList.ForEach(b => { if (b.ZeileArt != Bon.Zeile.Gutschein && b.ZeileArt != Bon.Zeile.Kassa) { if (b.TPLU_RC || b.TSPA_RC) cmpArr.Add(b.mwstTyp, b.Betrag(false)); } });
                                if (cmpArr.Sum != zBon.betragArr.Sum || cmpArr.Sum != zBon.BetragGesamt )
                                {
                                    Globals.KassaLog.Error(String.Format("FileBon:AddListe {0} {1:yyyy-MM-dd HH:mm:ss} Belegsumme ungleich der Summe der Einzelbons", zBon.BelegNummer, zBon.BelegDatumUhrzeit));
                                }
                                DatenKassaFO kassaFO = new DatenKassaFO(Globals.StammDaten, logDelegate);
                                if (kassaFO.RKSV_Mode)
                                {
                                    if ( art == FileBon.BonArt.Beleg || art == FileBon.BonArt.BelegAuto )
                                    {

                                        // When the previous summary record carries the failure
                                        // marker, a Sammelbeleg (Null kind, BonEinzel) is signed
                                        // first, continuing number, certificate serial and
                                        // turnover. If it is signed, the outage is closed on the
                                        // entry, the Sammelbeleg is written and exported, and it
                                        // becomes EndBon. Example: last receipt 41 unsigned,
                                        // Sammelbeleg 42, and the new list gets 43.
                                        if ((EndBon?.Base64Signatur ?? "") == Bon.AusgefallenB64)
                                        {
                                            // wurde vorher signiert oder Ausfall eingetragen ?
                                            Bon SBon = new Bon(Bon.BonArt.Null, Bon.Zeile.BonEinzel, Enum.GetName(typeof(FinanzOnline.ART), FinanzOnline.ART.Sammelbeleg ), 0);
                                            SBon.BonDatum = DateTime.Now;
                                            SBon.setDate( DateTime.Now, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h );
                                            SBon.KassenID = KassenID;
                                            SBon.Base64SignaturPrev = LANTAZO.sigNaechsterBeleg(EndBon.JWS( false));
                                            // Traceability
                                            SBon.BelegNummer = EndBon.BelegNummer + 1;
                                            SBon.CertSerial = EndBon.CertSerial;
                                            SBon.Umsatz = EndBon.Umsatz;
                                            ret = FileBon.Signiere( SBon, false );
                                            if (ret.signiert)
                                            {
                                                // Ausfall begin
                                                if ( ret.sig != null )
                                                {
                                                    if ( ret.sig.Ausfall_begin(true, false) != new DateTime(0) )
                                                    {
                                                        // The text gets the outage start and the current
                                                        // time, separated by the literal \n sequence that
                                                        // getBereiche also splits line texts on.
                                                        SBon.Text += string.Format( "\\nvon:{0}\\nbis:{1}", ret.sig.Ausfall_begin(true, true).ToString("yyyy-MM-dd HH:mm"), DateTime.Now.ToString("yyyy-MM-dd HH:mm") );
                                                    }
                                                    ret.sig.Ausfall_ende( DateTime.Now );
                                                    Globals.StammDaten.Save(stStammSig);
                                                }

                                                // speichern
                                                outFile.Seek(0, SeekOrigin.End);
                                                if (!bIsBinary)
                                                {
                                                    StreamWriter writer = new StreamWriter(outFile, new UTF8Encoding(false));
                                                    writer.WriteLine(SBon.toCSV());
                                                    writer.Flush();
                                                }
                                                else
                                                {
                                                    // The record index continues after the existing
                                                    // records.
                                                    int nItem = (int)(outFile.Length - BinHeaderSize) / Bon.SatzLaenge;
                                                    byte[] bb = SBon.toBinary( nItem );
                                                    outFile.Write(bb, 0, bb.Length);
                                                    outFile.Flush();
                                                }
                                                outFile.Close();
                                                // Reopened so that the list below is appended after
                                                // the Sammelbeleg.
                                                outFile = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                                                EndBon = SBon;
                                                // Exportiere Sammelbeleg
                                                BonListe sammelBonList = new BonListe(( SBon ));
                                                FileBon.ExportEinzelBon(Globals.StammDaten, sammelBonList, false);
                                            }
                                        }
                                    }
                                }
                                // Every line of the list shares one receipt number, one more than
                                // EndBon's.
                                bonList.ForEach(b => { b.BelegNummer = EndBon.BelegNummer + 1; });

                                ret.success = true;

                                zBon.CertSerial = EndBon.CertSerial;
                                // Only cash or invoice summaries without TRAIN_RC, THAUS_RC or
                                // KEIN_RKSV_RC add to the cumulative turnover, and a BonEinzel
                                // summary first takes its own total. Example: EndBon.Umsatz 10000
                                // and a BonEinzel total of 2500 give 12500, while a training
                                // receipt keeps 10000.
                                if (!zBon.TRAIN_RC && !zBon.THAUS_RC && !zBon.KEIN_RKSV_RC && (zBon.bonArt == Bon.BonArt.Bar || zBon.bonArt == Bon.BonArt.Rechnung))
                                {
                                    if (zBon.ZeileArt == Bon.Zeile.BonEinzel) zBon.Umsatz = zBon.BetragGesamt;
                                    zBon.Umsatz += EndBon.Umsatz;
                                }
								else
								{
                                    zBon.Umsatz = EndBon.Umsatz;
                                }

                                if ( kassaFO.RKSV_Mode )
                                {
                                    ret.cansign = true; // Signatur vorhanden der machbar ist
                                    zBon.Base64SignaturPrev = LANTAZO.sigNaechsterBeleg(EndBon.JWS(false));
                                    // Null-kind summaries must be signed; all others may fall back
                                    // to the failure marker through bAllowAusfall.
                                    ret = FileBon.Signiere(zBon, zBon.bonArt != Bon.BonArt.Null );
                                    // When unsigned, an info line "Sicherheitseinrichtung
                                    // ausgefallen" with the first line's number, date, waiters and
                                    // area is put first. An outage start is recorded on the entry
                                    // used, or, when no entry was found, on every signature entry
                                    // that has no start yet.
                                    if (!ret.signiert)
                                    {
                                        // Signatur ausgefallen Meldung im Beleg
                                        Bon ftBon = bonList[0];
                                        Bon fBon = new Bon(Bon.BonArt.Bar, Bon.Zeile.Info, "Sicherheitseinrichtung ausgefallen", 0)
                                        {
                                            KassenID = Globals.StammDaten.KassenID
                                        };
                                        fBon.setDate( ftBon.BelegDatumUhrzeit, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h );
                                        fBon.BelegNummer = ftBon.BelegNummer;
                                        fBon.Bediener = ftBon.Bediener;
                                        fBon.BedienerBon = ftBon.BedienerBon;
                                        fBon.bereich.Copy(ftBon.bereich);
                                        bonList.Insert( 0, fBon );

                                        // Ausfall begin
                                        if (ret.sig == null)
                                        {
                                            List<IStamm> lstSig = Globals.StammDaten.getIStammDaten(stStammSig);
                                            if ( lstSig != null )
                                            {
                                                lstSig.ForEach(l => {
                                                    if ( ((StammSignatur)l).Ausfall_begin(true, false) == new DateTime(0) )
                                                    {
                                                        ((StammSignatur)l).Ausfall_begin( DateTime.Now );
                                                    }
                                                } );
                                                Globals.StammDaten.Save(stStammSig);
                                            }
                                        }
                                        else
                                        {
                                            if ( ret.sig.Ausfall_begin(true, false) == new DateTime(0) )
                                            {
                                                ret.sig.Ausfall_begin(DateTime.Now);
                                                Globals.StammDaten.Save(stStammSig);
                                            }
                                        }
                                    }
                                }
                                // The receipt is exported after numbering and signing, including
                                // the info line if one was added.
                                FileBon.ExportEinzelBon(Globals.StammDaten, bonList, false);
                                break;
                        }
                    }
                }
                // NoSumm lists are exported unchanged as well.
                if (art == FileBon.BonArt.NoSumm )
                {
                    FileBon.ExportEinzelBon(Globals.StammDaten, bonList, false);
                }

                // Mehrere Zeilen an Bonliste anhängen
                if (outFile != null)
                {
                    // All lines are appended at the end of the file; binary records get
                    // consecutive indices after the existing ones.
                    outFile.Seek(0, SeekOrigin.End);
                    if (!bIsBinary)
                    {
                        StreamWriter writer = new StreamWriter(outFile, new UTF8Encoding( false ));
                        for (int i = 0; i < bonList.Count; i++)
                        {
                            Bon zeile = bonList[i];
                            writer.WriteLine(zeile.toCSV());
                        }
                        writer.Flush();
                        writer.Close();
                    }
                    else
                    {
                        // Neuer binärer Block(400 byte)
                        int nCountBin = (int)(outFile.Length - BinHeaderSize) / Bon.SatzLaenge;
                        for (int i = 0; i < bonList.Count; i++)
                        {
                            byte[] bb = bonList[i].toBinary(nCountBin + i);
                            outFile.Write(bb, 0, bb.Length);
                        }
                        ret.success = true;
                    }
                }
                outFile.Close();
            }
            catch (Exception ex)
            {
                // The message names the file and the list kind; ShortMessage holds only the
                // exception text.
                string strError = @"FileBon(" + FileName + @")::AddListe(List<Bon>BonList," + Enum.GetName(typeof(FileBon.BonArt), art) + ")\n" + ex.Message;
                ret.AddMessage(strError, false);
                ret.ShortMessage = ex.Message;
                Log(strError);
            }
            finally
            {
                // An early return or an error also releases the exclusively opened journal.
                outFile?.Close();
            }
            return ret;
        }

        /// <summary>
        /// Cuts the last receipt off a binary journal. Walking back from the end, it finds the
        /// first record whose receipt number, circle or invoice number differs from the last
        /// record's, and truncates the file right after that record. Text files and files without
        /// records are left as they are and give false.
        /// </summary>
        public static bool RemoveLast(string FileName)
        {
            // EndBon aus Datei lesen
            // und Dateiversion checken
            try
            {
                Stream iStream = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);

                if (iStream == null)
                    return false;

                string strVer;
                if (!IsBinary(iStream, out strVer))
                {
                    Log("FileBon::RemoveLast(" + FileName + ") Textdatei nicht unterstützt");
                    iStream.Close();
                    return false;
                }
                if (iStream.Length < BinHeaderSize + Bon.SatzLaenge)
                {
                    Log("FileBon::RemoveLast(" + FileName + ") Keine Daten");
                    iStream.Close();
                    return false;
                }
                iStream.Seek(0, SeekOrigin.End);
                // 	Zeile mit der selben Beleg-Nr. löschen
                int lastbelegnr = -1;
                int lastbelegkreis = -1;
                int lastrenr = -1;
                byte[] dataLine = new byte[Bon.SatzLaenge];
                while (iStream.Position > BinHeaderSize)
                {
                    // Step back one record, read it, and step back again, so the next pass reads
                    // the record before it.
                    long pos = iStream.Seek(-Bon.SatzLaenge, SeekOrigin.Current);
                    iStream.Read(dataLine, 0, dataLine.Length);
                    iStream.Seek(pos, SeekOrigin.Begin);
                    int nItem = (int)(pos - BinHeaderSize) / Bon.SatzLaenge;
                    Bon zeile = new Bon();
                    zeile.fromBinary(dataLine, nItem, 0, false, false);
                    if (lastbelegnr < 0)
                        lastbelegnr = zeile.BelegNummer;
                    if (lastbelegkreis < 0)
                        lastbelegkreis = zeile.BelegKreis;
                    if (lastrenr < 0)
                        lastrenr = zeile.ReNummer;
                    if (lastbelegnr != zeile.BelegNummer || lastbelegkreis != zeile.BelegKreis || lastrenr != zeile.ReNummer)
                    {
                        iStream.SetLength(pos + Bon.SatzLaenge);
                        break;
                    }
                }
                iStream.Flush();
                iStream.Close();
            }
            catch (Exception ex)
            {
                string error = "FileBon::RemoveLast(" + FileName + ") " + ex.Message;
                Log(error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Answers that let booking on the area go ahead.
        /// </summary>
        public static bool IsTiAnt_OK(FileBon.TischAntwort tiAnt)
        {
            if ( tiAnt == TischAntwort.TIA_OK || tiAnt == TischAntwort.TIA_LEER || tiAnt == TischAntwort.TIA_NEU ||
                tiAnt == TischAntwort.TIA_TINUM )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Display text for an answer: OK shows the open sum, BESETZT the owning waiter, NOTISCH
        /// asks for input, and any answer without its own text shows its enum name after "Fehler:".
        /// </summary>
        public static string getTiantMessage(FileBon.TischAntwort TiAnt, Bereich bereich, int nBediener, long nSum)
        {
            string sTi = bereich.BereichString() + " ";
            if ( TiAnt == TischAntwort.TIA_OK )
            {
                return ( sTi + "Su: " + helper.Ziff2Komm( nSum, ',' ));
            }
            if (TiAnt == TischAntwort.TIA_TIGESP)
            {
                return (sTi + "gesperrt");
            }
            if (TiAnt == TischAntwort.TIA_NOTISCH)
            {
                return (Stamm.BereichName(bereich.art, false) + " Eingabe?");
            }
            if (TiAnt == TischAntwort.TIA_LEER)
            {
                return (sTi + "leer");
            }
            if (TiAnt == TischAntwort.TIA_BESETZT)
            {
                return (sTi + "belegt von Bediener: " + nBediener.ToString() + " " + Globals.StammDaten?.getStammKellnerDisplay( nBediener ));
            }
            if (TiAnt == TischAntwort.TIA_NEU)
            {
                return (sTi + "neu angelegt");
            }
            if (TiAnt == TischAntwort.TIA_ZUKLEIN)
            {
                return (sTi + "zu klein");
            }
            if (TiAnt == TischAntwort.TIA_ZUGROSS)
            {
                return (sTi + "zu groß");
            }
            if (TiAnt == TischAntwort.TIA_TINUM)
            {
                return (sTi);
            }
            if (TiAnt == TischAntwort.TIA_TIGESP)
            {
                return (sTi + "gesperrt");
            }
            if (TiAnt == TischAntwort.TIA_NERLAUB)
            {
                return (sTi + "nicht erlaubt");
            }
            if (TiAnt == TischAntwort.TIA_BLOCK)
            {
                return (sTi + "blockiert");
            }
            return (sTi + "Fehler: " + Enum.GetName(typeof(TischAntwort), TiAnt));
        }

        /// <summary>
        /// Checks whether waiter nBediener may book on the area and reports its state, with nSum
        /// set to the area's open amount. Waiter checks (enabled, table range, area-kind limits)
        /// come first, then getBereichStatus counts the area's records. A new area is refused to
        /// waiters limited to existing tables, reported as TIA_LEER when its kind does not allow
        /// opening empty areas, or else opened with a Leer line and reported as TIA_NEU.
        /// </summary>
        public TischAntwort AskBereich(Bereich bereich, ref int nBediener, out long nSum )
        {
            long ti = bereich.nName;
            TischAntwort pReturn = TischAntwort.TIA_OK;
            nSum = 0;
            StammBediener stKel = null;
            StammBereich stBereich = Globals.StammDaten?.getStammBereich(bereich.art, false);
            if (nBediener > 0)
            {
                stKel = Globals.StammDaten?.getStammKellner(nBediener, false, true );
                if (stKel == null || !stKel.Enable || bereich == null )
                {
                    Log("AskBereich: Bereich {0} {1} Bediener {2} ist {3} -> Nicht Erlaubt", bereich.Name, bereich == null ? "ist null" : "", nBediener, stKel == null ? "null" : ( !stKel.Enable ? "gesperrt" : "" ) );
                    return TischAntwort.TIA_NERLAUB;
                }
                // A range applies only when TiLow < TiHigh. Example: with TiLow 10 and TiHigh 20,
                // table 5 gives TIA_ZUKLEIN and table 25 gives TIA_ZUGROSS.
                if (bereich.art == BereichArt.Tisch && stKel.TiLow < stKel.TiHigh)
                {
                    if (ti < stKel.TiLow)
                        return TischAntwort.TIA_ZUKLEIN;
                    if (ti > stKel.TiHigh)
                        return TischAntwort.TIA_ZUGROSS;
                }
                // With KB_BEREICH_LIMIT, an area kind whose KB_NUREIGENE flag is not set is
                // refused outright.
                if (stKel.KB_BEREICH_LIMIT)
                {
                    if (!stKel.KB_NUREIGENE_TISCH && bereich.art == BereichArt.Tisch)
                    {
                        return TischAntwort.TIA_NERLAUB;
                    }
                    if (!stKel.KB_NUREIGENE_KUNDE && bereich.art == BereichArt.Kunde)
                    {
                        return TischAntwort.TIA_NERLAUB;
                    }
                    if (!stKel.KB_NUREIGENE_ZIMMER && bereich.art == BereichArt.Zimmer)
                    {
                        return TischAntwort.TIA_NERLAUB;
                    }
                    if (!stKel.KB_NUREIGENE_AUFTR && bereich.art == BereichArt.Auftrag)
                    {
                        return TischAntwort.TIA_NERLAUB;
                    }
                }
            }
            int nBedien = 0;
            long nBSum = 0;
            bool bTBLOCK = false;
            int nBereichStatus = getBereichStatus( bereich, out nBedien, out nBSum, out bTBLOCK );
            nSum = nBSum;
            if ( nBereichStatus == 0 )
            {
                // neuer Tisch
                if (stKel?.KB_NURVORH_TISCH == true && bereich.art == BereichArt.Tisch)
                {
                    Log("AskBereich: Bereich {0} Bediener {1}-{2} darf nur auf vorhandene Bereiche bonieren", 
                        bereich.Name, nBediener, stKel?.Display ?? "" );
                    return TischAntwort.TIA_NERLAUB;
                }
                if (stBereich.LEER_BELEGEN == false)
                {
                    return TischAntwort.TIA_LEER;
                }
                // The Leer line carries the area number, so the area has a record in the file from
                // now on.
                BonListe tiList = new BonListe( new Bon( Bon.BonArt.Leer, Bon.Zeile.BonZeile, "Leer " + stBereich.Display, 0 ) { BedienerBon = nBediener } );
                tiList.Bediener = nBediener;
                tiList.setNummer( bereich, false );
                AddListe( tiList, FileBon.BonArt.NoSumm );
                return TischAntwort.TIA_NEU;
            }
            else
            {
                if (nBediener > 0 && stKel != null )
                {
                    // Another waiter owns the area, and nBediener now names the owner. Waiters
                    // without KB_BEREICH_LIMIT get TIA_BESETZT for kinds whose KB_NUREIGENE flag
                    // is set; for tables this applies only without KB_SCHANK_BURSCH.
                    if (nBereichStatus > 0 && nBedien != 0 && nBediener != nBedien)
                    {
                        nBediener = nBedien; // für TIA_BESETZT
                        if (!stKel.KB_BEREICH_LIMIT)
                        {
                            if ( ( bereich.art == BereichArt.Tisch && stKel.KB_NUREIGENE_TISCH && !stKel.KB_SCHANK_BURSCH ) ||
                                ( bereich.art == BereichArt.Zimmer && stKel.KB_NUREIGENE_ZIMMER ) ||
                                ( bereich.art == BereichArt.Kunde && stKel.KB_NUREIGENE_KUNDE ) ||
                                ( bereich.art == BereichArt.Auftrag && stKel.KB_NUREIGENE_AUFTR ) )
                            {
                                return TischAntwort.TIA_BESETZT;
                            }
                        }
                    }
                }
            }
            // offener Tisch
            if (nBSum == 0)
            {
                // An area whose lines add up to zero counts as empty, even when it has records.
                return TischAntwort.TIA_LEER;
            }
            // A blocked area is refused only to waiters other than its owner.
            if ( bTBLOCK && nBedien != 0 && nBediener != nBedien )
                return TischAntwort.TIA_BLOCK;
            return pReturn;
        }

        /// <summary>
        /// Tells whether a record's area belongs to the searched area. Kel and ohnePlatzNr must
        /// match. Seat 0 in the search matches every seat with the same nam, and any other seat
        /// must match exactly. Example: searching seat 0 of a table matches its seats 1 and 2,
        /// while searching seat 2 matches only seat 2.
        /// </summary>
        bool PlatzFilter( Bereich bereich, Bereich bereichBon )
        {
            int nPlatz = bereich.Platz;
            int nPlatzBon = bereichBon.Platz;
            int nKel = bereich.Kel;
            int nKellBon = bereichBon.Kel;
            if (nKel != nKellBon)
                return false;
            if (bereich.ohnePlatzNr != bereichBon.ohnePlatzNr)
                return false;
            // Ist nPlatz = 0, dann alle Tische mit dieser TiNum zum filter
            if (nPlatz == 0)
                return bereich.nam == bereichBon.nam;
            return nPlatz == nPlatzBon;
        }

        /// <summary>
        /// Counts the area's records in the current month file, whose path CheckIfMonatExists sets
        /// first, and returns the count. nSum gets their total, nBediener the first non-zero
        /// waiter, and bTBLOCK whether any record is blocked. 0 means no records or no file; the
        /// file is opened exclusively for the read.
        /// </summary>
        private int getBereichStatus(Bereich bereich, out int nBediener, out long nSum, out bool bTBLOCK )
        {
            nBediener = 0;
            nSum = 0;
            bTBLOCK = false;

            if (!CheckIfMonatExists(Globals.StammDaten?.TagEnde ?? 0, Globals.StammDaten?.TagEnde24h ?? false ) ) return 0; // Keine Sätze, da auch kein Tisch

            int bonCnt = 0; // Anzahl in dieser Bedienung gebuchter PLUs
            try
            {
                Bon bon = new Bon();
                // Datei lesen
                Stream iStream = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if (iStream != null)
                {
                    StreamReader reader = new StreamReader(iStream);
                    string strVer;
                    bool bIsBinary = IsBinary(iStream, out strVer);
                    bool bV236 = strVer.Equals("2.36.00");
                    bool bV241 = isV241(strVer);
                    if (bIsBinary) reader.BaseStream.Position = BinHeaderSize;

                    while (bIsBinary ? reader.BaseStream.Position < reader.BaseStream.Length : !reader.EndOfStream)
                    {
                        if (bIsBinary)
                        {
                            if (reader.BaseStream.Length - reader.BaseStream.Position < Bon.SatzLaenge)
                                break;
                            int countRead = (int)(reader.BaseStream.Position - BinHeaderSize) / Bon.SatzLaenge;
                            // Beschränktes Pre Filtering ohne besonderen Aufwand
                            byte[] data = new byte[Bon.SatzLaenge];
                            // The raw area kind is checked right after reading, before the record
                            // is parsed.
                            reader.BaseStream.Read(data, 0, data.Length);
                            // immer vor Abrechnung
                            if (Bon.bereichArtFromRaw(data) != bereich.art )
                            {
                                continue;
                            }
                            Bon readBon = new Bon();
                            readBon.fromBinary(data, countRead, 0, bV236, bV241);
                            if (!PlatzFilter(bereich, readBon.bereich))
                            {
                                continue;
                            }
                            bon = readBon;
                        }
                        else
                        {
                            string tmpStr = string.Empty;
                            // lese normale Zeilen
                            tmpStr = reader.ReadLine();
                            if (tmpStr.Length == 0 || !AbrFilter.IsData(tmpStr))
                            {
                                continue;
                            }
                            // Beschränktes Pre Filtering ohne besonderen Aufwand
                            string[] parts = tmpStr.Split(";".ToCharArray());
                            if (parts.Length + 6 < CSV.ElementAnz(sBonKopf))
                            {
                                // Zeile fehlen
                                continue;
                            }
                            // Text lines reuse one Bon, which is reset before each parse.
                            bon.Default(0);
                            bon.fromCSV(parts, 0, null);
                            // immer vor Abrechnung
                            if (bon.bereich.art != bereich.art)
                            {
                                continue;
                            }
                            if (!PlatzFilter(bereich, bon.bereich))
                            {
                                continue;
                            }
                        }
                        if (!bTBLOCK && bon.TBLOCK_RC )
                            bTBLOCK = true;
                        nSum += bon.BetragGesamt;
                        if (nBediener == 0)
                            nBediener = bon.Bediener;
                        bonCnt++;
                    }
                    // Datei schließen
                    iStream.Close();
                }
            }

            catch (Exception ex)
            {
                Log("getBereichStatus({0}) Typ:{1} Suche={2} {3}", FileName, bereich.strArt, bereich.Name, ex.Message );
            }

            return bonCnt;
        }

        /// <summary>
        /// Returns the area's records from the current file; for the changing operations it also
        /// rewrites the whole file. The file then holds the header, all kept records with new
        /// consecutive indices, and the replacement lines. Block and Unblock keep every record and
        /// change the flag on the area's ones; Remove and Replace drop the area's records, and
        /// Replace appends replace. Afterwards the area's export file is rewritten (Replace) or
        /// deleted (Remove).
        /// </summary>
        public List<Bon> getByBereichNum( BereichStatus sStat, Bereich bereich, List<Bon> replace = null )
        {
            bool bAendern = ( ( sStat == FileBon.BereichStatus.Remove ) || ( sStat == FileBon.BereichStatus.Replace ) || 
                ( sStat == FileBon.BereichStatus.Block ) || (sStat == FileBon.BereichStatus.Unblock) ); // ja, wir müssen aendern
            List<Bon> bonlist = new List<Bon>();
            List<Bon> aenderList = new List<Bon>();
            // Without a current file only Replace goes on, creating the file with a header.
            if (!CheckIfMonatExists(Globals.StammDaten?.TagEnde ?? 0, Globals.StammDaten?.TagEnde24h ?? false) && sStat != BereichStatus.Replace)
            {
                return bonlist; // Keine Sätze, da auch kein Tisch
            }
            Stream iStream = null;
            try
            {
                // Anlegen, falls nicht existiert
                if (!System.IO.File.Exists(FileName))
                {
                    string pfad = Path.GetDirectoryName(FileName);
                    if (!System.IO.Directory.Exists(pfad)) Directory.CreateDirectory(pfad);
                }
                // Datei lesen
                iStream = SafeReadWrite.Open(FileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                if (iStream != null)
                {
                    IsBinary( iStream, out string strVer );
                    bool bV236 = strVer.Equals("2.36.00");
                    bool bV241 = isV241( strVer );
                    // A file shorter than the header is recreated, and a zero-length file simply
                    // gets the header.
                    if (iStream.Length < BinHeaderSize)
                    {
                        if (iStream.Length != 0)
                        {
                            iStream.Close();
                            iStream = SafeReadWrite.Open(FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                        }
                        WriteBinHeader(iStream);
                    }
                    // alle Datensätze einzeln prüfen
                    int nBinItemCnt = (int)(iStream.Length - BinHeaderSize) / Bon.SatzLaenge;
                    // Positionieren hinter Header
                    iStream.Seek(BinHeaderSize, SeekOrigin.Begin);
                    // Every record is read, because the rewrite needs all of them.
                    for (int countRead = 0; countRead < nBinItemCnt; countRead++)
                    {
                        byte[] data = new byte[Bon.SatzLaenge];
                        iStream.Read(data, 0, data.Length);
                        Bon readBon = new Bon();
                        readBon.fromBinary(data, countRead, 0, bV236, bV241 );
                        if (readBon.bereich.art == bereich.art && PlatzFilter(bereich, readBon.bereich))
                        {
                            if (sStat == BereichStatus.Block || sStat == BereichStatus.Unblock)
                            {
                                // Matching records keep their place in the rewritten file, with
                                // only the block flag changed.
                                readBon.TBLOCK_RC = sStat == BereichStatus.Block;
                                aenderList.Add(readBon);
                            }
                            bonlist.Add(readBon);
                        }
                        else if (bAendern)
                        {
                            aenderList.Add(readBon);
                        }
                    }
                    // The file is rewritten in place from offset 0 and cut at the new end, because
                    // dropping records shortens it.
                    if ( aenderList.Count > 0 || sStat == BereichStatus.Remove || sStat == BereichStatus.Replace )
                    {
                        // speichern ggfls gesperrt/ blockiert wurden die Bons geändert
                        iStream.Seek(0, SeekOrigin.Begin);
                        WriteBinHeader(iStream);
                        int n = 0;
                        for (; n < aenderList.Count; n++)
                        {
                            // Indices restart at 0 because the file is rebuilt from the header.
                            byte[] aBin = aenderList[n].toBinary(n);
                            iStream.Write(aBin, 0, aBin.Length);
                        }
                        if ( replace != null && sStat != BereichStatus.Remove)
                        {
                            for (int i = 0; i < replace.Count; i++ )
                            {
                                byte[] aBin = replace[i].toBinary(n + i);
                                iStream.Write(aBin, 0, aBin.Length);
                            }
                        }
                        iStream.SetLength(iStream.Position);
                    }
                    // Datei schließen
                    iStream.Close(); iStream = null;
                }
            }

            catch (Exception ex)
            {
                Log(string.Format("FileBon.cs getByBereichNum({0}) Typ:{1}/{2} Suche={3} - {4} {5}", FileName, bereich.art, bereich.strArt, bereich.Name, ex.GetType(), ex.Message ) );
            }

            if (iStream != null) iStream.Close();

            // The export follows the area's new content. For Remove, the path of its export file
            // is built from KassenID, strArt and nName, and that file is deleted.
            if (sStat == BereichStatus.Replace)
            {
                ExportEinzelBon(Globals.StammDaten, new BonListe(replace, false, false), true);
            }
            else if (sStat == BereichStatus.Remove)
            {
                string path = ExportEinzelPfad(Globals.StammDaten, new BonListe(replace, false, true), true);
                if (!string.IsNullOrEmpty(path))
                {
                    string file = Globals.StammDaten.KassenID + @" " + bereich.strArt + @" " + bereich.nName + @".csv";
                    file = Path.Combine(path, file);
                    file = file.Replace('*', '-');
                    System.IO.File.Delete(file);
                }
            }
            aenderList.Clear();
            return bonlist;
        }

        /// <summary>
        /// One list line per open area in FileName, read with the BEREICHE filter for the given
        /// kind and waiter, with amounts summed and lines counted. With bIgnorePlatz areas are
        /// keyed by kind and ohnePlatzNr and the seat is set to 0; otherwise they are keyed by kind
        /// and full name. The first part of a Kunde line's text, before the literal \n, becomes the
        /// line text.
        /// </summary>
        public List<Bon> getBereiche(int nBediener, BereichArt bereichArt, bool bIgnorePlatz)
        {
            List<Bon> rawTische = new List<Bon>();
            List<Bon> retTische = new List<Bon>();
            AbrFilter filter = new AbrFilter();
            filter.FilePos = 0;
            filter.bBereich = true;
            filter.bereichArt = bereichArt;
            filter.BereichNumTxt = "";
            filter.abrTyp = AbrTyp.BEREICHE;
            filter.nBediener = nBediener;

            readBonFile(FileName, ref rawTische, filter);
            var result = rawTische.GroupBy(b => bIgnorePlatz ? b.bereich.strArt + b.bereich.ohnePlatzNr : b.bereich.strArt + b.bereich.Name);
            foreach (var eintrag in result)
            {
                Bon bonTisch = new Bon(Bon.BonArt.Liste, Bon.Zeile.List, "", 0);
                Bon firstBon = eintrag.First();

                if ( firstBon != null )
                {
                    bonTisch.BelegDatumUhrzeit = firstBon.BelegDatumUhrzeit;
                    bonTisch.Text = firstBon.bereich.Name;

                    bonTisch.bereich.Copy(firstBon.bereich);
                    if (bIgnorePlatz)
                        bonTisch.bereich.Platz = 0;
                    bonTisch.Bediener = firstBon.Bediener;

                    bonTisch.FileName = FileName; // !!
                }

                foreach (Bon zeile in eintrag)
                {
                    bonTisch.AnzZeilen++;
                    bonTisch.betragArr.Add(zeile.betragArr);
                    if (zeile.ZeileArt == Bon.Zeile.Kunde)
                    {
                        // Kunde/Bemerkung
                        string[] subStr = zeile.Text.Split(new string[] { "\\n" }, StringSplitOptions.None);
                        if (subStr.Count() > 0)
                        {
                            bonTisch.Text = subStr[0];
                        }                        
                    }
                }
                retTische.Add(bonTisch);
            }
            return retTische;
        }

        /// <summary>
        /// Open areas of all kinds, with seats ignored, put into buckets by BereichArt value
        /// (Stamm.MAXBEREICH slots). Equal areas within one kind are merged and their totals added;
        /// kinds outside the array range are skipped.
        /// </summary>
        public List<BereichBed>[] getAllBereichNum()
        {
            List<BereichBed>[] retTische = new List<BereichBed>[Stamm.MAXBEREICH];
            for (int i = 0; i < Stamm.MAXBEREICH; i++)
            {
                retTische[i] = new List<BereichBed>();
            }
            List<Bon> bons = getBereiche( 0, BereichArt.BAR, true );
            for (int i = 0; i < bons.Count; i++)
            {
                Bon bon = bons[i];
                if ( retTische.Length > (int)bon.bereich.art && (int)bon.bereich.art >= 0 )
                {
                    int entry = retTische[(int)bon.bereich.art].FindIndex(f => f.bereich.Equals(bon.bereich, false));
                    if (entry == -1)
                    {
                        retTische[(int)bon.bereich.art].Add(new BereichBed(bon.bereich, bon.Bediener, bon.BetragGesamt) { strKunde = bon.Text });
                    }
                    else
                    {
                        retTische[(int)bon.bereich.art][entry].nBetrag += bon.BetragGesamt;
                    }
                }
            }
            return retTische;
        }


        /// <summary>
        /// With bBonFile, returns the receipts since the last day close, or in Kel mode since the
        /// waiter's last close, condensed per receipt and ordered by time, optionally limited to
        /// one payment type. Otherwise returns the open areas ordered by kind, number and name. The
        /// list is empty when the current month file does not exist.
        /// </summary>
        public List<Bon> getListe(BereichArt bereichArt, int nFilterBediener, bool bBonFile, ZahlArt za)
        {
            List<Bon> retTische = new List<Bon>();

            if (!CheckIfMonatExists(Globals.StammDaten?.TagEnde ?? 0, Globals.StammDaten?.TagEnde24h ?? false ) ) return retTische; // Keine Sätze, da auch kein Tisch

            if (FileName == null)
            {
                return retTische;
            }
            AbrFilter filter = new AbrFilter();

            if ( bBonFile )
            {
                Bon end = FindLastAbre(FileName, nFilterBediener == 0 ? TagMonatAbre.ABR.Tag : TagMonatAbre.ABR.Kel, nFilterBediener, out string strDisplay);
                // When there is no close to start from (the carry-over is still the last record,
                // or the day or month is already closed), the list is empty.
                if ( end == null )
                {
                    return retTische;
                }

                filter.bAbLetzterAbr = true;
                filter.abrMode = Globals.StammDaten.KellDienstAbr && nFilterBediener > 0 ? TagMonatAbre.ABR.Kel : TagMonatAbre.ABR.Tag;
                filter.nBediener = nFilterBediener;
                filter.abrTyp = AbrTyp.BONLIST;
                filter.FilePos = 0;
                if (za != ZahlArt.none)
                    filter.zahlArt = za;
                List<Bon> tmpList = new List<Bon>();
                readBonFile(FileName, ref tmpList, filter);
                retTische = rawToBonList( tmpList, FileName, Globals.StammDaten.sysNetto, filter.strWildcard );
                retTische = retTische.OrderBy(b => b.BelegDatumUhrzeit.Ticks).ToList();
            }
            else
            {
                retTische = getBereiche(nFilterBediener, bereichArt, false );
                retTische = retTische.OrderBy(b => b.bereich.art).ThenBy( c => c.bereich.nNum).ThenBy( d => d.bereich.Name).ToList();
            }
            return retTische;
        }

        /// <summary>
        /// Condenses raw records into one list line per receipt, grouped by number, circle, invoice
        /// number and exact time. Null, Start, ECR and close receipts are shown by their marker
        /// line, and single-line receipts by a copy of that line. Other receipts get a line built
        /// from the first record with line count, amounts by tax type, payments and the end line's
        /// flags; stock groups are left out. A non-empty strTextFilter keeps only receipts with a
        /// line containing it, ignoring case.
        /// </summary>
        private static List<Bon> rawToBonList(List<Bon>tmpList, string FileName, bool bNetto, string strTextFilter )
        {
            // gleich mit Linq gruppieren
            List<Bon> retArr = new List<Bon>();

            // The exact timestamp is part of the key, so unnumbered records written at different
            // times form separate receipts.
            var belegGroup = tmpList.GroupBy(b => new { rechn = b.BelegNummer, kreis = b.BelegKreis, nr = b.ReNummer, bonlang = b.BelegDatumUhrzeit.Ticks });
            foreach (var eintrag in belegGroup)
            {
                if (!string.IsNullOrEmpty(strTextFilter))
                {
                    // Abbruch wenn Text nicht enthalten
                    if (eintrag.FirstOrDefault(f => !string.IsNullOrEmpty(f.Text) && f.Text.IndexOf(strTextFilter, StringComparison.InvariantCultureIgnoreCase) >= 0) == null )
                        continue;
                }
                // Marker lines are Null and Start records, ECR records and the end lines of
                // closes.
                Bon BonX = eintrag.FirstOrDefault(b => b.bonArt == Bon.BonArt.Null || b.bonArt == Bon.BonArt.Start || b.bonArt == Bon.BonArt.ECR || (b.bonArtAbr && b.IsBonEnde()));

                if (BonX != null )
                {
                    Bon bon = new Bon(BonX);
                    bon.FileName = FileName;
                    bon.TOFFEN_RC = false;
                    bon.ZeileArt = Bon.Zeile.List;
                    bon.AnzZeilen = 1;

                    retArr.Add(bon);
                }
                else
                {
                    BonX = eintrag.FirstOrDefault(b => b.ZeileArt == Bon.Zeile.BonEinzel);
                    if ( BonX != null )
                    {
                        // Einzelbeleg
                        Bon bon = new Bon( BonX );
                        bon.Text = bon.strBelegTxt;
                        bon.FileName = FileName;
                        bon.bonArt = Bon.BonArt.Liste;
                        bon.ZeileArt = Bon.Zeile.List;
                        bon.TOFFEN_RC = false;
                        bon.AnzZeilen = 1;
                        // In net mode the tax amount of a single-line receipt is converted with
                        // its rate.
                        if (bNetto)
                            bon.BetragMwst = helper.toNetto(bon.BetragMwst, bon.MWST);
                        bon.arrZahlArt.Clear();
                        bon.arrZahlArt.Add(bon.zahlArt, (int)bon.Betrag(false));
                        retArr.Add(bon);
                    }
                    else
                    {
                        BonX = eintrag.First();
                        if (BonX != null && BonX.bonArt != Bon.BonArt.Lager && BonX.ZeileArt != Bon.Zeile.LagUeb)
                        {
                            Bon bon = new Bon(BonX);
                            bon.Text = bon.strBelegTxt;
                            bon.FileName = FileName;
                            bon.arrZahlArt.Clear();
                            bon.betragArr.Clear();
                            bon.Umsatz = 0;
                            bon.bonArt = Bon.BonArt.Liste;
                            bon.ZeileArt = Bon.Zeile.List;
                            bon.TOFFEN_RC = false;
                            foreach (Bon zeile in eintrag)
                            {
                                if (zeile.ZeileArt == Bon.Zeile.Kunde)
                                {
                                    bon.Kunde = zeile.Text;
                                }
                                else if ( zeile.ZeileArt != Bon.Zeile.Info || zeile.Text.Length != 0 )
                                {
                                    // Summe
                                    if (zeile.IsBonEnde())
                                    {
                                        // wegen Ende und MwSt
                                        bon.Base64Signatur = zeile.Base64Signatur;
                                        bon.zahlArt = zeile.zahlArt;
                                        bon.TSTOR_RC = zeile.TSTOR_RC;
                                        bon.THAUS_RC = zeile.THAUS_RC;
                                        // The end line's payment is its total minus the payments
                                        // already recorded from ZahlArt lines before it. Example:
                                        // a total of 3000 after a card payment line of 2000 adds
                                        // 1000 under the end line's payment type.
                                        bon.arrZahlArt.Add(zeile.zahlArt, (int)zeile.Betrag(false) - bon.arrZahlArt.Sum); // negativ bei Trinkgeld
                                    }
                                    else
                                    {
                                        // Zahlarten von Kassa nur einmal berücksichtigen
                                        if ( zeile.ZeileArt == Bon.Zeile.ZahlArt )
                                        {
                                            // Payment lines add their amount under their own type.
                                            bon.arrZahlArt.Add( zeile.zahlArt, (int)zeile.Betrag(false));
                                        }
                                        if ( zeile.TSPA_RC || zeile.TPLU_RC  || zeile.ZeileArt == Bon.Zeile.SpaZeile || zeile.ZeileArt == Bon.Zeile.Gutschein || zeile.ZeileArt == Bon.Zeile.Kassa )
                                        {
                                            // Only item-type lines count toward AnzZeilen and the
                                            // tax-split amounts, which are net in net mode.
                                            bon.AnzZeilen++;
                                            bon.betragArr.Add(zeile.mwstTyp, (int)zeile.Betrag(bNetto));
                                        }
                                    }
                                }
                            }
                            retArr.Add(bon);
                        }
                    }
                }
            }
            return retArr;
		}

        /// <summary>
        /// Stock receipts and carried stock (LAGER_ZUG) of the current month file, sorted by time.
        /// </summary>
        public List<Bon> getLagListe()
        {
            List<Bon> retTische = new List<Bon>();

            if (!CheckIfMonatExists(Globals.StammDaten?.TagEnde ?? 0, Globals.StammDaten?.TagEnde24h ?? false)) return retTische; // Keine Sätze, da auch kein Tisch

            if (FileName == null)
            {
                return retTische;
            }
            AbrFilter filter = new AbrFilter();

            filter.abrTyp = AbrTyp.LAGER_ZUG;
            readBonFile(FileName, ref retTische, filter);
            retTische.Sort((x, y) => { return DateTime.Compare(x.BelegDatumUhrzeit, y.BelegDatumUhrzeit); });
            return retTische;
        }

        /// <summary>
        /// Tells from the header marker whether a file is binary, and returns the seven-character
        /// version text stored after it. A file with a trailing partial record is first cut back to
        /// whole records. Example: header, two records and 37 extra bytes are truncated to header
        /// plus two records. Files shorter than the header count as text.
        /// </summary>
        public static bool IsBinary(string strFileName, out string strKassaVer)
        {
            string str = "";
            strKassaVer = "";
            FileInfo fi = new FileInfo(strFileName);
            if (fi.Length < BinHeaderSize) return false;
            if ((fi.Length - BinHeaderSize) % Bon.SatzLaenge != 0)
            {
                /* Anfuegen an geloeschten Anhang*/
                using (Stream test = SafeReadWrite.Open(strFileName, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                {
                    // Anzahl voller Bloecke
                    Int64 nBinItemCnt = (int)(test.Length - BinHeaderSize) / Bon.SatzLaenge;
                    Int64 nLength = BinHeaderSize + (nBinItemCnt * Bon.SatzLaenge);
                    test.SetLength(nLength);
                    test.Flush();
                    test.Close();
                }
            }
            using (Stream test = SafeReadWrite.Open(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                if (test == null) return false;
                // Version lesen
                byte[] name = new byte[BinHeadVersion.Length];
                test.Read(name, 0, name.Length);
                str = UTF8Encoding.UTF8.GetString(name);
                name = new byte[7];
                // One byte after the marker is skipped: the '-' that WriteBinHeader writes before
                // the version.
                test.Read(name, 0, 1); // skip
                test.Read(name, 0, name.Length);
                strKassaVer = UTF8Encoding.UTF8.GetString(name);
                test.Close();
            }
            if (str == BinHeadVersion)
                return true;
            return false;
        }
        /// <summary>
        /// Same test on an open stream; it moves the stream position to the header and may shorten
        /// the stream.
        /// </summary>
        public static bool IsBinary(Stream iStream, out string strKassaVer)
        {
            strKassaVer = "";
            if (iStream == null ) return false;
            long nFilelen = iStream.Length;
            if (nFilelen < BinHeaderSize ) return false;
            if ((nFilelen - BinHeaderSize) % Bon.SatzLaenge != 0)
            {
                /* Anfuegen an geloeschten Anhang*/
                {
                    // Anzahl voller Bloecke
                    Int64 nBinItemCnt = (int)(iStream.Length - BinHeaderSize) / Bon.SatzLaenge;
                    Int64 nLength = BinHeaderSize + (nBinItemCnt * Bon.SatzLaenge);
                    iStream.SetLength(nLength);
                    iStream.Flush();
                }
            }
            byte[] name = new byte[BinHeadVersion.Length];
            iStream.Seek(0, SeekOrigin.Begin);
            iStream.Read(name, 0, name.Length);
            string str = UTF8Encoding.UTF8.GetString(name);
            name = new byte[7];
            iStream.Read(name, 0, 1); // skip
            iStream.Read(name, 0, name.Length);
            strKassaVer = UTF8Encoding.UTF8.GetString(name);
            return str == BinHeadVersion;
        }

        /// <summary>
        /// A summary line is any Start, Null or Uebertrag record, or a BonEinzel, BonEnde or
        /// BonKurz line of the sales, invoice, delivery-note and close kinds. AddListe numbers,
        /// chains and signs this line.
        /// </summary>
        public static bool IsSummenZeile(Bon.BonArt bonArt, Bon.Zeile bonZeile)
        {
            // summen Zeile bestimmen
            if ( bonArt == Bon.BonArt.Start || bonArt == Bon.BonArt.Null || bonArt == Bon.BonArt.Uebertrag )
			{
                return true;
            }
            switch (bonArt)
            {
                case Bon.BonArt.Bar:
                case Bon.BonArt.Rechnung:
                case Bon.BonArt.Lieferschein:
                case Bon.BonArt.Kel:
                case Bon.BonArt.Tag:
                case Bon.BonArt.TagUnbar:
                case Bon.BonArt.Monat:
                case Bon.BonArt.MonUnbar:
                if (bonZeile == Bon.Zeile.BonEinzel || bonZeile == Bon.Zeile.BonEnde || bonZeile == Bon.Zeile.BonKurz )
					{
						return true;
					}
					break;
				default:
					break;
			}
            return false;
        }

        /// <summary>
        /// Opens the file exclusively and returns its last record that passes filt, as found by the
        /// stream overload, or for text files the line that FileBonCSV.LastBon picks. Returns null
        /// when the file cannot be opened; a read error closes the file and is rethrown.
        /// </summary>
        public static Bon LastBon(string FileName, FileBon.LastFilter filt = LastFilter.egal, int nFiltBediener = 0)
        {
            Bon retBon = null;
            // EndBon aus Datei lesen
            Stream iStream = SafeReadWrite.Open(FileName, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            if (iStream == null )
                return retBon;
            try
            {
                string strVer;
                if (IsBinary(iStream, out strVer))
                {
                    // letzten Datensatz lesen
                    retBon = LastBon(iStream, filt, nFiltBediener);
                }
                else
                {
                    StreamReader reader = new StreamReader(iStream, Encoding.UTF8);
                    List<string> inLines = SafeReadWrite.ReadLines(reader, 8000);
                    reader.Close();
                    retBon = FileBonCSV.LastBon(inLines);
                }
            }
            catch( Exception )
            {
                iStream.Close();
                throw;
            }
            iStream.Close();
            return retBon;
        }

        /// <summary>
        /// Walks the records backwards from the end and returns the first one that passes filt; an
        /// empty Bon of kind none comes back for a file without records. With BelegNr, records
        /// numbered 0 are passed over. Otherwise a candidate is a summary, day-close, AbrSum or
        /// Gutschein line, narrowed by the Abr filters. AbrKel without a waiter behaves as AbrTag.
        /// </summary>
        private static Bon LastBon(Stream iStream, FileBon.LastFilter filt = LastFilter.egal, int nFiltBediener = 0)
        {
            if (filt == LastFilter.AbrKel && nFiltBediener == 0)
                filt = LastFilter.AbrTag;
            Bon retBon = new Bon(Bon.BonArt.none, Bon.Zeile.BonZeile, "", 0);

            if (iStream == null)
                return retBon;

            // Fewer bytes than one record after the header count as an empty file.
            if ((int)(iStream.Length - BinHeaderSize) / Bon.SatzLaenge == 0)
                return retBon;

            byte[] name = new byte[7];
            // The version text sits right after the marker and the one-byte '-'.
            iStream.Seek( ( BinHeadVersion.Length + 1), SeekOrigin.Begin);
            iStream.Read(name, 0, name.Length);
            string strVer = UTF8Encoding.UTF8.GetString(name);
            bool bV236 = strVer.Equals("2.36.00");
            bool bV241 = isV241( strVer );
            byte[] dataLine = new byte[Bon.SatzLaenge];

            // Letzte Element (Bon)
            iStream.Seek(0, SeekOrigin.End);
            while (iStream.Position > BinHeaderSize)
            {
                long pos = iStream.Seek(-Bon.SatzLaenge, SeekOrigin.Current);
                iStream.Read(dataLine, 0, dataLine.Length);
                iStream.Seek(pos, SeekOrigin.Begin);
                int nItem = (int)(pos - BinHeaderSize) / Bon.SatzLaenge;
                Bon.BonArt lBonArt = Bon.bonArtFromRaw(dataLine);
                Bon.Zeile lZeile = Bon.zeileArtFromRaw( dataLine, nItem, 1, bV236 );
                int nLastBelNum = Bon.belegNummerFromRaw(dataLine);

                // Unnumbered records and all AbrKel candidates are parsed before the checks,
                // because AbrKel compares the parsed waiter.
                if (nLastBelNum == 0 || filt == LastFilter.AbrKel )
                {
                    retBon.Default(0);
                    retBon.bonArt = Bon.BonArt.none;
                    try
                    {
                        retBon.fromBinary(dataLine, nItem, 0, bV236, bV241);
                    }

                    catch( Exception ex )
                    {
                        Log("static Bon::LastBon.fromBinary(item = {0}) {1}", nItem, ex.Message);
                        continue;
                    }
                }

                // letzte Summen Zeile mit NULL -> signieren hat Beleg-Nr=0
                if ( filt != LastFilter.BelegNr || nLastBelNum != 0 )
                {
                    // TextMono and ECR_TxId lines are never returned, and day-close lines always
                    // qualify at this step.
                    if ( !IsSummenZeile( lBonArt, lZeile) )
                    {
                        // und für den Filter die da nicht rein sollen
                        if (lZeile == Bon.Zeile.TextMono || lZeile == Bon.Zeile.ECR_TxId)
                            continue;
                        switch (lBonArt)
                        {
                            // natürlich wichtig neben Summen Zeilen auch
                            case Bon.BonArt.Tag:
                            case Bon.BonArt.TagUnbar:
                                break;
                                default:
                                if ( lZeile != Bon.Zeile.AbrSum && lZeile != Bon.Zeile.Gutschein )
                                    continue;
                            break;
                        }
                    }
                    // falls nicht der erste als Tag-Abschluss gesucht wird
                    if (filt == LastFilter.AbrTag)
                    {
                        switch (lBonArt)
                        {
                            case Bon.BonArt.Monat:
                            case Bon.BonArt.MonUnbar:
                            case Bon.BonArt.Tag:
                            case Bon.BonArt.TagUnbar:
                            case Bon.BonArt.Uebertrag:
                                break;
                            default:
                                continue;
                        }
                    }
                    else if (filt == LastFilter.AbrMon)
                    {
                        switch (lBonArt)
                        {
                            case Bon.BonArt.Monat:
                            case Bon.BonArt.MonUnbar:
                            case Bon.BonArt.Uebertrag:
                                break;
                            default:
                                continue;
                        }
                    }
                    else if ( filt == LastFilter.AbrKel && !(lBonArt == Bon.BonArt.Monat || lBonArt == Bon.BonArt.MonUnbar || lBonArt == Bon.BonArt.Tag || lBonArt == Bon.BonArt.TagUnbar || lBonArt == Bon.BonArt.Uebertrag || ( lBonArt == Bon.BonArt.Kel && retBon.Bediener == nFiltBediener)))
                    {
                        continue;
                    }
                    // Records already parsed above are returned as they are; any other chosen
                    // record is parsed only now.
                    if (nLastBelNum == 0 || filt == LastFilter.AbrKel )
                        break;

                    // vorletze Belegzeile
                    retBon.Default(0);
                    retBon.bonArt = Bon.BonArt.none;
                    try
                    {
                        retBon.fromBinary(dataLine, nItem, 0, bV236, bV241);
                    }

                    catch( Exception ex )
                    {
                        Log("static Bon::LastBon.fromBinary(item = {0}) {1}", nItem, ex.Message );
                        continue;
                    }
                    break;
                }
            }
            return retBon;
        }

        /// <summary>
        /// Writes the BinHeaderSize-byte header: the marker, then '-' plus the program version
        /// padded to 16 bytes, then the process file name padded to 16 bytes, then zeros up to
        /// BinHeaderSize. IsBinary reads the version back from the seven bytes after the '-'.
        /// </summary>
        private static void WriteBinHeader( Stream iStream )
        {
            iStream.Write(Encoding.UTF8.GetBytes(BinHeadVersion), 0, BinHeadVersion.Length);
            byte[] name = Encoding.UTF8.GetBytes( ("-" + Application.ProductVersion.ToString()).PadRight(16));
            iStream.Write(name, 0, name.Length);

            byte[] process = Encoding.UTF8.GetBytes( Path.GetFileName(Process.GetCurrentProcess().MainModule.FileName).PadRight(16));
            iStream.Write(process, 0, process.Length);

            // nach 32 gibt jeder an was er will
            for (int i = 0; i < BinHeaderSize - BinHeadVersion.Length - name.Length - process.Length; i++)
            {
                iStream.WriteByte(0);
            }
        }

        /// <summary>
        /// Checks whether a close of the given mode is due, and returns the file's last summary
        /// record or null with a reason in strDisplay. null comes back when the carry-over is still
        /// the last record or the month is closed. For modes other than Monat it also comes back
        /// when the last record is a day or Kel close with waiter 0, or a Kel close by this waiter.
        /// </summary>
        public static Bon FindLastAbre( string strFileName, TagMonatAbre.ABR abrMode, int nBediener, out string strDisplay )
        {
            Bon retBon = null;
            strDisplay = "Keine Abrechnungsdaten";
            if (strFileName == "")
            {
                return retBon;
            }
            LastFilter filt = LastFilter.egal;
            if ( abrMode == TagMonatAbre.ABR.Monat )
            {
                filt = LastFilter.AbrMon;
            }
            else if ( abrMode == TagMonatAbre.ABR.Tag || abrMode == TagMonatAbre.ABR.TagSpa || abrMode == TagMonatAbre.ABR.TagDet ||
                abrMode == TagMonatAbre.ABR.TagLag )
            {
                filt = LastFilter.AbrTag;
            }
            if (abrMode == TagMonatAbre.ABR.Kel || abrMode == TagMonatAbre.ABR.KelSpa || abrMode == TagMonatAbre.ABR.KelDet ||
                abrMode == TagMonatAbre.ABR.KelLag)
            {
                filt = LastFilter.AbrKel;
            }
            int filtBed = 0;
            if (filt == LastFilter.AbrKel && Globals.StammDaten != null)
            {
                // Kel closes are matched per waiter only when KellDienstAbr is set; otherwise
                // waiter 0 is used.
                filtBed = Globals.StammDaten.KellDienstAbr ? nBediener : 0;
            }
            // 2. letzten Tag/Mon Abschluss holen
            Bon lastBon = LastBon(strFileName, LastFilter.egal, 0 );
            if ( lastBon == null )
            {
                return null;
            }
			if (lastBon.bonArt == Bon.BonArt.Uebertrag)
			{
				// noch gar kein Abschluss
				return null;
			}
			else if (lastBon.bonArtMon)
			{
				strDisplay = "Dieser Monat ist bereits abgeschlossen";
				return null;
			}
            else if ( filt != LastFilter.AbrMon )
            {
                if (lastBon.bonArtTag || lastBon.bonArt == Bon.BonArt.Kel)
                {
                    if (lastBon.Bediener == 0)
                    {
                        strDisplay = "Die Tagesabrechnung ist bereits erfolgt";
                        return null;
                    }
                    if (lastBon.Bediener == filtBed && filt == LastFilter.AbrKel)
                    {
                        strDisplay = "Die Abrechnung für Bediener " + nBediener.ToString() + "\nist bereits erfolgt";
                        return null;
                    }
                }
            }
            strDisplay = "";
            return lastBon;
        }

        /// <summary>
        /// Closes an open area: removes its lines from the open-bons file, adds an end line,
        /// numbers it as an invoice, delivery note, Haus or cash receipt according to the area
        /// kind's payment type, and writes it to the journal. Returns the number of lines in the
        /// list, 0 when the area had none.
        /// </summary>
        public static int BereichAbschliessen(Bereich bereich, int nKel, int nVK )
        {
            BonListe bonList = new BonListe(Globals.OffeneBons.getByBereichNum(BereichStatus.Remove, bereich), false, true);
            if (bonList.Count <= 0)
                return 0;
            // nKel > 0 wurde genutzt Abruf Summenabrechnung
            if (nKel <= 0)
            {
                nKel = bonList.Bediener;
            }
            // A Haus waiter makes the whole receipt a Haus receipt.
            if (nKel > 0)
            {
                StammBediener bed = Globals.StammDaten.getStammKellner(nKel - 1, false, false );
                bonList.HAUS = bed?.KB_HAUS ?? false;
            }

            bonList.AddEndbon(nKel, nVK, ZahlArt.BAR, "" );
            bonList.setNummer(bereich, false );
            bonList.Bediener = nKel;
            bonList.PL_BON = true;
            bonList.PL_NURSCHL = true;
            int drucker = 0;
            if ( Globals.StammDaten != null )
            {
                drucker = Globals.StammDaten.SchlossDrucker;
            }
            if (drucker > 0 )
            {
                // Printer 1 sets 0x400000 in the print flags, printer 2 sets 0x800000, and each
                // further printer sets the next bit.
                bonList.PL_DRUCK_FL = 0x400000u << (drucker - 1);
            }
            else
            {
                bonList.PL_DRUCK_FL = 0;
            }
            StammBereich sBereich = Globals.StammDaten.getStammBereich( bereich.art, false );
            // The area kind's payment type is used, or payment type 0 from master data when the
            // kind has none.
            StammZahlArt stZa = sBereich?.zahlArt ?? Globals.StammDaten.getStammZahlArt(0, true);
            string strZAs = Enum.GetName(typeof(ZahlArt), stZa.zahlArt);
            bool bHAUS = bonList.HAUS;
            long nRechnungReNr = 0;
            // Haus, invoice and delivery-note receipts draw an extra number from their own counter
            // per circle, such as "HausBon-<circle>" or "Rechnung-<circle>"; cash receipts keep 0.
            if (bHAUS)
            {
                nRechnungReNr = (int)FileBon.NeueBelegNummer(BereichArt.BAR, string.Format("{0}-{1}", bHAUS ? @"HausBon" : strZAs, stZa.BelegKreis), false);
            }
            else if (stZa.zahlArt == ZahlArt.RECHNUNG)
            {
                nRechnungReNr = (int)FileBon.NeueBelegNummer(BereichArt.BAR, string.Format("Rechnung-{0}", stZa.BelegKreis), false);
            }
            else if (stZa.zahlArt == ZahlArt.LIEFERSCHEIN)
            {
                nRechnungReNr = (int)FileBon.NeueBelegNummer(BereichArt.BAR, string.Format("Lieferschein-{0}", stZa.BelegKreis), false);
            }
            bonList.zahlArt = stZa.zahlArt;
            bonList.SortBon();
            bonList.ForEach( b =>
            {
                if (!bHAUS)
                {
                    if (stZa.zahlArt == ZahlArt.RECHNUNG)
                    {
                        b.bonArt = Bon.BonArt.Rechnung;
                    }
                    else if (stZa.zahlArt == ZahlArt.LIEFERSCHEIN)
                    {
                        b.bonArt = Bon.BonArt.Lieferschein;
                    }
                    else
                    {
                        b.bonArt = Bon.BonArt.Bar;
                    }
                }
                else
                {
                    b.bonArt = Bon.BonArt.Bar;
                }
                b.ReNummer = (int)nRechnungReNr;
                b.BelegKreis = stZa.BelegKreis;
                b.KEIN_RKSV_RC = stZa.KEINE_RKSV;
            });
            // Haus receipts and payment types marked KEINE_RKSV are appended without numbering or
            // signature; all others go through BelegAuto, which stays in the newest existing month
            // file.
            BonArt bonArt = (bHAUS || stZa.KEINE_RKSV) ? BonArt.NoSumm : BonArt.BelegAuto;
            Globals.BonDaten.AddListe(bonList, bonArt );
            return bonList.Count;
        }

        /// <summary>
        /// Stock balance per stock article over all month files. Sales of PLUs marked PL_LAGER
        /// reduce their linked stock articles (Abgang), scaled by Faktor in thousandths. Lager
        /// records of PLUs marked PL_LAGER_EIN, and sales of articles without links, are merged
        /// into LagerItem entries via IsEqual and Add. The filter's abrTyp is set to LAGER and
        /// bFiltPreis is set; the result is sorted by PLU.
        /// </summary>
        public static List<LagerItem> getLagerList(AbrFilter filter, ref bool bWrongFilter)
        {
            List<LagerItem> retList = new List<LagerItem>();
            List<Bon> readArr = new List<Bon>();
            if (filter.strMonate == null)
            {
                Log("getLagerlList (null,{0}) - ungültiger Monat", filter.bTaeglich );
                return retList;
            }
            if (filter.abrTyp != AbrTyp.LAGER)
            {
                filter.abrTyp = AbrTyp.LAGER;
            }
            filter.bFiltPreis = true;
            bWrongFilter = false;
            foreach (string Monat in filter.strMonate)
            {
                readArr.Clear();
                filter.FilePos = 0;
                if (readBonFile(Monat, ref readArr, filter ))
                {
                    bWrongFilter = true;
                }
                for (int readIndex = 0; readIndex < readArr.Count; readIndex++)
                {
                    Bon bon = readArr[readIndex];
                    if (bon.ZeileArt != Bon.Zeile.BonEnde && bon.ZeileArt != Bon.Zeile.BonKurz )
                    {
                        if (filter.abrTyp == AbrTyp.LAGER )
                        {
                            if ( bon.bonArt != Bon.BonArt.Lager )
                            {
                                if (!bon.TPLU_RC)
                                    continue;
                                if (!(Globals.StammDaten.getStammPLU(bon.Plu, false, true)?.PL_LAGER ?? false))
                                    continue;
                                List<StammLager> lagerList = Globals.StammDaten.getStammLagerPLUs( bon.Plu );
                                if ( lagerList.Count > 0 )
                                {
                                    // Example: 3 sold pieces give nBonStk 3000; with Faktor 250,
                                    // (3000*250+500)/1000 = 750, that is 0.750 units, is booked as
                                    // Abgang.
                                    int nBonStk = bon.PL_STK3KOM ? bon.Stk : bon.Stk * 1000;
                                    lagerList.ForEach( l => {
                                        if ( l.Enable )
                                        {
                                                StammPLU lagerPLU = Globals.StammDaten.getStammPLU( l.LagerPLU, false, true );
                                                LagerItem lDet = retList.Find( r => r.IsEqual( bon, l.LagerPLU, ( lagerPLU?.Display ?? "" ), filter.bTaeglich ) );
                                                if ( lDet == null )
                                                {
                                                    lDet = new LagerItem
                                                    {
                                                        typ = LagerItem.Typ.Zeile,
                                                        Year = bon.Year, Month = bon.Month, Day = bon.Day,
                                                        PluNummer = l.LagerPLU,
                                                        Anfang = 0, Zugang = 0,
                                                        Abgang = ( nBonStk*l.Faktor + 500 ) / 1000, STK3KOM = true,
                                                        Name = ( lagerPLU?.Display ?? "" )
                                                    };
                                                    retList.Add( lDet );
                                                }
                                                else
                                                {
                                                    // An entry still in whole units is converted to
                                                    // thousandths in all three columns before the
                                                    // addition.
                                                    if ( !lDet.STK3KOM )
                                                    {
                                                        lDet.Anfang *= 1000;
                                                        lDet.Zugang *= 1000;
                                                        lDet.Abgang *= 1000;
                                                        lDet.STK3KOM = true;
                                                    }
                                                    lDet.Abgang += ( nBonStk*l.Faktor + 500 ) / 1000;
                                                }
                                            }
                                        }
                                    );
                                    continue;
                                }
                            }
                            if (bon.bonArt == Bon.BonArt.Lager )
                            {
                                if (Globals.StammDaten.getStammPLU(bon.Plu, false, true)?.PL_LAGER_EIN ?? false)
                                {
                                    LagerItem det = retList.Find(r => r.IsEqual(bon, bon.Plu, bon.Text, false));
                                    if (det == null)
                                    {
                                        retList.Add(new LagerItem(bon));
                                    }
                                    else
                                    {
                                        det.Add(bon);
                                    }
                                }
                            }
                            else
                            {
                                LagerItem det = retList.Find( r => r.IsEqual( bon, filter.bTaeglich ) );
                                if ( det == null )
                                {
                                    retList.Add( new LagerItem( bon ) );
                                }
                                else
                                {
                                    det.Add( bon );
                                }
                            }
                        }
                    }
                }
            }
            LagerList_Sort sort = new LagerList_Sort() { bTaeglich = filter.bTaeglich, sort = LagerList_Sort.Sort.PLU };
            retList.Sort(sort);
            return retList;
        }

        /// <summary>
        /// Waiter statistics over all month files. After grouping by receipt with one shared Beleg,
        /// PLU, text and department lines (no payment or end lines) are merged into BedienerItem
        /// entries by Match, and the list is sorted by waiter number. The filter's abrTyp is set to
        /// BEDIENER.
        /// </summary>
        public static List<BedienerItem> getBedienerList(AbrFilter filter, ref bool bWrongFilter)
        {
            List<BedienerItem> retList = new List<BedienerItem>();

            List<Bon> readArr = new List<Bon>();
            if (filter.strMonate == null)
            {
                Log("getBedienerList (null,{0}) - ungültiger Monat", filter.bTaeglich);
                return retList;
            }
            bWrongFilter = false;
            Beleg beleg = new Beleg(-1, Globals.StammDaten.sysNetto);

            foreach (string Monat in filter.strMonate)
            {
                readArr.Clear();
                filter.abrTyp = AbrTyp.BEDIENER;
                filter.FilePos = 0;
                if (readBonFile(Monat, ref readArr, filter ))
                {
                    bWrongFilter = true;
                }
                readArr = EndbelegZahlart(readArr, filter, ref beleg);
                for (int readIndex = 0; readIndex < readArr.Count; readIndex++)
                {
                    Bon bon = readArr[readIndex];
                    if ( bon.ZeileArt != Bon.Zeile.ZahlArt && bon.ZeileArt != Bon.Zeile.BonEnde && bon.ZeileArt != Bon.Zeile.BonKurz )
                    {
                        if ( bon.TPLU_RC || bon.TEXT_RC || bon.TSPA_RC )
                        {
                            BedienerItem det = retList.Find( r => r.Match( bon ) );
                            if ( det == null )
                            {
                                retList.Add( new BedienerItem( bon) );
                            }
                            else
                            {
                                det.Add( bon );
                            }
                        }
                    }
                }
            }
            retList = retList.OrderBy(b => b.nBediener).ToList();
            return retList;
        }

        /// <summary>
        /// True as soon as any month file holds a cancelled (TSTOR_RC) cash or ReLs line for the
        /// filter's area. Reads with abrTyp BONLIST, which the filter keeps afterwards.
        /// </summary>
        public static bool SucheStorno(AbrFilter filter)
        {
            List<Bon> readArr = new List<Bon>();
            if ( filter.strMonate == null )
            {
                Log("SucheStorno () - keine Monate definiert");
                return false;
            }

            foreach (string Monat in filter.strMonate)
            {
                readArr.Clear();
                filter.abrTyp = AbrTyp.BONLIST;
                filter.FilePos = 0;
                readBonFile(Monat, ref readArr, filter );
                for (int readIndex = 0; readIndex < readArr.Count; readIndex++)
                {
                    Bon bon = readArr[readIndex];
                    if (bon.Bar || bon.ReLs)
                    {
                        if ( bon.TSTOR_RC && bon.bereich.Equals(filter.bereichArt, filter.BereichNumTxt, "") )
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

    }
}
