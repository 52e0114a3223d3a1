/*
 * Holds the selection criteria for a report over receipt lines and applies them. Init sets every
 * criterion to its no-restriction default: -1 (or 0 for the operator) marks an unused number, and
 * a zero DateTime marks an unset time. Copy takes over another filter's settings. Days are
 * gathered with DateSet into Tage. The Test, TestZeit, TestTage, TestBediener, IsFilter(Bon) and
 * IsTextFilter methods each check one Bon against part of the criteria, so callers combine them.
 * getFilterText and getFilterDatum turn active criteria into header text, and IsData separates
 * data lines of a report file from header lines.
 */
using System;
using System.Collections.Generic;

namespace Kassa
{
    public class AbrFilter
    {
        public AbrTyp abrTyp;
        /// <summary>
        /// File paths of the selected months; in month mode getFilterDatum reads the month and the
        /// leading part from each base name.
        /// </summary>
        public string[] strMonate;
        /// <summary>
        /// Selected days; an empty list means TestTage lets every day through.
        /// </summary>
        public List<AbrDate> Tage;

        /// <summary>
        /// Only hour and minute are compared; a zero DateTime means unset, and the time range
        /// applies only when both ends are set.
        /// </summary>
        public DateTime ZeitVon;
        public DateTime ZeitBis;
        /// <summary>
        /// Here these only make IsFilter() report an active filter when both are non-zero.
        /// </summary>
        public DateTime TagVon;
        public DateTime TagBis;
        public bool bKassiert;
        public bool bAbLetzterAbr;
        public DateTime timBisAbre;
        /// <summary>
        /// Sales point number; -1 means all.
        /// </summary>
        public int nVK;
        public string strSparte;
        /// <summary>
        /// Zero-based department; -1 means all, and getFilterText shows it one-based.
        /// </summary>
        public int Sparte;
        public string strBediener;
        public int nBediener;
        public TagMonatAbre.ABR abrMode;

        public string strPLU;
        public int nPLU;

        public long Beleg;
        public long ReNum;
        public int BelegKreis;
        public DateTime BelegDatum;
        public bool bBereich;
        public BereichArt bereichArt;
        public string BereichNumTxt;
        public bool bTaeglich;

        public ZahlArt zahlArt;
        /// <summary>
        /// Which kinds of line pass: plain sales (bBar), cancellations, house and training lines;
        /// all true means no restriction.
        /// </summary>
        public bool bBar;
        public bool bHaus;
        public bool bStorno;
        public bool bTraining;
        public bool bFiltPreis;
        /// <summary>
        /// Zero-based price level, -1 for all; Test checks it only when bFiltPreis is set.
        /// </summary>
        public int nPreisEbene;
        public long FilePos;
        public bool bGutscheinDetail;

        /// <summary>
        /// Plain substring matched case-insensitively with IndexOf, not a pattern.
        /// </summary>
        public string strWildcard;


        public int BereichNumToInt
        {
            get
            {
                // TryParse leaves n at 0 on failure, so "12" gives 12 while "" or "1a" gives 0.
                int n = 0;
                if (BereichNumTxt.Length > 0)
                    int.TryParse(BereichNumTxt, out n);
                return n;
            }
        }

        public void Init()
        {
            // Reuses the existing list so holders of a reference to Tage see it emptied rather
            // than keep stale days.
            if (Tage != null)
                Tage.Clear();
            else
                Tage = new List<AbrDate>();
            strMonate = new string[0];

            abrTyp = AbrTyp.BONLIST;

            bKassiert         = true;
            bAbLetzterAbr     = false;
            timBisAbre        = new DateTime(0L);
            nVK               = -1;
            Sparte            = -1;
            nBediener         = 0;
            abrMode           = TagMonatAbre.ABR.Wechsel;
            Beleg             = -1;
            ReNum             = -1;
            BelegKreis        = -1;
            BelegDatum        = new DateTime(0L);
            bereichArt        = BereichArt.BAR;
            BereichNumTxt     = "";
            bBereich          = false;
            bTaeglich         = false;
            bBar              = true;
            bStorno           = true;
            bHaus             = true;
            bTraining         = true;
            bFiltPreis        = false;
            nPreisEbene       = -1;
            FilePos           = 0;
            zahlArt           = ZahlArt.none;
            strWildcard       = "";
            ZeitVon           = new DateTime(0L);
            ZeitBis           = new DateTime(0L);
            TagVon            = new DateTime(0L);
            TagBis            = new DateTime(0L);


        }

