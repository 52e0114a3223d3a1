using System;
using System.Globalization;
using System.Text;

namespace Kassa
{
    /// <summary>
    /// One line of a receipt as the register keeps it in its monthly running-data file (*.lfd):
    /// a 400-byte binary record (toBinary/fromBinary) or a CSV line in the columns of
    /// FileBon.sBonKopf (toCSV/fromCSV). Amounts are in cents, quantities in pieces or, with
    /// PL_STK3KOM, in thousandths, VAT rates in 1/100 %.
    /// </summary>
    public class Bon
    {
        /// <summary>
        /// Receipt kind.
        /// </summary>
        public enum BonArt
        {
            none, Leer, Bar, Rechnung, Lieferschein, Liste, Start, Null, Uebertrag, Lager, ECR,
            Kel, Tag, TagUnbar, Monat, MonUnbar, Kassa, Gutschein
        }

        /// <summary>
        /// Kind of line within a receipt (CSV column "BelegArt").
        /// </summary>
        public enum Zeile
        {
            BonZeile, BonEinzel, BonEnde, BonKurz, ZahlArt, Gutschein, Kassa, Info, Kunde, Termin,
            Adresse, Head, Text, TextMono, SpaSteuer, SpaZeile, SpaKassa, SpaSum, AbrSum, List,
            LagEin, LagUeb, ZwSumme, ZwText, Leer, Gegeben, CashBack, PLU, Filter, ECR_TxId
        }

        /// <summary>
        /// Slots of a BetragArr: covers every MwstTyp (6) and every ZahlArt (9) value.
        /// </summary>
        public const int anzBetrag = 9;
        /// <summary>
        /// Key text of the turnover-counter encryption (the key bytes as ISO-8859-1 text, see
        /// helper.Base64Decode).
        /// </summary>
        public static string AES_KEY = "";
        /// <summary>
        /// Signature value written when the signature device is out of order.
        /// </summary>
        public static readonly string AusgefallenB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("Sicherheitseinrichtung ausgefallen"));

        //------------------------------------------------------
        // gespeicherte Felder (sBonKopf und Satz)
        //------------------------------------------------------
        public string KassenID;
        public int BelegNummer;
        public int ReNummer;
        public int BelegKreis;
        public DateTime BelegDatumUhrzeit;
        public DateTime BonDatum;
        /// <summary>
        /// Business day (AbrJahr/AbrMonat/AbrTag), see setDate.
        /// </summary>
        public int Year, Month, Day;
        /// <summary>
        /// Amounts per VAT class (index MwstTyp).
        /// </summary>
        public BetragArr betragArr;
        /// <summary>
        /// Running turnover counter on signed total lines, the paid amount on ZahlArt lines.
        /// </summary>
        public long Umsatz;
        public int EPreis;
        public int PreisEbene;
        public int MWST;
        public MwstTyp mwstTyp;
        public BonArt bonArt;
        public Zeile ZeileArt;
        public ZahlArt zahlArt;
        BarTyp _barTyp;
        /// <summary>
        /// Cash class for the totals. Unless set, it follows from the line: vouchers and till
        /// lines SONSTIGE, invoices UNBAR, delivery notes LIEFER, else BAR. Only a set value is
        /// stored.
        /// </summary>
        public BarTyp barTyp
        {
            get
            {
                if (_barTyp != BarTyp.unbekannt)
                    return _barTyp;
                if (GutKas || bonArt == BonArt.Gutschein || bonArt == BonArt.Kassa)
                    return BarTyp.SONSTIGE;
                if (bonArt == BonArt.Rechnung)
                    return BarTyp.UNBAR;
                if (bonArt == BonArt.Lieferschein)
                    return BarTyp.LIEFER;
                return BarTyp.BAR;
            }
            set { _barTyp = value; }
        }
        public int VK_Stelle;
        public int Bediener;
        public int BedienerBon;
        public Bereich bereich;
        public int Sparte;
        public int Stk;
        public int Plu;
        public string Barcode;
        public string Text;
        public int Rabatt;
        public string CertSerial;
        public string Base64SignaturPrev;
        public string Base64Signatur;
        public int MobileNr;

        // Flags (Bits 0-19 des Flag-Worts)
        public bool TPLU_RC, TSPA_RC, TEXT_RC, TBEI_RC, THAUS_RC, TSTOR_RC, TRAIN_RC, TOFFEN_RC, TBLOCK_RC, KEIN_RKSV_RC;
        public bool EINZEL_RABATT, RABATT_KOMMA;
        public bool PL_STK3KOM, PL_NETTO, PL_NURSCHL, PL_NURKUECH, PL_BON, PL_BON1, PL_RAB, PL_EINZELN;
        /// <summary>
        /// Printer bits: printer k (from 0) is bit 22+k.
        /// </summary>
        public uint PL_DRUCK_FL;

        //------------------------------------------------------
        // nur im Speicher
        //------------------------------------------------------
        public int ID;
        public string FileName;
        public int AnzZeilen;
        /// <summary>
        /// Amounts per payment type (index ZahlArt).
        /// </summary>
        public BetragArr arrZahlArt;
        public string Kunde;

        //------------------------------------------------------
        // Konstruktoren
        //------------------------------------------------------
        public Bon()
        {
            Default(0);
        }

        public Bon(Bon b)
        {
            Default(0);
            Copy(b);
        }

        /// <summary>
        /// Filter header line of a report.
        /// </summary>
        public Bon(string strFilter)
        {
            Default(0);
            ZeileArt = Zeile.Filter;
            Text = strFilter;
        }

