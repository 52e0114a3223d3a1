/*
 * Builds the tax, payment-type and voucher sections of a report and lists them in a WinForms
 * ListBox. prepareDruckZahlarten splits a BonListe into a tax list, a payment-type list and a
 * voucher list. The caller then passes these to DruckSteuer, DruckZahlart and DruckGutscheine.
 * Each list method adds nothing for an empty input; otherwise it adds a bold heading where one is
 * given or chosen, the rows, and a total row when more than one row is shown.
 */
using System.Windows.Forms;
using System.Linq;
using System;

namespace Kassa
{

    public class AbrSparte
    {

        public static void prepareDruckZahlarten(BonListe bonList, bool bGutscheinEinzel, out SteuerItemList steuerList, out ZahlArtItemList zahlArtList, out ZahlArtItemList gutscheinList)
        {
            steuerList = new SteuerItemList();
            zahlArtList = new ZahlArtItemList();
            gutscheinList = new ZahlArtItemList();

            // SpaSteuer-Tag
            SteuerItemList steList = new SteuerItemList();
            // If any department-tax line exists, taxes come only from those lines with a positive
            // quantity; the per-line sums below are used only when there are none.
            bool bSpaSteuerExist = bonList.Bons.Find(b => b.ZeileArt == Bon.Zeile.SpaSteuer) != null;
            bonList.Bons.FindAll(b => b.ZeileArt == Bon.Zeile.SpaSteuer && b.Stk > 0).ForEach(b =>
            {
                steList.AddItem(new SteuerItem(b.MWST, b.mwstTyp, b.BetragGesamt, b.PL_NETTO) { barTyp = b.barTyp });
            });

            foreach (Bon bon in bonList.Bons)
            {
                if (bon.ZeileArt == Bon.Zeile.ZahlArt && bon.BetragGesamt != 0)
                {
                    zahlArtList.AddItem(new ZahlArtItem(bon, true), false);
                    // With bGutscheinEinzel set, voucher payments also go to the separate voucher
                    // list, in addition to the payment list.
                    if (bGutscheinEinzel && bon.zahlArt == ZahlArt.GUTSCHEIN)
                        gutscheinList.AddItem(new ZahlArtItem(bon, false), false);
                }

                // Sparten-Summe verwenden wenn keine Sparten-Zeilen existieren
                if (bSpaSteuerExist == false &&
                    bon.Sparte >= 0 && bon.Sparte < 240 &&
                    bon.KEIN_RKSV_RC == false &&
                    bon.ZeileArt != Bon.Zeile.ZahlArt && bon.ZeileArt != Bon.Zeile.SpaSum &&
                    bon.BetragGesamt != 0)
                {
                    steuerList.AddItem(new SteuerItem(bon.MWST, bon.mwstTyp, bon.BetragGesamt, bon.PL_NETTO));
                }
            }
            // Department-tax entries are appended with Add after the loop, not passed through
            // AddItem like the per-line entries.
            for (int n = 0; n < steList.Count; n++)
                steuerList.Add(steList[n]);

            zahlArtList.SortTyp();
            gutscheinList.SortTyp();
        }


        #region Druck Steuern, Gutscheine, Zahlarten

        public static void DruckSteuer(ListBox listBox, SteuerItemList steuern, string strUeb = null)
        {
            if (steuern.Count == 0)
                return;

            long nettoSumme   = 0;
            long steuerSumme  = 0;
            long bruttoSumme  = 0;

            // Sorts the caller's list in place before listing.
            steuern.Sort();

            if (!string.IsNullOrEmpty(strUeb))
                listBox.Items.Add(new FormatString(strUeb) { bBold = true });

            listBox.Items.Add(new SteuerItem("", "Steuer", "Netto", "MWST", "Brutto") { bHeader = true });

            steuern.ForEach(s =>
            {
                listBox.Items.Add(s);
                nettoSumme += s.Netto;
                bruttoSumme += s.Brutto;
                steuerSumme += s.Steuer;
            });

            // A total row is added only for two or more tax rows, since one row already is the
            // total.
            if (steuern.Count > 1)
            {
                listBox.Items.Add(new SteuerItem("", "Summe",
                    helper.Ziff2Komm(nettoSumme, ',') + "€",
                    helper.Ziff2Komm(steuerSumme, ',') + "€",
                    helper.Ziff2Komm(bruttoSumme, ',') + "€") { bHeader = true });
            }

        }

