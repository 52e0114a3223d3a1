/*
 * Runs ExportLANTAZO_Thread end to end on month files that TestData.SchreibeMonat writes into a
 * temporary folder, which Dispose deletes again. Each test builds ExportFlags with Flags and runs
 * the export through Export. Export collects the Progress events raised on the export's thread
 * until the single bFertig event. The test then checks the files in the target's LANTAZO, Journal,
 * Detail, Sparten and Stamm subfolders and the "Schreibe" message for each. Globals.StammDaten is
 * shared static state, and the class belongs to the "Globals" collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Kassa;
using Xunit;
using Lantazo = Kassa.LANTAZO;

namespace BrineVan.Tests
{
    /// <summary>
    /// The export behind FormMain's Start button: ExportLANTAZO_Thread on month files written by
    /// FileBon.AddListe, one test per check box (or group of boxes one run serves).
    /// </summary>
    [Collection("Globals")]
    public class ExportTests : IDisposable
    {
        /// <summary>
        /// The GUID makes the folder name unique, and xUnit creates a new instance for each test,
        /// so no two tests share files.
        /// </summary>
        private readonly string strDir = Path.Combine(Path.GetTempPath(), "ExportTests_" + Guid.NewGuid().ToString("N"));
        private readonly string strLfd;
        private readonly string strZiel;

        public ExportTests()
        {
            // Only the source folder is created here. The target folder is left for the export to
            // create, so a test can check that a subfolder was never made.
            strLfd = Path.Combine(strDir, "lfd");
            strZiel = Path.Combine(strDir, "ziel");
            Directory.CreateDirectory(strLfd);
        }

        public void Dispose()
        {
            // The recursive delete removes everything the export wrote; it throws if a file in the
            // folder is still open.
            Directory.Delete(strDir, true);
        }

        /// <summary>
        /// Runs one export as FormMain does and waits for its end. Every run must end with exactly
        /// one bFertig event, as the last one.
        /// </summary>
        private static List<ExportEventArgs> Export(FileStamm stamm, string kassaID, ExportFlags flags)
        {
            // Progress is raised on the export's own thread, so the list is locked on each add and
            // on the final read.
            ExportLANTAZO_Thread exp = new ExportLANTAZO_Thread();
            List<ExportEventArgs> events = new List<ExportEventArgs>();
            ManualResetEvent fertig = new ManualResetEvent(false);
            exp.Progress += (sender, e) =>
            {
                lock (events)
                    events.Add(e);
                if (e.bFertig)
                    fertig.Set();
            };
            exp.StammDaten = stamm;
            exp.Start(TestData.Mandant, kassaID, flags);
            // The wait is capped at 90 seconds, so a hung export fails the test instead of
            // blocking the run.
            Assert.True(fertig.WaitOne(TimeSpan.FromSeconds(90)), "kein Ende der Exports");
            // The thread may still be running after it raises bFertig. Polling IsAktiv until it is
            // false means no file is still being written when results are read or the folder is
            // deleted.
            while (exp.IsAktiv())
                Thread.Sleep(10);
            lock (events)
            {
                Assert.Single(events, e => e.bFertig);
                Assert.True(events.Last().bFertig);
                // A copy is returned, so the caller holds a list that no handler can still change.
                return events.ToList();
            }
        }

        /// <summary>
        /// Every test exports the given month files into strZiel with the shared AES key; each
        /// caller then switches on the check boxes it needs.
        /// </summary>
        private ExportFlags Flags(params string[] arrMonate)
        {
            return new ExportFlags
            {
                strAES = TestData.AesKeyB64,
                strDestPath = strZiel,
                arrSrcMonate = arrMonate,
                EinzelTag = new DateTime()
            };
        }

        private static void AssertGeschrieben(List<ExportEventArgs> events, string strFile)
        {
            // The message must name the exact path, so the path built in the test has to match the
            // export's own file naming.
            Assert.True(File.Exists(strFile), strFile);
            Assert.Contains(events, e => e.strMeldung == "    Schreibe: " + strFile);
        }

        /// <summary>
        /// The records of a receipt log as FormMain.LANTAZO_pruefen finds them.
        /// </summary>
        private static List<string> LANTAZO_Saetze(string strFile)
        {
            // Breaks the JSON after every brace, bracket and comma, then strips spaces, commas and
            // quotes. It keeps only lines of at least 30 characters that are not brackets, so
            // short keys and values drop out and each receipt's compact text remains as one line.
            string nl = Environment.NewLine;
            return File.ReadAllText(strFile).Replace("{", "{" + nl).Replace("}", "}" + nl).Replace("[", "[" + nl).Replace("]", "]" + nl)
                .Replace(",", "," + nl).Split(nl.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                .Select(s => s.Replace(" ", "").Replace(",", "").Replace("\"", ""))
                .Where(s => s.Length >= 30 && !s.StartsWith("{") && !s.StartsWith("}") && !s.StartsWith("[") && !s.StartsWith("]"))
                .ToList();
        }

        [Fact]
        public void LANTAZO_und_CryptoContainer()
        {
            // Three amounts give four records: a start receipt with turnover 0, then one receipt
            // per amount (see the journal test's BelegArt column).
            string lfd = TestData.SchreibeMonat(strLfd, 1250, 990, 4000);
            ExportFlags flags = Flags(lfd);
            flags.LANTAZO = true;
            flags.LANTAZOCryptoContainer = true;
            // The value in the certificate map is what the container must carry as
            // signatureCertificateOrPublicKey.
            flags.listCert = new Dictionary<string, string> { { "SIM", "TUlJQ2VydGlmaWthdA==" } };

            // No master data is passed; the receipt log and the container are written from the
            // month file, the register ID and the key.
            List<ExportEventArgs> events = Export(null, TestData.KassenID, flags);

            string strLANTAZO = Path.Combine(strZiel, "LANTAZO", "KASSE-1_LANTAZO_M1.json");
            AssertGeschrieben(events, strLANTAZO);
            List<string> saetze = LANTAZO_Saetze(strLANTAZO);
            Assert.Equal(4, saetze.Count);
            // the chain starts at the register ID and runs through every receipt
            string verkettung = Lantazo.sigNaechsterBeleg(TestData.KassenID);
            // Turnover is cumulative: 0, then 0 + 1250 = 1250, 1250 + 990 = 2240, and 2240 + 4000
            // = 6240.
            long[] umsatz = { 0, 1250, 2240, 6240 };
            for (int i = 0; i < saetze.Count; i++)
            {
                string[] teile = Lantazo.splitLANTAZO(saetze[i]);
                Assert.Equal(3, teile.Length);
                Lantazo lz = new Lantazo(TestData.AesKeyB64);
                Assert.True(lz.ReadRaw(teile[1]), lz.Error);
                Assert.Equal(i + 1, lz.BelegNummer);
                Assert.Equal(TestData.KassenID, lz.KassaID);
                Assert.Equal(verkettung, lz.sigVorherige);
                Assert.Equal(umsatz[i], lz.Umsatz);
                // Each record's previous-signature field must equal the chain value of the record
                // before it. The first record is compared with the chain value of the register ID.
                verkettung = Lantazo.sigNaechsterBeleg(saetze[i]);
            }

            string strContainer = Path.Combine(strZiel, "LANTAZO", "KASSE-1_cryptographicMaterialContainer_M1.json");
            AssertGeschrieben(events, strContainer);
            string[] lines = File.ReadAllLines(strContainer);
            // The lines are trimmed before comparing, so indentation does not matter, but the
            // comma after the key line does.
            Assert.Contains("\"base64AESKey\": \"" + TestData.AesKeyB64 + "\",", lines.Select(s => s.Trim()));
            Assert.Contains("\"signatureCertificateOrPublicKey\": \"TUlJQ2VydGlmaWthdA==\"", lines.Select(s => s.Trim()));
        }

        [Fact]
        public void Journal_GesamtUndMonatlich()
        {
            string lfd = TestData.SchreibeMonat(strLfd, 1250, 990);
            // The first seven characters of a month file name are its year and month, in the same
            // form as the copy's name below.
            string strMonat = Path.GetFileName(lfd).Substring(0, 7);
            // a second month: the same records under the name of an earlier month
            string lfdVorher = Path.Combine(strLfd, "2020_01_M1_KASSE-1.lfd");
            // Copying the same file under an earlier month gives two months with identical
            // records, so their journal lines must match.
            File.Copy(lfd, lfdVorher);

            ExportFlags flags = Flags(lfd, lfdVorher);
            flags.Journal = true;
            List<ExportEventArgs> events = Export(TestData.Stamm(), TestData.KassenID, flags);

            // With both months in one file, the name spans from the earliest to the latest month.
            string strJournal = Path.Combine(strZiel, "Journal", "KASSE-1_2020_01 - " + strMonat + "_Journal_M1.csv");
            AssertGeschrieben(events, strJournal);
            // the header of the running data, then both months' lines in month order: the start
            // receipt and per receipt its article and end line
            string[] journal = File.ReadAllLines(strJournal);
            string[] kopf = journal[0].Split(';');
            Assert.Equal(new[] { "KassenID", "BelegNummer", "ReNummer", "BelegDatum" }, kopf.Take(4).ToArray());
            List<string[]> zeilen = journal.Skip(1).Select(s => s.Split(';')).ToList();
            Assert.All(zeilen, z => Assert.Equal(kopf.Length, z.Length));
            Func<string, string[]> spalte = name => zeilen.Select(z => z[Array.IndexOf(kopf, name)]).ToArray();
            // Each month gives five lines: start receipt 1 as BonEinzel, then receipts 2 and 3,
            // each with an article line and an end line. Turnover shows only on end lines (1250,
            // then 2240) and repeats for the copied month.
            Assert.Equal(new[] { "1", "2", "2", "3", "3", "1", "2", "2", "3", "3" }, spalte("BelegNummer"));
            Assert.Equal(new[] { "BonEinzel", "BonZeile", "BonEnde", "BonZeile", "BonEnde", "BonEinzel", "BonZeile", "BonEnde", "BonZeile", "BonEnde" }, spalte("BelegArt"));
            Assert.Equal(new[] { "0", "0", "1250", "0", "2240", "0", "0", "1250", "0", "2240" }, spalte("Umsatz"));

            // JournalMonatsDatei writes one journal per month instead. A separate target folder
            // keeps these files apart from the combined one.
            flags.JournalMonatsDatei = true;
            flags.strDestPath = Path.Combine(strDir, "monatlich");
            events = Export(TestData.Stamm(), TestData.KassenID, flags);
            string strJan = Path.Combine(flags.strDestPath, "Journal", "KASSE-1_2020_01_Journal_M1.csv");
            string strAkt = Path.Combine(flags.strDestPath, "Journal", "KASSE-1_" + strMonat + "_Journal_M1.csv");
            AssertGeschrieben(events, strJan);
            AssertGeschrieben(events, strAkt);
            Assert.Equal(File.ReadAllLines(strJan), File.ReadAllLines(strAkt));
            // The earlier month's file must equal the combined file's header plus its first five
            // data lines.
            Assert.Equal(journal.Take(6).ToArray(), File.ReadAllLines(strJan));
        }

        [Fact]
        public void Artikel_UeberDenJahreswechsel_DateiVomErstenBisZumLetztenMonat()
        {
            // Called only for what it sets up; the master data it returns is not used.
            TestData.Stamm();
            DetExport det = new DetExport(strZiel, false, false, new DateTime(), Encoding.UTF8);
            // The later date is added first. The file name must still run from the earlier month
            // to the later one across the year end, and exactly one file is written.
            foreach (DateTime dt in new[] { new DateTime(2025, 1, 2), new DateTime(2024, 12, 30) })
                det.AddDet(TestData.Beleg(dt, 1250).Bons[0]);
            List<string> expFiles = new List<string>();
            det.Export("Detail", TestData.KassenID, "M1", ref expFiles);
            Assert.Equal(new[] { Path.Combine(strZiel, "Detail", "KASSE-1_2024_12 - 2025_01_Detail_M1.csv") }, expFiles);
        }

        [Fact]
        public void Summen_Artikel_Sparten_Bediener()
        {
            // The three receipts total 12,50 + 9,90 + 12,50 = 34,90, the sum each sum file shows.
            // The article sums group by price, giving 2 at 12,50 = 25,00 and 1 at 9,90.
            string lfd = TestData.SchreibeMonat(strLfd, 1250, 990, 1250);
            string strMonat = Path.GetFileName(lfd).Substring(0, 7);
            // The day and month sum rows are expected to start with today's date and its
            // year-month.
            string strTag = DateTime.Now.ToString("yyyy-MM-dd");
            ExportFlags flags = Flags(lfd);
            flags.Detail = true;
            flags.TagSpa = true;
            flags.MonSpa = true;
            flags.TagSpaKel = true;
            flags.MonSpaKel = true;
            // Department 0 gets a non-ASCII name to check the heading's encoding. Department 1,
            // which the receipts use, is then marked as not existing. Every row of the day file
            // must still have as many columns as its heading.
            FileStamm stamm = TestData.Stamm();
            ((StammSparte)stamm.getIStammElement("Sparte", 0, true)).Display = "Getränke";
            // the receipts' department 1 is deleted from the master data
            stamm.getStammSparte(1, false).Exist = false;

            List<ExportEventArgs> events = Export(stamm, TestData.KassenID, flags);

            // the year file of the article sums: article 1 at 12,50 twice, at 9,90 once
            string strDetail = Path.Combine(strZiel, "Detail", "KASSE-1_" + strMonat + " - " + strMonat + "_Detail_M1.csv");
            AssertGeschrieben(events, strDetail);
            string[] detail = File.ReadAllLines(strDetail);
            Assert.StartsWith("ArtikelNummer;Sparte;Name;Menge;EinzelPreis;PreisEbene;Betrag Bar;", detail[0]);
            Assert.Contains(detail, s => s.StartsWith("0001;001;Artikel 1;2;12,50;1;25,00;0,00;"));
            Assert.Contains(detail, s => s.StartsWith("0001;001;Artikel 1;1;9,90;1;9,90;0,00;"));

            string strTagSpa = Path.Combine(strZiel, "Sparten", "KASSE-1_" + strMonat + "_TagSparten_M1.csv");
            AssertGeschrieben(events, strTagSpa);
            // the export's encoding (Windows-1252 unless the master data asks for UTF-8)
            Assert.Contains(";Getränke", File.ReadAllLines(strTagSpa, Encoding.GetEncoding(1252))[0]);
            // The heading is read as Windows-1252 above so that its "ä" compares equal. This row
            // uses the default reader, which is enough because only its ASCII start is checked.
            Assert.StartsWith(strTag + ";34,90;0,00;", File.ReadAllLines(strTagSpa)[1]);
            // the deleted department gets no column without a heading
            Assert.All(File.ReadAllLines(strTagSpa), z => Assert.Equal(File.ReadAllLines(strTagSpa)[0].Split(';').Length, z.Split(';').Length));
            string strMonSpa = Path.Combine(strZiel, "Sparten", "KASSE-1_" + strMonat + "_MonSparten_M1.csv");
            AssertGeschrieben(events, strMonSpa);
            Assert.StartsWith(strTag.Substring(0, 7) + ";34,90;0,00;", File.ReadAllLines(strMonSpa)[1]);

            string strTagKel = Path.Combine(strZiel, "Sparten", "KASSE-1_" + strMonat + "_TagBediener_M1.csv");
            AssertGeschrieben(events, strTagKel);
            // Operator rows hold the date, operator number 1, an empty column, and then the sums.
            Assert.StartsWith(strTag + ";1;;34,90;0,00;", File.ReadAllLines(strTagKel)[1]);
            string strMonKel = Path.Combine(strZiel, "Sparten", "KASSE-1_" + strMonat + "_MonBediener_M1.csv");
            AssertGeschrieben(events, strMonKel);
            Assert.StartsWith(strTag.Substring(0, 7) + ";1;;34,90;0,00;", File.ReadAllLines(strMonKel)[1]);
        }

        [Fact]
        public void Stammprogramme_Bediener_Sparten_PLU()
        {
            string lfd = TestData.SchreibeMonat(strLfd, 1250);
            // The names set below go into Globals.StammDaten, the shared static master data, and
            // stay there after this test.
            FileStamm stamm = Globals.StammDaten;
            ((StammBediener)stamm.getIStammElement("Bediener", 1, true)).Display = "Anna";
            // Department 1 and PLU 7 get names as operator 1 did. Each exported CSV must contain a
            // row that starts with that number and ends with that name.
            stamm.getStammSparte(1, true).Display = "Getränke";
            stamm.getStammPLU(7, true).Display = "Kaffee";
            ExportFlags flags = Flags(lfd);
            flags.Bediener = true;
            flags.Sparten = true;
            flags.PLU = true;

            List<ExportEventArgs> events = Export(stamm, TestData.KassenID, flags);

            string strBediener = Path.Combine(strZiel, "Stamm", "KASSE-1_Bediener_M1.csv");
            AssertGeschrieben(events, strBediener);
            // All three files are read as Windows-1252 because of the "ä", and each heading must
            // equal the strCsvHead of its class.
            string[] bediener = File.ReadAllLines(strBediener, Encoding.GetEncoding(1252));
            Assert.Equal(StammBediener.strCsvHead, bediener[0]);
            Assert.Contains(bediener, s => s.StartsWith("1;") && s.EndsWith(";Anna"));

            string strSparte = Path.Combine(strZiel, "Stamm", "KASSE-1_Sparte_M1.csv");
            AssertGeschrieben(events, strSparte);
            string[] sparten = File.ReadAllLines(strSparte, Encoding.GetEncoding(1252));
            Assert.Equal(StammSparte.strCsvHead, sparten[0]);
            Assert.Contains(sparten, s => s.StartsWith("1;") && s.EndsWith(";Getränke"));

            string strPLU = Path.Combine(strZiel, "Stamm", "KASSE-1_PLU_M1.csv");
            AssertGeschrieben(events, strPLU);
            string[] plu = File.ReadAllLines(strPLU, Encoding.GetEncoding(1252));
            Assert.Equal(StammPLU.strCsvHead, plu[0]);
            Assert.Contains(plu, s => s.StartsWith("7;") && s.EndsWith(";Kaffee"));
        }

        [Fact]
        public void OhneKassenIDUndStammdaten_NurProtokoll()
        {
            string lfd = TestData.SchreibeMonat(strLfd, 1250);
            ExportFlags flags = Flags(lfd);
            flags.LANTAZO = true;
            flags.Bediener = true;
            flags.Sparten = true;
            flags.PLU = true;

            // With an empty register ID and no master data, the export still ends normally. It
            // creates neither a LANTAZO nor a Stamm folder and reports each part it skipped; only
            // the LANTAZO message is checked for bLog.
            List<ExportEventArgs> events = Export(null, "", flags);

            Assert.False(Directory.Exists(Path.Combine(strZiel, "LANTAZO")));
            Assert.False(Directory.Exists(Path.Combine(strZiel, "Stamm")));
            Assert.Contains(events, e => e.strMeldung == "    LANTAZO erstellung nicht möglich (keine KassenID)" && e.bLog);
            Assert.Contains(events, e => e.strMeldung == "    Keine Kassa Stammdaten: Bediener Programm nicht exportiert");
            Assert.Contains(events, e => e.strMeldung == "    Keine Kassa Stammdaten: Sparte Programm nicht exportiert");
            Assert.Contains(events, e => e.strMeldung == "    Keine Kassa Stammdaten: PLU Programm nicht exportiert");
        }

        [Fact]
        public void UnlesbarerMonat_LetzteMeldungIstFertig()
        {
            string lfd = TestData.SchreibeMonat(strLfd, 1250, 990);
            // an earlier month with a torn last record, held open by the register: FileBon cannot
            // even open it to cut the record off
            string lfdGesperrt = Path.Combine(strLfd, "2020_01_M1_KASSE-1.lfd");
            File.Copy(lfd, lfdGesperrt);
            // The appended text leaves an incomplete record at the end of the file.
            File.AppendAllText(lfdGesperrt, "abgerissen");
            ExportFlags flags = Flags(lfd, lfdGesperrt);
            flags.Journal = true;

            List<ExportEventArgs> events;
            // FileShare.None stops the export from opening the file at all. Closing the stream at
            // the end of the using block also lets Dispose delete the folder.
            using (new FileStream(lfdGesperrt, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                events = Export(TestData.Stamm(), TestData.KassenID, flags);
            }

            // The error message starts with the file name. Its index is looked up so bLog can be
            // checked, and so all messages are shown if it is missing.
            int nFehler = events.FindIndex(e => e.strMeldung.StartsWith("Fehler 2020_01_M1_KASSE-1.lfd: "));
            Assert.True(nFehler >= 0, string.Join("\n", events.Select(e => e.strMeldung)));
            Assert.True(events[nFehler].bLog);
            // the next month is still exported
            string strJournal = Path.Combine(strZiel, "Journal", "KASSE-1_" + Path.GetFileName(lfd).Substring(0, 7) + "_Journal_M1.csv");
            // The journal name covers only the readable month, so the failed month is left out of
            // the span.
            AssertGeschrieben(events, strJournal);
            // Even after a failed month, the last event is the normal end message.
            Assert.Equal("Export beendet", events.Last().strMeldung);
        }
    }
}