        /// <summary>
        /// Department line of a report (department numbers from 240 up are report totals).
        /// </summary>
        public Bon(int nSparte, string strText)
        {
            Default(0);
            ZeileArt = Zeile.SpaZeile;
            Sparte = nSparte;
            Text = strText;
        }

        /// <summary>
        /// nID 0 lets BonListe.Add hand out the next ID.
        /// </summary>
        public Bon(BonArt art, Zeile zeile, string strText, int nID)
        {
            Default(nID);
            bonArt = art;
            ZeileArt = zeile;
            Text = strText;
        }

        /// <summary>
        /// Resets every member; nID becomes the ID.
        /// </summary>
        public void Default(int nID)
        {
            KassenID = "";
            BelegNummer = ReNummer = BelegKreis = 0;
            // now, not DateTime(0): FileBon subtracts two hours from the date of an empty default line
            BelegDatumUhrzeit = BonDatum = DateTime.Now;
            Year = Month = Day = 0;
            betragArr = new BetragArr();
            arrZahlArt = new BetragArr();
            Umsatz = 0;
            EPreis = PreisEbene = MWST = 0;
            mwstTyp = MwstTyp.Normal;
            bonArt = BonArt.none;
            ZeileArt = Zeile.BonZeile;
            zahlArt = ZahlArt.none;
            VK_Stelle = Bediener = BedienerBon = 0;
            bereich = new Bereich();
            Sparte = Stk = Plu = Rabatt = MobileNr = 0;
            Barcode = Text = CertSerial = Base64SignaturPrev = Base64Signatur = "";
            FlagWort = 0;
            ID = nID;
            FileName = null;
            AnzZeilen = 0;
            Kunde = "";
        }

        void Copy(Bon b)
        {
            KassenID = b.KassenID;
            BelegNummer = b.BelegNummer; ReNummer = b.ReNummer; BelegKreis = b.BelegKreis;
            BelegDatumUhrzeit = b.BelegDatumUhrzeit; BonDatum = b.BonDatum;
            Year = b.Year; Month = b.Month; Day = b.Day;
            betragArr.Copy(b.betragArr);
            arrZahlArt.Copy(b.arrZahlArt);
            Umsatz = b.Umsatz;
            EPreis = b.EPreis; PreisEbene = b.PreisEbene; MWST = b.MWST; mwstTyp = b.mwstTyp;
            bonArt = b.bonArt; ZeileArt = b.ZeileArt; zahlArt = b.zahlArt;
            VK_Stelle = b.VK_Stelle; Bediener = b.Bediener; BedienerBon = b.BedienerBon;
            bereich.Copy(b.bereich);
            Sparte = b.Sparte; Stk = b.Stk; Plu = b.Plu; Rabatt = b.Rabatt; MobileNr = b.MobileNr;
            Barcode = b.Barcode; Text = b.Text;
            CertSerial = b.CertSerial; Base64SignaturPrev = b.Base64SignaturPrev; Base64Signatur = b.Base64Signatur;
            FlagWort = b.FlagWort;      // auch barTyp und PL_DRUCK_FL
            ID = b.ID; FileName = b.FileName; AnzZeilen = b.AnzZeilen; Kunde = b.Kunde;
        }

        /// <summary>
        /// Every flag in one word as stored in the record and in the CSV column "Flags": bits 0-19
        /// the bools in declaration order, bits 24-27 the set barTyp, bits 32-63 PL_DRUCK_FL.
        /// </summary>
        ulong FlagWort
        {
            get
            {
                bool[] arr = { TPLU_RC, TSPA_RC, TEXT_RC, TBEI_RC, THAUS_RC, TSTOR_RC, TRAIN_RC, TOFFEN_RC, TBLOCK_RC, KEIN_RKSV_RC,
                               EINZEL_RABATT, RABATT_KOMMA, PL_STK3KOM, PL_NETTO, PL_NURSCHL, PL_NURKUECH, PL_BON, PL_BON1, PL_RAB, PL_EINZELN };
                ulong f = 0;
                for (int i = 0; i < arr.Length; i++)
                    if (arr[i]) f |= 1UL << i;
                return f | ((ulong)_barTyp & 0xf) << 24 | (ulong)PL_DRUCK_FL << 32;
            }
            set
            {
                Func<int, bool> bit = i => (value & (1UL << i)) != 0;
                TPLU_RC = bit(0); TSPA_RC = bit(1); TEXT_RC = bit(2); TBEI_RC = bit(3); THAUS_RC = bit(4);
                TSTOR_RC = bit(5); TRAIN_RC = bit(6); TOFFEN_RC = bit(7); TBLOCK_RC = bit(8); KEIN_RKSV_RC = bit(9);
                EINZEL_RABATT = bit(10); RABATT_KOMMA = bit(11); PL_STK3KOM = bit(12); PL_NETTO = bit(13);
                PL_NURSCHL = bit(14); PL_NURKUECH = bit(15); PL_BON = bit(16); PL_BON1 = bit(17); PL_RAB = bit(18); PL_EINZELN = bit(19);
                _barTyp = (BarTyp)((value >> 24) & 0xf);
                PL_DRUCK_FL = (uint)(value >> 32);
            }
        }

