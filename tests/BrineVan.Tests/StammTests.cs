/*
 * Tests the register's master data file: FileStamm saving and loading its sections and giving out
 * signature certificates for export. It also covers CSV export per section, mapping CSV header
 * columns, reading rows into every master data type, and system settings whose texts hold commas.
 * The rest covers the range-limited key import, outage times and key copies of the office
 * settings, and a damaged line, a failed import and a locked file. Last come the system settings
 * stored under two names. Each instance works in a temporary folder, and file names carry a GUID
 * shared by the class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Kassa;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace BrineVan.Tests
{
    public class StammTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance shares the id, while Datei still gives each test its own
        /// name.
        /// </summary>
        private static readonly string strId = Guid.NewGuid().ToString("N");
        private readonly string strDir = Path.Combine(Path.GetTempPath(), "StammTests_" + strId);

        // FileStamm.Save goes through <temp>/<name>.tmp, so the names are kept unique.
        private string Datei(string name)
        {
            // FileStamm.Save goes through a temp file named after the file, so the GUID keeps
            // parallel runs from sharing one.
            return Path.Combine(strDir, name + strId + ".prg");
        }

        public StammTests()
        {
            Directory.CreateDirectory(strDir);
        }

        public void Dispose()
        {
            Directory.Delete(strDir, true);
        }

        /// <summary>
        /// A self-signed 1024-bit RSA certificate with serial 0x1234abcd and the given common name,
        /// valid from yesterday for a year.
        /// </summary>
        private static X509Certificate2 SelfSigned(string cn)
        {
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            var cg = new X509V3CertificateGenerator();
            var name = new X509Name("CN=" + cn);
            cg.SetSerialNumber(BigInteger.ValueOf(0x1234abcd));
            cg.SetIssuerDN(name);
            cg.SetSubjectDN(name);
            cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cg.SetPublicKey(kp.Public);
            return new X509Certificate2(cg.Generate(new Asn1SignatureFactory("SHA256WITHRSA", kp.Private)).GetEncoded());
        }

        private static FileStamm Neu(string file)
        {
            // An empty Prog dictionary so getIStammElement can create sections; FileName is where
            // Save and Load work.
            return new FileStamm { Prog = new Dictionary<string, ProgListElement>(), FileName = file };
        }

        [Fact]
        public void Prg_SaveLoad_SignaturAndExport()
        {
            string file = Datei("Kassa");
            X509Certificate2 cert = SelfSigned("Test Kasse");

            FileStamm stamm = Neu(file);
            // One signature device that is present and enabled, holding the generated certificate
            // under serial "1234abcd".
            stamm.addStammSignatur(new StammSignatur { strAnbieter = "AT1", strSerial = "1234abcd", Cert = cert, Exist = true, Enable = true });
            ((StammSparte)stamm.getIStammElement("Sparte", 2, true)).Display = "Getränke";
            ((StammBediener)stamm.getIStammElement("Bediener", 0, true)).Display = "Anna";
            ((StammPLU)stamm.getIStammElement("PLU", 4, true)).Display = "Cola";
            // Each section is saved on its own, so the file ends up holding all four.
            foreach (string section in new[] { "Signatur", "Sparte", "Bediener", "PLU" })
            {
                stamm.Save(section);
            }

            // read back the way FormMain reads the certificates
            FileStamm geladen = Neu(file);
            geladen.Load("Signatur");
            ProgListElement prg = geladen.getProgListElement("Signatur");
            Assert.NotNull(prg);
            var sig = Assert.IsType<StammSignatur>(Assert.Single(prg.Daten));
            Assert.True(sig.Exist && sig.Enable);
            Assert.Equal("1234abcd", sig.strSerial);
            // Each exported certificate is base64 of its raw DER bytes, keyed by serial.
            Dictionary<string, string> certs = geladen.getSignaturenForExport();
            Assert.Equal(Convert.ToBase64String(cert.GetRawCertData()), certs["1234abcd"]);

            // the exporter's master data: Init, Load(""), then Export per section
            FileStamm export = new FileStamm { FileName = file };
            export.Init();
            export.Load("");
            var erwartet = new Dictionary<string, string> { { "Bediener", "Anna" }, { "Sparte", "Getränke" }, { "PLU", "Cola" } };
            foreach (var kv in erwartet)
            {
                string csv = Path.Combine(strDir, kv.Key + ".csv");
                // Export returns the number of rows written, and at least one must be.
                Assert.True(export.Export(csv, kv.Key) > 0);
                // Read with code page 1252, so "Getränke" compares equal only when the export
                // wrote that encoding.
                string[] lines = File.ReadAllLines(csv, System.Text.Encoding.GetEncoding(1252));
                // The first line is the section's CSV header, as a new element of that section
                // reports it.
                Assert.Equal(FileStamm.newStammFromSection(kv.Key, 0).CsvHead, lines[0]);
                // The display text is the last column of the row.
                Assert.Contains(lines, l => l.Split(';').Last() == kv.Value);
            }
        }

        [Fact]
        public void CsvOffsets_MapsReorderedAndMissingColumns()
        {
            // For each column of the first header, the map holds its position in the second: Index
            // matches "index" at 1 regardless of case, Enable and Value are missing (-1), and Name
            // is at 0. The extra column is ignored.
            Assert.True(CSV.CSV_offsets("Index;Enable;Value;Name", "Name;index;Extra", out int[] ind));
            Assert.Equal(new[] { 1, -1, -1, 0 }, ind);
            // With no common column, CSV_offsets returns false.
            Assert.False(CSV.CSV_offsets("Index;Enable", "Foo;Bar", out ind));

            // a section whose header has the columns in another order, one of them missing
            string file = Datei("Umgestellt");
            // The header here has Name before Enable and lacks Value, so Load has to read through
            // the column map.
            File.WriteAllLines(file, new[] { "[Sparte]", "Index;Name;Enable", "3;Speisen;True" });
            FileStamm stamm = Neu(file);
            stamm.Load("Sparte");
            var sparte = Assert.IsType<StammSparte>(stamm.getIStammElement("Sparte", 3, false));
            Assert.Equal("Speisen", sparte.Display);
        }

        [Fact]
        public void FromCsv_WithCallersMap_TakesTheRowsIndex()
        {
            foreach (IStamm s in new IStamm[] { new StammSparte(), new StammBediener(), new StammPLU(), new StammZahlArt(), new StammSeite(),
                new StammDisplay(), new StammECR(), new StammGetrVentil(), new StammGetrPortion(), new StammMobile(), new StammEtikett(),
                new StammEKBerater(), new StammExtScreen() })
            {
                // Mapping a header onto itself maps every column to its own position.
                Assert.True(CSV.CSV_offsets(s.CsvHead, s.CsvHead, out int[] ind));
                // The row holds only "5", so each type must read Index from the row's first field
                // through the map and stop at the end of the short row.
                s.fromCSV(new[] { "5" }, 0, ind);
                Assert.Equal(5, s.Index);
            }
        }

        [Fact]
        public void SystemStrings_FtpCredentialsAndTextsWithComma()
        {
            // bLocal is set the way the key requires, before Default and the CSV round trip use
            // it.
            StammSystem ftp = new StammSystem { bLocal = !StammSystem.IsGlobal(StammSystem.Key.ExportFTPCredentials) };
            ftp.Default(StammSystem.Key.ExportFTPCredentials);
            ftp.strValue = "kasse@ftp.example";
            StammSystem gelesen = new StammSystem { bLocal = ftp.bLocal };
            // The ";"-split CSV line is read back with no column map.
            gelesen.fromCSV(ftp.toCSV().Split(';'), 0, null);
            Assert.Equal("kasse@ftp.example", gelesen.strValue);

            // A password holding a comma must survive ToString and FromString unchanged.
            MobileSetup mobile = new MobileSetup { bEnable = true, PWD = "a,b", bServer = true, MachineName = "PC1", bHTTPS = true };
            MobileSetup zurueck = new MobileSetup();
            zurueck.FromString(mobile.ToString());
            Assert.Equal(mobile.ToString(), zurueck.ToString());
            Assert.Equal("a,b", zurueck.PWD);

            // a copy, as an import replaces an entry, keeps the text and the set-up
            StammSystem kopie = new StammSystem { bLocal = ftp.bLocal };
            kopie.Default(StammSystem.Key.ExportFTPCredentials);
            // Copy brings the text over onto a settings entry already set to its default.
            kopie.Copy(ftp);
            Assert.Equal("kasse@ftp.example", kopie.strValue);
            StammSystem mobKopie = new StammSystem(StammSystem.Key.Mobile, true);
            // Copying a mobile entry keeps its whole set-up, compared through ToString.
            mobKopie.Copy(new StammSystem(StammSystem.Key.Mobile, true) { mobile = mobile });
            Assert.Equal(mobile.ToString(), mobKopie.mobile.ToString());

            XML_ImportSetup xml = new XML_ImportSetup();
            xml.Default();
            // An import path with a comma and spaces must come back unchanged after the round
            // trip.
            xml.FremdImportPath = "/kassa/import, alt/";
            XML_ImportSetup xmlZurueck = new XML_ImportSetup();
            xmlZurueck.FromString(xml.ToString());
            Assert.Equal(xml.ToString(), xmlZurueck.ToString());
        }

        [Fact]
        public void ImportB24_ReplaceFlagsOnlyTheRange()
        {
            FileStamm stamm = Neu(Datei("Tasten"));
            // The local key layout section name is taken from a key element.
            string section = new StammTaste(0, false).Section(LayoutFilter.local);
            IStamm drin = stamm.getIStammElement(section, 3, true);
            IStamm draussen = stamm.getIStammElement(section, 50, true);
            // Key 3 lies inside the import range 0 to 10, and key 50 lies outside it.
            drin.Exist = draussen.Exist = true;
            // A file with only its header line, and the replace flag set, clears only the keys in
            // the range.
            stamm.ImportB24("b24.csv", new[] { "B24KEYLEVEL;B24KEYNR;B24KEYTYPE;B24FUNCTIONTYPE;B24FUNCTIONCODE;B24DISPLAYTEXT;B13ARTNR;B13BEZ;B13BEZTASTE" },
                section, true, 0, 10);
            Assert.False(drin.Exist);
            Assert.True(draussen.Exist);
        }

        [Fact]
        public void KassaFO_AbfrageSchliesstKeinenAusfall_KopieNimmtDenSchluessel()
        {
            FileStamm stamm = new FileStamm();
            stamm.Init();
            DatenKassaFO fo = new DatenKassaFO(stamm);
            // Starting an outage returns its begin time.
            DateTime beginn = fo.Ausfall_begin(true);
            // a query of the open outage leaves its end unset; the test flag sets it
            Assert.Equal(new DateTime(0), fo.Ausfall_ende());
            Assert.Equal(new DateTime(0), fo.getDate(StammKassaFO.Key.Ausfall_ende));
            // The flag sets the end, which cannot lie before the begin.
            Assert.True(fo.Ausfall_ende(true) >= beginn);

            StammKassaFO ziel = new StammKassaFO(StammKassaFO.Key.Workstation) { strValue = "PC1" };
            // Copy also takes the key, so the Workstation entry becomes an FA_Nummer entry.
            ziel.Copy(new StammKassaFO(StammKassaFO.Key.FA_Nummer) { strValue = "123" });
            Assert.Equal(StammKassaFO.Key.FA_Nummer, ziel.key);
            Assert.Equal("123", ziel.strValue);
        }

        [Fact]
        public void Prg_DefekteZeileKurzeImportzeileUndGesperrteDatei()
        {
            string file = Datei("Defekt");
            FileStamm stamm = Neu(file);
            StammSparte spa = (StammSparte)stamm.getIStammElement("Sparte", 2, true);
            spa.Display = "Getränke";
            spa.Exist = true;
            // Saves one present department, Getränke at index 2.
            stamm.Save("Sparte");

            // a system line without a separator skips that line only
            File.WriteAllLines(file, new[] { "[System]", StammSystem.strCsvHead, "kaputt" }.Concat(File.ReadAllLines(file)));
            FileStamm geladen = Neu(file);
            geladen.Load("");
            // The broken line is skipped, and the department section after it still loads.
            Assert.Equal("Getränke", ((StammSparte)geladen.getIStammElement("Sparte", 2, false)).Display);

            // an import that fails on a short row reloads the section, so the next save keeps it
            string csv = Path.Combine(strDir, "kurz.csv");
            // A row with only two fields under the department header makes the import fail.
            File.WriteAllLines(csv, new[] { StammSparte.strCsvHead, "1;True" });
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            // The failed import shows a message box; the timer closes any open one so the test
            // goes on.
            timer.Tick += (s, e) => System.Windows.Forms.Application.OpenForms.OfType<MyMessageBox>().ToList().ForEach(b => b.Close());
            timer.Start();
            stamm.Import(csv, "Sparte", StammSparte.strCsvHead);
            timer.Stop();
            // After the failed import the section is loaded again, so department 2 is still there.
            Assert.True(stamm.getIStammElement("Sparte", 2, false).Exist);

            // a save while the file is locked writes nothing, and the next one writes again
            spa = (StammSparte)stamm.getIStammElement("Sparte", 2, false);
            spa.Display = "Speisen";
            // FileShare.None keeps the file locked, so this Save writes nothing.
            using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                stamm.Save("Sparte");
            }
            stamm.Save("Sparte");
            // The save after the lock is released writes the new text.
            Assert.Contains(File.ReadAllLines(file), l => l.EndsWith(";Speisen"));
        }

        [Fact]
        public void SystemKey_NewNameIsStoredUnderItsOneName()
        {
            string file = Datei("System");
            FileStamm stamm = Neu(file);
            // DisplayHoeheMobile is the newer name of the global setting DisplayHoeheGlobal
            stamm.setStammSystemValue(StammSystem.Key.DisplayHoeheMobile, 77);
            stamm.Save(StammSystem.strSection);

            string[] lines = File.ReadAllLines(file);
            // Stored under the one name DisplayHoeheGlobal, with the value after it.
            Assert.Contains(lines, l => l.EndsWith(";DisplayHoeheGlobal;77"));
            Assert.DoesNotContain(lines, l => l.Contains("DisplayHoeheMobile"));

            FileStamm geladen = Neu(file);
            geladen.Load(StammSystem.strSection);
            Assert.Equal(77, geladen.getStammSystemValue(StammSystem.Key.DisplayHoeheGlobal));
            // Either name reads the same value after loading.
            Assert.Equal(77, geladen.getStammSystemValue(StammSystem.Key.DisplayHoeheMobile));

            // Init creates each setting once although the newer names repeat values
            FileStamm init = new FileStamm();
            init.Init();
            var keys = init.getProgListElement(StammSystem.strSection).Daten.Cast<StammSystem>().Select(s => s.key).ToList();
            // No key appears twice among the settings Init creates.
            Assert.Equal(keys.Count, keys.Distinct().Count());
        }
    }
}
