/*
 * Exports the month files of one Mandant and register on a background thread and reports progress
 * through an event. Start takes the master data and starts a thread that runs Run. Run points the
 * library's log delegates at Report and reads each month file once for each output asked for:
 * signed receipt lines as JWS, journal CSV lines, and the detail, department and operator sum
 * collectors. It writes all collected outputs after the last month. expFiles and nGemeldet are
 * shared between the writers and NeueDateien so that each written file is reported once. The
 * message with bFertig comes from a finally block, so listeners get it after an error too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Kassa
{
    /// <summary>
    /// One progress message of the export. bFertig is set only on the last message of a run, also
    /// after an error; bLog marks headlines, results and errors.
    /// </summary>
    public class ExportEventArgs : EventArgs
    {
        public string strMeldung = "";
        public bool bFertig;
        public bool bLog;
    }

    /// <summary>
    /// What one export run writes. The ...MonatsDatei flags split the output into one file per
    /// month; SubDirs and EinzelTag are passed on to the sum exporters.
    /// </summary>
    public class ExportFlags
    {
        /// <summary>
        /// Written as given into the base64AESKey entry of the crypto container.
        /// </summary>
        public string strAES = "";
        /// <summary>
        /// Key is the device id and value the certificate or public key; each pair becomes one
        /// entry of certificateOrPublicKeyMap.
        /// </summary>
        public Dictionary<string, string> listCert = new Dictionary<string, string>();
        public string strDestPath = "";
        /// <summary>
        /// Paths of the month files; Run sorts them by ordinal name, and MonatKey takes the month
        /// part of each file name.
        /// </summary>
        public string[] arrSrcMonate = new string[0];
        public bool SubDirs;
        public DateTime EinzelTag;
        public bool JournalMonatsDatei;
        public bool Journal;
        public bool LANTAZOMonatsDatei;
        public bool LANTAZO;
        public bool LANTAZOCryptoContainer;
        public bool DetailMonatsDatei;
        public bool Detail;
        public bool TagSpa;
        public bool TagSpaKel;
        public bool MonSpa;
        public bool MonSpaKel;
        public bool Bediener;
        public bool Sparten;
        public bool PLU;
        public bool bMail;
        public bool bAfterExport;
        public string strAfterExport = "";
        public bool bAfterExportMon;
    }

    /// <summary>
    /// Exports the month files (*.lfd) of one Mandant and register into strDestPath: LANTAZO
    /// (receipt log), crypto container, journal, article, department and operator sums and the
    /// master-data programs. Every run gets its own thread; the object can be reused once a run
    /// has ended.
    /// </summary>
    public class ExportLANTAZO_Thread
    {
        /// <summary>
        /// Raised on the export thread, not on the thread that called Start, so a handler that
        /// touches UI must marshal the call itself.
        /// </summary>
        public event EventHandler<ExportEventArgs> Progress;
        /// <summary>
        /// Start copies this reference, so assigning another FileStamm during a run only affects
        /// the next run.
        /// </summary>
        public FileStamm StammDaten;

        private Thread ExportThread;
        /// <summary>
        /// Paths of every file written in the current run; nGemeldet counts how many of them have
        /// already been reported.
        /// </summary>
        private List<string> expFiles = new List<string>();
        private int nGemeldet;

        /// <summary>
        /// True while a run is going, also while the thread waits for the progress handler.
        /// </summary>
        public bool IsAktiv()
        {
            return ExportThread != null && ExportThread.IsAlive;
        }

        public bool Start(string mandant, string kassaID, ExportFlags flags)
        {
            // A second Start while the thread is alive is refused rather than queued.
            if (IsAktiv())
                return false;
            // Local copy so the thread lambda uses the reference from this moment, not a later
            // value of the field.
            FileStamm stamm = StammDaten;
            // Null mandant or kassaID become "", so Run can test Length and build file names
            // without null checks.
            ExportThread = new Thread(() => Run(mandant ?? "", kassaID ?? "", flags, stamm))
            {
                IsBackground = true,
                Name = "ExportLANTAZO"
            };
            ExportThread.Start();
            return true;
        }

        private void Report(string strMeldung, bool bLog = false, bool bFertig = false)
        {
            // With no handler attached the message is dropped.
            Progress?.Invoke(this, new ExportEventArgs { strMeldung = strMeldung, bLog = bLog, bFertig = bFertig });
        }

        /// <summary>
        /// Reports every file added to expFiles since the last call.
        /// </summary>
        private void NeueDateien()
        {
            // Example: with three entries in expFiles and nGemeldet 1, entries 1 and 2 are
            // reported and nGemeldet ends at 3.
            for (; nGemeldet < expFiles.Count; nGemeldet++)
                Report("    Schreibe: " + expFiles[nGemeldet], true);
        }

        private static string MonatKey(string strMonat)
        {
            // Month files are named yyyy_MM_<Mandant>[_<KassaID>].lfd
            string[] parts = Path.GetFileNameWithoutExtension(strMonat).Split('_');
            // Example: "A_B_C.lfd" gives "A_B"; a name without '_' gives the whole name without
            // its extension.
            return parts.Length > 1 ? parts[0] + "_" + parts[1] : parts[0];
        }

        private void Run(string strMandant, string strKassaID, ExportFlags f, FileStamm stamm)
        {
            // Reset at the start of each run, so a reused object reports only this run's files.
            expFiles = new List<string>();
            nGemeldet = 0;
            // Both delegates are static, so the previous ones are kept here and put back in
            // finally.
            LogFormat oldFileBonLog = FileBon.logDelegate;
            LogFormat oldSafeLog = SafeReadWrite.logDelegate;
            try
            {
                // Ordinal sort on the full path; for files in one folder named as MonatKey
                // expects, this is month order, and SchreibeJournal relies on it for the first and
                // last month of the period.
                string[] arrMonate = (f.arrSrcMonate ?? new string[0]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
                Report(string.Format("Export: Mandant {0}, Kassen ID {1}", strMandant, strKassaID), true);
                Report(string.Format("    {0} Monate -> {1}", arrMonate.Length, f.strDestPath), true);
                // An error here, such as an invalid path, goes to the outer catch; the end message
                // still follows from finally.
                Directory.CreateDirectory(f.strDestPath);

                // The library reads the master data from Globals; without a .prg an empty set
                // stands in (Prog must not be null).
                Globals.StammDaten = stamm ?? new FileStamm { Prog = new Dictionary<string, ProgListElement>(StringComparer.OrdinalIgnoreCase) };
                // A message with no args is passed on as it is, so braces in a plain text do not
                // make string.Format throw.
                FileBon.logDelegate = SafeReadWrite.logDelegate = (strFormat, args) =>
                    Report("    " + (args == null || args.Length == 0 ? strFormat : string.Format(strFormat, args)), true);

                // Only the detail and sum exporters use this encoding; LANTAZO, container and
                // journal are always written as UTF-8 without BOM.
                Encoding enc = Globals.StammDaten.ExportUTF8 ? (Encoding)new UTF8Encoding(false) : Encoding.GetEncoding(1252);
                // Null when no master data is given; otherwise only existing departments, ordered
                // by Index, passed on to the four sum exporters.
                StammSparte[] arrSpa = stamm?.getIStammDaten("Sparte").OfType<StammSparte>().Where(s => s.Exist).OrderBy(s => s.Index).ToArray();

                // Each exporter exists only when its flag is set; a null one is skipped later
                // through ?. calls.
                DetExport det = f.Detail ? new DetExport(f.strDestPath, f.SubDirs, f.DetailMonatsDatei, f.EinzelTag, enc) : null;
                ExportSpartenSummen tagSpa = f.TagSpa ? new ExportSpartenSummen(f.strDestPath, f.SubDirs, false, true, f.EinzelTag, arrSpa, enc) : null;
                ExportSpartenSummen monSpa = f.MonSpa ? new ExportSpartenSummen(f.strDestPath, f.SubDirs, true, false, f.EinzelTag, arrSpa, enc) : null;
                ExportBedienerSummen tagKel = f.TagSpaKel ? new ExportBedienerSummen(f.strDestPath, f.SubDirs, false, true, f.EinzelTag, arrSpa, enc) : null;
                ExportBedienerSummen monKel = f.MonSpaKel ? new ExportBedienerSummen(f.strDestPath, f.SubDirs, true, false, f.EinzelTag, arrSpa, enc) : null;
                // One SPARTE read per month feeds all four sum exporters.
                bool bSpa = tagSpa != null || monSpa != null || tagKel != null || monKel != null;
                // The LANTAZO file name starts with the register ID, so without an ID no LANTAZO
                // file is written and the reason is reported.
                bool bLANTAZO = f.LANTAZO && strKassaID.Length > 0;
                if (f.LANTAZO && !bLANTAZO)
                    Report("    LANTAZO erstellung nicht möglich (keine KassenID)", true);

                // JWS of all months go into one file; journal lines are kept per month together
                // with their month key.
                List<string> listJWS = new List<string>();
                List<KeyValuePair<string, List<string>>> listJournal = new List<KeyValuePair<string, List<string>>>();
                // Created once before the loop and handed by ref to EndbelegZahlart for every
                // month, so their state carries over month boundaries; detail and sum reads each
                // have their own because they use different filters.
                Beleg belegDet = new Beleg(-1, Globals.StammDaten.sysNetto);
                Beleg belegSpa = new Beleg(-1, Globals.StammDaten.sysNetto);

                foreach (string strMonat in arrMonate)
                {
                    // A failing month is reported and the loop goes on with the next one; what
                    // earlier steps already collected from that month is kept.
                    try
                    {
                        Report("Lese: " + Path.GetFileName(strMonat));
                        if (bLANTAZO)
                        {
                            // One JWS per signed receipt line; the carry-over copy at the start of
                            // each month would repeat the previous month's last receipt.
                            foreach (Bon bon in FileBon.getBonlist(new AbrFilter { abrTyp = AbrTyp.ALLES, strMonate = new[] { strMonat } }))
                            {
                                // Only summary lines with a receipt number other than 0 and a
                                // signature are taken.
                                if (bon.bonArt != Bon.BonArt.Uebertrag && FileBon.IsSummenZeile(bon.bonArt, bon.ZeileArt) &&
                                    bon.BelegNummer != 0 && !string.IsNullOrEmpty(bon.Base64Signatur))
                                    listJWS.Add(bon.JWS(false));
                            }
                        }
                        if (f.Journal)
                        {
                            List<string> lines = FileBon.getBonlist(new AbrFilter { abrTyp = AbrTyp.JOURNAL, strMonate = new[] { strMonat } })
                                .Select(b => b.toCSV()).ToList();
                            // The key names the month file, or the first and last month of the
                            // period, in SchreibeJournal.
                            listJournal.Add(new KeyValuePair<string, List<string>>(MonatKey(strMonat), lines));
                        }
                        if (det != null)
                        {
                            // Same lines as FileBon.getDetailList takes; training is left out, the
                            // sums have no column for it.
                            AbrFilter filter = new AbrFilter { abrTyp = AbrTyp.DETAIL, bFiltPreis = true };
                            List<Bon> readArr = new List<Bon>();
                            // readBonFile fills readArr; EndbelegZahlart then yields the lines
                            // that det filters.
                            FileBon.readBonFile(strMonat, ref readArr, filter);
                            foreach (Bon bon in FileBon.EndbelegZahlart(readArr, filter, ref belegDet))
                            {
                                // Keeps cash or invoice and delivery-note lines, drops training
                                // and the payment, end and short lines.
                                if ((bon.Bar || bon.ReLs) && !bon.TRAIN_RC && bon.ZeileArt != Bon.Zeile.ZahlArt &&
                                    bon.ZeileArt != Bon.Zeile.BonEnde && bon.ZeileArt != Bon.Zeile.BonKurz)
                                    det.AddDet(bon);
                            }
                        }
                        if (bSpa)
                        {
                            // Same lines as FileBon.getSparteList sums per department; house use is
                            // kept for the Haus columns, training is left out.
                            AbrFilter filter = new AbrFilter { abrTyp = AbrTyp.SPARTE };
                            List<Bon> readArr = new List<Bon>();
                            FileBon.readBonFile(strMonat, ref readArr, filter);
                            foreach (Bon bon in FileBon.EndbelegZahlart(readArr, filter, ref belegSpa))
                            {
                                // Keeps item lines and single-receipt, till and voucher lines of
                                // cash or invoice receipts; junk, tendered amount and training
                                // lines are dropped.
                                if ((bon.Bar || bon.ReLs) && !bon.Junk && bon.ZeileArt != Bon.Zeile.Gegeben && !bon.TRAIN_RC &&
                                    (bon.IsZeile || bon.ZeileArt == Bon.Zeile.BonEinzel || bon.ZeileArt == Bon.Zeile.Kassa || bon.ZeileArt == Bon.Zeile.Gutschein))
                                {
                                    // Each kept line goes to every active sum exporter.
                                    tagSpa?.Add(bon);
                                    monSpa?.Add(bon);
                                    tagKel?.Add(bon);
                                    monKel?.Add(bon);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the file name and the exception message are reported, not the stack
                        // trace.
                        Report("Fehler " + Path.GetFileName(strMonat) + ": " + ex.Message, true);
                    }
                }

                // Example: KassaID "K1" and Mandant "M" give LANTAZO\K1_LANTAZO_M.json; an empty
                // Mandant gives K1_LANTAZO.json.
                if (bLANTAZO)
                    SchreibeLANTAZO(Path.Combine(f.strDestPath, "LANTAZO", strKassaID + "_LANTAZO" + (strMandant.Length > 0 ? "_" + strMandant : "") + ".json"), listJWS);
                // Written even without a register ID; the ID prefix is then left out of the name.
                if (f.LANTAZOCryptoContainer)
                    SchreibeContainer(Path.Combine(f.strDestPath, "LANTAZO",
                        (strKassaID.Length > 0 ? strKassaID + "_" : "") + "cryptographicMaterialContainer" + (strMandant.Length > 0 ? "_" + strMandant : "") + ".json"), f);
                if (f.Journal)
                    SchreibeJournal(Path.Combine(f.strDestPath, "Journal"), strKassaID, strMandant, listJournal, f.JournalMonatsDatei);

                // The exporters add their file paths to expFiles by ref; NeueDateien then reports
                // those paths.
                det?.Export("Detail", strKassaID, strMandant, ref expFiles);
                NeueDateien();
                tagSpa?.Export("TagSparten", strKassaID, strMandant, ref expFiles);
                monSpa?.Export("MonSparten", strKassaID, strMandant, ref expFiles);
                tagKel?.Export("TagBediener", strKassaID, strMandant, ref expFiles);
                monKel?.Export("MonBediener", strKassaID, strMandant, ref expFiles);
                NeueDateien();

                // Master data programs come last, and each needs stamm; SchreibeStamm reports when
                // it is missing.
                if (f.Bediener)
                    SchreibeStamm(stamm, f.strDestPath, "Bediener", strKassaID, strMandant);
                if (f.Sparten)
                    SchreibeStamm(stamm, f.strDestPath, "Sparte", strKassaID, strMandant);
                if (f.PLU)
                    SchreibeStamm(stamm, f.strDestPath, "PLU", strKassaID, strMandant);
            }
            catch (Exception ex)
            {
                // An error here stops all remaining steps of the run.
                Report("Fehler Export: " + ex.Message, true);
            }
            finally
            {
                FileBon.logDelegate = oldFileBonLog;
                SafeReadWrite.logDelegate = oldSafeLog;
                // The only message with bFertig set, sent after the delegates are restored.
                Report("Export beendet", true, true);
            }
        }

        /// <summary>
        /// Writes the receipt log: one JWS per line and every closing bracket on a line of its
        /// own, so that FormMain.LANTAZO_pruefen reads each JWS whole.
        /// </summary>
        private void SchreibeLANTAZO(string strFile, List<string> listJWS)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            // Overwrites an existing file; UTF-8 without BOM.
            using (StreamWriter writer = new StreamWriter(strFile, false, new UTF8Encoding(false)))
            {
                writer.WriteLine("{");
                writer.WriteLine("  \"Belege-Gruppe\": [");
                writer.WriteLine("    {");
                writer.WriteLine("      \"Signaturzertifikat\": \"\",");
                writer.WriteLine("      \"Zertifizierungsstellen\": [],");
                writer.WriteLine("      \"Belege-kompakt\": [");
                for (int i = 0; i < listJWS.Count; i++)
                    writer.WriteLine("        \"" + listJWS[i] + "\"" + (i < listJWS.Count - 1 ? "," : ""));
                writer.WriteLine("      ]");
                writer.WriteLine("    }");
                writer.WriteLine("  ]");
                writer.WriteLine("}");
            }
            expFiles.Add(strFile);
            Report(string.Format("    LANTAZO: {0} Belege", listJWS.Count), true);
            NeueDateien();
        }

        /// <summary>
        /// The base64AESKey line is read back by FormMain.AES_fromKey, so key and value stay on
        /// one line.
        /// </summary>
        private void SchreibeContainer(string strFile, ExportFlags f)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strFile));
            // A null certificate map writes an empty certificateOrPublicKeyMap.
            Dictionary<string, string> listCert = f.listCert ?? new Dictionary<string, string>();
            using (StreamWriter writer = new StreamWriter(strFile, false, new UTF8Encoding(false)))
            {
                writer.WriteLine("{");
                writer.WriteLine("  \"base64AESKey\": \"" + f.strAES + "\",");
                writer.WriteLine("  \"certificateOrPublicKeyMap\": {");
                int n = 0;
                foreach (KeyValuePair<string, string> cert in listCert)
                {
                    writer.WriteLine("    \"" + cert.Key + "\": {");
                    writer.WriteLine("      \"id\": \"" + cert.Key + "\",");
                    writer.WriteLine("      \"signatureDeviceType\": \"CERTIFICATE\",");
                    writer.WriteLine("      \"signatureCertificateOrPublicKey\": \"" + cert.Value + "\"");
                    // ++n counts written entries: with two certificates the first closes with "},"
                    // and the second with "}".
                    writer.WriteLine("    }" + (++n < listCert.Count ? "," : ""));
                }
                writer.WriteLine("  }");
                writer.WriteLine("}");
            }
            expFiles.Add(strFile);
            Report(string.Format("    Crypto Container: {0} Zertifikate", listCert.Count), true);
            NeueDateien();
        }

        /// <summary>
        /// Journal lines as CSV under the journal header (UTF-8 as FileBon writes CSV journals),
        /// one file for the whole range or one per month.
        /// </summary>
        private void SchreibeJournal(string strDir, string strKassaID, string strMandant, List<KeyValuePair<string, List<string>>> listJournal, bool bMonat)
        {
            // Months without lines are dropped; if none remain, no journal file is written.
            List<KeyValuePair<string, List<string>>> listMonate = listJournal.Where(j => j.Value.Count > 0).ToList();
            if (listMonate.Count == 0)
            {
                Report("    Journal: keine Belege", true);
                return;
            }
            Directory.CreateDirectory(strDir);
            List<KeyValuePair<string, List<string>>> listDateien = listMonate;
            if (!bMonat)
            {
                // One month gives its own key; several give "first - last", for example "A_B -
                // C_D".
                string strPeriode = listMonate.First().Key;
                if (listMonate.Last().Key != strPeriode)
                    strPeriode += " - " + listMonate.Last().Key;
                listDateien = new List<KeyValuePair<string, List<string>>>();
                // Lines are joined in the month order set by the sort in Run.
                listDateien.Add(new KeyValuePair<string, List<string>>(strPeriode, listMonate.SelectMany(j => j.Value).ToList()));
            }
            foreach (KeyValuePair<string, List<string>> datei in listDateien)
            {
                // Name pattern is KassaID_Key_Journal_Mandant.csv; the header goes first, then the
                // lines.
                string strFile = Path.Combine(strDir, strKassaID + "_" + datei.Key + "_Journal_" + strMandant + ".csv");
                using (StreamWriter writer = new StreamWriter(strFile, false, new UTF8Encoding(false)))
                {
                    writer.WriteLine(FileBon.sBonKopf);
                    datei.Value.ForEach(s => writer.WriteLine(s));
                }
                expFiles.Add(strFile);
                Report(string.Format("    Journal: {0} Zeilen", datei.Value.Count), true);
                NeueDateien();
            }
        }

        private void SchreibeStamm(FileStamm stamm, string strDest, string strSection, string strKassaID, string strMandant)
        {
            if (stamm == null)
            {
                Report("    Keine Kassa Stammdaten: " + strSection + " Programm nicht exportiert", true);
                return;
            }
            string strDir = Path.Combine(strDest, "Stamm");
            Directory.CreateDirectory(strDir);
            string strFile = Path.Combine(strDir, strKassaID + "_" + strSection + "_" + strMandant + ".csv");
            // The count returned by stamm.Export is reported as the number of entries.
            int n = stamm.Export(strFile, strSection);
            expFiles.Add(strFile);
            Report(string.Format("    {0} Programm: {1} Einträge", strSection, n), true);
            NeueDateien();
        }
    }
}