        //------------------------------------------------------
        // Ansichten
        //------------------------------------------------------
        public bool Bar { get { return bonArt == BonArt.Bar; } }
        public bool ReLs { get { return bonArt == BonArt.Rechnung || bonArt == BonArt.Lieferschein; } }
        public bool bonArtTag { get { return bonArt == BonArt.Tag || bonArt == BonArt.TagUnbar; } }
        public bool bonArtMon { get { return bonArt == BonArt.Monat || bonArt == BonArt.MonUnbar; } }
        /// <summary>
        /// Closing reports: waiter, day and month closings.
        /// </summary>
        public bool bonArtAbr { get { return bonArt == BonArt.Kel || bonArtTag || bonArtMon; } }
        /// <summary>
        /// Sale or department line.
        /// </summary>
        public bool IsZeile { get { return ZeileArt == Zeile.BonZeile || ZeileArt == Zeile.SpaZeile || ZeileArt == Zeile.SpaKassa; } }
        /// <summary>
        /// Voucher or till line (not RKSV turnover).
        /// </summary>
        public bool GutKas { get { return ZeileArt == Zeile.Gutschein || ZeileArt == Zeile.Kassa || ZeileArt == Zeile.SpaKassa; } }
        /// <summary>
        /// Line without content: empty kind or an info line without text.
        /// </summary>
        public bool Junk { get { return bonArt == BonArt.Leer || ZeileArt == Zeile.Leer || (ZeileArt == Zeile.Info && string.IsNullOrEmpty(Text)); } }

        public bool IsBonEnde()
        {
            return ZeileArt == Zeile.BonEnde || ZeileArt == Zeile.BonKurz;
        }

        /// <summary>
        /// First line of the text, as shown in lists.
        /// </summary>
        public string Display { get { return helper.Split(Text ?? "", true)[0]; } }

        /// <summary>
        /// Receipt number, or circle-number for unnumbered receipts ("1001-17"), or "".
        /// </summary>
        public string strBelegNum
        {
            get
            {
                if (BelegNummer != 0)
                    return BelegNummer.ToString();
                if (ReNummer != 0)
                    return string.Format("{0}-{1}", BelegKreis, ReNummer);
                return "";
            }
        }

        /// <summary>
        /// Listing text of a receipt: kind, number and area, e.g. "Rechnung 1001-17 Tisch 5".
        /// </summary>
        public string strBelegTxt
        {
            get
            {
                string s = (bonArt == BonArt.Bar ? "Beleg" : bonArt.ToString()) + " " + strBelegNum;
                if (bereich.Name.Length > 0)
                    s += " " + bereich.Name;
                return s.Trim();
            }
        }

        //------------------------------------------------------
        // Beträge
        //------------------------------------------------------
        /// <summary>
        /// Booked amount of the line in its own price mode (PL_NETTO); for ZahlArt lines the paid
        /// amount.
        /// </summary>
        public long BetragGesamt { get { return ZeileArt == Zeile.ZahlArt ? Umsatz : betragArr.Sum; } }

        /// <summary>
        /// Amount in the slot of the line's own VAT class.
        /// </summary>
        public long BetragMwst
        {
            get { return betragArr.Item(mwstTyp); }
            set { betragArr.Item(mwstTyp, value); }
        }

        /// <summary>
        /// Gross value of an amount kept in the line's price mode.
        /// </summary>
        public long Brutto(long nBetrag)
        {
            return PL_NETTO ? helper.toBrutto(nBetrag, MWST) : nBetrag;
        }

        public long Netto(long nBetrag)
        {
            return PL_NETTO ? nBetrag : helper.toNetto(nBetrag, MWST);
        }

        long Umrechnen(long nBetrag, bool bNetto)
        {
            return bNetto ? Netto(nBetrag) : Brutto(nBetrag);
        }

        /// <summary>
        /// Booked amount, net or gross; ZahlArt lines give their paid amount unchanged.
        /// </summary>
        public long Betrag(bool bNetto)
        {
            if (ZeileArt == Zeile.ZahlArt)
                return Umsatz;
            return BetragPreis(bNetto);
        }

        /// <summary>
        /// Booked amount of the VAT slots, net or gross (a ZahlArt line gives its slots, normally 0).
        /// </summary>
        public long BetragPreis(bool bNetto)
        {
            return Umrechnen(betragArr.Sum, bNetto);
        }

        /// <summary>
        /// Full price before a discount: quantity times unit price (thousandths rounded half up).
        /// </summary>
        public long BetragVoll(bool bNetto)
        {
            long n = PL_STK3KOM ? ((long)Stk * EPreis + (Stk * (long)EPreis < 0 ? -500 : 500)) / 1000 : (long)Stk * EPreis;
            return Umrechnen(n, bNetto);
        }

        /// <summary>
        /// Sets the discount (percent, with bKomma in 1/100 %) and books the line at full price
        /// less the discount. The discount is reckoned on the net or gross full price (bNetto) and
        /// rounded to cents, or to multiples of nRundung cents when nRundung &gt; 0.
        /// </summary>
        public void setRabatt(int nRabatt, int nRundung, bool bKomma, bool bNetto)
        {
            Rabatt = nRabatt;
            RABATT_KOMMA = bKomma;
            long nVoll = BetragVoll(bNetto);
            decimal dRab = (decimal)nVoll * nRabatt / (bKomma ? 10000m : 100m);
            if (nRundung > 0)
                dRab = Math.Round(dRab / nRundung, MidpointRounding.AwayFromZero) * nRundung;
            long nBetrag = nVoll - (long)Math.Round(dRab, MidpointRounding.AwayFromZero);
            // zurück in die Preisart der Zeile
            if (bNetto != PL_NETTO)
                nBetrag = bNetto ? helper.toBrutto(nBetrag, MWST) : helper.toNetto(nBetrag, MWST);
            betragArr.Clear();
            BetragMwst = nBetrag;
        }

