/*
 * Wraps one PC/SC smart-card reader on top of CardNative: it queries the reader state, recognises
 * supported cards by ATR prefix, and sends APDU sequences to read a serial, a CIN value or a
 * certificate, or to sign a SHA-256 hash. IsGoodCard must run before getBuffer or Signiere because
 * it sets nVer, which picks the file selections and command bytes for each card variant. The
 * public read methods call GetReaderStatus, IsReady and IsGoodCard, then Connect, exchange
 * commands through Transmit, and Disconnect with Leave. A background thread started by
 * StartReaderEvents polls ListReaders and raises OnReaderChanged when a reader name appears or
 * vanishes, reading the serial through a separate CardReader instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SCard;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Threading;

namespace LANTAZO
{
    /// <summary>
    /// Event payload for OnReaderChanged: Inserted is true when a reader name first shows up in
    /// ListReaders and false when it drops out; on removal CardSerial repeats the value read at
    /// insertion, which may be null or a "ReadSerial: ..." error text.
    /// </summary>
    public class ReaderEventArgs:EventArgs
    {
        public Boolean Inserted;
        public String Reader;
        public String CardSerial;
    }

    public class CardReader : CardNative
    {
        /// <summary>
        /// Data field of the MSE_SET command, sent only in the nVer 0 branch of Signiere.
        /// </summary>
        private static byte[] TLV = new Byte[] { 0x84, 0x01, 0x88, 0x80, 0x01, 0x44 };

        /// <summary>
        /// Status word every response is compared with; any other status ends the current select
        /// sequence or read loop.
        /// </summary>
        private const int SW_SUCCESS = 0x9000;

        public String ReaderName { get { return m_strReader; } }
        /// <summary>
        /// Reader name handed to GetReaderStatus and Connect; set once at construction.
        /// </summary>
        private string m_strReader;

        /// <summary>
        /// Stays -1 until IsGoodCard matches an ATR prefix, then becomes 0, 1 or 2; getBuffer,
        /// ReadCIN and Signiere branch on it, and with -1 they send no select commands at all. A
        /// failing IsGoodCard leaves the previous value in place.
        /// </summary>
        private int nVer = -1;

        public CardReader(String strReader)
            : base()
        {
            this.m_strReader = strReader;
        }

        /// <summary>
        /// Finalization goes through the same stop path as an explicit StopReaderEvents call, which
        /// returns at once when no thread was started.
        /// </summary>
        ~CardReader()
        {
            StopReaderEvents();
        }

        protected Thread m_ReaderThread;
        /// <summary>
        /// Maps each reader name seen so far to the serial read when it appeared; created fresh by
        /// RunReaderDetection and used only on that thread.
        /// </summary>
        protected Dictionary<String, String> Readers;

        public event ReaderEventHandler OnReaderChanged;

        /// <summary>
        /// A second call while a thread exists does nothing; the flag is set to true first so the
        /// loop runs again after an earlier StopReaderEvents cleared it.
        /// </summary>
        public void StartReaderEvents()
        {
            if (m_ReaderThread == null)
            {
                m_bRunReaderDetection = true;
                m_ReaderThread = new Thread(RunReaderDetection);
                m_ReaderThread.Start();
            }
        }

        /// <summary>
        /// Loop condition for RunReaderDetection; cleared by StopReaderEvents.
        /// </summary>
        protected Boolean m_bRunReaderDetection = true;

        /// <summary>
        /// Each pass compares ListReaders with Readers and reports at most one change, insertions
        /// first: the first unknown name is added, or if there is none, the first known name
        /// missing from the list is removed. The break after Readers.Remove matters because
        /// changing the dictionary while its Keys are enumerated would throw on the next step.
        /// Handlers run on this thread. Example: Readers {A}, list {A,B} fires Inserted for B; a
        /// later list {B} fires Inserted=false for A.
        /// </summary>
        protected void RunReaderDetection()
        {
            Readers = new Dictionary<String, String>();
            do
            {
                String[] ReaderList = ListReaders();

                Boolean bCaught = false;
                foreach (String reader in ReaderList)
                {
                    if (!Readers.ContainsKey(reader))
                    { // new card
                        ReaderEventArgs Args = new ReaderEventArgs();
                        Args.Inserted = true;
                        Args.Reader = reader;

                        // A separate CardReader is built for the new name, so its ReadSerial sets
                        // that instance's nVer and connection, not this one's.
                        Args.CardSerial =  new CardReader(reader).ReadSerial();
  

                        Readers.Add(reader, Args.CardSerial);
                        if (OnReaderChanged != null) OnReaderChanged(Args);
                        bCaught = true;
                        break;
                    }
                }
                if (!bCaught)
                {
                    foreach (String reader in Readers.Keys)
                    {
                        // Array.Find returns null when no listed entry equals the reader, meaning
                        // the name is no longer present.
                        if (Array.Find(ReaderList, (s) => s == reader) == null)
                        { // card gone
                            ReaderEventArgs Args = new ReaderEventArgs();
                            Args.Inserted = false;
                            Args.Reader = reader;
                            Args.CardSerial = Readers[reader];
                            Readers.Remove(reader);
                            if (OnReaderChanged != null) OnReaderChanged(Args);
                            bCaught = true;
                            break;
                        }
                    }
                }
            } while (m_bRunReaderDetection);
        }

        /// <summary>
        /// Clears the loop flag, then checks the thread state every 200 ms; the check at i = 11,
        /// after about 2.2 s of sleeping, aborts the thread instead. The loop ends once the thread
        /// is Stopped or Aborted, and the field is cleared so StartReaderEvents can start a new
        /// thread.
        /// </summary>
        public void StopReaderEvents()
        {
            if (m_ReaderThread == null) return;

            int nTimeout = 10; // checks, 200 ms apart
            int i = 0;
            Boolean bStop = false;
            m_bRunReaderDetection = false;
            do
            {
                if (i > nTimeout)
                {
                    m_ReaderThread.Abort();
                    break;
                }
                if (m_ReaderThread.ThreadState == ThreadState.Aborted ||
                    m_ReaderThread.ThreadState == ThreadState.Stopped)
                {
                    bStop = true;
                }
                Thread.Sleep(200);
                i++;
            }
            while (!bStop);
            m_ReaderThread = null;
        }

        /// <summary>
        /// Writes each byte as two upper-case hex digits; nMaxLen 0 means the whole array, and
        /// larger values are clamped to its length. Example: {0x3B,0xBF,0x11} gives "3BBF11", with
        /// nMaxLen 2 gives "3BBF", and with nMaxLen 9 still "3BBF11".
        /// </summary>
        public static String byteArrayToHexString(Byte[] data, uint nMaxLen = 0)
        {
            String sRet = "";
            uint nCount = (nMaxLen > 0 ? (nMaxLen <= (uint)data.Length ? nMaxLen : (uint)data.Length) : (uint)data.Length);
            for (int i = 0; i < nCount; i++)
            {
                sRet += data[i].ToString("X2");
            }
            return sRet;
        }

        /// <summary>
        /// Opens a user-scope context, asks once for this reader's state with a zero timeout, and
        /// releases the context again; starting from UNAWARE makes the returned event state and ATR
        /// describe the reader as it is now.
        /// </summary>
        public SCard.SCard_ReaderState GetReaderStatus()
        {
     
            // Make the array defining the Reader State
            SCard_ReaderState[] State = new SCard_ReaderState[1];

            // Set Elements of the Structure
            State[0].m_dwCurrentState = (uint)SCard.CARD_STATE.UNAWARE;
            State[0].m_szReader = m_strReader;

            // Query the current status
            EstablishContext(SCOPE.User);
            SCardGetStatusChange(hContext, 0, State, 1);
            ReleaseContext();
            return State[0];

        }

 


        #region READER_ReaderIsReady
        /// <summary>
        /// Flags for if bit of the state of reader indicate that there is
        /// a valid smartcard present and powered up in the reader.
        /// </summary>
        /// <param name="state"></param>
        /// <returns></returns>
        public static Boolean IsReady(SCard.SCard_ReaderState state)
        {
            // The flags are tested in order, so UNKNOWN, UNAVAILABLE or EMPTY yield false even
            // when PRESENT is also set; only PRESENT without those three yields true.
            if ((state.m_dwEventState & (uint)SCard.CARD_STATE.UNKNOWN) == (uint)SCard.CARD_STATE.UNKNOWN)
            {
                return false;
            }

            if ((state.m_dwEventState & (uint)SCard.CARD_STATE.UNAVAILABLE) == (uint)SCard.CARD_STATE.UNAVAILABLE)
            {
                return false;
            }

            if ((state.m_dwEventState & (uint)SCard.CARD_STATE.EMPTY) == (uint)SCard.CARD_STATE.EMPTY)
            {
                return false;
            }

            if ((state.m_dwEventState & (uint)SCard.CARD_STATE.PRESENT) == (uint)SCard.CARD_STATE.PRESENT)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region IsGoodCard
        /// <summary>
        /// Compares only the leading ATR bytes, limited to m_cbAtr, and sets nVer as a side effect;
        /// the first two prefixes both map to 0.
        /// </summary>
        public Boolean IsGoodCard(SCard.SCard_ReaderState state)
        {
            String sATR = byteArrayToHexString(state.m_rgbAtr, state.m_cbAtr);

            if (sATR.StartsWith("3BBF11008131FE45455041") || sATR.StartsWith("3BBF11008131FE454D4341"))
            {	//	3BBF11008131FE45455041 3BBF11008131FE454D4341
                nVer = 0;
            }
            else if (sATR.StartsWith("3BDF18008131FE58803190"))
            {	//	3B DF 18 00 81 31 FE 58 80 31 90	
                nVer = 1;
            }
            else if (sATR.StartsWith("3BDF96FF910131FE468031"))
            {	//	3B DF 96 FF 91 01 31 FE 46 80 31	
                nVer = 2;
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion

        #region getBuffer
        /// <summary>
        /// Selects the card variant's file path, then reads the selected file in 256-byte steps and
        /// returns the concatenated data. Returns null when a checked select fails; it needs an
        /// open connection and nVer from IsGoodCard.
        /// </summary>
        private Byte[] getBuffer(Boolean onlyFirst)
        {
            APDUCommand HealthCommandSelectMF,
                        HealthCommandSelect,
                        HealthCommandReadBinary;

            APDUResponse r = null;

            if (nVer == 0)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x70 });

                r = Transmit(HealthCommandSelectMF);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }
                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xC0, 0x02 });
                r = Transmit(HealthCommandSelect);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }
            }
            else if (nVer == 1)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });
                // The status of this first select is not checked; only the two selects after it
                // must succeed.
                r = Transmit(HealthCommandSelectMF);
                // check status immer 6B00

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x01 });
                r = Transmit(HealthCommandSelect);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xC0, 0x00 });
                r = Transmit(HealthCommandSelect);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }
            }
            else if (nVer == 2)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });
                r = Transmit(HealthCommandSelectMF);
                // check status immer 6B00

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x01 });
                r = Transmit(HealthCommandSelect);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xC0, 0x00 });
                r = Transmit(HealthCommandSelect);
                if (r.Status != SW_SUCCESS)
                {
                    return null;
                }
            }

            Byte[] rBinary = null;
            using (MemoryStream m = new MemoryStream())
            {
                // The offset i goes into P1 as its high byte and P2 as its low byte, so i = 0x200
                // sends P1 0x02 and P2 0x00. The loop stops at the first non-success status, so a
                // file that fails at once yields an empty array, not null.
                for (int i = 0; ; i += 0x100)
                {
                    HealthCommandReadBinary = new APDUCommand(0x00, 0xB0, (Byte)(i >> 8), (Byte)i, null);
                    APDUResponse r1 = Transmit(HealthCommandReadBinary);
                    if (r1.Status != SW_SUCCESS) break;
                    m.Write(r1.Data, 0, r1.Data.Length);
                    if (onlyFirst) break; // reading 256 bytes only, because we looking for serial
                }
                rBinary = m.ToArray();
            }

            return rBinary;
        }
        #endregion

        #region APIAnbieter

        /// <summary>
        /// Checks whether a supported card is inserted and returns its provider type
        /// </summary>
        /// <returns>AT1 if a supported card is inserted, else null</returns>
        public String ReadAnbieter()
        {
            // The prefixes tested below are the same ones IsGoodCard accepts, so any card passing
            // both checks returns "AT1"; the IsGoodCard call also sets nVer for later calls.
            SCard_ReaderState state = this.GetReaderStatus();
            String sATR = byteArrayToHexString(state.m_rgbAtr, state.m_cbAtr);
            if (!IsReady(state)) return null;
            if (!IsGoodCard(state)) return null;
            if (sATR.StartsWith("3BBF11008131FE45455041") || sATR.StartsWith("3BBF11008131FE454D4341") || sATR.StartsWith("3BDF18008131FE58803190") || sATR.StartsWith("3BDF96FF910131FE468031"))
            {
                return "AT1";
            }

            return null;
        }

        #endregion

        #region ReadCIN

        /// <summary>
        /// Connects, selects the variant's path and returns the first read binary from offset 0 as
        /// a hex string, or null when the card is not ready, not recognised, or a checked command
        /// fails.
        /// </summary>
        public String ReadCIN()
        {
            SCard_ReaderState state = this.GetReaderStatus();
            if (!IsReady(state)) return null;
            if (!IsGoodCard(state)) return null;

            this.Connect(m_strReader, SHARE.Shared, PROTOCOL.T1);

            APDUCommand HealthCommandSelectMF,
                        HealthCommandSelectDF1,
                        HealthCommandSelect,
                        HealthCommandReadBinary;

            APDUResponse r = null;
            if (nVer == 0)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x71 });
                r = Transmit(HealthCommandSelectMF);
                HealthCommandSelectDF1 = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xD0, 0x01 });
                r = Transmit(HealthCommandSelectDF1);
            }
            else if (nVer == 1)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });
                r = Transmit(HealthCommandSelectMF);

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xD0, 0x01 });
                r = Transmit(HealthCommandSelect);
            }
            else if (nVer == 2)
            {
                HealthCommandSelectMF = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });
                r = Transmit(HealthCommandSelectMF);

                HealthCommandSelect = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xD0, 0x01 });
                r = Transmit(HealthCommandSelect);
            }

            // Only the status of the last select in each branch is checked; with nVer outside 0..2
            // no select is sent, r stays null and is mapped to 0, so the method disconnects and
            // returns null.
            if ((r == null ? 0 : r.Status) != SW_SUCCESS)
            {
                Disconnect(DISCONNECT.Leave);
                return null;
            }

            HealthCommandReadBinary = new APDUCommand(0x00, 0xB0, 0x00, 0x00, null);
            r = Transmit(HealthCommandReadBinary);

            // The card is released before the status check, so both exit paths leave the
            // connection closed.
            Disconnect(DISCONNECT.Leave);

            if (r.Status != SW_SUCCESS)
            {
                return null;
            }
            return byteArrayToHexString(r.Data);
        }

        #endregion ReadCIN

        #region ReadSerial

        /// <summary>
        /// Reads only the first block and takes the byte at index 14 as a length, then that many
        /// following bytes as a big-endian number. Example: buffer[14] = 3 and bytes 15..17 = 0x01,
        /// 0x02, 0x03 give 0x010203, returned as "10203" because "X" drops leading zeros. With more
        /// than 8 length bytes the earliest ones are shifted out of the UInt64.
        /// </summary>
        public String ReadSerial()
        {
            try
            {
                SCard_ReaderState state = this.GetReaderStatus();
                if (!IsReady(state)) return null;
                if (!IsGoodCard(state)) return null;

                Connect(m_strReader, SHARE.Shared, PROTOCOL.T1);

                String returnValue = null;

                Byte[] buffer = getBuffer(true);
                if (buffer != null && buffer.Length > 14)
                {
                    Byte len = buffer[14];
                    UInt64 nSerial = 0;
                    for (int i = 0; i < len; i++)
                    {
                        nSerial = (nSerial << 8) + buffer[15 + i];
                    }
                    returnValue = nSerial.ToString("X");
                }
                Disconnect(DISCONNECT.Leave);

                return returnValue;
            }
            catch (Exception e)
            {
                // Any exception, including an index past the buffer end when the length byte
                // exceeds the data, comes back as text starting "ReadSerial: " rather than null,
                // and Disconnect is skipped; RunReaderDetection stores this text as the serial.
                return "ReadSerial: " + e.Message;
            }
        }

        #endregion

        #region ReadCertificate

        /// <summary>
        /// Reads every block of the variant's file and passes the bytes to X509Certificate2; a
        /// failed select gives a null buffer and so a null result.
        /// </summary>
        public X509Certificate2 ReadCertificate()
        {

            SCard_ReaderState state = this.GetReaderStatus();
            if (!IsReady(state)) return null;
            if (!IsGoodCard(state)) return null;

            X509Certificate2 retval = null;

            Connect(m_strReader, SHARE.Shared, PROTOCOL.T1);
            Byte[] buffer = getBuffer(false);
            if (buffer != null) retval = new X509Certificate2(buffer);
            Disconnect(DISCONNECT.Leave);
            return retval;
        }
        #endregion

        #region certToString
        /// <summary>
        /// Lists version and serial, then splits issuer and subject at each comma and puts every
        /// trimmed part on its own indented line under its label, then the two validity dates.
        /// </summary>
        public static String certToString(X509Certificate2 cert)
        {
            String[] Issuer = cert.Issuer.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            String[] Subject = cert.Subject.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            String sRet = "";
            sRet += "Version:    " + cert.Version + Environment.NewLine;
            sRet += "Serial:     " + cert.SerialNumber + Environment.NewLine;
            sRet += "Aussteller: " + Environment.NewLine;
            foreach (String s in Issuer) sRet += "     " + s.Trim() + Environment.NewLine;
            sRet += "Antragsteller: " + Environment.NewLine;
            foreach (String s in Subject) sRet += "     " + s.Trim() + Environment.NewLine;
            sRet += "Datum:      " + cert.GetEffectiveDateString() + Environment.NewLine +
                "Gültig bis: " + cert.GetExpirationDateString() + Environment.NewLine;
            return sRet;
        }
        #endregion 

        #region Signiere

        /// <summary>
        /// Hashes the UTF-8 bytes of strInput with SHA-256 and sends the variant's command sequence
        /// carrying that hash; each response overwrites the previous one, so only the last is
        /// checked. Unlike the read methods it opens no connection itself and relies on nVer from
        /// an earlier IsGoodCard.
        /// </summary>
        public String Signiere(String strInput, out String strSig)
        {
            strSig = "";
            DateTime now = DateTime.UtcNow;

            Byte[] arrInput = System.Text.Encoding.UTF8.GetBytes(strInput);

            SHA256Managed sha = new SHA256Managed();
            Byte[] hash = sha.ComputeHash(arrInput, 0, arrInput.Length);

            APDUCommand SigCommand;
            APDUResponse SigResp = null;

            if (nVer == 0)
            {
                SigCommand = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x70 });
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x22, 0x41, 0xB6, TLV);  // MSE_SET
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x20, 0x00, 0x81, new Byte[] { 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x00, 0x00 });
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x2A, 0x90, 0x81, hash, 0);  // gibt den hash zum signieren
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, null);
                SigResp = Transmit(SigCommand);
            }
            else if (nVer == 1)
            {
                SigCommand = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });

                SigResp = Transmit(SigCommand);
                SigCommand = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x01 });
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x20, 0x00, 0x81, new Byte[] { 0x26, 0x12, 0x34, 0x56, 0xFF, 0xFF, 0xFF, 0xFF }); // PIN eingeben
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, hash, 0x40); // signieren
                SigResp = Transmit(SigCommand);
            }
            else if (nVer == 2)
            {
                SigCommand = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0x3F, 0x00 });
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0xA4, 0x00, 0x0C, new Byte[] { 0xDF, 0x01 });
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x20, 0x00, 0x8A, new Byte[] { 0x26, 0x12, 0x34, 0x56, 0xFF, 0xFF, 0xFF, 0xFF }); // PIN eingeben
                SigResp = Transmit(SigCommand);

                SigCommand = new APDUCommand(0x00, 0x2A, 0x9E, 0x9A, hash, 0x40); // signieren
                SigResp = Transmit(SigCommand);
            }
            // On status 0x9000 with a non-empty data field, strSig receives that data as Base64;
            // otherwise it stays empty.
            if (SigResp != null && SigResp.Status == SW_SUCCESS)
            {
                if (SigResp.Data.Length > 0)
                    strSig = Convert.ToBase64String(SigResp.Data);
            }
            // Reports the last response and the milliseconds elapsed since the start; with nVer
            // outside 0..2 no command is sent, SigResp stays null and the message carries nVer,
            // for example -1 before any IsGoodCard.
            if (SigResp != null) return SigResp.ToString() + " Dauer=" + (DateTime.UtcNow - now).TotalMilliseconds.ToString() + " ms";
            return String.Format("ungültige Version: {0}", nVer);
        }
        #endregion 
    }
}
