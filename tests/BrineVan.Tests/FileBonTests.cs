/*
 * Checks the monthly running-data files. TestData.SchreibeMonat writes a start receipt and several
 * cash receipts, and the tests read them back through FileBon.readBonFile and FileBon.getBonlist.
 * They check numbering, amounts, the running turnover, the signature chain and the encrypted
 * turnover counter. Further tests cover how the day end picks the month file and how training
 * receipts leave the turnover alone. They also cover parts of the closing: the payment filter, the
 * filter-row sorting, weighed articles and a month file dated in the future. The last test finds
 * the last receipt in CSV journal lines. Each test works in its own temporary folder, and the
 * "Globals" collection runs these tests one after another with the other classes that touch
 * Globals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Kassa;
using Xunit;
using Lantazo = Kassa.LANTAZO;

namespace BrineVan.Tests
{
    /// <summary>
    /// Running data (*.lfd): receipts written through FileBon.AddListe and read back.
    /// </summary>
    [Collection("Globals")]
    public class FileBonTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder name and
        /// never sees another test's month files.
        /// </summary>
        private readonly string strDir = Path.Combine(Path.GetTempPath(), "FileBonTests_" + Guid.NewGuid().ToString("N"));

        public FileBonTests()
        {
            Directory.CreateDirectory(strDir);
        }

        public void Dispose()
        {
            // Deletes recursively, so the month files written during the test go with the folder.
            Directory.Delete(strDir, true);
        }

        /// <summary>
        /// Returns every raw line of one month file, not one entry per receipt.
        /// </summary>
        private static List<Bon> Alle(string lfd)
        {
            List<Bon> alle = new List<Bon>();
            AbrFilter filter = new AbrFilter();
            filter.Init();
            // abrTyp is set after Init, so whatever Init puts there is replaced by ALLES and no
            // line type is filtered out.
            filter.abrTyp = AbrTyp.ALLES;
            FileBon.readBonFile(lfd, ref alle, filter);
            return alle;
        }

        private static List<Bon> Summen(string lfd)
        {
            // Keeps only the lines FileBon.IsSummenZeile treats as total lines. The tests expect
            // one per receipt and compare number, amount, turnover and chain on them.
            return Alle(lfd).FindAll(b => FileBon.IsSummenZeile(b.bonArt, b.ZeileArt));
        }

        [Fact]
        public void Belege_LesenZurueck_MitKetteUndUmsatzzaehler()
        {
            // vorher and nachher bracket the writing, with the lower bound moved one second back,
            // and every stored receipt time must lie between them.
            DateTime vorher = DateTime.Now.AddSeconds(-1);
            // Writes the start receipt and then one cash receipt each for 1250, 990 and 4000, and
            // returns the path of the month file.
            string lfd = TestData.SchreibeMonat(strDir, 1250, 990, 4000);
            DateTime nachher = DateTime.Now;

            List<Bon> summen = Summen(lfd);
            Assert.Equal(new[] { Bon.BonArt.Start, Bon.BonArt.Bar, Bon.BonArt.Bar, Bon.BonArt.Bar }, summen.Select(b => b.bonArt).ToArray());
            // Numbering starts at 1 with the start receipt, so the three cash receipts are 2, 3
            // and 4.
            Assert.Equal(new[] { 1, 2, 3, 4 }, summen.Select(b => b.BelegNummer).ToArray());
            Assert.Equal(new long[] { 0, 1250, 990, 4000 }, summen.Select(b => b.BetragGesamt).ToArray());
            // Umsatz is the running total after each receipt: 0, then 0 + 1250 = 1250, 1250 + 990
            // = 2240, and 2240 + 4000 = 6240.
            Assert.Equal(new long[] { 0, 1250, 2240, 6240 }, summen.Select(b => b.Umsatz).ToArray());
            Assert.All(summen, b => Assert.InRange(b.BelegDatumUhrzeit, vorher, nachher));
            // The file name is the year and month of the first receipt's time, an underscore, and
            // the fixed ending, all inside the test folder.
            Assert.Equal(Path.Combine(strDir, summen[0].BelegDatumUhrzeit.ToString("yyyy_MM") + "_M1_KASSE-1.lfd"), lfd);
            Assert.All(summen, b => Assert.Equal("AT8:DEADBEEF", b.CertSerial));

            // the chain: the start receipt chains to the register ID, every other one to the
            // JWS of the one before
            Assert.Equal(Lantazo.sigNaechsterBeleg(TestData.KassenID), summen[0].Base64SignaturPrev);
            // Starts at 1 because receipt 0 chains to the register ID, checked just above.
            for (int i = 1; i < summen.Count; i++)
            {
                Assert.Equal(Lantazo.sigNaechsterBeleg(summen[i - 1].JWS(false)), summen[i].Base64SignaturPrev);
            }

            // the turnover counter comes back with the register's key
            foreach (Bon b in summen)
            {
                // A fresh reader for each receipt, so each check sees only the values of that
                // receipt's payload.
                Lantazo lz = new Lantazo(TestData.AesKeyB64);
                // Part [1] of the split JWS is the payload. ReadRaw decrypts the counter with the
                // AES key and returns false on failure, and lz.Error then becomes the assertion
                // message.
                Assert.True(lz.ReadRaw(Lantazo.splitLANTAZO(b.JWS(false))[1]), lz.Error);
                Assert.Equal(b.Umsatz, lz.Umsatz);
                Assert.Equal(b.BelegNummer, lz.BelegNummer);
                Assert.Equal(TestData.KassenID, lz.KassaID);
            }

            // the receipt list: one line per receipt
            AbrFilter filter = new AbrFilter();
            filter.Init();
            // strMonate names the month files getBonlist reads. Init leaves the default receipt
            // type, which yields one entry per receipt, unlike the ALLES used in Alle.
            filter.strMonate = new[] { lfd };
            List<Bon> liste = FileBon.getBonlist(filter);
            Assert.Equal(new[] { 1, 2, 3, 4 }, liste.Select(b => b.BelegNummer).ToArray());
            Assert.Equal(new long[] { 0, 1250, 990, 4000 }, liste.Select(b => b.BetragGesamt).ToArray());
            // The list carries the same receipt times as the total lines read directly from the
            // file.
            Assert.Equal(summen.Select(b => b.BelegDatumUhrzeit).ToArray(), liste.Select(b => b.BelegDatumUhrzeit).ToArray());
            Assert.All(liste, b => Assert.Equal(lfd, b.FileName));

            // the raw lines of two months are read one after the other
            int nZeilen = Alle(lfd).Count;
            // The same file listed twice with ALLES gives each raw line twice: if Alle finds n
            // lines, getBonlist returns 2n. This filter is built without Init.
            Assert.Equal(2 * nZeilen, FileBon.getBonlist(new AbrFilter { abrTyp = AbrTyp.ALLES, strMonate = new[] { lfd, lfd } }).Count);
        }

        /// <summary>
        /// All cases use 1 April 2024. Times before the day end still count to the day before,
        /// which is 31 March. The pair with day end 14 shows that a value past noon moves the
        /// business day only when b24h is set.
        /// </summary>
        [Theory]
        [InlineData(2, 4, false, "2024_03")]   // 02:00 on the 1st with day end 4: still the last day of March
        [InlineData(5, 4, false, "2024_04")]   // after the day end: the new month
        [InlineData(2, 14, false, "2024_04")]  // a day end after noon counts only when 24h-based
        [InlineData(2, 14, true, "2024_03")]
        [InlineData(0, 0, false, "2024_04")]   // midnight without a day end
        public void Tagesende_BestimmtMonatsdatei(int nStunde, int nTagEnde, bool b24h, string strMonat)
        {
            // FileName_Monat puts the "yyyy_MM_" prefix in front of FileNameEnd, and FilePfadLFD
            // is the folder for MonatFileName.
            FileBon fb = new FileBon { FilePfadLFD = strDir, FileNameEnd = "M1_KASSE-1.lfd", FileName_Monat = true };
            DateTime dt = new DateTime(2024, 4, 1, nStunde, 0, 0);
            Assert.Equal(Path.Combine(strDir, strMonat + "_M1_KASSE-1.lfd"), fb.MonatFileName(nTagEnde, b24h, dt));

            // the receipt line counts to the same business day
            Bon bon = new Bon();
            // setDate keeps the real time (checked below) but takes Year and Month from the
            // business day, so the receipt and its month file agree.
            bon.setDate(dt, nTagEnde, b24h);
            Assert.Equal(strMonat, string.Format("{0:0000}_{1:00}", bon.Year, bon.Month));
            Assert.Equal(dt, bon.BelegDatumUhrzeit);
        }

        [Fact]
        public void Trainingsbeleg_ZaehltNichtZumUmsatz()
        {
            // The start receipt is number 1 and the 1000 receipt is number 2.
            string lfd = TestData.SchreibeMonat(strDir, 1000);
            FileBon fb = Globals.BonDaten;
            BonListe training = TestData.Beleg(DateTime.Now, 500);
            // Every line of the training receipt is marked, not only its total line.
            training.ForEach(b => b.TRAIN_RC = true);
            TestData.Pruefe(fb.AddListe(training, FileBon.BonArt.Beleg));
            TestData.Pruefe(fb.AddListe(TestData.Beleg(DateTime.Now, 300), FileBon.BonArt.Beleg));

            List<Bon> summen = Summen(lfd);
            Assert.Equal(new[] { 1, 2, 3, 4 }, summen.Select(b => b.BelegNummer).ToArray());
            // The training receipt still takes number 3 but adds nothing to the turnover. It stays
            // at 1000, and the next receipt gives 1000 + 300 = 1300.
            Assert.Equal(new long[] { 0, 1000, 1000, 1300 }, summen.Select(b => b.Umsatz).ToArray());
            Assert.True(summen[2].TRAIN_RC);
            // The chain runs through the training receipt: receipt 4 is chained to the JWS of
            // receipt 3.
            Assert.Equal(Lantazo.sigNaechsterBeleg(summen[2].JWS(false)), summen[3].Base64SignaturPrev);

            // the training receipt carries "TRA" in place of the counter
            Lantazo lz = new Lantazo(TestData.AesKeyB64);
            Assert.True(lz.ReadRaw(Lantazo.splitLANTAZO(summen[2].JWS(false))[1]), lz.Error);
            Assert.Equal("TRA", lz.arrLANTAZO[10]);
        }

        [Fact]
        public void Abrechnung_ZahlartFilterFilterzeilenUndZeitsprung()
        {
            TestData.Stamm();
            DateTime dt = new DateTime(2020, 1, 2, 10, 0, 0);
            // a cash receipt seen with the card filter counts nowhere
            Beleg beleg = new Beleg(-1, false);
            // Add returns false for a cash receipt under the card filter and adds no tax rows,
            // nothing given and no cash back.
            Assert.False(beleg.Add(TestData.Beleg(dt, 1000).Bons, ZahlArt.KARTE, false));
            Assert.Empty(beleg.SteuernBar);
            Assert.Equal(0, beleg.nGegeben + beleg.nCashBack);
            // The same receipt under the cash filter is taken, and its 1000 ends up as the gross
            // of the single cash tax row.
            Assert.True(beleg.Add(TestData.Beleg(dt, 1000).Bons, ZahlArt.BAR, false));
            Assert.Equal(1000, Assert.Single(beleg.SteuernBar).Brutto);

            // filter rows stay on top, and two of them are equal
            var sort = new DetailItem.DetailList_Sort();
            var filter = new DetailItem { typ = DetailItem.Typ.Filter };
            // Two filter rows compare as equal, and a filter row sorts before a default row (-1),
            // which keeps filter rows at the top.
            Assert.Equal(0, sort.Compare(filter, new DetailItem { typ = DetailItem.Typ.Filter }));
            Assert.Equal(-1, sort.Compare(filter, new DetailItem()));

            // a weighed article: 3000 kg at 10,00 a kg are 30000,00
            Bon waage = new Bon(Bon.BonArt.Bar, Bon.Zeile.BonZeile, "Käse", 0) { TPLU_RC = true, Stk = 3000000, EPreis = 1000, PL_STK3KOM = true };
            Assert.Equal(3000000, new DetailItem(waage).Betrag(false));

            // a month file from the future refuses the closing, and only that one
            TestData.Journal(strDir);
            // An empty month file for January 2999 sits beside the journal, so the newest month
            // lies in the future.
            File.WriteAllBytes(Path.Combine(strDir, "2999_01_" + Globals.BonDaten.FileNameEnd), new byte[0]);
            Assert.False(TagMonatAbre.Abrechnen(TagMonatAbre.ABR.Tag, new AbrParam(true)));
            // A refused closing must not leave the running flag set, or the next closing would be
            // blocked.
            Assert.False(TagMonatAbre.bIsAbrRunning);
        }

        [Fact]
        public void CsvJournal_LetzterBelegIstLetzteNummerierteSummenzeile()
        {
            TestData.Stamm();
            // A sales line with receipt number 41, carrying 350 at the normal VAT rate.
            Bon zeile = new Bon(Bon.BonArt.Bar, Bon.Zeile.BonZeile, "Cola", 0) { TPLU_RC = true, BelegNummer = 41, KassenID = TestData.KassenID };
            zeile.betragArr.Add(MwstTyp.Normal, 350);
            zeile.setDate(new DateTime(2019, 5, 6, 12, 30, 0), 0, false);
            // The total line is a copy of the sales line turned into BonEnde, with turnover,
            // certificate serial and both signatures set, so its JWS can be compared after
            // parsing.
            Bon ende = new Bon(zeile) { ZeileArt = Bon.Zeile.BonEnde, Text = "", TPLU_RC = false, Umsatz = 123450,
                CertSerial = "AT8:DEADBEEF", Base64SignaturPrev = "AAAAAAAAAAA=", Base64Signatur = "c2lnbmF0dXI=" };
            // The text and info lines come after the total line, so LastBon has to look past them
            // to the last numbered total line.
            Bon mono = new Bon(zeile) { ZeileArt = Bon.Zeile.TextMono, Text = "Kartenzahlung" };
            Bon info = new Bon(Bon.BonArt.Bar, Bon.Zeile.Info, "Info", 0);
            info.setDate(zeile.BelegDatumUhrzeit, 0, false);

            List<string> lines = new[] { zeile, ende, mono, info }.Select(b => b.toCSV()).ToList();
            // The header line goes first, as at the top of a journal file.
            lines.Insert(0, FileBon.sBonKopf);
            Bon last = FileBonCSV.LastBon(lines);
            Assert.Equal(Bon.Zeile.BonEnde, last.ZeileArt);
            Assert.Equal(41, last.BelegNummer);
            Assert.Equal(123450, last.Umsatz);
            Assert.Equal(ende.BelegDatumUhrzeit, last.BelegDatumUhrzeit);
            Assert.Equal(ende.JWS(false), last.JWS(false));

            // no numbered total line: the empty default, so numbering starts from zero
            Bon leer = FileBonCSV.LastBon(new List<string> { zeile.toCSV(), new Bon(ende) { BelegNummer = 0 }.toCSV() });
            Assert.Equal(Bon.BonArt.none, leer.bonArt);
            Assert.Equal(0, leer.BelegNummer);
        }
    }
}