        /// <summary>
        /// Merges an equal line (see IsEqualList): quantities are added (pieces and thousandths
        /// aligned); a line with a unit price is then booked anew from price, quantity and
        /// discount. Lines without unit price keep their amount - the caller books it.
        /// </summary>
        public void Add(Bon b)
        {
            if (PL_STK3KOM && !b.PL_STK3KOM)
                Stk += b.Stk * 1000;
            else if (!PL_STK3KOM && b.PL_STK3KOM)
            {
                Stk = Stk * 1000 + b.Stk;
                PL_STK3KOM = true;
            }
            else
                Stk += b.Stk;
            if (EPreis != 0)
                setRabatt(Rabatt, 0, RABATT_KOMMA, PL_NETTO);
        }

        /// <summary>
        /// Whether b can be merged into this line of an order: same article line, price, discount,
        /// kind and special flags. Unless bOhneNurschl, also the same "already printed"
        /// (PL_NURSCHL) state.
        /// </summary>
        public bool IsEqualList(Bon b, bool bOhneNurschl)
        {
            return TPLU_RC && b.TPLU_RC && Plu == b.Plu && Sparte == b.Sparte && EPreis == b.EPreis && PreisEbene == b.PreisEbene &&
                Text == b.Text && Rabatt == b.Rabatt && EINZEL_RABATT == b.EINZEL_RABATT && RABATT_KOMMA == b.RABATT_KOMMA &&
                bonArt == b.bonArt && ZeileArt == b.ZeileArt && mwstTyp == b.mwstTyp && MWST == b.MWST &&
                TSTOR_RC == b.TSTOR_RC && THAUS_RC == b.THAUS_RC && TRAIN_RC == b.TRAIN_RC && TBEI_RC == b.TBEI_RC &&
                PL_NETTO == b.PL_NETTO && (bOhneNurschl || PL_NURSCHL == b.PL_NURSCHL);
        }

        /// <summary>
        /// Whether the report line (this) takes the amount of line bon. Departments below 240
        /// match number and VAT; the totals match by kind: 251 sales, 252 other (not RKSV), 253
        /// all, 254 storno, 255 house, 256 training. With bTaeglich the business day must match.
        /// </summary>
        public bool IsEqualSparte(Bon bon, bool bTaeglich)
        {
            if (bTaeglich && (Year != bon.Year || Month != bon.Month || Day != bon.Day))
                return false;
            bool bNormal = !bon.THAUS_RC && !bon.TRAIN_RC;
            switch (Sparte)
            {
                case 251: return bNormal && !bon.KEIN_RKSV_RC && !bon.GutKas;
                case 252: return bNormal && (bon.KEIN_RKSV_RC || bon.GutKas);
                case 253: return bNormal;
                case 254: return bon.TSTOR_RC;
                case 255: return bon.THAUS_RC;
                case 256: return bon.TRAIN_RC;
            }
            if (Sparte >= 240)
                return Sparte == bon.Sparte;
            return Sparte == bon.Sparte && mwstTyp == bon.mwstTyp && MWST == bon.MWST;
        }

        //------------------------------------------------------
        // Drucker
        //------------------------------------------------------
        const int DRUCK_BIT0 = 22;

        /// <summary>
        /// Whether printer nDrucker (from 0) prints this line; a negative number means the
        /// receipt itself, which prints every line.
        /// </summary>
        public bool CanPrint(int nDrucker)
        {
            if (nDrucker < 0)
                return true;
            return (PL_DRUCK_FL & (1u << (DRUCK_BIT0 + nDrucker))) != 0;
        }

        public void SetDruckFlag(uint nFlags)
        {
            PL_DRUCK_FL = nFlags;
        }

        public void setDruck(int nDrucker, bool bDruck)
        {
            uint nBit = 1u << (DRUCK_BIT0 + nDrucker);
            PL_DRUCK_FL = bDruck ? PL_DRUCK_FL | nBit : PL_DRUCK_FL & ~nBit;
        }

        //------------------------------------------------------
        // Datum
        //------------------------------------------------------
        /// <summary>
        /// Stamps the line with dt and sets the business day: hours before the day end nTagEnde
        /// still count to the day before when the day end is 24h-based or at most 12 (as
        /// FileBon.MonatFileName picks the month file).
        /// </summary>
        public void setDate(DateTime dt, int nTagEnde, bool bTagEnde24h)
        {
            BelegDatumUhrzeit = dt;
            DateTime tag = dt;
            if (dt.Hour < nTagEnde && (bTagEnde24h || nTagEnde <= 12))
                tag = dt.AddDays(-1);
            Year = tag.Year;
            Month = tag.Month;
            Day = tag.Day;
        }