        public void Copy(AbrFilter other)
        {
            if (Tage != null)
                Tage.Clear();
            else
                Tage = new List<AbrDate>();

            // Adds the same AbrDate objects, so both filters share them; changing a day through
            // one filter changes the other.
            if (other != null)
                other.Tage.ForEach(t => Tage.Add(t));

            // The months array is copied element by element, so later changes to one filter's
            // array do not reach the other.
            strMonate = new string[other.strMonate.Length];
            other.strMonate.CopyTo(strMonate, 0);

            abrTyp            = other.abrTyp;

            bKassiert         = other.bKassiert;
            bAbLetzterAbr     = other.bAbLetzterAbr;
            timBisAbre        = other.timBisAbre;
            nVK               = other.nVK;
            Sparte            = other.Sparte;
            nBediener         = other.nBediener;
            abrMode           = other.abrMode;
            Beleg             = other.Beleg;
            ReNum             = other.ReNum;
            BelegKreis        = other.BelegKreis;
            BelegDatum        = other.BelegDatum;
            bereichArt        = other.bereichArt;
            BereichNumTxt     = other.BereichNumTxt;
            bBereich          = other.bBereich;
            bTaeglich         = other.bTaeglich;
            bBar              = other.bBar;
            bStorno           = other.bStorno;
            bHaus             = other.bHaus;
            bTraining         = other.bTraining;
            bFiltPreis        = other.bFiltPreis;
            nPreisEbene       = other.nPreisEbene;
            FilePos           = other.FilePos;
            zahlArt           = other.zahlArt;
            strWildcard       = other.strWildcard;
            ZeitVon           = other.ZeitVon;
            ZeitBis           = other.ZeitBis;
            TagVon            = other.TagVon;
            TagBis            = other.TagBis;
        }

        public AbrFilter()
        {
            Init();
        }

        /// <summary>
        /// Calls Copy without Init, so each field comes from the other filter or keeps its type
        /// default.
        /// </summary>
        public AbrFilter(AbrFilter o)
        {
            Copy(o);
        }


        public void DateClr()
        {
            Tage.Clear();
        }

        public void DateSet(int nYear, int nMonth, int nDay)
        {
            // Appends without a duplicate check; TestTage matches if any entry equals the bon's
            // day.
            Tage.Add(new AbrDate(nYear, nMonth, nDay));
        }

        public void DateSet(AbrDate date)
        {
            Tage.Add(date);
        }


        /// <summary>
        /// Returns one line for the chosen criterion, or an empty string when that criterion is
        /// inactive.
        /// </summary>
        public string getFilterText(FilterText filt)
        {
            if (filt == FilterText.VK)
            {
                if (nVK >= 0)
                    return "Filter - Verkauf Stelle: " + nVK.ToString();
            }
            else if (filt == FilterText.Spa)
            {
                if (Sparte >= 0)
                    return "Filter - Sparte: " + (Sparte + 1).ToString() + " " + strSparte;
            }
            else if (filt == FilterText.Bediener)
            {
                if (nBediener > 0)
                    return "Filter - Bediener: " + nBediener.ToString() + " " + strBediener;
            }
            else if (filt == FilterText.PLU)
            {
                if (nPLU > 0)
                    return "Filter - PLU: " + nPLU.ToString() + " " + strPLU;
            }
            else if (filt == FilterText.Verkauf)
            {
                // Lists the kinds still allowed; with only bStorno false the text is "Filter -
                // Verkauf Haus Training".
                if (!bBar || !bStorno || !bHaus || !bTraining)
                {
                    string strErg = "";

                    if (bBar) strErg += "Verkauf ";
                    if (bStorno) strErg += "Storno ";
                    if (bHaus) strErg += "Haus ";
                    if (bTraining) strErg += "Training";

                    return "Filter - " + strErg;

                }
            }
            else if (filt == FilterText.Zahlungsart)
            {
                if (zahlArt != ZahlArt.none)
                    return "Filter - " + Enum.GetName(typeof(ZahlArt), zahlArt);
            }
            else if (filt == FilterText.Preis)
            {
                if (nPreisEbene >= 0)
                    return "Filter - Preisebene " + (nPreisEbene + 1).ToString();
            }
            else if (filt == FilterText.Text)
            {
                if (strWildcard.Length > 0)
                    return "Filter - Textsuche " + strWildcard;
            }
            else if (filt == FilterText.Zeit)
            {
                // Minutes are padded, so 8:05 to 17:30 prints "von 8:05 bis 17:30".
                if (ZeitVon != new DateTime(0) && ZeitBis != new DateTime(0))
                    return "Filter - " + string.Format("Zeit: von {0}:{1:00} bis {2}:{3:00}", ZeitVon.Hour, ZeitVon.Minute, ZeitBis.Hour, ZeitBis.Minute);
            }

            return "";
        }

