/*
 * Closes open bar areas at a day or month close and builds the running totals for reports.
 * BereicheSchliessen reads the open areas from Globals.OffeneBons and checks the area master data.
 * It then closes the matching areas through FileBon, optionally after asking the user.
 * BedienerItem keeps one revenue row per operator. BelegSumme splits amounts into regular,
 * training and house totals and tracks the highest discount. Beleg.Add takes one receipt's bons at
 * a time and builds temporary sums, payment types and tax lists. It merges them into its members
 * only when the payment-type filter matches. DetailItem holds one article or department line: it
 * computes its amount, merges equal bons, sorts through DetailList_Sort and writes itself as a CSV
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


namespace Kassa {
    /// <summary>
    /// Holds a single static routine. It makes two passes over the open BAR areas: the first only
    /// counts, then the user may be asked to confirm, and the second closes the areas. It returns
    /// false only when the user cancels the confirmation. Otherwise it returns true, even when no
    /// area was closed.
    /// </summary>
    internal class AbrStatic {

        //------------------------------------------------------------------------------------
        // Alle offenen Bereiche beim Monatabschluß am Kassentag (oder frei wählbar) schließen
        //------------------------------------------------------------------------------------
        public static bool BereicheSchliessen(
            Boolean bMonat,
            String strLogText,
            Boolean bMsg = false,
            IWin32Window hParent = null,
            StammBediener bediener = null
            ) {

            // Liste holen
            List<Bon> BereichList = Globals.OffeneBons.getBereiche(0, BereichArt.BAR, false);
            // Reused in both passes. A missing master record (null) counts as closable at both day
            // and month close, because of the "?? true" fallbacks.
            StammBereich BereichStamm;
            int nSchliessen = 0;
            int nOffen = 0;

            // Counting pass only; nothing is closed here. For a day close (bMonat false)
            // TAGABSCHLUSS decides, for a month close MONABSCHLUSS decides. Example: an area with
            // TAGABSCHLUSS true and MONABSCHLUSS false is closed at a day close, but at a month
            // close it is counted in nOffen and logged.
            for (Int32 i = 0; i < BereichList.Count(); i++) {
                // prüfen ob der Bereich schließbar ist
                BereichStamm = Globals.StammDaten.getStammBereich(BereichList[i].bereich.art, false);
                if ((BereichStamm?.TAGABSCHLUSS ?? true) && !bMonat ||
                    (BereichStamm?.MONABSCHLUSS ?? true) && 
                     bMonat) {
                    // schliessen
                    if (bediener != null) {
                        // With a bediener given, an area counts when it belongs to that operator,
                        // or when bNurEigene is false for its area type. An area of another
                        // operator under the own-areas restriction goes into neither nSchliessen
                        // nor nOffen, so it appears in no dialog.
                        if (BereichList[i].Bediener == bediener.Value || !bediener.bNurEigene(BereichList[i].bereich.art)) {
                            nSchliessen++;
                        }
                    }
                    else {
                        nSchliessen++;
                    }
                }
                else {
                    // nicht schließen, liegt nicht im Tag/Monat
                    nOffen++;
                    // Only areas that fail the day or month test reach this branch and the later
                    // "bleiben vorhanden" notice.
                    Globals.KassaLog.InfoFormat(strLogText + ": " + (bMonat ? "Monat" : "Tag") + " offener Bereich: " + BereichList[i].bereich.Name + " nicht schließen");
                }
            }

            // The question is asked only when bMsg is set and at least one area qualifies. On
            // cancel the method logs and returns false before anything is closed.
            if (bMsg && nSchliessen > 0) {
                if (MyMessageBox.Show(hParent,
                    (nSchliessen == 1 ? "1 offenen Bereich abschließen?" : String.Format("{0} offene Bereiche abschließen?", nSchliessen)),
                    MessageBoxButtons.OKCancel) != System.Windows.Forms.DialogResult.OK) {
                    Globals.KassaLog.InfoFormat(strLogText + ": " + (bMonat ? "Monat" : "Tag") + " Abschluss CANCEL");
                    return false;
                }
            }

            // The second pass repeats the tests of the counting pass, because the qualifying areas
            // were not kept. Both conditions must stay the same, or the number in the dialog will
            // not match the areas actually closed.
            if (nSchliessen > 0 && BereichList.Count > 0) {
                Globals.KassaLog.InfoFormat(String.Format("{0}: {1} Abschuss {2} offene Bereiche", strLogText, (bMonat ? "Monat" : "Tag"), nSchliessen));
                foreach (Bon bereichBon in BereichList) {
                    BereichStamm = Globals.StammDaten.getStammBereich(bereichBon.bereich.art, false);
                    if ((BereichStamm?.TAGABSCHLUSS ?? true) && !bMonat ||
                        (BereichStamm?.MONABSCHLUSS ?? true) && 
                         bMonat) {

                        // Same operator test as in the first pass, with the bediener == null case
                        // folded into one condition.
                        if (bediener == null || bereichBon.Bediener == bediener.Value || !bediener.bNurEigene(bereichBon.bereich.art)) {

                            Globals.KassaLog.InfoFormat("          Bereich Abschluss: {0} Bediener {1}", bereichBon.bereich.Name, bereichBon.Bediener.ToString());
                            // Closes the area under the bon's own operator, not the passed
                            // bediener, together with the sales point from the master data.
                            FileBon.BereichAbschliessen(bereichBon.bereich, bereichBon.Bediener, Globals.StammDaten.VK_Stelle);
                        }
                    }
                }
            }
            // Shown after closing and only with bMsg. The count covers just the areas blocked by
            // the day or month setting.
            if (nOffen > 0 & bMsg) {
                MyMessageBox.Show(hParent,
                     (nOffen == 1 ? "1 offener Bereich bleibt vorhanden" : String.Format("{0} offene Bereiche bleiben vorhanden!", nOffen)) + " (Kein autom. Abschluss)",
                     MessageBoxButtons.OK);
            }
            // Reached when nothing needed confirming, the user pressed OK, or nothing qualified.
            return true;
        }
    }



    #region rksv



    //******************
    //*** Protokolle ***
    //******************

    public class BedienerItem {
        /// <summary>
        /// One row of an operator report: operator number, flags, cash and non-cash revenue, and a
        /// receipt number range that Match uses to decide whether a bon belongs to this row.
        /// </summary>
        public DetailItem.Typ typ;
        public int nBediener;
        public string Name;
        public Boolean KB_HAUS;
        public Boolean KB_STOR;
        public Boolean KB_TRAIN;
        /// <summary>
        /// Bons with ReLs set add to UnBarUmsatz and all others add to BarUmsatz, in both the
        /// constructor and Add.
        /// </summary>
        public long BarUmsatz;
        public long UnBarUmsatz;
        /// <summary>
        /// A value of 0 means no bound on that side of the receipt range.
        /// </summary>
        public long BelegStart;
        public long BelegEnde;
        /// <summary>
        /// While bOffen is true, Match ignores BelegEnde, so the range stays open upward.
        /// </summary>
        public Boolean bOffen;
        public int nBelege;
        public int nStorno;
        public ZahlArt zahlArt;
        public DateTime AbreZeit;

        /// <summary>
        /// Shared defaults for the parameterless and filter constructors. AbreZeit starts at
        /// DateTime(0), which equals DateTime.MinValue.
        /// </summary>
        void Init() {
            typ = DetailItem.Typ.Zeile;
            nBediener = 0;
            Name = "";
            KB_HAUS = false;
            KB_STOR = false;
            KB_TRAIN = false;
            BarUmsatz = 0;
            UnBarUmsatz = 0;
            BelegStart = 0;
            BelegEnde = 0;
            bOffen = true;
            nBelege = 0;
            nStorno = 0;
            zahlArt = ZahlArt.BAR;
            AbreZeit = new DateTime(0);
        }

        public BedienerItem() {
            Init();
        }

        /// <summary>
        /// Filter row: typ Filter, with the filter text carried in Name and every other field at
        /// its default.
        /// </summary>
        public BedienerItem(String strFilter) {
            Init();
            typ = DetailItem.Typ.Filter;
            Name = strFilter;
        }

        /// <summary>
        /// Does not call Init: only one of BarUmsatz or UnBarUmsatz is set, and nBelege, nStorno
        /// and the other unset fields keep their zero defaults. Payment-type bons become ZahlArt
        /// rows. The amount mode always comes from Globals.StammDaten.sysNetto; the StammDaten
        /// parameter is used only to look up the display name.
        /// </summary>
        public BedienerItem(Bon bon, FileStamm StammDaten = null) {
            typ = bon.ZeileArt == Bon.Zeile.ZahlArt ? DetailItem.Typ.ZahlArt : DetailItem.Typ.Zeile;
            nBediener = bon.Bediener;
            Name = "";
            KB_HAUS = bon.THAUS_RC;
            KB_STOR = bon.TSTOR_RC;
            KB_TRAIN = bon.TRAIN_RC;
            if (!bon.ReLs) {
                BarUmsatz = bon.Betrag(Globals.StammDaten.sysNetto);
            }
            else {
                UnBarUmsatz = bon.Betrag(Globals.StammDaten.sysNetto);
            }
            BelegStart = 0;
            BelegEnde = 0;
            bOffen = true;
            zahlArt = bon.zahlArt;
            AbreZeit = new DateTime(0);

            if (StammDaten != null) {
                Name = StammDaten.getStammKellnerDisplay(bon.Bediener);
            }
        }

        /// <summary>
        /// Adds only the amount, split by ReLs. It does not check Match and does not change any
        /// counter.
        /// </summary>
        public void Add(Bon bon) {
            if (!bon.ReLs) {
                BarUmsatz += bon.Betrag(Globals.StammDaten.sysNetto);
            }
            else {
                UnBarUmsatz += bon.Betrag(Globals.StammDaten.sysNetto);
            }
        }

        // Prüfen ob der Bon zur Summe addiert werden kann
        public Boolean Match(Bon bon) {

            // A bon belongs here when operator, house flag and training flag are equal; the storno
            // flag is not compared. Example: BelegStart 100, BelegEnde 150, bOffen false: receipt
            // 99 and 151 are rejected and 150 is accepted. With bOffen true, 151 is accepted as
            // well.
            if (nBediener != bon.Bediener) {
                return false;
            }

            if (KB_HAUS != bon.THAUS_RC || KB_TRAIN != bon.TRAIN_RC) {
                return false;
            }

            if (BelegStart != 0 && BelegStart > bon.BelegNummer) {
                return false;
            }

            if (!bOffen && BelegEnde != 0 && BelegEnde < bon.BelegNummer) {
                return false;
            }

            return true;
        }
    }

    public class BelegSumme {
        /// <summary>
        /// Highest discount rate seen, held with two implied decimals. A whole-number Rabatt
        /// (RABATT_KOMMA false) is multiplied by 100, so 10 becomes 1000, while a Rabatt of 1250
        /// with RABATT_KOMMA means 12,50.
        /// </summary>
        public int nRabatt;
        public long nSumTotal;        // Filtered od. Gutscheinverkauf
        /// <summary>
        /// Amount before discount, summed over all bons including training and house bons.
        /// </summary>
        public long nSumVollPreis;
        public long nSumTraining;
        public long nSumHaus;

        public BelegSumme() {
            Clr();
        }

        public void Clr() {
            nRabatt = 0;
            nSumTotal = 0;
            nSumVollPreis = 0;
            nSumHaus = 0;
            nSumTraining = 0;
        }

        // Kopierkonstruktor
        public BelegSumme(BelegSumme bel) {
            nRabatt = bel.nRabatt;
            nSumTotal = bel.nSumTotal;
            nSumVollPreis = bel.nSumVollPreis;
            nSumHaus = bel.nSumHaus;
            nSumTraining = bel.nSumTraining;
        }

        /// <summary>
        /// Each bon adds to nSumVollPreis and to exactly one of the training, house or regular
        /// totals. Only discounts that are not single-item discounts (EINZEL_RABATT false) raise
        /// nRabatt.
        /// </summary>
        public void AddBetraege(Bon b, Boolean bNetto) {
            long nBetrag = b.Betrag(bNetto);
            if (b.Rabatt != 0 && !b.EINZEL_RABATT) {
                int nRab = b.Rabatt;
                if (!b.RABATT_KOMMA) {
                    nRab *= 100;
                }
                if (nRab > nRabatt) {
                    // max Rabatt merken
                    nRabatt = nRab;
                }
                // Inside this branch Rabatt is never 0, so BetragVoll is always the value taken.
                nSumVollPreis += (b.Rabatt != 0 ? b.BetragVoll(bNetto) : b.Betrag(bNetto));
            }
            else {
                nSumVollPreis += nBetrag;
            }

            // Aufsummieren
            if (b.TRAIN_RC) {
                // Training takes precedence over house: a bon with both flags adds only to
                // nSumTraining.
                nSumTraining += nBetrag;
            }
            else if (b.THAUS_RC) {
                nSumHaus += nBetrag;
            }
            else {
                nSumTotal += nBetrag;
            }
        }

        /// <summary>
        /// Merges another sum: keeps the larger discount rate and adds all four amounts.
        /// </summary>
        public void Add(BelegSumme other) {
            if (other.nRabatt > nRabatt) {
                nRabatt = other.nRabatt;
            }
            nSumTotal += other.nSumTotal;
            nSumVollPreis += other.nSumVollPreis;
            nSumTraining += other.nSumTraining;
            nSumHaus += other.nSumHaus;
        }

        public String strRabatt {
            get {
                // Example: 1000 is not a fractional rate and gives "10", while 1250 is formatted
                // by helper.Ziff2Komm with ',' as separator.
                if (nRabatt % 100 != 0) {
                    return helper.Ziff2Komm(nRabatt, ',');
                }
                return (nRabatt / 100).ToString();
            }
        }

        public long nSumRabatt {
            get {
                // The difference is taken against nSumTotal only, which excludes the training and
                // house amounts.
                return (nSumVollPreis - nSumTotal);
            }
        }
    }

    public class Beleg {
        /// <summary>
        /// headBon and endBon are set only by Add with bEinzelbeleg, and each such call overwrites
        /// them.
        /// </summary>
        public Bon headBon;
        public Bon endBon;
        /// <summary>
        /// Add puts each receipt's payment types into ZahlArten, ZahlArtTraining or ZahlArtHaus
        /// depending on the receipt's flags; a single receipt always goes into ZahlArten.
        /// </summary>
        public ZahlArtItemList ZahlArten;
        public ZahlArtItemList ZahlArtTraining;
        public ZahlArtItemList ZahlArtHaus;
        public SteuerItemList SteuernBar;
        public SteuerItemList SteuernRechnung;
        public SteuerItemList SteuernSonstige;
        public SteuerItemList SteuernLieferschein;
        public List<Bon> Gutscheine;
        public BelegSumme SumRKSV;      // RKSV relevant, Barbelege ohne KEIN_RKSV Kennzeichen, Total enthält nicht RC gekennzeichnete
        public BelegSumme SumUnBar;     // Keine RKSV Kennung oder Kontobelege
        public BelegSumme SumSonstige;
        /// <summary>
        /// Each successful Add increments exactly one of these: nStoBelege for a storno receipt,
        /// nBelege otherwise.
        /// </summary>
        public int nBelege;
        public int nStoBelege;
        public long nGegeben;
        public long nCashBack;
        public long nSumGutscheinVK;    // nur bei Gesamtbeleg gefüllt (keine Filter)
        /// <summary>
        /// Print filter for Add. Bons failing CanPrint(nDru) are left out of the sums and taxes,
        /// unless nDru is -2 or lower. The payment-type and change sums are taken before this
        /// filter.
        /// </summary>
        public int nDru;
        public Boolean bNetto;

        public Beleg(int _nDru, Boolean _bNetto) {
            nDru = _nDru;
            bNetto = _bNetto;
            headBon = null;
            endBon = null;
            ZahlArten = new ZahlArtItemList();
            ZahlArtTraining = new ZahlArtItemList();
            ZahlArtHaus = new ZahlArtItemList();
            SteuernBar = new SteuerItemList();
            SteuernRechnung = new SteuerItemList();
            SteuernSonstige = new SteuerItemList();
            SteuernLieferschein = new SteuerItemList();
            Gutscheine = new List<Bon>();
            SumRKSV = new BelegSumme();
            SumUnBar = new BelegSumme();
            SumSonstige = new BelegSumme();
            nBelege = 0;
            nStoBelege = 0;
            nGegeben = 0;
            nCashBack = 0;
            nSumGutscheinVK = 0;
        }

        // Die GesamtSumme aller Zahlungsarten und (Bar + UnBar Konten)
        public long nSumTotal {
            get {
                // Each BelegSumme.nSumTotal already excludes training and house amounts.
                return SumRKSV.nSumTotal + SumUnBar.nSumTotal + SumSonstige.nSumTotal;
            }
        }

        // Die GesamSumme aller dargestellten Zahlungsarten
        public long nSumZahlArt {
            get {
                // Counts only ZahlArten, not the training and house payment lists.
                return ZahlArten.Sum(z => z.Betrag);
            }
        }

        /// <summary>
        /// Adds one receipt's bons. Everything is first gathered in temporaries and merged into the
        /// members only when the payment-type filter matches. On a miss it returns false and
        /// changes no sum or counter. headBon, endBon and the flags on the bons are still updated
        /// in that case.
        /// </summary>
        public Boolean Add(List<Bon> bonList, ZahlArt ZahlArtFilter, Boolean bEinzelbeleg) {
            // With no filter (ZahlArt.none) every receipt is accepted.
            Boolean bZahlArt = (ZahlArtFilter == ZahlArt.none ? true : false);
            BelegSumme tmpSumma = new BelegSumme();
            BelegSumme tmpSumUnBar = new BelegSumme();
            BelegSumme tmpSumSonstig = new BelegSumme();
            ZahlArtItemList tmpZahlArt = new ZahlArtItemList();
            long nSumGutscheinVK = 0;
            long nSumVerkauf = 0;
            long nSumZahlArten = 0;
            long nGegeben = 0;
            long nCashBack = 0;
            SteuerItemList tmpSteuernBar = new SteuerItemList();
            SteuerItemList tmpSteuernRechnung = new SteuerItemList();
            SteuerItemList tmpSteuernSonstige = new SteuerItemList();
            SteuerItemList tmpSteuernLieferschein = new SteuerItemList();

            // endBon is the first end-type line. headBon falls back to endBon and then to the
            // first bon, so an empty list throws ArgumentOutOfRangeException here.
            if (bEinzelbeleg) {
                endBon = bonList.Find(bon => bon.ZeileArt == Bon.Zeile.BonEinzel || bon.ZeileArt == Bon.Zeile.BonEnde || bon.ZeileArt == Bon.Zeile.BonKurz);
                headBon = bonList.Find(bon => bon.ZeileArt == Bon.Zeile.Head);
                if (headBon == null) {
                    headBon = endBon != null ? endBon : bonList[0];
                }
            }

            // ZahlArten is a public field and may have been set to null from outside.
            if (ZahlArten == null) {
                ZahlArten = new ZahlArtItemList();
            }

            Boolean bStorno = false;
            Boolean bHaus = false;
            Boolean bTrain = false;

            // A flag found on any single bon marks the whole receipt; one storno line makes it a
            // storno receipt.
            for (int i = 0; i < bonList.Count; i++) {
                Bon b = bonList[i];
                if (b.TSTOR_RC) {
                    bStorno = true;
                }
                if (b.THAUS_RC) {
                    bHaus = true;
                }

                if (b.TRAIN_RC) {
                    bTrain = true;
                }

                // Bar  Belege UND alle Listen 
                if (b.bonArt == Bon.BonArt.Liste || ((b.Bar || b.ReLs) && (b.TPLU_RC || b.TEXT_RC || b.TSPA_RC))) {
                    if (b.ZeileArt == Bon.Zeile.Gutschein || b.ZeileArt == Bon.Zeile.Kassa) {
                        nSumGutscheinVK += b.Betrag(false);
                    }
                    else {
                        nSumVerkauf += b.Betrag(false);
                    }

                }

                // Cash handed over and cash back are read from Umsatz, not from Betrag.
                if (b.ZeileArt == Bon.Zeile.Gegeben) {
                    nGegeben += b.Umsatz;
                }

                if (b.ZeileArt == Bon.Zeile.CashBack) {
                    nCashBack += b.Umsatz;
                }

                // Payment lines with a zero amount are skipped. For a single receipt barTyp is
                // forced to alle, so no total filter hides the line.
                if (b.ZeileArt == Bon.Zeile.ZahlArt) {
                    // Summe der Zahlart
                    if (b.Betrag(false) != 0) {
                        ZahlArtItem tmpZahlArtItem = new ZahlArtItem(b, false); ;
                        tmpZahlArtItem.barTyp = bEinzelbeleg ? BarTyp.alle : b.barTyp;     // Summenfilter setzen
                        tmpZahlArt.AddItem(tmpZahlArtItem);
                        nSumZahlArten += b.Betrag(false);
                    }
                }

                // Everything after this test sees only printable bons when nDru is above -2.
                if (nDru > -2 && !b.CanPrint(nDru)) {
                    continue;
                }
                // Amounts go to one bucket each: GutKas lines to Sonstige, KEIN_RKSV lines to
                // UnBar, the rest to RKSV.
                if (b.TSPA_RC || b.TPLU_RC || b.TEXT_RC || b.bonArt == Bon.BonArt.Liste) {
                    if (b.ZeileArt == Bon.Zeile.BonEnde || b.ZeileArt == Bon.Zeile.Gutschein || b.ZeileArt == Bon.Zeile.Kassa || b.ZeileArt == Bon.Zeile.List ||
                        b.IsZeile || b.ZeileArt == Bon.Zeile.BonEinzel) {
                        if (b.GutKas) {
                            tmpSumSonstig.AddBetraege(b, bNetto);
                        }
                        else if (b.KEIN_RKSV_RC) {
                            tmpSumUnBar.AddBetraege(b, bNetto);
                        }
                        else {
                            // RKSV
                            tmpSumma.AddBetraege(b, bNetto);
                        }
                        // House bons add no tax at all. Invoices and delivery notes get their own
                        // tax lists only in totals; on a single receipt their tax goes to
                        // SteuernBar.
                        if (!b.THAUS_RC) {
                            // MWST Addition
                            if (b.GutKas) {
                                tmpSteuernSonstige.AddItem(new SteuerItem(b));
                            }
                            else if (b.bonArt == Bon.BonArt.Rechnung && !bEinzelbeleg) {
                                tmpSteuernRechnung.AddItem(new SteuerItem(b));
                            }
                            else if (b.bonArt == Bon.BonArt.Lieferschein && !bEinzelbeleg) {
                                tmpSteuernLieferschein.AddItem(new SteuerItem(b));
                            }
                            else {
                                tmpSteuernBar.AddItem(new SteuerItem(b));
                            }
                        }
                    }
                }
            }

            // HausflagStornoflag in allen Bons gleich setzen
            if (bStorno || bHaus || bTrain) {
                // Changes the caller's Bon objects. Example: if one line has TSTOR_RC, all lines
                // get TSTOR_RC true, and THAUS_RC and TRAIN_RC become the collected values, which
                // is false where no line had them. When no flag was found the bons are left
                // unchanged.
                bonList.ForEach(b => { b.TSTOR_RC = bStorno; b.THAUS_RC = bHaus; b.TRAIN_RC = bTrain; });
            }

            if (!bHaus || bEinzelbeleg) {
                // Change is added as an extra payment item on the end bon's payment type. Example:
                // sales 1250 and a payment line of 2000 give an item of 1250 + 0 - 2000 = -750. It
                // is skipped for house receipts in totals, and its text is set only for a BonEnde
                // line.
                Bon bon = bonList.Find(b => ((b.ZeileArt == Bon.Zeile.BonEinzel ||
                b.ZeileArt == Bon.Zeile.BonEnde) ||
                (b.ZeileArt == Bon.Zeile.BonKurz) ||
                b.ZeileArt == Bon.Zeile.Gutschein ||
                b.ZeileArt == Bon.Zeile.Kassa));
                if (bon != null) {
                    // Wechselgeld / Retourgeld summieren
                    tmpZahlArt.AddItem(new ZahlArtItem(bon.zahlArt, bon.barTyp, nSumVerkauf + nSumGutscheinVK - nSumZahlArten, (bon.ZeileArt == Bon.Zeile.BonEnde ? bon.Text : "")));
                }
            }

            // Prüfen ob ZahlArt im Filter enthalten
            if (ZahlArtFilter != ZahlArt.none) {
                // The check includes the change item added above, so a receipt can match through
                // the payment type of its end bon alone.
                tmpZahlArt.ForEach(z => {
                    if (z.zahlArt == ZahlArtFilter) {
                        bZahlArt = true;
                    }
                });
            }

            if (bZahlArt == false) {
                // A filtered-out single receipt still gets a zero BAR line, so the display has a
                // payment row; nothing else is merged.
                if (bEinzelbeleg) {
                    ZahlArten.AddItem(new ZahlArtItem(ZahlArt.BAR, BarTyp.alle, 0, Enum.GetName(typeof(ZahlArt), ZahlArt.BAR)));
                }
                return false;
            }

            if (bEinzelbeleg) {
                // A single receipt without a BAR entry gets a zero BAR line as well.
                if (tmpZahlArt.Find(z => z.zahlArt == ZahlArt.BAR) == null) {
                    ZahlArten.AddItem(new ZahlArtItem(ZahlArt.BAR, BarTyp.alle, 0, Enum.GetName(typeof(ZahlArt), ZahlArt.BAR)));
                }
            }

            // The voucher sales sum is added only for regular receipts and single receipts. The
            // local variable of the same name shadows the field, so "this." is needed here.
            if (!bHaus && !bTrain || bEinzelbeleg) {
                this.nSumGutscheinVK += nSumGutscheinVK;
                tmpZahlArt.ForEach(z => ZahlArten.AddItem(z));
            }
            // A receipt that is both house and training is added to both lists.
            if (bHaus) {
                tmpZahlArt.ForEach(z => ZahlArtHaus.AddItem(z));
            }
            if (bTrain) {
                tmpZahlArt.ForEach(z => ZahlArtTraining.AddItem(z));
            }

            // Sums and taxes are merged for every accepted receipt. House and training amounts are
            // kept apart inside BelegSumme itself.
            SumRKSV.Add(tmpSumma);
            SumUnBar.Add(tmpSumUnBar);
            SumSonstige.Add(tmpSumSonstig);
            this.nGegeben += nGegeben;
            this.nCashBack += nCashBack;
            tmpSteuernBar.ForEach(s => SteuernBar.AddItem(s));
            tmpSteuernRechnung.ForEach(s => SteuernRechnung.AddItem(s));
            tmpSteuernSonstige.ForEach(s => SteuernSonstige.AddItem(s));
            tmpSteuernLieferschein.ForEach(s => SteuernLieferschein.AddItem(s));
            // Uses the storno flag collected from any bon in the receipt.
            if (bStorno) {
                nStoBelege++;
            }
            else {
                nBelege++;
            }
            return true;
        }
    }

    /// <summary>
    /// One article or department line of a detail report. It is built from a Bon, bons that IsEqual
    /// accepts are merged into it with Add, it is sorted by DetailList_Sort and written out by
    /// toCSVList.
    /// </summary>
    public class DetailItem {
        //***************
        //*** struct ****
        //***************
        public Typ typ;
        public int Year;
        public int Month;
        public int Day;
        /// <summary>
        /// Set to 0 for department lines (bSparte), so those are told apart by SpaNummer.
        /// </summary>
        public int PluNummer;
        /// <summary>
        /// Piece count, or thousandths of a unit while STK3KOM is set.
        /// </summary>
        public int Stk;
        // bei BAR  immer BRUTTO,  RE  und LS immer NETTO
        // wird beim addieren ermittelt je nachdem Bon.Bar oder nicht
        private int _EPreis;
        public int PreisEbene;
        public int SpaNummer;
        public MwstTyp mwstTyp;
        public int MWST;
        public String Name;
        public String Barcode;
        public Boolean STORNO;
        public Boolean HAUS;
        public Boolean TRAINING;        
        public ZahlArt zahlArt;
        public Boolean EINAUS;
        public Boolean STK3KOM;
        /// <summary>
        /// The bon constructor fills this from KEIN_RKSV_RC.
        /// </summary>
        public Boolean KASSA;
        public Boolean PL_NETTO;
        public Boolean bLager;
        public Boolean bSparte;

        public enum Typ {
            Head,
            Zeile,
            ZahlArt,
            Filter
        }

        /// <summary>
        /// STK3KOM is not assigned and keeps its default of false.
        /// </summary>
        public DetailItem() {
            typ = Typ.Zeile;
            Year = 0;
            Month = 0;
            Day = 0;
            PluNummer = 0;
            Stk = 0;
            _EPreis = 0;
            PreisEbene = 0;
            SpaNummer = 0;
            mwstTyp = MwstTyp.Normal;
            MWST = 0;
            Name = "";
            Barcode = "";
            STORNO = false;
            HAUS = false;
            TRAINING = false;
            zahlArt = ZahlArt.BAR;
            EINAUS = false;
            KASSA = false;
            PL_NETTO = false;
            bLager = false;
            bSparte = false;
        }

        public DetailItem(DetailItem other) {
            typ = other.typ;
            Year = other.Year;
            Month = other.Month;
            Day = other.Day;
            PluNummer = other.PluNummer;
            Stk = other.Stk;
            STK3KOM = other.STK3KOM;
            _EPreis = other._EPreis;
            PreisEbene = other.PreisEbene;
            SpaNummer = other.SpaNummer;
            mwstTyp = other.mwstTyp;
            MWST = other.MWST;
            Name = other.Name;
            Barcode = other.Barcode;
            STORNO = other.STORNO;
            HAUS = other.HAUS;
            TRAINING = other.TRAINING;
            zahlArt = other.zahlArt;
            EINAUS = other.EINAUS;
            KASSA = other.KASSA;
            PL_NETTO = other.PL_NETTO;
            bLager = other.bLager;
            bSparte = other.bSparte;
        }

        /// <summary>
        /// Filter bons become filter rows. EINAUS is not set and stays false, and bLager starts
        /// false.
        /// </summary>
        public DetailItem(Bon bon) {
            typ = bon.ZeileArt == Bon.Zeile.Filter ? Typ.Filter : Typ.Zeile;
            Year = bon.Year;
            Month = bon.Month;
            Day = bon.Day;
            PluNummer = bon.TSPA_RC ? 0 : bon.Plu;
            Stk = bon.Stk;
            STK3KOM = bon.PL_STK3KOM;
            _EPreis = bon.EPreis;
            PreisEbene = bon.PreisEbene;
            SpaNummer = bon.Sparte;
            mwstTyp = bon.mwstTyp;
            MWST = bon.MWST;
            Name = bon.Text;
            Barcode = bon.Barcode;
            STORNO = bon.TSTOR_RC;
            HAUS = bon.THAUS_RC;
            TRAINING = bon.TRAIN_RC;
            zahlArt = bon.zahlArt;
            KASSA = bon.KEIN_RKSV_RC;
            PL_NETTO = bon.PL_NETTO;
            bLager = false;
            bSparte = bon.TSPA_RC;
        }


        /// <summary>
        /// Boolean fields not assigned here keep false. A Filter row always sorts to the top in
        /// DetailList_Sort.
        /// </summary>
        public DetailItem(string strFilter) {
            typ = Typ.Filter;
            Year = 0;
            Month = 0;
            Day = 0;
            PluNummer = 0;
            Stk = 0;
            _EPreis = 0;
            PreisEbene = 0;
            SpaNummer = 0;
            mwstTyp = MwstTyp.Normal;
            MWST = 0;
            Name = strFilter;
            Barcode = "";
        }

        public long Betrag(Boolean bNetto) {
            // With STK3KOM, Stk is in thousandths, and 500 rounds half up. Example: Stk 1250 and
            // price 399 gives (498750+500)/1000 = 499. The product is taken in long.
            long nBetrag = ((long)Stk * _EPreis + (STK3KOM ? 500 : 0)) / (STK3KOM ? 1000 : 1);

            // Umrechnen wenn der Preis nicht passend ist
            if (bNetto && !PL_NETTO) {
                // Converts only when the requested mode differs from the stored one. Example: a
                // gross price (PL_NETTO false) asked for as net goes through helper.toNetto with
                // MWST.
                return helper.toNetto(nBetrag, MWST);
            }
            else if (!bNetto && PL_NETTO) {
                return helper.toBrutto(nBetrag, MWST);
            }

            return nBetrag;
        }

        public String strBetrag(Boolean bNetto) {
            return helper.Ziff2Komm(Betrag(bNetto), ',');
        }

        public long EPreis(Boolean bNetto) {
            // Umrechnen wenn der Preis nicht passend ist
            if (bNetto && !PL_NETTO) {
                return helper.toNetto(_EPreis, MWST);
            }
            else if (!bNetto && PL_NETTO) {
                return helper.toBrutto(_EPreis, MWST);
            }

            return _EPreis;
        }
        public String strEPreis(Boolean bNetto) {
            return helper.Ziff2Komm(EPreis(bNetto), ',');
        }

        public String strStk {
            get {
                // Whole pieces are formatted by helper.Ziff, thousandths by helper.Ziff3Komm.
                if (!STK3KOM) {
                    return helper.Ziff(Stk);
                }
                else {
                    return helper.Ziff3Komm(Stk);
                }
            }
        }

        /// <summary>
        /// Matches on a given PLU number and name plus the storno, house and training flags, and on
        /// the date when bTaeglich is set. Price, department and tax are not compared.
        /// </summary>
        public Boolean IsEqual(Bon bon, Int32 nPlu, String strName, Boolean bTaeglich) {
            if (bTaeglich) {
                if (Year != bon.Year) {
                    return false;
                }
                if (Month != bon.Month) {
                    return false;
                }
                if (Day != bon.Day) {
                    return false;
                }
            }

            if (PluNummer != nPlu) {
                return false;
            }

            if (Name != strName) {
                return false;
            }
            if (STORNO != bon.TSTOR_RC) {
                return false;
            }
            if (HAUS != bon.THAUS_RC) {
                return false;
            }
            if (TRAINING != bon.TRAIN_RC) {
                return false;
            }
            return true;
        }

        public Boolean IsEqual(Bon bon, Boolean bTaeglich, Boolean bLager = false) {
            if (bTaeglich) {
                if (Year != bon.Year) {
                    return false;
                }
                if (Month != bon.Month) {
                    return false;
                }
                if (Day != bon.Day) {
                    return false;
                }
            }

            // A department line matches only department bons, and for those the PLU is not
            // compared.
            if (bSparte != bon.TSPA_RC) {
                return false;
            }

            if (!bSparte) {
                if (PluNummer != bon.Plu) {
                    return false;
                }
            }

            // The bLager parameter shadows the field of the same name. When it is true, price,
            // price level, department and tax are skipped, so bons with different prices merge
            // into one line.
            if (!bLager) {
                if (_EPreis != bon.EPreis) return false;
                if (PreisEbene != bon.PreisEbene) return false;
                if (SpaNummer != bon.Sparte) return false;
                if (mwstTyp != bon.mwstTyp) return false;
                if (MWST != bon.MWST) return false;
                if (PL_NETTO != bon.PL_NETTO) return false;
            }
            // Name and the three flags must match in every mode.
            if (Name != bon.Text) {
                return false;
            }
            if (STORNO != bon.TSTOR_RC) {
                return false;
            }
            if (HAUS != bon.THAUS_RC) {
                return false;
            }
            if (TRAINING != bon.TRAIN_RC) {
                return false;
            }
            return true;

        }
        /// <summary>
        /// Adds only the quantity; price and flags are unchanged. Mixed units are brought to
        /// thousandths first, and that may change the passed bon. Example: this line holds 2 pieces
        /// and the bon holds 1500 thousandths, so Stk becomes 2000 and then 3500, shown as 3,500.
        /// </summary>
        public void Add(Bon bon) {
            if (STK3KOM && !bon.PL_STK3KOM) {
                // Addition von stückigem mit Gewichtsartikeln
                bon.PL_STK3KOM = true;
                bon.Stk *= 1000;
            }
            else if (!STK3KOM && bon.PL_STK3KOM) {
                STK3KOM = true;
                // bereits existierenden Darstellung auf Kommawerte umrechnen
                Stk *= 1000;
            }
            Stk += bon.Stk;
        }

        /// <summary>
        /// Comparer for detail lists. bAscending false swaps a and b for the main keys. The later
        /// tie-breakers read x and y, so their order stays the same in either direction.
        /// </summary>
        public class DetailList_Sort : IComparer<DetailItem> {
            public Boolean bTaeglich = false;
            public enum Sort { SPARTE, PLU, NAME, MENGE, SUMME, SPA = SPARTE }
            public Sort sort = Sort.PLU;
            public Boolean bAscending = true;

            public int Compare(DetailItem x, DetailItem y) {
                DetailItem a = bAscending ? x : y;
                DetailItem b = bAscending ? y : x;

                // Null entries sort before all others.
                if (a == null) {
                    if (b != null)
                        return -1;
                    return 0;
                }
                if (b == null) {
                    return 1;
                }
                // Filter rows always stay at the top; two filter rows are equal.
                if (a.typ == Typ.Filter) {
                    return b.typ == Typ.Filter ? 0 : -1;
                }
                if (b.typ == Typ.Filter) {
                    return 1;
                }
                // With bTaeglich the date comes before every sort key.
                if (bTaeglich) {
                    if (a.Year != b.Year) {
                        return (a.Year - b.Year);
                    }
                    if (a.Month != b.Month) {
                        return (a.Month - b.Month);
                    }
                    if (a.Day != b.Day) {
                        return (a.Day - b.Day);
                    }
                }
                // Training lines come after all other lines.
                if (a.TRAINING && !b.TRAINING) {
                    return 1;
                }
                else if (!a.TRAINING && b.TRAINING) {
                    return -1;
                }
                // Department, then PLU, then price level, unit price, storno first and house
                // first.
                if (sort == Sort.SPARTE) {
                    if (a.SpaNummer != b.SpaNummer) {
                        return a.SpaNummer - b.SpaNummer;
                    }
                    if (a.PluNummer != b.PluNummer) {
                        return (a.PluNummer - b.PluNummer);
                    }
                    if (x.PreisEbene != y.PreisEbene) {
                        return (x.PreisEbene - y.PreisEbene);
                    }
                    if (x._EPreis != y._EPreis) {
                        return (x._EPreis - y._EPreis);
                    }
                    if (x.STORNO && !y.STORNO) {
                        return -1;
                    }
                    if (!x.STORNO && y.STORNO) {
                        return 1;
                    }
                    if (x.HAUS && !y.HAUS) {
                        return -1;
                    }
                    if (!x.HAUS && y.HAUS) {
                        return 1;
                    }
                }
                if (sort == Sort.PLU) {
                    if (a.PluNummer != b.PluNummer) {
                        return (a.PluNummer - b.PluNummer);
                    }
                    if (a.SpaNummer != b.SpaNummer) {
                        return a.SpaNummer - b.SpaNummer;
                    }
                    if (x.PreisEbene != y.PreisEbene) {
                        return (x.PreisEbene - y.PreisEbene);
                    }
                    if (x._EPreis != y._EPreis) {
                        return (x._EPreis - y._EPreis);
                    }
                    if (x.STORNO && !y.STORNO) {
                        return -1;
                    }
                    if (!x.STORNO && y.STORNO) {
                        return 1;
                    }
                    if (x.HAUS && !y.HAUS) {
                        return -1;
                    }
                    if (!x.HAUS && y.HAUS) {
                        return 1;
                    }
                }
                if (sort == Sort.NAME) {
                    // Uses String.CompareTo, which compares by the current culture.
                    int nVergleich = a.Name.CompareTo(b.Name);
                    if (nVergleich != 0) {
                        return nVergleich;
                    }
                    if (a.PluNummer != b.PluNummer) {
                        return (a.PluNummer - b.PluNummer);
                    }
                    if (a.SpaNummer != b.SpaNummer) {
                        return a.SpaNummer - b.SpaNummer;
                    }
                    if (x.PreisEbene != y.PreisEbene) {
                        return (x.PreisEbene - y.PreisEbene);
                    }
                    if (x._EPreis != y._EPreis) {
                        return (x._EPreis - y._EPreis);
                    }
                    if (x.STORNO && !y.STORNO) {
                        return -1;
                    }
                    if (!x.STORNO && y.STORNO) {
                        return 1;
                    }
                    if (x.HAUS && !y.HAUS) {
                        return -1;
                    }
                    if (!x.HAUS && y.HAUS) {
                        return 1;
                    }
                }
                if (sort == Sort.MENGE) {
                    long Mnga, Mngb;
                    // Quantity is compared in thousandths, so weights with decimals keep their
                    // order.
                    Mnga = a.Stk * (a.STK3KOM ? 1L : 1000L);
                    Mngb = b.Stk * (b.STK3KOM ? 1L : 1000L);
                    if (Mnga != Mngb) {
                        // Larger quantities come first. Example: 2 pieces become 2000 and 1,500 kg
                        // stays 1500, so the pieces line sorts ahead.
                        return Mngb.CompareTo(Mnga);
                    }
                    if (x.PluNummer != y.PluNummer) {
                        return (x.PluNummer - y.PluNummer);
                    }
                    if (x.SpaNummer != y.SpaNummer) {
                        return x.SpaNummer - y.SpaNummer;
                    }
                    if (x.PreisEbene != y.PreisEbene) {
                        return (x.PreisEbene - y.PreisEbene);
                    }
                    if (x._EPreis != y._EPreis) {
                        return (x._EPreis - y._EPreis);
                    }
                    if (x.STORNO && !y.STORNO) {
                        return -1;
                    }
                    if (!x.STORNO && y.STORNO) {
                        return 1;
                    }
                    if (x.HAUS && !y.HAUS) {
                        return -1;
                    }
                    if (!x.HAUS && y.HAUS) {
                        return 1;
                    }
                }
                if (sort == Sort.SUMME) {
                    // Each line's amount is taken in its own stored mode. Larger amounts come
                    // first.
                    if (a.Betrag(a.PL_NETTO) != b.Betrag(b.PL_NETTO)) {
                        return b.Betrag(b.PL_NETTO).CompareTo(a.Betrag(a.PL_NETTO));
                    }
                    if (x.PluNummer != y.PluNummer) {
                        return (x.PluNummer - y.PluNummer);
                    }
                    if (x.SpaNummer != y.SpaNummer) {
                        return x.SpaNummer - y.SpaNummer;
                    }
                    if (x.PreisEbene != y.PreisEbene) {
                        return (x.PreisEbene - y.PreisEbene);
                    }
                    if (x._EPreis != y._EPreis) {
                        return (x._EPreis - y._EPreis);
                    }
                    if (x.STORNO && !y.STORNO) {
                        return -1;
                    }
                    if (!x.STORNO && y.STORNO) {
                        return 1;
                    }
                    if (x.HAUS && !y.HAUS) {
                        return -1;
                    }
                    if (!x.HAUS && y.HAUS) {
                        return 1;
                    }
                }
                // Equal when no key differs.
                return 0;
            }
        }

        // RKSV CSV-List
        public const string strCsvListHead = "KassenID;VK-Stelle;Storno;Training;Haus;Datum;Menge;PLU;Name;EPreis;Betrag;Sparte;MWST-Typ;MWST";
        
        /// <summary>
        /// Builds one row for the 14 columns of strCsvListHead. KassenID and VK-Stelle are left
        /// empty, flags are written as "True" or empty, and the date is written as year-month-day
        /// with zero padding. Prices and amounts follow the system net or gross setting.
        /// </summary>
        public string toCSVList() {
            return string.Format(
                  "{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12};{13}",
                  "", "",
                  STORNO ? "True" : "",
                  TRAINING ? "True" : "",
                  HAUS ? "True" : "",
                  Year.ToString("0000") + "-" + Month.ToString("00") + "-" + Day.ToString("00"),
                  strStk,
                  PluNummer,
                  Name,
                  strEPreis(Globals.StammDaten.sysNetto),
                  strBetrag(Globals.StammDaten.sysNetto),
                  SpaNummer,
                  mwstTyp,
                  helper.Ziff2Komm(MWST, ','));
        }

    }



    #endregion rksv


}