        //------------------------------------------------------
        // Binärsatz: 400 Byte, little-endian (FileHelper)
        //------------------------------------------------------
        public const int SatzLaenge = 400;
        const int O_BONART = 0;         // byte  BonArt
        const int O_ZEILE = 1;          // byte  Zeile
        const int O_ZAHLART = 2;        // byte  ZahlArt
        const int O_MWSTTYP = 3;        // byte  MwstTyp
        const int O_BEREICHART = 4;     // byte  BereichArt
        const int O_PREISEBENE = 5;     // byte
        const int O_MWST = 6;           // word
        const int O_SATZNR = 8;         // dword Satznummer in der Datei (nItem)
        const int O_BELEGNR = 12;       // dword
        const int O_RENR = 16;          // dword
        const int O_BELEGKREIS = 20;    // word (mit Vorzeichen, ebenso die folgenden words)
        const int O_BEDIENER = 22;      // word
        const int O_BEDIENERBON = 24;   // word
        const int O_VKSTELLE = 26;      // word
        const int O_MOBILENR = 28;      // word
        const int O_SPARTE = 30;        // word
        const int O_PLU = 32;           // dword
        const int O_STK = 36;           // dword
        const int O_EPREIS = 40;        // dword
        const int O_RABATT = 44;        // dword
        const int O_JAHR = 48;          // word
        const int O_MONAT = 50;         // byte
        const int O_TAG = 51;           // byte
        const int O_BELEGDATUM = 52;    // ddword Ticks
        const int O_BONDATUM = 60;      // ddword Ticks
        const int O_FLAGS = 68;         // ddword FlagWort
        const int O_UMSATZ = 76;        // d5word
        const int O_BETRAG = 81;        // 6 x d5word, je MwstTyp
        const int ANZ_BETRAG_SATZ = 6;
        const int O_KASSENID = 111;     // str 20
        const int O_NUMMER = 131;       // str 12  bereich.num
        const int O_NAME = 143;         // str 20  bereich.nam
        const int O_BARCODE = 163;      // str 16
        const int O_CERTSERIAL = 179;   // str 24
        const int O_SIGPREV = 203;      // str 12
        const int O_TEXT = 215;         // str 56
        const int O_SIGLEN = 271;       // byte  Länge der Signatur
        const int O_SIG = 272;          // 128 Byte Signatur (aus Base64Signatur dekodiert)
        const int LEN_SIG = SatzLaenge - O_SIG;

        /// <summary>
        /// The line as one record of the binary journal; nItem is its record number in the file.
        /// Texts longer than their field are cut at a whole character.
        /// </summary>
        public byte[] toBinary(int nItem)
        {
            byte[] raw = new byte[SatzLaenge];
            Action<int, int> b1 = (o, v) => FileHelper.byt(raw, (byte)v, ref o);
            Action<int, int> w2 = (o, v) => FileHelper.word(raw, v, ref o);
            Action<int, int> d4 = (o, v) => FileHelper.dword(raw, v, ref o);
            Action<int, long> d5 = (o, v) => FileHelper.d5word(raw, v, ref o);
            Action<int, long> d8 = (o, v) => FileHelper.ddword(raw, v, ref o);
            Action<int, string, int> s = (o, v, len) => FileHelper.str(raw, Kuerzen(v, len), ref o, len);

            b1(O_BONART, (int)bonArt);
            b1(O_ZEILE, (int)ZeileArt);
            b1(O_ZAHLART, (int)zahlArt);
            b1(O_MWSTTYP, (int)mwstTyp);
            b1(O_BEREICHART, (int)bereich.art);
            b1(O_PREISEBENE, PreisEbene);
            w2(O_MWST, MWST);
            d4(O_SATZNR, nItem);
            d4(O_BELEGNR, BelegNummer);
            d4(O_RENR, ReNummer);
            w2(O_BELEGKREIS, BelegKreis);
            w2(O_BEDIENER, Bediener);
            w2(O_BEDIENERBON, BedienerBon);
            w2(O_VKSTELLE, VK_Stelle);
            w2(O_MOBILENR, MobileNr);
            w2(O_SPARTE, Sparte);
            d4(O_PLU, Plu);
            d4(O_STK, Stk);
            d4(O_EPREIS, EPreis);
            d4(O_RABATT, Rabatt);
            w2(O_JAHR, Year);
            b1(O_MONAT, Month);
            b1(O_TAG, Day);
            d8(O_BELEGDATUM, BelegDatumUhrzeit.Ticks);
            d8(O_BONDATUM, BonDatum.Ticks);
            d8(O_FLAGS, (long)FlagWort);
            d5(O_UMSATZ, Umsatz);
            for (int i = 0; i < ANZ_BETRAG_SATZ; i++)
                d5(O_BETRAG + 5 * i, betragArr.Item(i));
            s(O_KASSENID, KassenID, O_NUMMER - O_KASSENID);
            s(O_NUMMER, bereich.num, O_NAME - O_NUMMER);
            s(O_NAME, bereich.nam, O_BARCODE - O_NAME);
            s(O_BARCODE, Barcode, O_CERTSERIAL - O_BARCODE);
            s(O_CERTSERIAL, CertSerial, O_SIGPREV - O_CERTSERIAL);
            s(O_SIGPREV, Base64SignaturPrev, O_TEXT - O_SIGPREV);
            s(O_TEXT, Text, O_SIGLEN - O_TEXT);
            byte[] sig = string.IsNullOrEmpty(Base64Signatur) ? new byte[0] : Convert.FromBase64String(Base64Signatur);
            b1(O_SIGLEN, Math.Min(sig.Length, LEN_SIG));
            int n = O_SIG;
            FileHelper.byteArr(raw, sig, ref n, LEN_SIG);
            return raw;
        }

