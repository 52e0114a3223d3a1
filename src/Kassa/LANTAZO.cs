/*
 * Parses an underscore-separated receipt record: it sums its five amount fields in cents, decrypts
 * or labels its counter field, and decodes its signature fields. Amounts are formatted and parsed
 * in a German-style comma notation. The class also converts the counter to and from its encrypted
 * form and hashes a signature for chaining. SignaturRet carries the outcome of a card-reader
 * lookup and serialises it to bytes. SignaturStatus.GetSignatur finds that lookup result from the
 * static StammDaten, which must be set before the call.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Kassa
{
    public class LANTAZO // Datenerfassungsprotokoll
    {
        /// <summary>
        /// Labels for ToString, indexed like the split fields; index 0 has no label and is never
        /// printed.
        /// </summary>
        string[] arrKennz = {"", "Algorithmus ", "Kassen-ID   ", "Beleg-Nummer", "Beleg-Datum ",
                               "Satz-Normal ", "Satz-Erm1   ", "Satz-Erm2   ", "Satz-Null   ",
                               "Satz-Besonders", "Umsatz Zähler", "Zert.SerienNr", "Sig-Vorh.Bel", "Signatur    "};
        public string[] arrLANTAZO;
        /// <summary>
        /// Running cents per amount field (fields 5 to 9). ReadRaw adds to these without clearing
        /// them, so they keep growing across calls until clrSum is called.
        /// </summary>
        public long[] arrBetrag;
        public long SumBetrag;
        public long Umsatz;
        /// <summary>
        /// Counter key. When it is empty, ReadRaw shows the counter field as hex instead of
        /// decrypting it.
        /// </summary>
        string base64Pwd = "";
        public string Error;
        public Boolean IsValid = false;

        public LANTAZO(string b64)
        {
            base64Pwd = b64;
            arrBetrag = new long[5];
        }

        public LANTAZO()
        {
            base64Pwd = "";
            arrBetrag = new long[5];
        }

        public void clrSum() // setze Satzsummen auf 0
        {
            for (int i = 0; i < 5; i++)
            {
                arrBetrag[i] = 0;
            }
            SumBetrag = 0;
        }

        /// <summary>
        /// Formats cents as a German-style amount. Example: 1234 gives "12,34". For 123456,
        /// 123456/100000 is 1, 23456/100 is 234 and the remainder is 56, giving "1.234,56". Only
        /// one thousands dot is inserted, so 123456789 gives "1234.567,89". The sign is taken off
        /// first and put back as a prefix.
        /// </summary>
        public static string Ziff2Komm(long z)
        {
            string prefix = "";

            if (z < 0)
            {
                prefix = "-";
                z = -z;
            }

            if (z < 100000)
            {
                return prefix + String.Format("{0:0},{1:00}", z / 100, z % 100); // Komma = Dec Delimiter for String
            }
            else
            {
                return prefix + String.Format("{0:0}.{1:000},{2:00}", z / 100000, z % 100000 / 100, z % 100);
            }
        }

        /// <summary>
        /// Parses an amount into cents, splitting on ',', '.', ':' or space. "12" gives 1200,
        /// "12,5" gives 1250, "12,34" gives 1234, "1.234" gives 123400 (three digits after a single
        /// separator count as thousands), and "1.234,56" gives 123456. A leading '-' negates the
        /// result. More groups, or a last group longer than these, give false.
        /// </summary>
        public static Boolean tryZiff2Komm(string str, out long result)
        {
            long z3 = 0;
            long z4 = 0;
            long z5 = 0;
            result = 0;
            Boolean bNeg = false;
            if (str.Length == 0)
            {
                return false;
            }
            if (str[0] == '-')
            {
                bNeg = true;
                str = str.Substring(1);
            }

            string[] parts = str.Split(",.: ".ToCharArray());
            if (parts.Length == 0 || parts.Length > 3)
            {
                return false;
            }
            if (parts.Length == 1)
            {
                if (!Int64.TryParse(parts[0], out z4))
                    return false;
                result = z4 * 100;
            }
            if (parts.Length == 2)
            {
                if (parts[0].Length > 0 && !Int64.TryParse(parts[0], out z4))
                    return false;
                // && binds tighter than ||, so a group longer than three digits fails, and so does
                // a non-empty group that is not a number. An empty group counts as 0, so ",5"
                // gives 50.
                if (parts[1].Length > 3 || parts[1].Length > 0 && !Int64.TryParse(parts[1], out z5))
                    return false;
                if (parts[1].Length == 3)
                {
                    result = ((z4) * 1000 + (z5)) * 100;
                }
                if (parts[1].Length == 2)
                {
                    result = ((z4) * 100 + (z5));
                }
                if (parts[1].Length == 1)
                {
                    result = ((z4) * 100 + z5 * 10);
                }
                if (parts[1].Length == 0)
                {
                    result = ((z4) * 100);
                }
            }
            if (parts.Length == 3)
            {
                if (!Int64.TryParse(parts[0], out z3))
                    return false;
                if (!Int64.TryParse(parts[1], out z4))
                    return false;
                if (parts[2].Length > 2 || parts[2].Length > 0 && !Int64.TryParse(parts[2], out z5))
                    return false;
                // Example: "1.234,5" gives 1*100000 + 234*100 + 5*10 = 123450. The middle group is
                // taken as a plain number of thousands.
                result = ((z3 * 1000) * 100 + z4 * 100);
                if (parts[2].Length == 2)
                {
                    result += ((z5));
                }
                if (parts[2].Length == 1)
                {
                    result += ((z5 * 10));
                }
            }
            if (bNeg)
                result = -result;
            return true;
        }

        public static string[] splitLANTAZO(string strLANTAZO)
        {
            return strLANTAZO.
                Trim().
                Replace("\"", string.Empty).
                Replace(",", string.Empty).
                Replace("\\u003d", string.Empty).
                Split(new char[] { '.' });
        }

        public static string base64urlencode(byte[] arg, Boolean bPad = true)
        {
            string s = Convert.ToBase64String(arg); // Regular base64 encoder
            // With bPad set, the text is cut at the first '=', which drops the padding.
            // base64urldecode adds that padding back.
            if (bPad)
                s = s.Split('=')[0]; // Remove any trailing '='s
            s = s.Replace('+', '-'); // 62nd char of encoding
            s = s.Replace('/', '_'); // 63rd char of encoding
            return s;
        }

        /// <summary>
        /// Sets Error and returns false only when raw is empty, there are fewer than 13 fields, or
        /// decoding or splitting throws. A single bad field is marked in arrLANTAZO, and the call still
        /// returns true.
        /// </summary>
        public Boolean ReadRaw(string raw, Boolean b64 = true)
        {
            // Error is not reset here, so a message from an earlier failed call still wins in
            // ToString.
            IsValid = false;
            SumBetrag = 0;
            Umsatz = 0;

            if (raw.Length == 0)
            {
                Error = "Nichts zu dekodieren";
                return false;
            }
            try
            {
                string s;
                if (b64)
                    s = Encoding.UTF8.GetString(Crypt.base64urldecode(raw));
                else
                    s = raw;
                // Index 0 holds whatever comes before the first '_'. The fields used below are at
                // indices 2 to 13.
                arrLANTAZO = s.Split('_');

                if (arrLANTAZO.Length < 13)
                {
                    Error = "LANTAZO String: ungültige Anzahl Felder (" + arrLANTAZO.Length + ")";
                    return false;
                }

                for (int i = 0; i < 5; i++)
                {
                    long accu;
                    if (tryZiff2Komm(arrLANTAZO[5 + i], out accu))
                    {
                        arrBetrag[i] += accu;
                        SumBetrag += accu;
                    }
                    else
                    {
                        // A bad amount is marked in the text and left out of both the per-field
                        // and the overall sums.
                        arrLANTAZO[5 + i] += " <- Fehler ";
                    }
                }

                byte[] b = new byte[0];
                try
                {
                    b = Crypt.base64urldecode(arrLANTAZO[10]);
                    string s1 = System.Text.Encoding.UTF8.GetString(b);
                    // These two plain-text markers are shown as they are instead of being
                    // decrypted.
                    if (s1 == "TRA" || s1 == "STO")
                    {
                        arrLANTAZO[10] = s1; // Trainings Storno
                    }
                    else
                    if (base64Pwd.Length > 0)
                        {
                            // The counter's IV text is Kassen-ID followed by Beleg-Nummer, with no
                            // separator. Encoding must use the same text.
                            Umsatz = DecodeUmsatz(arrLANTAZO[10], arrLANTAZO[2]+arrLANTAZO[3], base64Pwd);
                            arrLANTAZO[10] = Ziff2Komm(Umsatz);
                        }
                    else
                        arrLANTAZO[10] += " hex: (" + b.Length + ") bytes = " + BitConverter.ToString(b).Replace("-", string.Empty);
                }
                catch (Exception)
                {
                    arrLANTAZO[10] += " Fehler";
                }

                b = new byte[0];
                try
                {
                    // Decoding is done only to report a failure. On success the field text stays
                    // unchanged.
                    b = Crypt.base64urldecode(arrLANTAZO[12]);
                }
                catch (Exception e)
                {
                     arrLANTAZO[12] += " Fehler: " + e.Message;
                }
 
                // The signature field is optional. Text that decodes to something starting with
                // "Sicher" is appended as readable text, and anything else is appended as hex.
                if (arrLANTAZO.Length > 13)
                {
                    b = new byte[0];
                    try
                    {
                        b = Crypt.base64urldecode(arrLANTAZO[13]);
                        string s1 = System.Text.Encoding.UTF8.GetString(b);
                        if (s1.StartsWith("Sicher"))
                        {
                            arrLANTAZO[13] += "  " + s1;
                        }
                        else
                            arrLANTAZO[13] += Environment.NewLine + "hex: (" + b.Length + ") bytes = " + BitConverter.ToString(b).Replace("-", string.Empty);
                    }
                    catch (Exception e)
                    {
                        arrLANTAZO[13] += " Fehler: " + e.Message;
                    }
                }
            }
            catch (Exception e)
            {
                Error = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Decrypts the counter and reads it big-endian. After reversing, byte j is weighted by
        /// 256^j. Example: 00 00 00 01 2C reverses to 2C 01 00 00 00 and gives 0x012C = 300. Five
        /// FF bytes give 2^40-1, and subtracting 2^40 gives -1.
        /// </summary>
        public static long DecodeUmsatz(string base64Umsatz, string strIVbase, string base64Password)
        {
            byte[] aUmsatz = Crypt.crypt_icm(Crypt.base64urldecode(base64Umsatz), strIVbase, base64Password);
            aUmsatz = aUmsatz.Reverse().ToArray();
            long Umsatz = 0;
            for (int j = 0; j < aUmsatz.Length; j++)
                Umsatz += ((long)aUmsatz[j] << 8 * j);
            // A negative counter is stored in two's complement, so a set top bit extends the sign.
            if (aUmsatz.Length > 0 && aUmsatz.Length < 8 && (aUmsatz[aUmsatz.Length - 1] & 0x80) != 0)
                Umsatz -= 1L << 8 * aUmsatz.Length;
            return Umsatz;
        }

        /// <summary>
        /// Keeps only the low five bytes, big-endian, so values outside 40-bit two's complement
        /// lose their high bits. The output is standard base64, which base64urldecode still accepts
        /// because it leaves '+' and '/' as they are.
        /// </summary>
        public static string EncodeUmsatz(long Umsatz, string strIVbase, string base64Password)
        {
            byte[] aUmsatz = new byte[5];
            for (int j = 0; j < aUmsatz.Length; j++)
                aUmsatz[j] = (byte)((Umsatz >> 8 * j) & 255);
            aUmsatz = aUmsatz.Reverse().ToArray();
            return Convert.ToBase64String(Crypt.crypt_icm(aUmsatz, strIVbase, base64Password));
        }

        /// <summary>
        /// Takes the first 8 bytes of SHA-256 over the signature's UTF-8 text and returns them as
        /// 12 base64 characters. A null or empty signature gives "".
        /// </summary>
        public static string sigNaechsterBeleg(string sig)
        {
            if (string.IsNullOrEmpty(sig))
                return "";
            byte[] sigUTF8 = Encoding.UTF8.GetBytes(sig);
            byte[] hash;
            var alg = new SHA256Managed();
            hash = alg.ComputeHash(sigUTF8, 0, sigUTF8.Length);
            return Convert.ToBase64String(hash.Take(8).ToArray());
        }
        /// <summary>
        /// These accessors read arrLANTAZO directly, so they need a ReadRaw call that got past the
        /// split.
        /// </summary>
        public string KassaID
        {
            get
            {
                return arrLANTAZO[2];
            }
        }

        public long BelegNummer
        {
            get
            {
                long bn = 0;
                // Returns 0 when the field is not a number.
                Int64.TryParse(arrLANTAZO[3], out bn);
                return bn;
            }
        }

        public DateTime BelegDatum
        {
            get
            {
                DateTime rt;
                if (!DateTime.TryParse(arrLANTAZO[4], out rt))
                {
                    // A date that fails to parse comes back as DateTime(0) instead of throwing.
                    return new DateTime(0);
                }
                return rt;
            }
        }

        public string strBelegDatum
        {
            get
            {
                return arrLANTAZO[4];
            }
        }

        public string sigVorherige
        {
            get
            {
                return arrLANTAZO[12];
            }
        }

        public override string ToString()
        {
            if (Error != null && Error.Length > 0)
                return Error;
            string str = "";
            for (int i = 1; i < arrLANTAZO.Length; i++)
            {
                // Fields beyond the label table are indented with two tabs and no label.
                str += (i < arrKennz.Length ? arrKennz[i] + "\t" : "\t\t") + arrLANTAZO[i] + Environment.NewLine;
            }
            return str;
        }
    }

    /// <summary>
    /// Carries the result of GetSignatur. AddMessage builds its texts, and toBinary/fromBinary pass
    /// it on as bytes.
    /// </summary>
    public class SignaturRet
    {
        public Boolean success;
        public Boolean anyCard;
        public Boolean signiert;
        public Boolean cansign;
        public StammSignatur sig;
        public global::LANTAZO.CardReader reader;
        public string ShortMessage; 
        public string Message;
        public string strFile;
        public Bon bon;

        public SignaturRet()
        {
            success = false;
            anyCard = false;
            signiert = false;
            cansign = false;
            sig = null;
            reader = null;
            Message = "";
            ShortMessage = "";
            bon = null;
            strFile = "";
        }

        /// <summary>
        /// Every call appends to Message on a new line. ShortMessage keeps only the latest text
        /// flagged as short.
        /// </summary>
        public void AddMessage(String str, Boolean bShort, params object[] args)
        {
            if (Message.Length > 0)
                Message += "\n";
            Message += String.Format(str, args);
            if (bShort)
                ShortMessage = String.Format(str, args);
        }

        public byte[] toBinary()
        {
            byte[] bMessage = System.Text.Encoding.UTF8.GetBytes(Message);
            byte[] bFile = System.Text.Encoding.UTF8.GetBytes(strFile);
            if (bon == null)
                bon = new Bon();
            byte[] bonB = bon.toBinary(0);
            // The layout is three flag bytes, a length and the message, a length and the file
            // name, then the Bon bytes. The 7 and 4 cover the flags and the two lengths, and the
            // fixed 400 bytes are all the space the Bon gets. Bon bytes beyond that are cut off,
            // and unused space stays zero. cansign is not written.
            byte[] ret = new byte[7 + bMessage.Length + 4 + bFile.Length + 400]; // +400 ist Bon beel, einige Zus.Felder
            ret[0] = (byte)(success ? 1 : 0);
            ret[1] = (byte)(anyCard ? 1 : 0);
            ret[2] = (byte)(signiert ? 1 : 0);
            int n = 3;
            FileHelper.dword(ret, bMessage.Length, ref n);
            for (int i = 0; i < bMessage.Length && n < ret.Length; i++, n++)
                ret[n] = bMessage[i];
            FileHelper.dword(ret, bFile.Length, ref n);
            for (int i = 0; i < bFile.Length && n < ret.Length; i++, n++)
                ret[n] = bFile[i];
            for (int i = 0; i < bonB.Length && n < ret.Length; i++, n++)
                ret[n] = bonB[i];
            return ret;
        }

        public void fromBinary(byte[] raw)
        {
            success = raw[0] != 0;
            anyCard = raw[1] != 0;
            signiert = raw[2] != 0;
            int n = 3;
            // Reads fields in the same order toBinary writes them. Each length prefix gives the
            // number of UTF-8 bytes that follow.
            int dwLength = FileHelper.dword(raw, ref n);
            Message = Encoding.UTF8.GetString(raw, n, dwLength);
            n += dwLength;
            dwLength = FileHelper.dword(raw, ref n);
            strFile = Encoding.UTF8.GetString(raw, n, dwLength);
            n += dwLength;
            if (bon == null)
                bon = new Bon();
            // The Bon is read from offset n, just after the file name.
            bon.fromBinary(raw, 0, n, false, false);
        }
    }

    public class SignaturStatus
    {
        public static FileStamm StammDaten = null;
        public static LogFormat logDelegate = null;

        private static void Log(string strFormat, params object[] args)
        {
            if (null != logDelegate)
                logDelegate(strFormat, args);
        }

        /// <summary>
        /// Walks the card readers and returns the first ready card whose serial matches a valid
        /// signature. If the list is empty, any card with a serial is reported as new. A card whose
        /// serial is not in a non-empty list is skipped with a message. After a reader exception,
        /// or when a card was seen or no reader exists, it falls back to a signature whose
        /// strAnbieter is "AT8". Otherwise success stays false and ShortMessage says why.
        /// </summary>
        public static SignaturRet GetSignatur(CHECKSIG CheckSig)
        {
            SignaturRet ret = new SignaturRet();

            // A missing StammDaten throws, while a missing KassenID only returns a message.
            if (null == StammDaten)
                throw new ArgumentException("SignaturStatus: StammDaten = null");

            if (String.IsNullOrEmpty(StammDaten.KassenID))
            {
                ret.AddMessage("Keine Kassen ID definiert", true);
                return ret;
            }

            DatenKassaFO df = new DatenKassaFO(StammDaten, null);
            if (df != null && df.RKSV_Mode)
                ret.cansign = true;

            // Only signatures valid for the current CheckSig are looked up. With CHECKSIG.keine,
            // an empty list does not stop the search.
            var signaturen = StammDaten.getValidStammSignaturen(CheckSig == CHECKSIG.registriert);
            if (signaturen == null || signaturen.Count == 0)
            {
                if (CheckSig != CHECKSIG.keine)
                {
                    Log("StammSignatur.GetSignatur: Keine gültigen Signaturen definiert (CheckSig = " + Enum.GetName(typeof(CHECKSIG), CheckSig) + ")");
                    ret.AddMessage("Keine gültige Signatur definiert", true);
                    return ret;
                }
            }

            var cardNative = new SCard.CardNative();
            string[] readers = null;
            try
            {
                readers = cardNative.ListReaders();

                foreach (String reader in readers)
                {
                    global::LANTAZO.CardReader cr = new global::LANTAZO.CardReader(reader);
                    // Readers that are not ready, or that return no serial, are passed over
                    // without a message.
                    if (global::LANTAZO.CardReader.IsReady(cr.GetReaderStatus()))
                    {
                        ret.anyCard = true;
                        string serial = cr.ReadSerial();
                        if (!String.IsNullOrEmpty(serial))
                        {
                            StammSignatur s = signaturen.Find(sg => sg.strSerial == serial);
                            if (s != null)
                            {
                                ret.success = true;
                                ret.sig = s;
                                ret.reader = cr;
                                return ret;
                            }
                            if (signaturen.Count() > 0)
                            {
                                ret.AddMessage("Signatur Serial = {0} nicht in der Liste", true, serial);
                                Log("StammSignatur.GetSignatur: Signatur Serial = {0} nicht in der Liste", serial);
                                continue;
                            }
                            ret.AddMessage("Neue Signaturkarte: Serial = {0}", true, serial);
                            ret.reader = cr;
                            ret.success = true;
                            return ret;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var s = signaturen.Find(sg => sg.strAnbieter == "AT8");
                if (s != null)
                {
                    ret.success = true;
                    ret.sig = s;
                    return ret;
                }
                ret.AddMessage("StammSignatur.GetSignatur: Exception Signatur:\n" + ex.Message, false);
                Log("StammSignatur.GetSignatur: Exception Signatur:\n" + ex.Message);
            }

            if (ret.anyCard || readers == null || readers.Length == 0)
            {
                var s = signaturen.Find(sg => sg.strAnbieter == "AT8");
                if (s != null)
                {
                    ret.success = true;
                    ret.sig = s;
                    return ret;
                }
            }

            if (ret.anyCard)
            {
                ret.AddMessage("Keine gültige Signaturkarte im Kartenleser", true);
                Log("StammSignatur.GetSignatur: keine gültige Signaturkarte");
                return ret;
            }
            if (readers == null || readers.Length == 0)
            {
                ret.AddMessage("Kein Kartenleser vorhanden", true);
                return ret;
            }
            ret.AddMessage("Keine Signaturkarte im Kartenleser", true);
            return ret;
        }
    }

    public class CardReaderException : Exception
    {
        public string MyMessage;
        /// <summary>
        /// The text is kept only in MyMessage. The base Exception message stays at its default.
        /// </summary>
        public CardReaderException(string strMessage)
        {
            MyMessage = strMessage;
        }
    }
}
