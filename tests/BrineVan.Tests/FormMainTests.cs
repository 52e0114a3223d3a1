/*
 * Drives the main window through its private event handlers, called by reflection the way a click
 * or a file drop would call them. Each test runs on an STA thread with a FormMain whose handle
 * exists. Drops hand in a register folder, month files, key files, certificates or a target
 * folder, and the tests read the window's private controls and the saved settings. Start runs the
 * export on a worker thread, and WarteAufExport pumps the window's messages until it ends. The
 * settings file is shared, so the constructor keeps its bytes and removes it, and Dispose puts
 * them back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Kassa;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using Lantazo = Kassa.LANTAZO;

namespace BrineVan.Tests
{
    /// <summary>
    /// The jobs of the main window, driven through FormMain's own handlers as a click or a drop
    /// would call them. The drop handlers are the seam that needs no dialog; the one modal box
    /// ("Export aktiv") is closed by a timer of the window's own message loop.
    /// </summary>
    [Collection("Globals")]
    public class FormMainTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance. The register folder and its LFD subfolder are built
        /// below it.
        /// </summary>
        private readonly string strDir = Path.Combine(Path.GetTempPath(), "FormMainTests_" + Guid.NewGuid().ToString("N"));
        private readonly string strKassa;
        private readonly string strLfd;
        // the settings file is shared by every Mono program (IniFile.getFileName): kept and put back
        private readonly string strIni = IniFile.getFileName();
        /// <summary>
        /// The settings file's bytes from before the test, or null when there was none, so Dispose
        /// knows whether to restore it or delete it.
        /// </summary>
        private readonly byte[] arrIniAlt;

        public FormMainTests()
        {
            strKassa = Path.Combine(strDir, "Kassa");
            strLfd = Path.Combine(strKassa, "LFD");
            Directory.CreateDirectory(strLfd);
            // The old settings are kept and the file deleted, so every test starts from default
            // settings. Globals.iniVar is reset to match.
            arrIniAlt = File.Exists(strIni) ? File.ReadAllBytes(strIni) : null;
            File.Delete(strIni);
            Globals.iniVar = new IniVars();
        }

        public void Dispose()
        {
            // Restores the settings file exactly, or removes the one the test created.
            if (arrIniAlt != null) File.WriteAllBytes(strIni, arrIniAlt);
            else File.Delete(strIni);
            Directory.Delete(strDir, true);
        }

        // ---- driving the window ------------------------------------------------------------

        /// <summary>
        /// Runs the body on an STA thread with a new FormMain whose handle exists, so that the
        /// export thread's Invoke reaches it.
        /// </summary>
        private static void MitFenster(Action<FormMain> body)
        {
            // An exception on the worker thread would not reach xUnit. It is stored here and
            // thrown again on the test thread after Join.
            Exception fehler = null;
            var t = new Thread(() =>
            {
                try
                {
                    using (var form = new FormMain())
                    {
                        // CreateControl plus reading Handle forces the window handle to exist.
                        // Control.Invoke from the export thread needs that handle.
                        form.CreateControl();
                        IntPtr h = form.Handle;
                        body(form);
                    }
                }
                catch (Exception ex)
                {
                    fehler = ex;
                }
            });
            // Windows Forms controls and drag-and-drop data objects need a single-threaded
            // apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            // ExceptionDispatchInfo throws the original exception with its stack, so the failure
            // points into the handler rather than into this helper.
            if (fehler != null) ExceptionDispatchInfo.Capture(fehler).Throw();
        }

        private static object Aufruf(FormMain form, string name, params object[] args)
        {
            try
            {
                // Finds a non-public instance method by name. A misspelled name gives null from
                // GetMethod and so a NullReferenceException.
                return typeof(FormMain).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
            }
            catch (TargetInvocationException ex)
            {
                // Invoke wraps whatever the handler throws, so it is unwrapped and thrown again
                // with its own stack trace.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private static T Feld<T>(FormMain form, string name)
        {
            // Reads a private field of the window, such as a control or the export thread object,
            // cast to the type the caller expects.
            return (T)typeof(FormMain).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void Drop(FormMain form, string handler, params string[] files)
        {
            // Builds a FileDrop data object holding the paths and passes the form as sender,
            // matching what Windows Forms hands a DragDrop handler.
            var data = new DataObject(DataFormats.FileDrop, files);
            Aufruf(form, handler, form, new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        private static void Klick(FormMain form, string handler)
        {
            // A click handler gets the form as sender and empty event arguments.
            Aufruf(form, handler, form, EventArgs.Empty);
        }

        private static List<string> Protokoll(FormMain form)
        {
            return Feld<ListBox>(form, "listProtokoll").Items.Cast<string>().ToList();
        }

        private static List<string> Eintraege(FormMain form, string combo)
        {
            return Feld<ComboBox>(form, combo).Items.Cast<string>().ToList();
        }

        private static string Text(FormMain form, string control)
        {
            return Feld<Control>(form, control).Text;
        }

        /// <summary>
        /// Pumps the window's messages until the export thread has ended; its last event ran the
        /// check and wrote the protocol file.
        /// </summary>
        private static void WarteAufExport(FormMain form)
        {
            // The export thread object is read from the private field "exp".
            var exp = Feld<ExportLANTAZO_Thread>(form, "exp");
            // The wait gives up after 90 seconds, so a hung export fails the test instead of
            // blocking it.
            DateTime ende = DateTime.Now.AddSeconds(90);
            while (exp.IsAktiv() && DateTime.Now < ende)
            {
                // DoEvents runs the calls the export thread marshals back with Invoke; without it
                // the thread would wait on the window forever. Sleep keeps the loop from spinning.
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.False(exp.IsAktiv(), "Export endet nicht");
        }

        // ---- test data -----------------------------------------------------------------------

        /// <summary>
        /// A month with the start receipt and four cash receipts (numbers 1 to 5) in the LFD folder.
        /// </summary>
        private string Monat()
        {
            // The cash amounts are 1000, 250, 730 and 420, so receipt 3 is the 250, shown as
            // "2,50" in the check test.
            return TestData.SchreibeMonat(strLfd, 1000, 250, 730, 420);
        }

        private static X509Certificate2 SelfSigned()
        {
            // A throwaway 1024-bit RSA key signs its own certificate.
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            var cg = new X509V3CertificateGenerator();
            var name = new X509Name("CN=Test Kasse");
            // The serial 0x1234abcd is the same "1234abcd" the .prg entry and the protocol lines
            // use.
            cg.SetSerialNumber(BigInteger.ValueOf(0x1234abcd));
            cg.SetIssuerDN(name);
            cg.SetSubjectDN(name);
            // Valid from a day ago to a year ahead, so it is valid while the test runs, whatever
            // the clock's time zone.
            cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cg.SetPublicKey(kp.Public);
            return new X509Certificate2(cg.Generate(new Asn1SignatureFactory("SHA256WITHRSA", kp.Private)).GetEncoded());
        }

        /// <summary>
        /// The register's master data file with one signature device holding cert (serial 1234abcd).
        /// </summary>
        private string Prg(X509Certificate2 cert)
        {
            // FileStamm.Save goes through <temp>/<name>.tmp, so the name is unique
            string file = Path.Combine(strKassa, "Kasse_" + Guid.NewGuid().ToString("N") + ".prg");
            // An empty Prog dictionary holds the sections, and only the Signatur section is saved.
            var stamm = new FileStamm { Prog = new Dictionary<string, ProgListElement>(), FileName = file };
            stamm.addStammSignatur(new StammSignatur { strAnbieter = "AT1", strSerial = "1234abcd", Cert = cert, Exist = true, Enable = true });
            stamm.Save("Signatur");
            return file;
        }

        private string CryptoJson(string strKey)
        {
            string file = Path.Combine(strDir, "cryptographicMaterialContainer.json");
            // A minimal container JSON with just the base64 AES key and an empty certificate map.
            File.WriteAllLines(file, new[] { "{", "  \"base64AESKey\": \"" + strKey + "\",", "  \"certificateOrPublicKeyMap\": {}", "}" });
            return file;
        }

        // ---- the jobs of the window ----------------------------------------------------------

        [Fact]
        public void KassaOrdner_FuelltMonateKassenIDsMandantUndPfade()
        {
            // The month file written by the register, whose name carries the register ID.
            string monat = Monat();
            // a month file without register ID: listed under "ohne Signatur"
            string ohne = Path.Combine(strLfd, "2020_01_" + TestData.Mandant + ".lfd");
            File.Copy(monat, ohne);
            // a key file that gives no key (random bytes, read as version 2): listed, not used
            var arrKey = new byte[64];
            // The fixed seed gives the same bytes on every run.
            new Random(7).NextBytes(arrKey);
            arrKey[1] = 0x12;
            File.WriteAllBytes(Path.Combine(strKassa, "KASSE-7.key"), arrKey);

            MitFenster(form =>
            {
                // Dropping the register folder on the window fills months, register IDs, client,
                // paths and the target folder in one step.
                Drop(form, "FormMain_DragDrop", strKassa);

                Assert.Contains("1 *.key Datei(en) gefunden", Protokoll(form));
                Assert.Contains("KASSE-7.key", Protokoll(form));
                Assert.DoesNotContain(Protokoll(form), s => s.EndsWith(".key Datei verwendet"));
                // Compared in sorted order, since the order of the month list is not part of the
                // check.
                Assert.Equal(new[] { Path.GetFileName(monat), Path.GetFileName(ohne) }.OrderBy(s => s), Eintraege(form, "cbMonateSel").OrderBy(s => s));
                // "ohne Signatur" comes first, and the register ID found in the month file name is
                // selected.
                Assert.Equal(new[] { "ohne Signatur", TestData.KassenID }, Eintraege(form, "cbKassaID"));
                Assert.Equal(TestData.KassenID, Feld<ComboBox>(form, "cbKassaID").SelectedItem);
                Assert.Equal(TestData.Mandant, Text(form, "edMandant"));
                Assert.Equal(strLfd, Globals.iniVar.LfdPath);
                Assert.Equal("Pfad: " + strLfd, Text(form, "lbLfdPath"));
                Assert.Equal(Path.Combine(strKassa, "Export"), Text(form, "edLANTAZO_Ziel"));
                Assert.Equal(strKassa, Globals.ActualStammPath);
            });
            // saved for the next start
            Globals.iniVar = new IniVars();
            Globals.ReadIni();
            Assert.Equal(strKassa, Globals.iniVar.KassaPath);
            Assert.Equal(Path.Combine(strKassa, "Export"), Globals.iniVar.LANTAZOPath);
        }

        [Fact]
        public void MonatsDateien_AufMonatslisteGezogen()
        {
            string monat = Monat();
            // A second month file with the register ID sits in the folder, but dropping just one
            // file lists only that one.
            File.Copy(monat, Path.Combine(strLfd, "2020_01_" + TestData.Mandant + "_" + TestData.KassenID + ".lfd"));

            MitFenster(form =>
            {
                Drop(form, "cbMonateSel_DragDrop", monat);

                Assert.Equal(new[] { Path.GetFileName(monat) }, Eintraege(form, "cbMonateSel"));
                Assert.Equal(new[] { TestData.KassenID }, Eintraege(form, "cbKassaID"));
                Assert.Equal(strLfd, Globals.iniVar.LfdPath);
                Assert.Equal(Path.Combine(strKassa, "Export"), Text(form, "edLANTAZO_Ziel"));
            });
        }

        [Fact]
        public void AesSchluessel_AusRegistrierungUndCryptoContainer()
        {
            // A registration XML with register ID and user key. Dropping it on the key field takes
            // the key from <benutzerschluessel>.
            string xml = Path.Combine(strDir, "Kassa_Registrierung.xml");
            File.WriteAllLines(xml, new[] { "<?xml version=\"1.0\" encoding=\"UTF-8\"?>", "<kassa>", "  <kassenid>KASSE-1</kassenid>",
                "  <benutzerschluessel>" + TestData.AesKeyB64 + "</benutzerschluessel>", "</kassa>" });
            // Base64 of 32 ASCII bytes is 44 characters ending in one "=", since 32 = 3 × 10 + 2
            // leaves two bytes in the last group.
            string strKey2 = Convert.ToBase64String(Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef"));

            MitFenster(form =>
            {
                Drop(form, "edAES_DragDrop", xml);
                Assert.Equal(TestData.AesKeyB64, Text(form, "edAES"));

                // A later drop of the container JSON replaces the key from the XML and stores it
                // in the settings.
                Drop(form, "edAES_DragDrop", CryptoJson(strKey2));
                Assert.Equal(strKey2, Text(form, "edAES"));
                Assert.Equal(strKey2, Globals.iniVar.base64Pass);
            });
            // the next start gets the key back whole, padding included
            Globals.iniVar = new IniVars();
            // Opening a new window reads the settings again, and the key must come back with its
            // "=" intact.
            MitFenster(form => Assert.Equal(strKey2, Globals.iniVar.base64Pass));
        }

        [Fact]
        public void Zertifikat_AusPrgUndATrustTxt()
        {
            X509Certificate2 cert = SelfSigned();
            string prg = Prg(cert);
            string txt = Path.Combine(strDir, "ATU12345678.txt");
            // The text file holds a serial line and a PEM block. The DER bytes are cut into
            // 48-byte pieces, each giving a 64-character base64 line, and (n + 47) / 48 rounds up,
            // so 700 bytes give 15 lines.
            File.WriteAllLines(txt, new[] { "A-Trust a.sign RK", "Zertifikatsseriennummer (hex): 0x1234abcd", "-----BEGIN CERTIFICATE-----" }
                .Concat(Enumerable.Range(0, (cert.RawData.Length + 47) / 48).Select(i => Convert.ToBase64String(cert.RawData.Skip(i * 48).Take(48).ToArray())))
                .Concat(new[] { "-----END CERTIFICATE-----" }));

            MitFenster(form =>
            {
                // Dropping the .prg shows it in edPRG, saves it as CertFile and lists the one
                // certificate with its serial in the protocol.
                Drop(form, "CertImport_DragDrop", prg);
                Assert.Equal(prg, Text(form, "edPRG"));
                Assert.Equal(prg, Globals.iniVar.CertFile);
                Assert.Contains("1 Zertifikate", Protokoll(form));
                Assert.Contains("   1234abcd", Protokoll(form));

                Drop(form, "CertImport_DragDrop", txt);
                Assert.Equal(txt, Text(form, "edPRG"));
                Assert.Equal(txt, Globals.iniVar.CertFile);

                // what both give: the certificate and its serial
                foreach (string file in new[] { prg, txt })
                {
                    // ImportSignatur takes the file list and an out parameter for the serial.
                    // Reflection writes the out value back into args[1].
                    var args = new object[] { new[] { file }, null };
                    var gelesen = (X509Certificate2)Aufruf(form, "ImportSignatur", args);
                    // Both sources must give the very certificate that was generated, compared by
                    // thumbprint.
                    Assert.Equal(cert.Thumbprint, gelesen.Thumbprint);
                    Assert.Equal("1234abcd", args[1]);
                }
            });
        }

        [Fact]
        public void Zielordner_Gezogen()
        {
            string ziel = Path.Combine(strDir, "Ziel");
            Directory.CreateDirectory(ziel);
            // a section whose name holds ours keeps its own settings
            File.WriteAllLines(strIni, new[] { "[BrineVan2]", "LANTAZOPath = /anders" });

            MitFenster(form =>
            {
                Drop(form, "edLANTAZO_Ziel_DragDrop", ziel);
                Assert.Equal(ziel, Text(form, "edLANTAZO_Ziel"));
            });
            Globals.iniVar = new IniVars();
            Globals.ReadIni();
            Assert.Equal(ziel, Globals.iniVar.LANTAZOPath);
            // The first two lines of the settings file are unchanged after our section was
            // written.
            Assert.Equal(new[] { "[BrineVan2]", "LANTAZOPath = /anders" }, File.ReadAllLines(strIni).Take(2));
        }

        [Fact]
        public void OhneMonatsdateien_FehlenderLfdOrdnerUndStart()
        {
            MitFenster(form =>
            {
                // the LFD folder FillDieKassa assumes beside the .prg when it finds no *.lfd: not there
                Aufruf(form, "setLfdFiles", new[] { strLfd + "_fehlt" }, true, null, null);
                Assert.Empty(Eintraege(form, "cbMonateSel"));
                Assert.Empty(Eintraege(form, "cbKassaID"));

                // Start with no register ID to choose: nothing to export, and the check finds no log
                Feld<Control>(form, "edLANTAZO_Ziel").Text = Path.Combine(strDir, "Ziel");
                Klick(form, "butStart_Click");
                WarteAufExport(form);
                List<string> prot = Protokoll(form);
                Assert.Contains("    Kassen ID: ", prot);
                // The check looks for the default log name in the LANTAZO subfolder of the target
                // and reports it missing.
                Assert.Contains("    Die Datei: " + Path.Combine(strDir, "Ziel", "LANTAZO", "LANTAZO.json") + " ist nicht vorhanden", prot);
            });
        }

        [Fact]
        public void Start_ExportiertSchreibtProtokollUndPrueftDasLogOhneMeldung()
        {
            Monat();
            string prg = Prg(SelfSigned());
            var boxen = new List<string>();

            MitFenster(form =>
            {
                Drop(form, "FormMain_DragDrop", strKassa);
                Drop(form, "edAES_DragDrop", CryptoJson(TestData.AesKeyB64));
                Drop(form, "CertImport_DragDrop", prg);
                string ziel = Text(form, "edLANTAZO_Ziel");

                // a second Start while the first run is going: the box is closed by a timer
                var timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += (s, e) =>
                {
                    foreach (var box in Application.OpenForms.OfType<MyMessageBox>().ToList())
                    {
                        string text = box.Controls.OfType<TextBox>().Single().Text;
                        // A box whose text box is still empty is skipped and looked at again on
                        // the next tick.
                        if (text.Length == 0) continue;
                        boxen.Add(text);
                        box.Close();
                    }
                };
                timer.Start();
                // The second click comes while the first export is still running and must only
                // show "Export aktiv".
                Klick(form, "butStart_Click");
                Klick(form, "butStart_Click");
                WarteAufExport(form);
                timer.Stop();

                // Exactly one box with exactly that text: the export itself shows no message box.
                Assert.Equal(new[] { "Export aktiv" }, boxen);
                List<string> prot = Protokoll(form);
                Assert.Contains("    Kassen ID: " + TestData.KassenID, prot);
                Assert.Contains("    1234abcd", prot);
                // The exported log is named from register ID and client in the LANTAZO subfolder
                // of the target.
                string lantazo = Path.Combine(ziel, "LANTAZO", TestData.KassenID + "_LANTAZO_" + TestData.Mandant + ".json");
                Assert.True(File.Exists(lantazo), lantazo);
                // the check ran on the exported log: five receipts, no message
                int pruefung = prot.IndexOf("LANTAZO Prüfung:");
                // The protocol is joined into the message, so a failed search shows what was
                // logged.
                Assert.True(pruefung > 0, string.Join("\n", prot));
                // Check messages contain "Zeile:", so none after the heading means no receipt was
                // reported.
                Assert.DoesNotContain(prot.Skip(pruefung), s => s.Contains("Zeile:"));
                // Five receipts: the start receipt and the four cash receipts.
                Assert.Equal(5, Lantazo_Belege(lantazo).Count);

                // the protocol file holds the list up to its own name
                string datei = Directory.GetFiles(ziel, "* Export Protokoll.txt").Single();
                string[] zeilen = File.ReadAllLines(datei);
                // The file is written while the list still grows, so it ends with the line naming
                // itself. The window's list may hold more lines after that, which is why only the
                // first zeilen.Length lines are compared.
                Assert.Equal("Schreibe: " + Path.GetFileName(datei), zeilen.Last());
                Assert.Equal(prot.Take(zeilen.Length), zeilen);
            });
        }

        [Fact]
        public void LantazoPruefen_MeldetGeaendertenUndFehlendenBeleg()
        {
            Monat();
            MitFenster(form =>
            {
                Drop(form, "FormMain_DragDrop", strKassa);
                Drop(form, "edAES_DragDrop", CryptoJson(TestData.AesKeyB64));
                // The check is off during the export, so the file can be changed first and checked
                // afterwards through Pruefen.
                Feld<CheckBox>(form, "chLANTAZO_pruefen").Checked = false;
                Klick(form, "butStart_Click");
                WarteAufExport(form);
                string lantazo = Path.Combine(Text(form, "edLANTAZO_Ziel"), "LANTAZO", TestData.KassenID + "_LANTAZO_" + TestData.Mandant + ".json");
                string[] original = File.ReadAllLines(lantazo);
                Dictionary<long, int> belege = Lantazo_Belege(lantazo);

                // receipt 3 (2,50) altered to 9,99: its sum breaks, and so does the chain to receipt 4
                string[] geaendert = (string[])original.Clone();
                int z3 = belege[3];
                string[] jws = Lantazo.splitLANTAZO(geaendert[z3]);
                // The payload is base64url-decoded and split on "_". Field 5 holds the amount
                // "2,50" of receipt 3.
                string[] payload = Encoding.UTF8.GetString(Crypt.base64urldecode(jws[1])).Split('_');
                Assert.Equal("2,50", payload[5]);
                payload[5] = "9,99";
                string neu = Lantazo.base64urlencode(Encoding.UTF8.GetBytes(string.Join("_", payload)));
                // The new base64url payload replaces the old one inside the line, so the line
                // stays a three-part JWS that ReadRaw can still read.
                geaendert[z3] = geaendert[z3].Replace(jws[1], neu);
                File.WriteAllLines(lantazo, geaendert);
                List<string> meldungen = Pruefen(form);
                // Exactly two messages: the sum of receipt 3, and the chain of receipt 4, because
                // 4 chains to receipt 3's JWS, which has changed.
                Assert.Equal(2, meldungen.Count);
                Assert.Contains(meldungen, s => s.Contains("Beleg: 3,") && s.Contains("Summen:"));
                Assert.Contains(meldungen, s => s.Contains("Beleg: 4,") && s.Contains("Verkettung"));

                // receipt 3 missing: chain, number and sum of receipt 4 are reported
                File.WriteAllLines(lantazo, original.Where((s, i) => i != z3));
                meldungen = Pruefen(form);
                Assert.Contains(meldungen, s => s.Contains("Beleg: 4,") && s.Contains("Verkettung"));
                Assert.Contains(meldungen, s => s.Contains("Beleg: 4,") && s.Contains("Belegnummer erwartet"));
                Assert.Contains(meldungen, s => s.Contains("Beleg: 4,") && s.Contains("Summen:"));
                // Leaving out a receipt must not produce register ID or receipt date messages.
                Assert.DoesNotContain(meldungen, s => s.Contains("KassenID") || s.Contains("Belegdatum"));
            });
        }

        /// <summary>
        /// "LANTAZO prüfen" on the file in the target folder; returns its messages.
        /// </summary>
        private static List<string> Pruefen(FormMain form)
        {
            // The list is cleared first, so only this check's lines are returned.
            Feld<ListBox>(form, "listProtokoll").Items.Clear();
            Aufruf(form, "LANTAZO_pruefen");
            return Protokoll(form).Where(s => s.Contains("Zeile:")).ToList();
        }

        /// <summary>
        /// Receipt number to line index of the receipts in a LANTAZO file.
        /// </summary>
        private static Dictionary<long, int> Lantazo_Belege(string file)
        {
            // Lines that are not a three-part JWS, or whose payload does not decrypt with the test
            // key, are skipped. The first receipt found for a number is kept, and a second one
            // with the same number throws from Add.
            var belege = new Dictionary<long, int>();
            string[] lines = File.ReadAllLines(file);
            for (int i = 0; i < lines.Length; i++)
            {
                string[] jws = Lantazo.splitLANTAZO(lines[i]);
                var dep = new Lantazo(TestData.AesKeyB64);
                if (jws.Length == 3 && dep.ReadRaw(jws[1])) belege.Add(dep.BelegNummer, i);
            }
            return belege;
        }
    }
}