        /// <summary>
        /// Reads the record at data[offset] written by toBinary. nItem (its record number) and
        /// the version flags of the file header (bV236: "2.36.00", bV241: before 2.41.2) are part
        /// of the calling convention; this layout has no variant by version, so every record is
        /// read the same way.
        /// </summary>
        public void fromBinary(byte[] data, int nItem, int offset, bool bV236, bool bV241)
        {
            Func<int, int> b1 = o => { o += offset; return FileHelper.byt(data, ref o); };
            Func<int, int> w2 = o => { o += offset; return (short)FileHelper.word(data, ref o); };
            Func<int, int> d4 = o => { o += offset; return FileHelper.dword(data, ref o); };
            Func<int, long> d5 = o => { o += offset; return FileHelper.d5word(data, ref o); };
            Func<int, long> d8 = o => { o += offset; return FileHelper.ddword(data, ref o); };
            Func<int, int, string> s = (o, len) => { o += offset; return FileHelper.str(data, ref o, len); };

            bonArt = (BonArt)b1(O_BONART);
            ZeileArt = (Zeile)b1(O_ZEILE);
            zahlArt = (ZahlArt)b1(O_ZAHLART);
            mwstTyp = (MwstTyp)b1(O_MWSTTYP);
            PreisEbene = b1(O_PREISEBENE);
            MWST = (ushort)w2(O_MWST);
            BelegNummer = d4(O_BELEGNR);
            ReNummer = d4(O_RENR);
            BelegKreis = w2(O_BELEGKREIS);
            Bediener = w2(O_BEDIENER);
            BedienerBon = w2(O_BEDIENERBON);
            VK_Stelle = w2(O_VKSTELLE);
            MobileNr = w2(O_MOBILENR);
            Sparte = w2(O_SPARTE);
            Plu = d4(O_PLU);
            Stk = d4(O_STK);
            EPreis = d4(O_EPREIS);
            Rabatt = d4(O_RABATT);
            Year = (ushort)w2(O_JAHR);
            Month = b1(O_MONAT);
            Day = b1(O_TAG);
            BelegDatumUhrzeit = new DateTime(d8(O_BELEGDATUM));
            BonDatum = new DateTime(d8(O_BONDATUM));
            FlagWort = (ulong)d8(O_FLAGS);
            Umsatz = d5(O_UMSATZ);
            betragArr.Clear();
            for (int i = 0; i < ANZ_BETRAG_SATZ; i++)
                betragArr.Item((MwstTyp)i, d5(O_BETRAG + 5 * i));
            KassenID = s(O_KASSENID, O_NUMMER - O_KASSENID);
            bereich = new Bereich((BereichArt)b1(O_BEREICHART), s(O_NUMMER, O_NAME - O_NUMMER), s(O_NAME, O_BARCODE - O_NAME));
            Barcode = s(O_BARCODE, O_CERTSERIAL - O_BARCODE);
            CertSerial = s(O_CERTSERIAL, O_SIGPREV - O_CERTSERIAL);
            Base64SignaturPrev = s(O_SIGPREV, O_TEXT - O_SIGPREV);
            Text = s(O_TEXT, O_SIGLEN - O_TEXT);
            int nSig = Math.Min(b1(O_SIGLEN), LEN_SIG);
            Base64Signatur = nSig == 0 ? "" : Convert.ToBase64String(data, offset + O_SIG, nSig);
        }

        public static BonArt bonArtFromRaw(byte[] raw)
        {
            return (BonArt)raw[O_BONART];
        }

        /// <summary>
        /// Line kind of a record; nPos is the position of its byte in the record (always 1,
        /// O_ZEILE). nItem and bV236 as in fromBinary.
        /// </summary>
        public static Zeile zeileArtFromRaw(byte[] raw, int nItem, int nPos, bool bV236)
        {
            return (Zeile)raw[nPos];
        }

        public static int bedienerFromRaw(byte[] raw)
        {
            int n = O_BEDIENER;
            return (short)FileHelper.word(raw, ref n);
        }

        public static int belegNummerFromRaw(byte[] raw)
        {
            int n = O_BELEGNR;
            return FileHelper.dword(raw, ref n);
        }

        public static string bereichNumFromRaw(byte[] raw)
        {
            int n = O_NUMMER;
            return FileHelper.str(raw, ref n, O_NAME - O_NUMMER);
        }

        public static BereichArt bereichArtFromRaw(byte[] raw)
        {
            return (BereichArt)raw[O_BEREICHART];
        }

        /// <summary>
        /// str, shortened at a whole character so its UTF-8 form fits nLen bytes.
        /// </summary>
        static string Kuerzen(string str, int nLen)
        {
            if (str == null)
                return "";
            while (Encoding.UTF8.GetByteCount(str) > nLen)
                str = str.Substring(0, char.IsLowSurrogate(str[str.Length - 1]) ? str.Length - 2 : str.Length - 1);
            return str;
        }

        //------------------------------------------------------
        // CSV-Zeile in den Spalten von FileBon.sBonKopf
        //------------------------------------------------------
        const string CSV_DATUM = "yyyy-MM-dd HH:mm:ss";
        const int CSV_BONART = 21;      // Spalte BonArt; eine ältere Zeile (< 44 Felder) hat davor eine Spalte weniger

