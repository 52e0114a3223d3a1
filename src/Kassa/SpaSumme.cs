/*
 * Collects receipt lines into totals per date, or per date, waiter and house flag, and writes them
 * as semicolon-separated files, each ending with a totals line. SpaSumme holds gross and net
 * amounts per payment type, cancellations, house use, cash and invoice amounts per tax type and
 * gross sums for up to 240 departments. The two exporters find or create the SpaSumme for each
 * Bon's date through FindSpa and add the Bon to it. SpaExportBase.Export then writes each row
 * under its file's header and sums the rows into totalSum, which it restarts whenever
 * FileHelper.ChkNeue reports a new file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Kassa
{

    public class SpaSumme
    {

        /// <summary>
        /// Number of MwstTyp names, sizing SteTypBar and SteTypRe so that (int)bon.mwstTyp can
        /// index them.
        /// </summary>
        private static int nAnzSte = Enum.GetNames(typeof(MwstTyp)).Length;

        public DateTime datum;
        /// <summary>
        /// House-use flag of the first Bon; for waiter rows it is part of the row key, and CSV
        /// writes it as true or an empty field.
        /// </summary>
        public bool Haus;
        /// <summary>
        /// Waiter number; 0 marks a department row, and -1 a totals row that summed waiter rows.
        /// </summary>
        public int Kellner;
        public long SummeBar;
        public long SummeRechnung;
        public long SummeSonstige;
        public long SummeLieferschein;
        public long NettoBar;
        public long NettoRechnung;
        public long NettoSonstige;
        public long NettoLieferschein;
        public long Storno;
        public long SumHaus;
        /// <summary>
        /// Gross cash and invoice amounts per tax type; SONSTIGE and LIEFER amounts go into neither
        /// array.
        /// </summary>
        public long[] SteTypBar;
        public long[] SteTypRe;
        /// <summary>
        /// Gross cash and invoice sums per department number below 240; SpaEna marks which of them
        /// CSV writes.
        /// </summary>
        public long[] SpaSum;
        public bool[] SpaEna;
        /// <summary>
        /// When true, CSV writes the date with its day; the default constructor leaves it true.
        /// </summary>
        private bool bTag = true;

        /// <summary>
        /// Empty sum used for totals; its SpaEna flags stay false until Add(SpaSumme) copies them
        /// in.
        /// </summary>
        public SpaSumme()
        {
            SumHaus = 0;
            SummeBar = 0;
            SummeRechnung = 0;
            SummeSonstige = 0;
            SummeLieferschein = 0;
            NettoBar = 0;
            NettoRechnung = 0;
            NettoSonstige = 0;
            NettoLieferschein = 0;
            Storno = 0;
            SteTypBar = new long[SpaSumme.nAnzSte];
            for (int i = 0; i < SpaSumme.nAnzSte; i++)
                SteTypBar[i] = 0;
   
            SteTypRe = new long[SpaSumme.nAnzSte];
            for (int i = 0; i < SpaSumme.nAnzSte; i++)
                SteTypRe[i] = 0;
   
            SpaSum = new long[240];
            SpaEna = new bool[240];
            for (int i = 0; i < 240; i++)
            {
                SpaSum[i] = 0;
                SpaEna[i] = false;
            }
        }

        /// <summary>
        /// Starts a sum from its first Bon, using the gross and net values that Brutto and Netto
        /// derive from BetragGesamt.
        /// </summary>
        public SpaSumme(DateTime date, StammSparte[] arrSpa, bool _bTag, int nKel, Bon bon)
        {
            SumHaus = 0;
            SummeBar = 0;
            SummeRechnung = 0;
            SummeSonstige = 0;
            SummeLieferschein = 0;
            NettoBar = 0;
            NettoRechnung = 0;
            NettoSonstige = 0;
            NettoLieferschein = 0;
            Storno = 0;
            SteTypBar = new long[SpaSumme.nAnzSte];
   
            for (int i = 0; i < SpaSumme.nAnzSte; i++)
                SteTypBar[i] = 0;

            SteTypRe = new long[SpaSumme.nAnzSte];
            for (int i = 0; i < SpaSumme.nAnzSte; i++)
                SteTypRe[i] = 0;

            SpaSum = new long[240];
            SpaEna = new bool[240];
            for (int i = 0; i < 240; i++)
            {
                SpaSum[i] = 0;
                SpaEna[i] = false;
            }
            // Departments present in the master data become columns, at the position given by
            // their Index.
            if (arrSpa != null)
            {
                for (int i = 0; i < arrSpa.Length; i++)
                    if (arrSpa[i].Exist)
                        SpaEna[arrSpa[i].Index] = true;
            }
            bTag = _bTag;

            datum = date;
            Kellner = nKel;
            Haus = bon.THAUS_RC;

            long lBrutto = bon.Brutto(bon.BetragGesamt);
            long lNetto = bon.Netto(bon.BetragGesamt);
            // House-use amounts only go into SumHaus; other Bons are split by payment type, and
            // only cancelled cash Bons (TSTOR_RC) count towards Storno.
            if (Haus)
                SumHaus = lBrutto;
            else
            {
                if (bon.barTyp == BarTyp.BAR)
                {
                    SummeBar = lBrutto;
                    NettoBar = lNetto;
                    if (bon.TSTOR_RC)
                        Storno = lBrutto;
                }
                else if (bon.barTyp == BarTyp.UNBAR)
                {
                    SummeRechnung = lBrutto;
                    NettoRechnung = lNetto;
                }
                else if (bon.barTyp == BarTyp.SONSTIGE)
                {
                    SummeSonstige = lBrutto;
                    NettoSonstige = lNetto;
                }
                else if (bon.barTyp == BarTyp.LIEFER)
                {
                    SummeLieferschein = lBrutto;
                    NettoLieferschein = lNetto;
                }
            }

            // Department numbers of 240 or more fall outside the arrays and are left out of the
            // tax and department sums. House-use Bons count here only in waiter rows (nKel not 0),
            // so department rows show them in SumHaus alone.
            if (bon.Sparte < 240)
            {
                if (bon.barTyp == BarTyp.BAR)
                    if (!bon.THAUS_RC || nKel != 0)
                        SteTypBar[(int)bon.mwstTyp] += lBrutto;
                if (bon.barTyp == BarTyp.UNBAR)
                    if (!bon.THAUS_RC || nKel != 0)
                        SteTypRe[(int)bon.mwstTyp] += lBrutto;
                if (bon.barTyp == BarTyp.BAR || bon.barTyp == BarTyp.UNBAR)
                    if (!bon.THAUS_RC || nKel != 0)
                        SpaSum[bon.Sparte] += lBrutto;
            }

            // The entries were zero before the additions above, so assigning lBrutto leaves the
            // cash tax and department sums at one lBrutto, as the additions did.
            if (bon.barTyp == BarTyp.BAR && (!Haus || nKel != 0))
                if (bon.Sparte < 240)
                {
                    SteTypBar[(int)bon.mwstTyp] = lBrutto;
                    SpaSum[bon.Sparte] = lBrutto;
                }
        }

        /// <summary>
        /// Adds a further Bon by the same rules as the constructor, with the row's Kellner in place
        /// of nKel.
        /// </summary>
        public void Add(Bon bon)
        {
            long lBrutto = bon.Brutto(bon.BetragGesamt);
            long lNetto = bon.Netto(bon.BetragGesamt);
            if (bon.THAUS_RC)
                SumHaus += lBrutto;
            else
            {
                if (bon.barTyp == BarTyp.BAR)
                {
                    SummeBar += lBrutto;
                    NettoBar += lNetto;
                    if (bon.TSTOR_RC)
                        Storno += lBrutto;
                }
                else if (bon.barTyp == BarTyp.UNBAR)
                {
                    SummeRechnung += lBrutto;
                    NettoRechnung += lNetto;
                }
                else if (bon.barTyp == BarTyp.SONSTIGE)
                {
                    SummeSonstige += lBrutto;
                    NettoSonstige += lNetto;
                }
                else if (bon.barTyp == BarTyp.LIEFER)
                {
                    SummeLieferschein += lBrutto;
                    NettoLieferschein += lNetto;
                }
            }

            if (bon.Sparte < 240)
            {
                if (bon.barTyp == BarTyp.BAR)
                    if (!bon.THAUS_RC || Kellner != 0)
                        SteTypBar[(int)bon.mwstTyp] += lBrutto;
                if (bon.barTyp == BarTyp.UNBAR)
                    if (!bon.THAUS_RC || Kellner != 0)
                        SteTypRe[(int)bon.mwstTyp] += lBrutto;
                if (bon.barTyp == BarTyp.BAR || bon.barTyp == BarTyp.UNBAR)
                    if (!bon.THAUS_RC || Kellner != 0)
                        SpaSum[bon.Sparte] += lBrutto;
            }
        }

        /// <summary>
        /// Adds a whole row into a totals sum. Example: a fresh totals sum (Kellner 0) that
        /// receives a waiter row gets Kellner -1, so its CSV writes 0 in the waiter column and
        /// leaves out SumHaus, matching the waiter header.
        /// </summary>
        public void Add(SpaSumme SpS)
        {
            SumHaus += SpS.SumHaus;
            Storno += SpS.Storno;
            SummeBar += SpS.SummeBar;
            SummeRechnung += SpS.SummeRechnung;
            SummeSonstige += SpS.SummeSonstige;
            SummeLieferschein += SpS.SummeLieferschein;
            NettoBar += SpS.NettoBar;
            NettoRechnung += SpS.NettoRechnung;
            NettoSonstige += SpS.NettoSonstige;
            NettoLieferschein += SpS.NettoLieferschein;
            if (Kellner == 0 && SpS.Kellner != 0)
                Kellner = -1;
            for (int i = 0; i < SteTypBar.Length; i++)
                SteTypBar[i] += SpS.SteTypBar[i];
            for (int i = 0; i < SteTypRe.Length; i++)
                SteTypRe[i] += SpS.SteTypRe[i];
            for (int i = 0; i < SpaSum.Length; i++)
            {
                SpaSum[i] += SpS.SpaSum[i];
                // The flags are copied, not combined, so the totals row takes the department
                // columns of the last row added.
                SpaEna[i] = SpS.SpaEna[i];
            }
        }

        /// <summary>
        /// Writes one row; a non-empty strStart, such as Summen for the totals line, replaces the
        /// date. Example: datum 2024-03-05 gives 2024-03-05 with bTag and 2024-03 without.
        /// </summary>
        public string CSV(string strStart="")
        {
            string str=strStart;
            if (str.Length==0) 
            {
                str=datum.Year.ToString()+"-"+datum.Month.ToString("00");
                if (bTag) 
                    str+="-"+datum.Day.ToString("00");
            }
            // Waiter rows carry waiter and house columns instead of the SumHaus column that
            // department rows get below.
            if (Kellner!=0) 
                str+=";"+(Kellner>0 ? Kellner.ToString() : "0")+";"+(Haus ? "true" : "");
            str+=";"+helper.Ziff2Komm(SummeBar, ',');
            str+=";"+helper.Ziff2Komm(SummeRechnung, ',');
            str+=";"+helper.Ziff2Komm(SummeSonstige, ',');
            str+=";"+helper.Ziff2Komm(SummeLieferschein, ',');
            str+=";"+helper.Ziff2Komm(NettoBar, ',');
            str+=";"+helper.Ziff2Komm(NettoRechnung, ',');
            str+=";"+helper.Ziff2Komm(NettoSonstige, ',');
            str+=";"+helper.Ziff2Komm(NettoLieferschein, ',');
            str+=";"+helper.Ziff2Komm(Storno, ',');
            if (Kellner == 0)
                str+=";"+helper.Ziff2Komm(SumHaus, ',');
            for (int i=0; i<SteTypBar.Length; i++) 
                str+=";"+helper.Ziff2Komm(SteTypBar[i],',');
            for (int i=0; i<SteTypRe.Length; i++) 
                str+=";"+helper.Ziff2Komm(SteTypRe[i],',');
            // A department column is written exactly for the departments of the header, so sales
            // of any other department get no column.
            for (int i=0; i<SpaSum.Length; i++) {
                if (SpaEna[i])
                    str+=";"+helper.Ziff2Komm(SpaSum[i],',');
            }
            return(str);
        }
    }

    /// <summary>
    /// Shared list, file writing and header parts of the department and waiter exports; the
    /// subclass constructors set the flags, header and arrSpa.
    /// </summary>
    class SpaExportBase
    {
        private FileHelper writer;
        private Encoding encoding;

        protected List<SpaSumme> lst;
        protected bool bMonFile;
        protected bool bTag;
        /// <summary>
        /// A value other than default(DateTime) limits the subclasses' Add to that day and puts the
        /// day into file names and folders.
        /// </summary>
        protected DateTime EinzelTag;
        protected string strCSVHead = "";
        protected bool bSubDir;
        protected StammSparte[] arrSpa;

        public SpaExportBase(Encoding enc)
        {
            encoding = enc;
            writer = null;
            lst = new List<SpaSumme>();
        }

        /// <summary>
        /// Searches from the end of the list, where the newest rows are, for a row with the same
        /// date. With nKel 0 the first date match is returned whatever its waiter or house flag,
        /// which merges house and other Bons into one department row; otherwise the waiter and
        /// house flag must match too.
        /// </summary>
        protected SpaSumme FindSpa(DateTime dat, int nKel, bool bHaus)
        {
            for (int i = lst.Count; i > 0; i--)
            {
                SpaSumme spa=lst[i-1];
                if (spa.datum!=dat) continue;
                if (nKel == 0)
                    return spa;
                if (spa.Kellner == nKel && spa.Haus == bHaus)
                    return spa;
            }        
            return null;
        }
        protected void Export(string destPath, String strFileName, string KassenID, string strMandant, ref List<string> expFiles)
        {
            // An empty list writes no file and leaves expFiles unchanged.
            if (lst.Count == 0) { return; }

            SpaSumme totalSum = new SpaSumme();
            writer = new FileHelper(encoding);
            String strZeitraum = "";
            // Without monthly files all rows share one name built from the first and last date; a
            // single row keeps the per-row date form.
            if (!bMonFile && lst.Count > 1)
            {
                var ordered = lst.OrderBy(l => l.datum);
                if (EinzelTag != new DateTime())
                    strZeitraum = ordered.First().datum.ToString("yyyy_MM_dd") + " - " + ordered.Last().datum.ToString("yyyy_MM_dd");
                else
                    strZeitraum = ordered.First().datum.ToString("yyyy_MM") + " - " + ordered.Last().datum.ToString("yyyy_MM");
            }
            String strDateiDatum = "";
            for (int i = 0; i < lst.Count; i++)
            {
                var spa = lst[i];
                if (String.IsNullOrEmpty(strZeitraum))
                    if (EinzelTag != new DateTime())
                        strDateiDatum = spa.datum.ToString("yyyy_MM_dd");
                    else
                        strDateiDatum = spa.datum.ToString("yyyy_MM");
                else
                    strDateiDatum = strZeitraum;

                // Files lie under Sparten, optionally in year, month and day folders; the month
                // folder is used in monthly mode or for a single day.
                String dPath = Path.Combine(destPath, "Sparten");
                if (bSubDir)
                {
                    dPath = Path.Combine(dPath, spa.datum.Year.ToString("0000"));
                    if (bMonFile || EinzelTag != new DateTime())
                        dPath = Path.Combine(dPath, spa.datum.Month.ToString("00"));
                    if (EinzelTag != new DateTime())
                        dPath = Path.Combine(dPath, spa.datum.Day.ToString("00"));
                }
                // Unlike the detail export, a folder that cannot be created ends the export by
                // rethrowing the exception.
                try
                {
                    if (!Directory.Exists(dPath))
                        Directory.CreateDirectory(dPath);
                }
                catch (Exception e)
                {
                    string error = e.Message;
                    throw;
                }

                String destFile = Path.Combine(dPath, KassenID + "_" + strDateiDatum + "_" + strFileName + "_" + strMandant + ".csv");

                if (!expFiles.Exists(s => s.CompareTo(destFile) == 0))
                    expFiles.Add(destFile);
                // ChkNeue gets the totals line gathered so far; when it returns true the header is
                // written and totalSum restarts, so each totals line covers the rows since the
                // last header.
                if (writer.ChkNeue(destFile, false, totalSum.CSV("Summen")))
                {
                    writer.WriteLine(strCSVHead);
                    totalSum = new SpaSumme();
                }

                writer.WriteLine(spa.CSV());
                totalSum.Add(spa);
            }

            // The last file ends with the totals of its rows before the writer is closed.
            writer.WriteLine(totalSum.CSV("Summen"));

            writer.Close();
        }

        /// <summary>
        /// One header column per MwstTyp name with strZusatz appended, so cash and invoice tax
        /// columns get distinct names.
        /// </summary>
        protected string CSV_MWSTTyp(string strZusatz)
        {
            string ret = "";
            string[] arrNam = Enum.GetNames(typeof(MwstTyp));
            for (int i = 0; i < arrNam.Length; i++)
                ret += ";" + arrNam[i] + strZusatz;
            return ret;
        }

        /// <summary>
        /// One header column per master-data department, named by Display or, when that is empty,
        /// by Sparte and its one-based position, so an unnamed third entry gives Sparte 3.
        /// </summary>
        protected string CSV_SpaNamen(StammSparte[] arrSpa)
        {
            string ret = "";
            if (arrSpa != null)
            {
                for (int i = 0; i < arrSpa.Length; i++)
                    ret += ";" + (!String.IsNullOrEmpty(arrSpa[i].Display) ? arrSpa[i].Display : ("Sparte " + (i + 1).ToString()));
            }
            return ret;
        }
    }

    /// <summary>
    /// Totals per date, waiter and house flag.
    /// </summary>
    class ExportBedienerSummen : SpaExportBase
    {
        private string destPath;

        public ExportBedienerSummen(String strDest, bool _bSubDir, bool bMonat, bool _bTag, DateTime _EinzelTag, StammSparte[] _arrSpa,Encoding enc)
            : base(enc)
        {
            bMonFile = bMonat;
            bTag = _bTag;
            EinzelTag = _EinzelTag;
            destPath = strDest;
            bSubDir = _bSubDir;
            arrSpa = _arrSpa;

            // The waiter header has no Summe Haus column, matching SpaSumme.CSV for rows whose
            // Kellner is not 0.
            strCSVHead = (bTag ? "Tag" : "Monat") + ";Bediener;" +
                "Haus;Summe Bar;Summe Rechnung;Summe Sonstige;Summe Lieferschein;Netto Bar;Netto Rechnung;Netto Sonstige;Netto Lieferschein;Betrag Storno" +
                CSV_MWSTTyp(" BAR") + CSV_MWSTTyp(" RE");
            strCSVHead += CSV_SpaNamen(arrSpa);
        }

        public void Add(Bon bon)
        {
            if (EinzelTag != new DateTime())
            {
                if (bon.Year != EinzelTag.Year || bon.Month != EinzelTag.Month ||
                    bon.Day != EinzelTag.Day)
                    return; // falsches Datum fuer Einzeltag
            }
            // In monthly mode without a single day, every Bon of a month is keyed to day 1, so
            // 2024-03-15 and 2024-03-20 share the row dated 2024-03-01.
            DateTime date = new DateTime(bon.Year, bon.Month, bMonFile && EinzelTag == new DateTime() ? 1 : bon.Day);
            // A Bon with waiter 0 matches the first row found for its date, whatever that row's
            // waiter.
            SpaSumme spa = FindSpa(date, bon.Bediener, bon.THAUS_RC);
            if (spa != null)
            {
                spa.Add(bon);
                return;
            }
            spa = new SpaSumme(date, arrSpa, bTag, bon.Bediener, bon);
            lst.Add(spa);
        }

        public void Export(String strFileName, string KassenID, string strMandant, ref List<string> expFiles)
        {
            Export(destPath, strFileName, KassenID, strMandant, ref expFiles);
        }

        public int Count()
        {
            return lst.Count;
        }
    }

    /// <summary>
    /// Totals per date over all waiters, with one row per date.
    /// </summary>
    class ExportSpartenSummen : SpaExportBase
    {
        private string destPath;

        public ExportSpartenSummen(String strDest, bool _bSubDir, bool bMonat, bool _bTag, DateTime _EinzelTag, StammSparte[] _arrSpa,
            Encoding enc)
            : base(enc)
        {
            bMonFile = bMonat;
            bTag = _bTag;
            arrSpa = _arrSpa;
            EinzelTag = _EinzelTag;

            destPath = strDest;
            bSubDir = _bSubDir;
            // The amount columns end with Summe Haus, matching rows whose Kellner is 0.
            strCSVHead = (bTag ? "Tag" : "Monat") +
                ";Summe Bar;Summe Rechnung;Summe Sonstige;Summe Lieferschein;Netto Bar;Netto Rechnung;Netto Sonstige;Netto Lieferschein;Betrag Storno;Summe Haus" +
                CSV_MWSTTyp(" BAR") + CSV_MWSTTyp(" RE");
            strCSVHead += CSV_SpaNamen(arrSpa);
        }

        public void Add(Bon bon)
        {
            if (EinzelTag != new DateTime())
            {
                if (bon.Year != EinzelTag.Year || bon.Month != EinzelTag.Month ||
                    bon.Day != EinzelTag.Day)
                    return; // falsches Datum fuer Einzeltag
            }
            // Rows are per day when bTag is set, otherwise keyed to day 1 of the month.
            DateTime date = new DateTime(bon.Year, bon.Month, bTag ? bon.Day : 1);
            // Passing waiter 0 makes FindSpa match on the date alone.
            SpaSumme spa = FindSpa(date, 0, bon.THAUS_RC);
            if (spa != null)
            {
                spa.Add(bon);
                return;
            }
            spa = new SpaSumme(date, arrSpa, bTag, 0, bon);
            lst.Add(spa);
        }

        public void Export(String strFileName, string KassenID, string strMandant, ref List<string> expFiles)
        {
            Export(destPath, strFileName, KassenID, strMandant, ref expFiles);
        }

        public int Count()
        {
            return lst.Count;
        }
    }
}
