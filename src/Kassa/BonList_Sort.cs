/*
 * Orders Bon records for list sorting, with the mode in sort and the daily flag deciding which
 * fields are compared and in what order. NUMMER and BELEG return straight after their own keys,
 * and DATUM stops once the date is compared. The other modes run through shared steps: an optional
 * day grouping, payment-type lines placed last, mode-specific keys, and finally the text.
 */
using System;
using System.Collections.Generic;

namespace Kassa
{
    public class BonList_Sort : IComparer<Bon>
    {
        /// <summary>
        /// Set by the constructor; public, so it can be switched between sorts.
        /// </summary>
        public BonList_Sort.Sort sort;
        /// <summary>
        /// When true, every mode except NUMMER and BELEG first groups bons by calendar day; the
        /// constructor starts it as false.
        /// </summary>
        public bool bTaeglich;

        public enum Sort
        {
            SPA,
            PREISEBENE,
            TYP,
            DATUM,
            BELEG,
            NUMMER,
            SPA_PLU_NAME
        }

        public BonList_Sort(Sort _sort)
        {
            this.sort = _sort;
            this.bTaeglich = false;
        }
        public int Compare(Bon x, Bon y)
        {
            // Null bons sort before any non-null bon, and two nulls count as equal.
            if (x == null) {
                if (y != null) return -1;
                return 0;
            }
            if (y == null) return 1;
            

            if (sort == Sort.NUMMER)
                return x.bereich.nNum - y.bereich.nNum;
            else if (sort == Sort.BELEG) {
                // Timestamp first, then receipt number: two bons with equal timestamps and numbers
                // 7 and 9 put 7 first.
                if (x.BelegDatumUhrzeit < y.BelegDatumUhrzeit) return -1;            
                else if (x.BelegDatumUhrzeit > y.BelegDatumUhrzeit) return 1;

                if (x.BelegNummer < y.BelegNummer) return -1;
                if (x.BelegNummer > y.BelegNummer) return 1;
                return 0;
            }

            if (bTaeglich || sort == Sort.DATUM) {
                // Year, month and day are compared in turn, so months 3 and 11 in the same year
                // give a negative result and x comes first.
                if (x.Year != y.Year) return x.Year - y.Year;
                if (x.Month != y.Month) return x.Month - y.Month;
                if (x.Day != y.Day) return x.Day - y.Day;
            }
            if (sort == Sort.DATUM) return 0;

            // In all remaining modes, payment-type lines go after every other line.
            if (x.ZeileArt == Bon.Zeile.ZahlArt && y.ZeileArt != Bon.Zeile.ZahlArt)
                return 1;
            if (x.ZeileArt != Bon.Zeile.ZahlArt && y.ZeileArt == Bon.Zeile.ZahlArt)
                return -1;

            if (sort == Sort.SPA) {
                if (x.Sparte != y.Sparte) return x.Sparte - y.Sparte;
                if (x.PreisEbene != y.PreisEbene) return x.PreisEbene - y.PreisEbene;
            }
            if (sort == Sort.SPA_PLU_NAME) {
                if (x.Sparte != y.Sparte) return x.Sparte - y.Sparte;
                if (x.Plu != y.Plu) return x.Plu - y.Plu;
            }
            if (sort == Sort.TYP) {
                // Tax lines sort after all other lines; among themselves by tax type, then rate,
                // then those with KEIN_RKSV_RC set first, then Sparte.
                if (x.ZeileArt == Bon.Zeile.SpaSteuer) {
                    if (y.ZeileArt != Bon.Zeile.SpaSteuer) return 1;
                    if (x.mwstTyp != y.mwstTyp) return (int) x.mwstTyp - (int) y.mwstTyp;
                    if (x.MWST != y.MWST) return x.MWST - y.MWST;
                    if (x.KEIN_RKSV_RC != y.KEIN_RKSV_RC) return (y.KEIN_RKSV_RC?1:0) - (x.KEIN_RKSV_RC?1:0);
                    return x.Sparte - y.Sparte;
                }
                else if (y.ZeileArt == Bon.Zeile.SpaSteuer) {
                    if (x.ZeileArt != Bon.Zeile.SpaSteuer) return -1;
                    // This branch is reached only when x is not a tax line, so the check above always
                    // returns first and the comparisons after it never run.
                    if (x.mwstTyp != y.mwstTyp) return (int)y.mwstTyp - (int) x.mwstTyp;
                    if (x.MWST != y.MWST) return y.MWST - x.MWST;
                    if (x.KEIN_RKSV_RC != y.KEIN_RKSV_RC) return (x.KEIN_RKSV_RC ? 1 : 0) - (y.KEIN_RKSV_RC ? 1 : 0);
                    return x.Sparte - y.Sparte;
                }

                //RKSV-Positionen am Beginn listen                
                if (x.Sparte < 240 && x.KEIN_RKSV_RC && y.Sparte < 240 && !y.KEIN_RKSV_RC)
                    return 1;
                if (x.Sparte < 240 && !x.KEIN_RKSV_RC && y.Sparte < 240 && y.KEIN_RKSV_RC)
                    return -1;

                // A SpaKassa line goes after SpaZeile lines and Sparte 251, but before any Sparte
                // above 251; against Sparte 252 it returns -1.
                if (x.ZeileArt == Bon.Zeile.SpaKassa) {
                    if (y.ZeileArt == Bon.Zeile.SpaZeile) return 1;
                    if (y.Sparte == 251) return 1;
                    if (y.Sparte > 251) return -1;
                }
                if (y.ZeileArt == Bon.Zeile.SpaKassa) {
                    if (x.ZeileArt == Bon.Zeile.SpaZeile) return -1;
                    if (x.Sparte == 251) return -1;
                    if (x.Sparte > 251) return 1;
                }

                // Sparte ascending decides any remaining cases.
                if (x.Sparte != y.Sparte) return x.Sparte - y.Sparte;                
            }
            // Final tiebreaker using the culture-sensitive string comparison.
            if (x.Text != y.Text) return x.Text.CompareTo(y.Text);
            return 0;
        }
    }
}