        /// <summary>
        /// The line in the 46 columns of FileBon.sBonKopf. BEDG, ALST, PRST, Dienst, Einheit and
        /// MD5 have no member and stay empty; VollPreis is the full price (BetragVoll) for the
        /// reader; Res1 carries the area name; Flags is FlagWort in hex. ';' in texts becomes ','.
        /// </summary>
        public string toCSV()
        {
            Func<string, string> t = v => (v ?? "").Replace(';', ',');
            Func<DateTime, string> d = v => v.ToString(CSV_DATUM, CultureInfo.InvariantCulture);
            string[] arr = new string[]
            {
                t(KassenID), BelegNummer.ToString(), ReNummer.ToString(), d(BelegDatumUhrzeit), d(BonDatum),
                Year.ToString(), Month.ToString(), Day.ToString(),
                (betragArr.Item(MwstTyp.Normal) + betragArr.Item(MwstTyp.NormalNachsicht)).ToString(), betragArr.Item(MwstTyp.Erm1).ToString(), betragArr.Item(MwstTyp.Erm2).ToString(),
                betragArr.Item(MwstTyp.Null).ToString(), betragArr.Item(MwstTyp.Besonders).ToString(),
                Umsatz.ToString(), EPreis.ToString(), PreisEbene.ToString(), MWST.ToString(), mwstTyp.ToString(),
                "", "", "",
                bonArt.ToString(), ZeileArt.ToString(), zahlArt.ToString(), FlagWort.ToString("X"), VK_Stelle.ToString(),
                "", Bediener.ToString(), BedienerBon.ToString(), bereich.art.ToString(), t(bereich.num), t(bereich.nam),
                Sparte.ToString(), Stk.ToString(), Plu.ToString(), t(Barcode), t(Text), Rabatt.ToString(),
                BetragVoll(PL_NETTO).ToString(), "", "",
                t(CertSerial), Base64SignaturPrev ?? "", Base64Signatur ?? "", BelegKreis.ToString(), MobileNr.ToString()
            };
            return string.Join(";", arr);
        }

