/*
 * Collects receipt lines into sorted per-article sums and writes them as semicolon-separated
 * detail files. DetExport.AddDet keeps its list of DetSumme ordered by DetSumme.Compare, either
 * starting a new sum from a Bon or adding the Bon to an equal one. Export then walks that list in
 * order and builds a file name per year, month or day. It opens each file through NeueDatei, which
 * reports when a file is started so the header goes in first, and appends each sum's CSV row.
 * Amounts are longs formatted by helper.Ziff2Komm, and the tax columns follow the names of
 * MwstTyp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace Kassa
{

  public class DetSumme
    {
        /// <summary>
        /// Number of MwstTyp names; it sizes SteTyp so that (int)bon.mwstTyp can index it, and CSV
        /// writes one tax column per name.
        /// </summary>
        private static int nAnzSte = Enum.GetNames(typeof(MwstTyp)).Length;
        /// <summary>
        /// When true, Compare also separates sums by month; the exporter passes its monthly flag in
        /// here.
        /// </summary>
        private Boolean bMon;
        private Boolean bHaus;

        public int Year = 0;
        public int Mon = 0;
        public int Tag = 0;
        public int nPlu;
        public int nSparte;
        public String Name;
        /// <summary>
        /// True when Menge counts in thousandths; Add rescales Menge when it meets a Bon of the
        /// other kind.
        /// </summary>
        public Boolean b3Kom;
        public long Menge;
        public long EPreis;
        public int nPreisEbene;
        public long SummeBar;
        public long SummeUnBar;
        public long Storno;
        public long SumHaus;
        /// <summary>
        /// Cash amounts per tax type, indexed by (int)MwstTyp; non-cash amounts are not split by
        /// tax type here.
        /// </summary>
        public long[] SteTyp;

        public DetSumme()
        {            
            // MWST Typ
            SteTyp = new long[DetSumme.nAnzSte];
            for (int i = 0; i < DetSumme.nAnzSte; i++)
                SteTyp[i] = 0;
            
            b3Kom = false;
            Menge = 0;
            EPreis = 0;
            bMon = false; Year = 0;
            Mon = 0;
            Tag = 0;
            nPlu = 0;
            nSparte = 0;
            Name = "";
            nPreisEbene = 0;
            bHaus = false;
            SumHaus = 0;
            SummeBar = 0;
            SummeUnBar = 0;
            Storno = 0;
        }

        public DetSumme(Boolean bMonat, Bon bon)
        {
            // MWST Typ
            SteTyp = new long[DetSumme.nAnzSte];
            for (int i = 0; i < DetSumme.nAnzSte; i++)
                SteTyp[i] = 0;
            
            b3Kom = false;
            Menge = 0;
            EPreis = 0;
            bMon = bMonat; Year = bon.Year;
            // Compare groups by month only in monthly mode; Mon always holds the receipt's month
            // for file names and paths.
            Mon = bon.Month;
            Tag = bon.Day;
            nPlu =  bon.Plu;
            nSparte = bon.Sparte;
            Name = bon.Display;
            // Quantity and unit price are kept for article lines only; lines with Plu 0 keep 0 in
            // both.
            if (bon.Plu > 0)
            {
                b3Kom = bon.PL_STK3KOM;
                Menge = bon.Stk;
                EPreis = bon.EPreis;
            }
            nPreisEbene = bon.PreisEbene;
            bHaus = bon.THAUS_RC;
            long nWert = bon.BetragGesamt;
            if (bHaus)
            {
                // Hausgebrauch
                SumHaus = nWert;
            }
            else
            {
                // Bar and ReLs are tested separately, so a Bon with both set fills both sums; only
                // cash amounts feed Storno and the tax columns.
                if (bon.Bar)
                {
                    SummeBar=nWert;
                    // Storno keeps negative cash amounts only: a value of -250 gives Storno -250,
                    // a value of 250 gives 0.
                    Storno = nWert<0 ? nWert : 0;
                    SteTyp[(int)bon.mwstTyp] = nWert;
                }
                if (bon.ReLs)
                    SummeUnBar = nWert;

                SumHaus = 0;
            }
        }

        /// <summary>
        /// Adds a Bon that Compare found equal to this sum; house-use lines only raise SumHaus and
        /// leave Menge unchanged.
        /// </summary>
        public void Add(Bon bon)
        {
            long nWert = bon.BetragGesamt;
            if (bon.THAUS_RC)
                SumHaus += nWert;
            else
            {
                // Quantities are summed for article sums only; since Compare matched Plu, the Bon
                // is an article line as well.
                if (nPlu > 0)
                {
                    // Mixed scales are brought to thousandths: with b3Kom set, a whole Stk of 2 is
                    // added as 2000.
                    if (b3Kom && !bon.PL_STK3KOM)
                    {
                        Menge += bon.Stk * 1000;
                    }
                    else if (!b3Kom && bon.PL_STK3KOM)
                    {
                        // Example: Menge 2 whole pieces and a Bon with Stk 1500 in thousandths
                        // give 2000 + 1500 = 3500, and from then on the sum counts in thousandths.
                        Menge *= 1000;
                        Menge += bon.Stk;
                        b3Kom = true;
                    }
                    else
                        Menge += bon.Stk;
                }

                if (bon.Bar)
                {
                    SummeBar += nWert;
                    Storno += (nWert<0 ? nWert : 0);
                    SteTyp[(int)bon.mwstTyp] += nWert;
                }

                if (bon.ReLs)
                    SummeUnBar += nWert;
            }
        }

        /// <summary>
        /// Builds one row in the column order of DetExport's header; Menge is printed with three
        /// decimals when b3Kom is set.
        /// </summary>
        public String CSV()
        {
            String str = nPlu.ToString("0000") + ";" +
                    nSparte.ToString("000") + ";" +
                    Name + ";";
            
            if (b3Kom)
                str += helper.Ziff3Komm(Menge);
            else
                str += Menge.ToString();

            // The price level is stored from zero and written from one, so level 0 appears as 1.
            str += ";" + helper.Ziff2Komm(EPreis, ',') + ";" + (nPreisEbene + 1);

            str += ";" + helper.Ziff2Komm(SummeBar, ',') + ";" + helper.Ziff2Komm(SummeUnBar, ',') + ";" + 
                helper.Ziff2Komm(Storno, ',') + ";" +
                helper.Ziff2Komm(SumHaus, ',');

            for (int i = 0; i < SteTyp.Length; i++)
                str += ";" + helper.Ziff2Komm(SteTyp[i], ',');

            return str;
        }

        /// <summary>
        /// Orders by year, month (monthly mode only), department, article number, name, unit price
        /// and price level, returning the Bon's key minus this one's, so a positive result means
        /// the Bon sorts after this sum. The day is never compared, so one sum spans all days
        /// sharing its other keys; without an article number (nPlu 0) the name ends the comparison.
        /// </summary>
        public int Compare(Bon bon)
        {
            if (Year != bon.Year)
                return bon.Year - Year;
            if (bMon && Mon != bon.Month)
                return bon.Month - Mon;
            if (nSparte != bon.Sparte)
                return bon.Sparte - nSparte;
            if (nPlu != bon.Plu)
                return bon.Plu - nPlu;
            int nRetStr = String.Compare(bon.Display, Name);
            if (nPlu == 0 || nRetStr != 0)
                return nRetStr;
            if (EPreis != bon.EPreis)
                return (int)(bon.EPreis - EPreis);
            if (nPreisEbene != bon.PreisEbene)
                return bon.PreisEbene - nPreisEbene;


            return 0;
        }
    }

    /// <summary>
    /// Holds the sorted DetSumme list and one StreamWriter at a time; lastDest names the file that
    /// writer belongs to.
    /// </summary>
    class DetExport
    {
        private StreamWriter writer;
        private string lastDest;
        private string destPath;
        private Encoding encoding;

        protected List<DetSumme> lst;
        protected Boolean bMonFile;
        /// <summary>
        /// A value other than default(DateTime) limits AddDet to that day and switches file names
        /// and folders to the day form.
        /// </summary>
        public DateTime EinzelTag;
        public Boolean bSubDir;
        protected string strCSVHead="";

        public DetExport(String strDest, Boolean _bSubDir, Boolean bMonat, DateTime _EinzelTag, Encoding enc)
        {
            encoding = enc;
            lastDest = "";
            writer = null;
            lst = new List<DetSumme>();
            bMonFile = bMonat;
            EinzelTag = _EinzelTag;
            destPath = strDest;
            bSubDir = _bSubDir;
            // The column order must match DetSumme.CSV; CSV_MWSTTyp appends the tax names.
            strCSVHead = "ArtikelNummer;" +
                    "Sparte;" +
                    "Name;"+
                    "Menge;" +
                    "EinzelPreis;" +
                    "PreisEbene;" +
                    "Betrag Bar;" +
                    "Betrag UnBar;" +
                    "Betrag Storno;" +
                    "Betrag Haus"+
                    CSV_MWSTTyp();
        }

        /// <summary>
        /// Points writer at destFile and returns true when the file is started fresh. A new name or
        /// a file missing on disk closes the old writer and opens with FileMode.Create, which
        /// empties an existing file; otherwise the open writer is reused.
        /// </summary>
        protected Boolean NeueDatei(String destFile)
        {
            Boolean bNeu = false;
            if (lastDest != destFile)
            {
                lastDest = destFile;
                bNeu = true;
            }

            if (!File.Exists(destFile) | bNeu)
            {
                if (writer != null)
                    writer.Close();
                writer = null;
                bNeu = true;
            }
            if (writer == null)
                writer = new StreamWriter(File.Open(destFile,
                    bNeu ? FileMode.Create : FileMode.Append)
                    , encoding);

            return bNeu;
        }

        public int Count()
        {
            return lst.Count;
        }

        /// <summary>
        /// Keeps lst sorted with a linear scan. Example with sums for Plu 10 and 20 in one
        /// department: a Bon with Plu 15 gives 5 against Plu 10, so the scan moves on, then -5
        /// against Plu 20, so a new sum is inserted before it.
        /// </summary>
        public void AddDet(Bon bon)
        {
            if (EinzelTag != new DateTime())
            {
                if (bon.Year != EinzelTag.Year || bon.Month != EinzelTag.Month ||
                    bon.Day != EinzelTag.Day)
                    return; // falsches Datum fuer Einzeltag
            }
            for (int i = 0; i < lst.Count; i++)
            {
                DetSumme summe = lst[i];
                int comp = summe.Compare(bon);
                if (comp > 0)
                    continue;
                if (comp < 0)
                {
                    summe = new DetSumme(bMonFile, bon);
                    lst.Insert(i, summe);
                    return;
                }
                if (comp == 0)
                {
                    summe.Add(bon);
                    return;
                }
            }

            // Reached when the list is empty or the Bon sorts after every sum.
            lst.Add(new DetSumme(bMonFile, bon));
        }

        public void Export(String strFileName,string KassaID, string strMandant, ref List<string> expFiles)
        {
            string str = "_" + strMandant;
            // Resetting lastDest and writer makes the first NeueDatei call of each export create
            // its file and write a header.
            lastDest = "";
            writer = null;

            String strZeitraum = "";
            // Without monthly files all sums go into one file named after the range of dates
            // found; a single sum keeps the per-row date form below.
            if (!bMonFile && lst.Count > 1)
            {
                // The key Year*10000 + Mon*100 + Tag orders by date, for example 2024, 3, 15 gives
                // 20240315.
                var ordered = lst.OrderBy(s => (s.Year * 10000) + (s.Mon * 100) + s.Tag);
                DetSumme first = ordered.First();
                DetSumme last = ordered.Last();
                if (EinzelTag != new DateTime())
                    strZeitraum = String.Format("{0:0000}_{1:00}_{2:00} - {3:0000}_{4:00}_{5:00}", first.Year, first.Mon, first.Tag, last.Year, last.Mon, last.Tag);
                else
                    strZeitraum = String.Format("{0:0000}_{1:00} - {2:0000}_{3:00}", first.Year, first.Mon, last.Year, last.Mon);
            }
            String strDateiDatum = "";
            for (int i = 0; i < lst.Count; i++)
            {
                DetSumme summe = lst[i];

                if (String.IsNullOrEmpty(strZeitraum))
                   if (EinzelTag != new DateTime())
                       strDateiDatum = String.Format("{0:0000}_{1:00}_{2:00}", summe.Year, summe.Mon, summe.Tag);
                   else
                       strDateiDatum = String.Format("{0:0000}_{1:00}", summe.Year, summe.Mon);
                else
                   strDateiDatum = strZeitraum;
                   
                // Files lie under Detail, optionally in year, month and day folders; the month
                // folder is used in monthly mode or for a single day.
                String dPath = Path.Combine(destPath, "Detail");
                    if (bSubDir)
                    {
                        dPath = Path.Combine(dPath, summe.Year.ToString("0000"));
                        if (bMonFile || EinzelTag != new DateTime())
                            dPath = Path.Combine(dPath, summe.Mon.ToString("00"));
                        if (EinzelTag != new DateTime())
                            dPath = Path.Combine(dPath, summe.Tag.ToString("00"));
                    }
                
                // A failure to create the folder is caught here, and the loop goes on to open the
                // file.
                try
                {
                    if (!Directory.Exists(dPath))
                        Directory.CreateDirectory(dPath);
                }
                catch (Exception e)
                {
                    string error = e.Message;
                }
                String destFile = Path.Combine(dPath, ""+KassaID+"_" + strDateiDatum + "_" + strFileName + str + ".csv");
                
                if (!expFiles.Exists(s => s.CompareTo(destFile) == 0))
                    expFiles.Add(destFile);

                // AddDet sorts by year first and by month in monthly mode, so rows of one file
                // follow each other and the header is written once per file.
                if (NeueDatei(destFile))
                {
                    writer.WriteLine(strCSVHead);
                }

                writer.WriteLine(summe.CSV());
            }

            // Closes the last file; writer stays null until the next Export.
            if (writer != null)
            {
                writer.Close();
                writer.Dispose();
                writer = null;
            }
        }
        /// <summary>
        /// Header part with one column per MwstTyp name, in the order Enum.GetNames returns them.
        /// </summary>
        protected String CSV_MWSTTyp()
        {
            String str = "";
            string[] strName = Enum.GetNames(typeof(MwstTyp));
            for (int i = 0; i < strName.Length; i++)
                str += ";" + strName[i];
            return str;
        }
    }
}
