/*
 * Checks that a Bon record comes back unchanged from each of its stored forms. These are the fixed
 * 400-byte binary record (alone or at an offset inside a larger buffer), the CSV line read by
 * header offsets or by position, the SignaturRet answer that wraps a record, and the JWS text that
 * the LANTAZO reader decodes with the AES key. VollerBon builds one record with its persisted
 * members off their defaults, and Felder flattens a record into one string, so each round trip is
 * a single comparison. Bon.AES_KEY is static, so the key set in the JWS test stays set for later
 * tests.
 */
using System;
using System.Linq;
using System.Reflection;
using Kassa;
using Xunit;
using Lantazo = Kassa.LANTAZO;

namespace BrineVan.Tests
{
    public class BonTests
    {
        static string BonKopf()
        {
            // The CSV header is a private static field of FileBon, read by reflection; if the
            // field is renamed, GetField returns null and this line throws NullReferenceException.
            return (string)typeof(FileBon).GetField("sBonKopf", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        }

        /// <summary>
        /// A record with every persisted member set to a value other than its default.
        /// </summary>
        static Bon VollerBon()
        {
            // The values are picked to expose narrow or lossy storage: non-ASCII text, an Umsatz
            // above the int range, negative Stk and Sparte, a PL_DRUCK_FL with its top bit set,
            // and timestamps with seconds, which Felder compares as Ticks.
            Bon b = new Bon(Bon.BonArt.Rechnung, Bon.Zeile.BonEnde, "Schnitzel ä €", 0)
            {
                KassenID = "KASSE-1", BelegNummer = 4711, ReNummer = 17, BelegKreis = 1001,
                BelegDatumUhrzeit = new DateTime(2024, 3, 1, 2, 30, 15), BonDatum = new DateTime(2024, 2, 29, 23, 5, 0),
                Year = 2024, Month = 2, Day = 29, Umsatz = 98765432101, EPreis = 1250, PreisEbene = 2, MWST = 1300,
                mwstTyp = MwstTyp.Erm2, zahlArt = ZahlArt.KARTE, barTyp = BarTyp.UNBAR, VK_Stelle = 3, Bediener = 12,
                BedienerBon = 13, Sparte = -1, Stk = -2500, Plu = 123456, Barcode = "9001234567890", Rabatt = 1550,
                CertSerial = "AT1:1A2B3C4D", Base64SignaturPrev = Lantazo.sigNaechsterBeleg("KASSE-1"),
                Base64Signatur = Convert.ToBase64String(Enumerable.Range(0, 64).Select(i => (byte)(255 - i)).ToArray()),
                MobileNr = 5, PL_DRUCK_FL = 0xA0400000
            };
            // The number is text with leading zeros, an underscore and an asterisk, so it only
            // compares equal if it is stored as a string rather than parsed.
            b.bereich = new Bereich(BereichArt.Tisch, "007_12*3", "Terrasse 12");
            // The amounts alternate in sign for MwstTyp 0 to 4: 1111, -2222, 3333, -4444, 5555,
            // the same list the JWS test expects back.
            for (int i = 0; i < 5; i++)
                b.betragArr.Item((MwstTyp)i, (i + 1) * 1111 * (i % 2 == 0 ? 1 : -1));
            b.TPLU_RC = b.TEXT_RC = b.THAUS_RC = b.TRAIN_RC = b.TBLOCK_RC = true;
            b.EINZEL_RABATT = b.PL_STK3KOM = b.PL_NURSCHL = b.PL_BON = b.PL_RAB = true;
            return b;
        }

        /// <summary>
        /// All persisted members as text, to compare two records.
        /// </summary>
        static string Felder(Bon b)
        {
            // Dates are compared as Ticks so that any lost precision shows. Enums and flags become
            // their ToString text, and the five amounts are read back with Item(int).
            object[] arr = { b.KassenID, b.BelegNummer, b.ReNummer, b.BelegKreis, b.BelegDatumUhrzeit.Ticks, b.BonDatum.Ticks,
                b.Year, b.Month, b.Day, b.Umsatz, b.EPreis, b.PreisEbene, b.MWST, b.mwstTyp, b.bonArt, b.ZeileArt, b.zahlArt,
                b.barTyp, b.VK_Stelle, b.Bediener, b.BedienerBon, b.bereich.art, b.bereich.num, b.bereich.nam, b.Sparte, b.Stk,
                b.Plu, b.Barcode, b.Text, b.Rabatt, b.CertSerial, b.Base64SignaturPrev, b.Base64Signatur, b.MobileNr, b.PL_DRUCK_FL,
                b.TPLU_RC, b.TSPA_RC, b.TEXT_RC, b.TBEI_RC, b.THAUS_RC, b.TSTOR_RC, b.TRAIN_RC, b.TOFFEN_RC, b.TBLOCK_RC,
                b.KEIN_RKSV_RC, b.EINZEL_RABATT, b.RABATT_KOMMA, b.PL_STK3KOM, b.PL_NETTO, b.PL_NURSCHL, b.PL_NURKUECH,
                b.PL_BON, b.PL_BON1, b.PL_RAB, b.PL_EINZELN,
                b.betragArr.Item(0), b.betragArr.Item(1), b.betragArr.Item(2), b.betragArr.Item(3), b.betragArr.Item(4) };
            // With all fields joined by "|", a mismatch makes Assert.Equal print both strings,
            // which shows the field that differs.
            return string.Join("|", arr);
        }

        [Fact]
        public void BinaerSatzLiestSichGleichZurueck()
        {
            Bon bon = VollerBon();
            Bon bon2 = VollerBon();
            // bon2 sets the ten flags VollerBon leaves clear and clears five it sets, so 15 of the
            // 20 flags are checked both set and clear. EINZEL_RABATT, PL_STK3KOM, PL_NURSCHL,
            // PL_BON and PL_RAB stay set in both records.
            bon2.TSPA_RC = bon2.TBEI_RC = bon2.TSTOR_RC = bon2.TOFFEN_RC = bon2.KEIN_RKSV_RC = bon2.RABATT_KOMMA = true;
            bon2.PL_NETTO = bon2.PL_NURKUECH = bon2.PL_BON1 = bon2.PL_EINZELN = true;
            bon2.TPLU_RC = bon2.TEXT_RC = bon2.THAUS_RC = bon2.TRAIN_RC = bon2.TBLOCK_RC = false;
            foreach (Bon b in new[] { bon, bon2 })
            {
                byte[] raw = b.toBinary(7);
                // The record length is fixed at 400 bytes; the offset read below relies on that
                // length.
                Assert.Equal(400, raw.Length);
                Bon gelesen = new Bon();
                // The third argument is where the record starts in the buffer: 0 here, 13 below.
                gelesen.fromBinary(raw, 7, 0, false, false);
                Assert.Equal(Felder(b), Felder(gelesen));

                // as FileBonThread / SignaturRet pass it: inside a larger buffer at an offset
                byte[] puffer = new byte[13 + 400];
                // The record is placed after 13 zero bytes, so a reader that ignored the offset
                // would parse zeros and fail the comparison.
                Array.Copy(raw, 0, puffer, 13, 400);
                gelesen = new Bon();
                gelesen.fromBinary(puffer, 0, 13, false, false);
                Assert.Equal(Felder(b), Felder(gelesen));

                // The static FromRaw helpers pick single fields straight out of the raw bytes.
                // Each one must agree with the full parse, so their byte positions have to match
                // the layout toBinary writes.
                Assert.Equal(b.bonArt, Bon.bonArtFromRaw(raw));
                Assert.Equal(b.ZeileArt, Bon.zeileArtFromRaw(raw, 7, 1, false));
                Assert.Equal(b.Bediener, Bon.bedienerFromRaw(raw));
                Assert.Equal(b.BelegNummer, Bon.belegNummerFromRaw(raw));
                Assert.Equal(b.bereich.num, Bon.bereichNumFromRaw(raw));
                Assert.Equal(b.bereich.art, Bon.bereichArtFromRaw(raw));
            }

            // the server's answer: message, file name and receipt come back
            SignaturRet ret = new SignaturRet { success = true, signiert = true, strFile = "2026_12_M1_KASSE-1.lfd", bon = bon };
            // The "{0}" placeholder is filled with 7, which gives the text checked after the round
            // trip.
            ret.AddMessage("Beleg {0} signiert", true, 7);
            SignaturRet antwort = new SignaturRet();
            // The whole answer, nested receipt included, goes through one binary round trip.
            antwort.fromBinary(ret.toBinary());
            Assert.True(antwort.success && antwort.signiert);
            Assert.Equal("Beleg 7 signiert", antwort.Message);
            Assert.Equal(ret.strFile, antwort.strFile);
            Assert.Equal(Felder(bon), Felder(antwort.bon));
        }

        [Fact]
        public void CsvZeileLiestSichGleichZurueck()
        {
            Bon bon = VollerBon();
            string strKopf = BonKopf();
            string[] parts = bon.toCSV().Split(';');
            // toCSV writes one value per header column, so the line splits into as many parts as
            // the header.
            Assert.Equal(strKopf.Split(';').Length, parts.Length);

            // Matching the header against itself yields the index map. fromCSV must give the
            // original record both with that map and with null, which means plain positional
            // order.
            Assert.True(CSV.CSV_offsets(strKopf, strKopf, out int[] ind));
            Bon gelesen = new Bon();
            gelesen.fromCSV(parts, 0, ind);
            Assert.Equal(Felder(bon), Felder(gelesen));

            gelesen = new Bon();
            gelesen.fromCSV(parts, 0, null);
            Assert.Equal(Felder(bon), Felder(gelesen));

            // ElementPos finds a column by its header name, and the text forms of BonArt and
            // BelegArt must parse back to the enum values.
            Assert.Equal(bon.bonArt, Bon.parseBonArt(parts[CSV.ElementPos(strKopf, "BonArt")]));
            Assert.Equal(bon.ZeileArt, Bon.parseZeileArt(parts[CSV.ElementPos(strKopf, "BelegArt")]));
        }

        [Fact]
        public void FesteFelderUndBetraege()
        {
            // a field that fills its width leaves the next field and the buffer end alone
            byte[] raw = new byte[4];
            // "CD" is written first at offset 2, which fills the buffer to its last byte; then
            // "AB" fills bytes 0 and 1. A writer that added anything past the width would
            // overwrite the "C" or run off the end. Each read advances n by the width: 0 to 2,
            // then 2 to 4.
            int n = 2;
            FileHelper.str(raw, "CD", ref n, 2);
            n = 0;
            FileHelper.str(raw, "AB", ref n, 2);
            n = 0;
            Assert.Equal("AB", FileHelper.str(raw, ref n, 2));
            Assert.Equal("CD", FileHelper.str(raw, ref n, 2));

            // amounts taken from an array get the full width
            BetragArr arr = new BetragArr(new long[] { 100, 250 });
            // 100 + 250 = 350.
            Assert.Equal(350, arr.Sum);
        }

        [Fact]
        public void JwsWirdVomPruefprogrammGelesen()
        {
            // 32 key bytes across the whole byte range, as the .key/.json sources deliver them
            byte[] key = Enumerable.Range(0, 32).Select(i => (byte)(i * 8 + 3)).ToArray();
            string strKeyB64 = Convert.ToBase64String(key);
            // The key goes through Base64 and helper.Base64Decode as it would from the key
            // sources. The same Base64 text is handed to the Lantazo reader below, so writer and
            // reader use one key.
            Bon.AES_KEY = helper.Base64Decode(strKeyB64);

            Bon bon = VollerBon();
            // With TRAIN_RC clear, the counter field carries the Umsatz set here, which the reader
            // recovers with the key; the training case comes at the end.
            bon.TRAIN_RC = false;
            bon.Umsatz = 123456789;
            string jws = bon.JWS(false);

            string[] teile = Lantazo.splitLANTAZO(jws);
            Assert.Equal(3, teile.Length);
            // The first part must equal JWS_header. The third part must base64url-decode to
            // exactly the bytes of Base64Signatur, so the signature is only re-encoded, not
            // changed.
            Assert.Equal(Bon.JWS_header(), teile[0]);
            Assert.Equal(Convert.FromBase64String(bon.Base64Signatur), Crypt.base64urldecode(teile[2]));

            Lantazo lz = new Lantazo(strKeyB64);
            // ReadRaw gets only the middle part; on failure lz.Error becomes the assertion
            // message.
            Assert.True(lz.ReadRaw(teile[1], true), lz.Error);
            // The fields come back at fixed indexes. The "AT1" before the colon in CertSerial
            // appears in index 1 as "R1-AT1", and the part after the colon appears in index 11.
            Assert.Equal("R1-AT1", lz.arrLANTAZO[1]);
            Assert.Equal("KASSE-1", lz.arrLANTAZO[2]);
            Assert.Equal("4711", lz.arrLANTAZO[3]);
            Assert.Equal(bon.BelegDatumUhrzeit, DateTime.Parse(lz.arrLANTAZO[4], System.Globalization.CultureInfo.InvariantCulture));
            Assert.Equal(new long[] { 1111, -2222, 3333, -4444, 5555 }, lz.arrBetrag);
            Assert.Equal(123456789, lz.Umsatz);
            Assert.Equal("1A2B3C4D", lz.arrLANTAZO[11]);
            Assert.Equal(bon.Base64SignaturPrev, lz.arrLANTAZO[12]);

            // the record read back from the journal gives the same text (chain value)
            Bon gelesen = new Bon();
            // A record read back from toBinary(0) must produce the identical JWS, so every member
            // the JWS uses has to survive the binary form.
            gelesen.fromBinary(bon.toBinary(0), 0, 0, false, false);
            Assert.Equal(jws, gelesen.JWS(false));

            // training receipts carry "TRA" instead of the counter
            bon.TRAIN_RC = true;
            lz = new Lantazo(strKeyB64);
            Assert.True(lz.ReadRaw(Lantazo.splitLANTAZO(bon.JWS(false))[1], true));
            Assert.Equal("TRA", lz.arrLANTAZO[10]);
        }
    }
}