        /// <summary>
        /// Reads a line split at ';'. CSVoffsets (from CSV.CSV_offsets with FileBon.sBonKopf) maps
        /// column k to its field CSVoffsets[offset+k]; without map the columns follow in order from
        /// parts[offset], and a line of fewer than 44 fields lacks one column before BonArt.
        /// Missing columns leave the member unchanged.
        /// </summary>
        public void fromCSV(string[] parts, int offset, int[] CSVoffsets)
        {
            Func<int, string> f = k =>
            {
                int i;
                if (CSVoffsets != null)
                    i = offset + k < CSVoffsets.Length ? CSVoffsets[offset + k] : -1;
                else
                    i = offset + k - (parts.Length - offset < 44 && k >= CSV_BONART ? 1 : 0);
                return i >= 0 && i < parts.Length ? parts[i] : null;
            };
            Func<int, int, int> n4 = (k, v) => f(k) == null ? v : helper.Ziff(f(k), v);
            Func<int, long, long> n8 = (k, v) => { long l; return long.TryParse(f(k), NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : v; };
            Func<int, string, string> t = (k, v) => f(k) ?? v;
            Func<int, DateTime, DateTime> d = (k, v) =>
            {
                DateTime dt;
                if (f(k) == null) return v;
                if (DateTime.TryParseExact(f(k), CSV_DATUM, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
                return DateTime.TryParse(f(k), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt) ? dt : v;
            };

            KassenID = t(0, KassenID);
            BelegNummer = n4(1, BelegNummer);
            ReNummer = n4(2, ReNummer);
            BelegDatumUhrzeit = d(3, BelegDatumUhrzeit);
            BonDatum = d(4, BonDatum);
            Year = n4(5, Year);
            Month = n4(6, Month);
            Day = n4(7, Day);
            for (int i = 0; i < 5; i++)
                betragArr.Item((MwstTyp)i, n8(8 + i, betragArr.Item(i)));
            Umsatz = n8(13, Umsatz);
            EPreis = n4(14, EPreis);
            PreisEbene = n4(15, PreisEbene);
            MWST = n4(16, MWST);
            MwstTyp mt;
            if (f(17) != null)
                mwstTyp = Enum.TryParse(f(17), true, out mt) ? mt : parseEnum.mwstTyp(f(17));
            if (f(CSV_BONART) != null)
                bonArt = parseBonArt(f(CSV_BONART));
            if (f(22) != null)
                ZeileArt = parseZeileArt(f(22));
            ZahlArt za;
            if (f(23) != null && Enum.TryParse(f(23), true, out za))
                zahlArt = za;
            ulong fw;
            if (ulong.TryParse(f(24), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out fw))
                FlagWort = fw;
            VK_Stelle = n4(25, VK_Stelle);
            Bediener = n4(27, Bediener);
            BedienerBon = n4(28, BedienerBon);
            BereichArt ba;
            if (f(29) != null && Enum.TryParse(f(29), true, out ba))
                bereich.art = ba;
            bereich.num = t(30, bereich.num);
            bereich.nam = t(31, bereich.nam);
            Sparte = n4(32, Sparte);
            Stk = n4(33, Stk);
            Plu = n4(34, Plu);
            Barcode = t(35, Barcode);
            Text = t(36, Text);
            Rabatt = n4(37, Rabatt);
            CertSerial = t(41, CertSerial);
            Base64SignaturPrev = t(42, Base64SignaturPrev);
            Base64Signatur = t(43, Base64Signatur);
            BelegKreis = n4(44, BelegKreis);
            MobileNr = n4(45, MobileNr);
        }

        /// <summary>
        /// Receipt kind from its name (any case); unknown text gives none.
        /// </summary>
        public static BonArt parseBonArt(string str)
        {
            BonArt art;
            return Enum.TryParse((str ?? "").Trim(), true, out art) && Enum.IsDefined(typeof(BonArt), art) ? art : BonArt.none;
        }

        /// <summary>
        /// Line kind from its name (any case); unknown text gives Leer.
        /// </summary>
        public static Zeile parseZeileArt(string str)
        {
            Zeile z;
            return Enum.TryParse((str ?? "").Trim(), true, out z) && Enum.IsDefined(typeof(Zeile), z) ? z : Zeile.Leer;
        }

        //------------------------------------------------------
        // RKSV: Belegdaten als JWS (Datenerfassungsprotokoll) bzw. maschinenlesbarer Code
        //------------------------------------------------------
        /// <summary>
        /// Base64url of the JWS header {"alg":"ES256"}.
        /// </summary>
        public static string JWS_header()
        {
            return LANTAZO.base64urlencode(Encoding.UTF8.GetBytes("{\"alg\":\"ES256\"}"));
        }

        /// <summary>
        /// The receipt data "_R1-AT&lt;n&gt;_KassenID_BelegNummer_Datum_Normal_Erm1_Erm2_Null_Besonders_
        /// Umsatzzähler_Zertifikat_VorigerBeleg" as LANTAZO.ReadRaw reads it. The counter is
        /// encrypted with AES_KEY (IV base KassenID+BelegNummer); training and storno receipts
        /// carry "TRA"/"STO" instead. CertSerial "&lt;Anbieter&gt;:&lt;Serial&gt;" gives the algorithm
        /// code R1-&lt;Anbieter&gt; and the serial. bMaschinenlesbar: the plain text plus "_" and the
        /// signature (machine-readable code); otherwise the base64url text that gets signed.
        /// </summary>
        public string JWS_payload(bool bMaschinenlesbar)
        {
            string strCert = CertSerial ?? "";
            int nDp = strCert.IndexOf(':');
            string strAnbieter = nDp > 0 ? strCert.Substring(0, nDp) : "AT0";
            string strSerial = nDp > 0 ? strCert.Substring(nDp + 1) : strCert;
            string strUmsatz;
            if (TRAIN_RC)
                strUmsatz = Convert.ToBase64String(Encoding.UTF8.GetBytes("TRA"));
            else if (TSTOR_RC)
                strUmsatz = Convert.ToBase64String(Encoding.UTF8.GetBytes("STO"));
            else
                strUmsatz = LANTAZO.EncodeUmsatz(Umsatz, KassenID + BelegNummer, helper.Base64Encode(AES_KEY));

            StringBuilder sb = new StringBuilder();
            sb.Append("_R1-").Append(strAnbieter);
            sb.Append('_').Append(KassenID);
            sb.Append('_').Append(BelegNummer);
            sb.Append('_').Append(BelegDatumUhrzeit.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture));
            // The receipt log has five amount fields; NormalNachsicht amounts are counted under Normal.
            for (int i = 0; i < 5; i++)
                sb.Append('_').Append(helper.Ziff2Komm(betragArr.Item(i) + (i == (int)MwstTyp.Normal ? betragArr.Item(MwstTyp.NormalNachsicht) : 0), ','));
            sb.Append('_').Append(strUmsatz);
            sb.Append('_').Append(strSerial);
            sb.Append('_').Append(Base64SignaturPrev);
            if (bMaschinenlesbar)
                return sb.Append('_').Append(Base64Signatur).ToString();
            return LANTAZO.base64urlencode(Encoding.UTF8.GetBytes(sb.ToString()));
        }

        /// <summary>
        /// Compact JWS header.payload.signature (base64url, no padding) of a signed total line;
        /// the same record and key always give the same text (chain value of the next receipt).
        /// bMaschinenlesbar gives the machine-readable code instead (JWS_payload(true)).
        /// </summary>
        public string JWS(bool bMaschinenlesbar)
        {
            if (bMaschinenlesbar)
                return JWS_payload(true);
            string strSig = (Base64Signatur ?? "").TrimEnd('=').Replace('+', '-').Replace('/', '_');
            return JWS_header() + "." + JWS_payload(false) + "." + strSig;
        }

        //------------------------------------------------------
        public virtual string toJSON()
        {
            string s = "{";
            s += helper.JSON_KeyValue("ID", ID, ',');
            s += helper.JSON_KeyValue("KassenID", KassenID, ',');
            s += helper.JSON_KeyValue("BelegNummer", BelegNummer, ',');
            s += helper.JSON_KeyValue("BelegKreis", BelegKreis, ',');
            s += helper.JSON_KeyValue("ReNummer", ReNummer, ',');
            s += helper.JSON_KeyValue("BelegDatum", BelegDatumUhrzeit, ',');
            s += helper.JSON_KeyValue("BonArt", bonArt, ',');
            s += helper.JSON_KeyValue("ZeileArt", ZeileArt, ',');
            s += helper.JSON_KeyValue("ZahlArt", zahlArt, ',');
            s += helper.JSON_KeyValue("Bediener", Bediener, ',');
            s += helper.JSON_KeyValue("BereichArt", bereich.art, ',');
            s += helper.JSON_KeyValue("Nummer", bereich.num, ',');
            s += helper.JSON_KeyValue("Sparte", Sparte, ',');
            s += helper.JSON_KeyValue("Plu", Plu, ',');
            s += helper.JSON_KeyValue("Stk", Stk, ',');
            s += helper.JSON_KeyValue("EPreis", EPreis, ',');
            s += helper.JSON_KeyValue("PreisEbene", PreisEbene, ',');
            s += helper.JSON_KeyValue("MWST", MWST, ',');
            s += helper.JSON_KeyValue("MwstTyp", mwstTyp, ',');
            s += helper.JSON_KeyValue("Rabatt", Rabatt, ',');
            s += helper.JSON_KeyValue("Betrag", BetragGesamt, ',');
            s += helper.JSON_KeyValue("Flags", FlagWort.ToString("X"), ',');
            s += helper.JSON_KeyValue("Text", Text, '}');
            return s;
        }
    }
}