        public static bool DruckZahlart(ListBox listBox, ZahlArtItemList zahlArtList, BarTyp barTyp)
        {

            if (zahlArtList.Count == 0) 
                return false;

            bool bECR_exist = false;
            long sumZahlArt = 0;

            ZahlArtItemList tmpZahlArtList = new ZahlArtItemList();

            // Keeps every item for BarTyp.alle, only SONSTIGE items when SONSTIGE is requested,
            // and only non-SONSTIGE items for any other type; && binds before ||, so alle
            // overrides both tests.
            zahlArtList.FindAll(z => !(z.barTyp == BarTyp.SONSTIGE && barTyp != BarTyp.SONSTIGE) &&
                !(z.barTyp != BarTyp.SONSTIGE && barTyp == BarTyp.SONSTIGE) ||
                barTyp == BarTyp.alle).ForEach(z => tmpZahlArtList.AddItem(z, true));

            tmpZahlArtList.ForEach(z => 
            {
                // Takes the subtotal group from the master data for each payment type and notes
                // whether any type uses a card terminal; that flag is the return value.
                StammZahlArt zaS =      Globals.StammDaten.getStammZahlArt((int)z.zahlArt, false);
                if (zaS != null)
                {
                    z.ZwSumme =         zaS.ZwSumme;
                    bECR_exist |=       zaS.ECR_TERMINAL;
                }
                sumZahlArt += z.Betrag;
            });


            if (tmpZahlArtList.Count > 0)
                listBox.Items.Add(new FormatString(barTyp == BarTyp.BAR ? "Zahlart Verkauf" : (barTyp == BarTyp.SONSTIGE ? "Zahlart Sonstige" : "Zahlungsarten")) { bBold = true });

            // Groups items by subtotal number, highest first; grouping and subtotals are used only
            // when there are at least two groups.
            var group = from z in tmpZahlArtList
                        group z by z.ZwSumme into y
                        orderby y.Max(z => z.ZwSumme) descending
                        select y;

            if (group.Count() > 1)
            {

                foreach (var sa in group)
                {
                    bool bSum = false;
                    long sum = 0;
                    sa.OrderBy(z => z.zahlArt).
                        ThenBy(z => z.Text).
                        ToList().
                        ForEach(b =>
                        {
                            listBox.Items.Add(b);
                            sum += b.Betrag;
                            if( b.ZwSumme > 0)
                                bSum = true;
                        });
                    // A subtotal row appears only if the group has an entry with a positive
                    // subtotal number and more than one entry.
                    if(bSum && sa.Count() > 1)
                        listBox.Items.Add(new ZahlArtItem(ZahlArt.none, barTyp, sum, "Zw. Summe") { bHeader = true });
                }
            }
            else
            {
                foreach (var zBet in tmpZahlArtList)
                {
                    listBox.Items.Add(zBet);
                }
            }

            if (tmpZahlArtList.Count > 1)
            {
                listBox.Items.Add(new ZahlArtItem(ZahlArt.none, barTyp, sumZahlArt, "Summe") { bHeader = true });
            }

            return bECR_exist;
        }


        public static void DruckGutscheine(ListBox listBox, ZahlArtItemList gut, string strUeb = null)
        {
            if (gut.Count == 0)
                return;

            if (!string.IsNullOrEmpty(strUeb))
                listBox.Items.Add(new FormatString(strUeb) { bBold = true });

            long sumGutschein = 0;
            // Lists each voucher in the given order and sums the amounts for the total row, which
            // is added only for two or more vouchers.
            foreach (var z in gut)
            {
                sumGutschein += z.Betrag;
                listBox.Items.Add(z);
            }

            if (gut.Count > 1)
                listBox.Items.Add(new ZahlArtItem(ZahlArt.none, BarTyp.SONSTIGE, sumGutschein, "Summe:") { bHeader = true });

        }

        #endregion





    }
}
