/*
 * Keeps one signature device record and converts it to and from a nine-column CSV row in
 * strCsvHead order. The certificate is written as base64 of its raw bytes, and each date goes
 * through DatumToCSV and DatumFromCSV. With a null map, fromCSV resets the record through Default
 * first; with a map from the caller, absent columns keep their values. The four dates stay
 * private: Registrierung, Ausserbetrieb and Ausfall_begin compare them to tell whether the device
 * is registered, out of service or in an open outage, and the Ausfall setters record the limits of
 * an outage.
 */
namespace Kassa
{
    using System;
    using System.Globalization;
    using System.Security.Cryptography.X509Certificates;


    #region Signatur
    /// <summary>
    /// One signature device (RKSV): provider, serial and certificate of the card, plus its
    /// registration, out-of-service and outage dates. The certificate is kept in its row as base64
    /// DER (empty when none); the dates as yyyy-MM-ddTHH:mm:ss like StammKassaFO, empty for
    /// DateTime(0), the "unset" value every caller compares with.
    /// </summary>
    public class StammSignatur : IStamm, IComparable
    {
        #region Daten
        public const string strSection = "Signatur";
        public const string strCsvHead = "Index;Enable;Anbieter;Serial;Registrierung;Ausserbetrieb;Ausfall_begin;Ausfall_ende;Zertifikat";
        /// <summary>
        /// Parsing is exact and culture-invariant, so a cell must match this layout to the second;
        /// otherwise it reads as DateTime(0).
        /// </summary>
        private const string strDatumFormat = "yyyy-MM-ddTHH:mm:ss";

        /// <summary>
        /// Default-layout column map, built on first use and shared by every StammSignatur.
        /// </summary>
        private static int[] HeadInd;

        private bool _Enable;
        private int _Index;

        /// <summary>
        /// Anbieter-Kennung, z.B. "AT1" oder "AT8" (Simulation)
        /// </summary>
        public string strAnbieter;
        public string strSerial;
        /// <summary>
        /// Null when the certificate cell of the row is empty. Copy shares this same object instead
        /// of duplicating it.
        /// </summary>
        public X509Certificate2 Cert;

        /// <summary>
        /// A DateTime(0) in any of these four fields means the date is not set.
        /// </summary>
        private DateTime dtRegistrierung;
        private DateTime dtAusserbetrieb;
        private DateTime dtAusfall_begin;
        private DateTime dtAusfall_ende;

        /// <summary>
        /// Orders by Index only.
        /// </summary>
        public int CompareTo(object other)
        {
            if (Index < ((IStamm)other).Index) return -1;
            if (Index > ((IStamm)other).Index) return +1;
            return 0;
        }
        public IStamm neu(int _Index)
        {
            return new StammSignatur(_Index);
        }