        /// <summary>
        /// True if any restriction is active. Price level 0 is a valid level, as in the checks below.
        /// </summary>
        public bool IsFilter()
        {
            if (Sparte >= 0)
                return true;
            else if (nBediener > 0)
                return true;
            else if (nPLU > 0)
                return true;
            else if (zahlArt != ZahlArt.none)
                return true;
            else if (!bBar || !bStorno || !bHaus || !bTraining)
                return true;
            else if (nPreisEbene >= 0)
                return true;
            else if (nVK >= 0)
                return true;
            else if (strWildcard.Length > 0)
                return true;
            else if (ZeitVon != new DateTime(0) && ZeitBis != new DateTime(0))
                return true;
            else if(TagVon != new DateTime(0) && TagBis != new DateTime(0))
                return true;

            return false;


        }

        /// <summary>
        /// Returns false as soon as one active restriction does not match the bon, otherwise true.
        /// </summary>
        public bool IsFilter(Bon bon)
        {
            if (Sparte >= 0 && Sparte != bon.Sparte)
                return false;
            if (nBediener != 0 && nBediener != bon.Bediener)
                return false;
            if (nPLU != 0 && nPLU != bon.Plu)
                return false;
            if (zahlArt != ZahlArt.none && zahlArt != bon.zahlArt)
                return false;

            // A line marked training, house or cancellation passes only if at least one of its
            // marks is allowed; unmarked lines need bBar. A cancellation with bStorno false and no
            // other mark is rejected.
            bool bSpecial = bon.TRAIN_RC | bon.THAUS_RC | bon.TSTOR_RC;
            bool bSpecialCheck = (bTraining && bon.TRAIN_RC) || (bHaus && bon.THAUS_RC) || (bStorno && bon.TSTOR_RC);

            if (bSpecial && !bSpecialCheck)
                return false;
            if (!bBar && !bSpecial)
                return false;

            if (nPreisEbene >= 0 && nPreisEbene != bon.PreisEbene)
                return false;
            if (nVK >= 0 && nVK != bon.VK_Stelle)
                return false;

            return true;
        }

        public string getFilterDatum()
        {
            string strHeader = "";
            // In month mode a base name of the form A_B becomes the month name for number B in the
            // current culture followed by A. int.Parse throws if B is not a number. A name without
            // an underscore adds only its separator.
            if (abrMode == TagMonatAbre.ABR.Monat)
            {
                for (int n = 0; n < strMonate.Length; n++)
                {
                    string[] strErg = System.IO.Path.GetFileNameWithoutExtension(strMonate[n]).Split(new char[] {'_'});

                    strHeader += (n > 0 ? ", ":"");
                    if (strErg.Length > 1)
                    {
                        strHeader += System.Globalization.DateTimeFormatInfo.CurrentInfo.GetMonthName(int.Parse(strErg[1])) + " " + strErg[0];
                    }

                }

            }
            else
            {
                if (Tage.Count > 0)
                {
                    // Days are joined as day.month.year without zero padding, separated by commas.
                    for (int n = 0; n < Tage.Count; n++)
                    {
                        strHeader += (n > 0 ? ", " : "");
                        strHeader += string.Format("{0}.{1}.{2}", Tage[n].Day, Tage[n].Month, Tage[n].Year);
                    }

                }
            }
            return strHeader;
        }

