using System;
using System.Linq;
using Kassa;

namespace BrineVan.Tests
{
    /// <summary>
    /// Running data as the register writes it: master data with the built-in signature
    /// simulation (AT8) in RKSV mode, and receipts through FileBon.AddListe into a month file.
    /// Sets the static state the Kassa classes read (Globals, SignaturStatus, Bon.AES_KEY).
    /// </summary>
    internal static class TestData
    {
        public const string Mandant = "M1";
        public const string KassenID = "KASSE-1";

        /// <summary>
        /// The register's AES key in base64, as the export gets it (ExportFlags.strAES).
        /// </summary>
        public static readonly string AesKeyB64 = Convert.ToBase64String(Enumerable.Range(0, 32).Select(i => (byte)(7 + i * 37)).ToArray());

        /// <summary>
        /// Master data in memory: register ID, day end, an AT8 signature device, registered and
        /// started (DatenKassaFO.RKSV_Mode).
        /// </summary>
        public static FileStamm Stamm(int nTagEnde = 0)
        {
            FileStamm stamm = new FileStamm();
            stamm.Init();
            stamm.KassenID = KassenID;
            stamm.TagEnde = nTagEnde;
            stamm.addStammSignatur(new StammSignatur { strAnbieter = "AT8", strSerial = "SIM", Exist = true, Enable = true });
            DatenKassaFO fo = new DatenKassaFO(stamm);
            fo.setDate(StammKassaFO.Key.Registrierung, new DateTime(2020, 1, 1));
            fo.setDate(StammKassaFO.Key.StartBeleg, new DateTime(2020, 1, 1));

            Globals.StammDaten = stamm;
            SignaturStatus.StammDaten = stamm;
            Globals.Mandant = Mandant;
            Bon.AES_KEY = helper.Base64Decode(AesKeyB64);
            return stamm;
        }

        /// <summary>
        /// The month files "yyyy_MM_M1_KASSE-1.lfd" in folder.
        /// </summary>
        public static FileBon Journal(string folder)
        {
            FileBon fb = new FileBon { FilePfadLFD = folder, FileNameEnd = Mandant + "_" + KassenID + ".lfd", FileName_Monat = true };
            Globals.BonDaten = fb;
            return fb;
        }

        /// <summary>
        /// One cash receipt dated dt: an article line per amount (cents, 20 % VAT) and the end line
        /// BonListe.AddEndbon makes.
        /// </summary>
        public static BonListe Beleg(DateTime dt, params long[] betraege)
        {
            BonListe liste = new BonListe();
            for (int i = 0; i < betraege.Length; i++)
            {
                Bon zeile = new Bon(Bon.BonArt.Bar, Bon.Zeile.BonZeile, "Artikel " + (i + 1), 0)
                {
                    TPLU_RC = true, Plu = i + 1, Sparte = 1, Stk = 1, EPreis = (int)betraege[i], MWST = 2000, Bediener = 1
                };
                zeile.betragArr.Add(MwstTyp.Normal, betraege[i]);
                zeile.setDate(dt, Globals.StammDaten.TagEnde, Globals.StammDaten.TagEnde24h);
                liste.Add(zeile);
            }
            liste.AddEndbon(1, -1, ZahlArt.BAR);
            return liste;
        }

        /// <summary>
        /// Writes a month file as the register does, stamped with the clock: the start receipt,
        /// then one cash receipt per amount (cents). Returns the path of the *.lfd.
        /// </summary>
        public static string SchreibeMonat(string folder, params long[] betraege)
        {
            Stamm();
            FileBon fb = Journal(folder);
            Pruefe(fb.AddListe(new BonListe(new Bon(Bon.BonArt.Start, Bon.Zeile.BonEinzel, "Startbeleg", 0)), FileBon.BonArt.Start));
            foreach (long betrag in betraege)
            {
                Pruefe(fb.AddListe(Beleg(DateTime.Now, betrag), FileBon.BonArt.Beleg));
            }
            return fb.getFileName();
        }

        public static void Pruefe(SignaturRet ret)
        {
            if (!ret.success || !ret.signiert)
                throw new InvalidOperationException("AddListe: " + ret.Message);
        }
    }
}