        public bool Exist { get; set; }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                _Enable = value;
            }
        }

        public int Min
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Neither Default nor fromCSV checks an index against this bound.
        /// </summary>
        public int Max
        {
            get
            {
                return 100;
            }
        }

        /// <summary>
        /// Settable: FileStamm.addStammSignatur gives a new device the next free index.
        /// </summary>
        public int Index
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        /// <summary>
        /// A device has no number of its own; writes are ignored.
        /// </summary>
        public int Value
        {
            get
            {
                return 0;
            }
            set
            {
            }
        }

        public string Section(LayoutFilter filt)
        {
            if (filt == LayoutFilter.local) return strSection;
            else return null;
        }

        public bool bLayout
        {
            get
            {
                return false;
            }
        }

        public bool bLocalFile
        {
            get
            {
                return false;
            }
        }

        public string CsvHead
        {
            get
            {
                return strCsvHead;
            }
        }

        public string CsvHeadKurz
        {
            get
            {
                return strCsvHead;
            }
        }

        public string CsvFlagHead
        {
            get
            {
                return "";
            }
        }

        public string toCSVKurz()
        {
            return toCSV();
        }

        /// <summary>
        /// A negative index becomes 0. The texts become empty, the certificate null and all four
        /// dates unset.
        /// </summary>
        public void Default(int i)
        {
            if (i < 0) i = 0;

            _Index = i;
            _Enable = true;
            strAnbieter = "";
            strSerial = "";
            Cert = null;
            dtRegistrierung = new DateTime(0);
            dtAusserbetrieb = new DateTime(0);
            dtAusfall_begin = new DateTime(0);
            dtAusfall_ende = new DateTime(0);
            Exist = true;
        }

        /// <summary>
        /// Value is not written, since a device has none. Unset dates become empty cells, and a
        /// missing certificate becomes an empty last column.
        /// </summary>
        public string toCSV()
        {
            return string.Format
                ("{0};{1};{2};{3};{4};{5};{6};{7};{8}",
                _Index,
                _Enable,
                strAnbieter,
                strSerial,
                DatumToCSV(dtRegistrierung),
                DatumToCSV(dtAusserbetrieb),
                DatumToCSV(dtAusfall_begin),
                DatumToCSV(dtAusfall_ende),
                (Cert == null) ? "" : Convert.ToBase64String(Cert.RawData));
        }

        public void fromCSV(string[] str, int off, int[] ind)
        {
            bool bDefault = (ind == null);
            if (ind == null)
            {
                if (HeadInd == null)
                {
                    CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd);
                }
                ind = HeadInd;
            }

            // Starts from the current index, so a map from the caller without an Index column, or
            // a row that is too short, keeps that index. Unlike the numbered records, Value is
            // never used to derive the index.
            int i = _Index;
            //Index
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                i = helper.Ziff(str[ind[off]], 0);
            }
            off++;
            if (bDefault) Default(i);
            // Stores the index that was read even when no reset runs.
            _Index = i;

            //Enable
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                _Enable = CSV.Bool(str[ind[off]], _Enable);
            }
            off++;

            //Anbieter
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strAnbieter = str[ind[off]].Trim();
            }
            off++;

            //Serial
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                strSerial = str[ind[off]].Trim();
            }
            off++;

            //Registrierung
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                // A cell that does not parse, including an empty one, clears the date to
                // DateTime(0).
                dtRegistrierung = DatumFromCSV(str[ind[off]]);
            }
            off++;

            //Ausserbetrieb
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                dtAusserbetrieb = DatumFromCSV(str[ind[off]]);
            }
            off++;

            //Ausfall_begin
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                dtAusfall_begin = DatumFromCSV(str[ind[off]]);
            }
            off++;

            //Ausfall_ende
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                dtAusfall_ende = DatumFromCSV(str[ind[off]]);
            }
            off++;

            //Zertifikat (base64 DER)
            if ((ind[off] >= 0) && (str.Length > ind[off]))
            {
                string strCert = str[ind[off]].Trim();
                // An empty cell clears the certificate. Invalid base64 makes
                // Convert.FromBase64String throw, and the fields read before this one stay
                // changed.
                Cert = (strCert.Length == 0) ? null : new X509Certificate2(Convert.FromBase64String(strCert));
            }
            off++;

            Exist = true;
        }

        public void Copy(IStamm o)
        {
            // The source must be a StammSignatur; the dates are value types and are copied.
            StammSignatur s = o as StammSignatur;

            Exist = s.Exist;

            _Index = s._Index;
            _Enable = s._Enable;
            strAnbieter = s.strAnbieter;
            strSerial = s.strSerial;
            Cert = s.Cert;
            dtRegistrierung = s.dtRegistrierung;
            dtAusserbetrieb = s.dtAusserbetrieb;
            dtAusfall_begin = s.dtAusfall_begin;
            dtAusfall_ende = s.dtAusfall_ende;
        }

        #endregion //Daten

        #region Datum

        /// <summary>
        /// Datum der Registrierung der Signatureinrichtung. Mit bAktiv nur, solange danach keine
        /// Außerbetriebnahme eingetragen ist, sonst DateTime(0).
        /// </summary>
        public DateTime Registrierung(bool bAktiv)
        {
            // Example: registered at 10 and out of service at 20 gives DateTime(0) with bAktiv. An
            // out-of-service time equal to the registration time also counts, because of the >=
            // test. Without bAktiv, the stored date is returned unchanged.
            if (bAktiv && dtAusserbetrieb != new DateTime(0) && dtAusserbetrieb >= dtRegistrierung)
            {
                return new DateTime(0);
            }
            return dtRegistrierung;
        }

        /// <summary>
        /// Datum der Außerbetriebnahme. Mit bAktiv nur, solange die Einrichtung danach nicht neu
        /// registriert wurde, sonst DateTime(0).
        /// </summary>
        public DateTime Ausserbetrieb(bool bAktiv)
        {
            // Example: a new registration at 30 after going out of service at 20 hides the 20.
            // With equal times the out-of-service date stays, which matches the >= test in
            // Registrierung.
            if (bAktiv && dtRegistrierung > dtAusserbetrieb)
            {
                return new DateTime(0);
            }
            return dtAusserbetrieb;
        }

        /// <summary>
        /// Beginn des Ausfalls. With bAktiv only a start of an outage still open is returned (it
        /// lies after the last outage end and not before the registration), otherwise DateTime(0);
        /// so FileBon records each outage once and closes it with Ausfall_ende. bTest works as in
        /// DatenKassaFO.Ausfall_begin: when no outage is open, one is opened now.
        /// </summary>
        public DateTime Ausfall_begin(bool bAktiv, bool bTest)
        {
            // Example: registration at 10, outage start at 30 and end at 20 is open. A start of 0,
            // a start that is not after the last end, or a start before the registration counts as
            // closed.
            bool bOffen = dtAusfall_begin != new DateTime(0)
                          && dtAusfall_begin > dtAusfall_ende
                          && dtAusfall_begin >= dtRegistrierung;
            // Side effect: with bTest the stored start is overwritten with the current time. This
            // new start is treated as open without being compared to the registration.
            if (bTest && !bOffen)
            {
                dtAusfall_begin = DateTime.Now;
                bOffen = true;
            }
            // Without bAktiv, the stored start is returned even when the outage is closed.
            if (bAktiv && !bOffen)
            {
                return new DateTime(0);
            }
            return dtAusfall_begin;
        }

        /// <summary>
        /// No checks: storing a start later than the stored end is what makes Ausfall_begin(true,
        /// ...) report an open outage.
        /// </summary>
        public void Ausfall_begin(DateTime d)
        {
            dtAusfall_begin = d;
        }

        /// <summary>
        /// An end at or after the start closes the outage for Ausfall_begin.
        /// </summary>
        public void Ausfall_ende(DateTime d)
        {
            dtAusfall_ende = d;
        }

        /// <summary>
        /// Turns DateTime(0) into an empty cell, which DatumFromCSV reads back as unset.
        /// </summary>
        private static string DatumToCSV(DateTime d)
        {
            return (d == new DateTime(0)) ? "" : d.ToString(strDatumFormat, CultureInfo.InvariantCulture);
        }

        private static DateTime DatumFromCSV(string str)
        {
            DateTime d;
            if (DateTime.TryParseExact(str.Trim(), strDatumFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                return d;
            }
            return new DateTime(0);
        }

        #endregion // Datum

        public StammSignatur()
        {
            Default(0);
        }

        public StammSignatur(int s)
        {
            Default(s);
        }

        /// <summary>
        /// Builds a duplicate through Copy, so it shares the certificate object of other.
        /// </summary>
        public StammSignatur(StammSignatur other)
        {
            Copy(other);
        }
    }

    #endregion //Signatur
}