        public bool TestZeit(Bon bon)
        {
            // An unset start or end means no time restriction.
            if (ZeitVon == new DateTime(0) || ZeitBis == new DateTime(0)) return true;

            // Hour*100+minute gives comparable numbers: 08:00 to 12:30 becomes 800 to 1230, both
            // ends inclusive, so a bon at 12:31 (1231) fails. A range whose start is later than
            // its end lets no bon through.
            int nBonZeit = (bon.BelegDatumUhrzeit.Hour * 100) + bon.BelegDatumUhrzeit.Minute;
            int nGrenze = (ZeitVon.Hour * 100) + ZeitVon.Minute;
            if (nBonZeit < nGrenze)
                return false;

            nGrenze = (ZeitBis.Hour * 100) + ZeitBis.Minute;
            if (nBonZeit <= nGrenze)
                return true;

            return false;
        }

        public bool TestTage(Bon bon)
        {
            // No selected days means every bon passes.
            if (Tage.Count == 0) return true;
            for (int n = 0; n < Tage.Count; n++)
            {
                if (Tage[n].Year == bon.Year && Tage[n].Month == bon.Month && Tage[n].Day == bon.Day)
                    return true;
            }
            return false;
        }

        public bool TestBediener(Bon bon)
        {
            // An operator number of 0 or below means no restriction.
            if (nBediener > 0 && bon.Bediener != nBediener) 
                return false;
            
            return true;
        }

        /// <summary>
        /// Checks run in order: sales point, line kind, then department, item number and text, and
        /// finally the price level.
        /// </summary>
        public bool Test(Bon bon)
        {
            if (nVK >= 0 && bon.VK_Stelle != nVK)
                return false;

            bool bSpecial = bon.TRAIN_RC | bon.THAUS_RC | bon.TSTOR_RC;
            bool bSpecialCheck = (bTraining && bon.TRAIN_RC) || (bHaus && bon.THAUS_RC) || (bStorno && bon.TSTOR_RC);

            if (bSpecial && !bSpecialCheck)
                return false;
            if (!bBar && !bSpecial)
                return false;

            // Lines other than single-bon lines, item lines, voucher lines and register lines pass
            // here, without department, item or price checks.
            if (bon.ZeileArt != Bon.Zeile.BonEinzel &&
                bon.IsZeile == false &&
                bon.ZeileArt != Bon.Zeile.Gutschein &&
                bon.ZeileArt != Bon.Zeile.Kassa) return true;


            if (Sparte >= 0 && bon.Sparte != Sparte)
                return false;
            
            // The item number and text restrictions apply only to item lines; when the item number
            // matches, the text is still checked.
            if (bon.TPLU_RC)
            {
                if (nPLU > 0 && bon.Plu != nPLU)
                    return false;
                else if (!string.IsNullOrEmpty(strWildcard) && bon.Text.IndexOf(strWildcard, StringComparison.InvariantCultureIgnoreCase) < 0)
                    return false;
            }
           
            // The price level is checked only when bFiltPreis is set, and then only for item or
            // department lines.
            if (!bFiltPreis) return true;
          
            if (bon.TPLU_RC || bon.TSPA_RC)
            {
                if (nPreisEbene < 0) return true;
                if (bon.PreisEbene != nPreisEbene)
                    return false;
            }


            return true;
        }

        public bool IsTextFilter(Bon bon)
        {
            // Unlike Test, an empty search text or an empty bon text gives false, so this reports
            // only a real text hit.
            if (string.IsNullOrEmpty(strWildcard) || string.IsNullOrEmpty(bon.Text)) return false;

            if (bon.Text.IndexOf(strWildcard, StringComparison.InvariantCultureIgnoreCase) < 0)
                return false;

            return true;
        }


        public static bool IsData(string line)
        {
            // Lines shorter than 10 characters, section lines starting with "[" and the header row
            // starting with "KassenID;" are not data.
            if (line.Length < 10) return false;
            if (line.StartsWith("[")) return false;
            if (line.StartsWith("KassenID;")) return false;

            return true;
        }


        #region Enum

        /// <summary>
        /// Selects which criterion getFilterText describes.
        /// </summary>
        public enum FilterText
        {
            Spa = 0,
            Bediener,
            PLU,
            Zahlungsart,
            Verkauf,
            Preis,
            VK,
            Text,
            Zeit
        }

        #endregion


    }

}
