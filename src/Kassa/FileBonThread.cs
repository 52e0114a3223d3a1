/*
 * Sends lists of Bon lines to a server over TCP, and also runs that server on a background thread.
 * On the sending side, AddListe calls CallServer, which writes a 32-byte text header and one
 * fixed-length binary record per Bon. It sends this to the configured workstation on port 24154,
 * reads until the server closes, and decodes a SignaturRet. AddListe then copies the returned
 * BelegNummer, date and signature fields onto the local lines. On the receiving side, Start
 * creates a thread running DoWork, which listens on the same port, answers Ping and BelegNummer
 * requests directly, and passes received records to the shared FileBon. RequestStop sets the
 * volatile _shouldStop flag that both DoWork loops check.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Linq;
using System.Threading;
using System.ComponentModel;
using System.Data;
using System.Runtime.InteropServices;

namespace Kassa
{
    public class FileBonThread
    {
        /// <summary>
        /// Set by RequestStop and cleared by Start. It is volatile so that DoWork's loops on the
        /// worker thread see a change without locking. It is only checked between polls and
        /// blocking calls, not during them.
        /// </summary>
        volatile bool _shouldStop;
        /// <summary>
        /// The single worker thread running DoWork. It is null until Start creates it, and
        /// RequestStop resets it to null once it is no longer alive.
        /// </summary>
        private System.Threading.Thread TCP_Thread;

        /// <summary>
        /// Master data that each call turns into a DatenKassaFO (workstation address, RKSV mode);
        /// it also supplies KassenID and TagEnde for dating the lines.
        /// </summary>
        private FileStamm StammDaten;
        /// <summary>
        /// Target store for the Bon lists that DoWork decodes on the server side.
        /// </summary>
        private FileBon BonDaten;

        /// <summary>
        /// Shared by every instance; while it is null, Log drops all messages.
        /// </summary>
        public static LogFormat logDelegate;

        private static void Log(string strFormat, params object[] args)
        {
            if (logDelegate != null) logDelegate(strFormat, args);
        }
        public FileBonThread(FileStamm _StammDaten, FileBon _BonDaten)
        {
            StammDaten = _StammDaten;
            BonDaten = _BonDaten;
        }
        /// <summary>
        /// Sends the list to the workstation from the master data and merges the server's answer
        /// into bonList in place. When the reply carries no bon, bonList is returned untouched and
        /// only sret reports the outcome.
        /// </summary>
        public SignaturRet AddListe(BonListe bonList, FileBon.BonArt art)
        {
            SignaturRet sret = new SignaturRet();
            DatenKassaFO kassaDaten = new DatenKassaFO(StammDaten, new LogFormat(Globals.KassaLog.ErrorFormat));

            sret = CallServer(kassaDaten.Workstation, art, bonList);
            if (sret.bon != null)
            {
                // In RKSV mode the result is marked signable. If the server could not sign, an
                // info line goes in at index 0 so it comes first, with the same KassenID and date
                // rules as the other lines.
                if (kassaDaten.RKSV_Mode)
                {
                    sret.cansign = true;
                    if (!sret.signiert)
                    {
                        Bon info = new Bon(Bon.BonArt.Bar, Bon.Zeile.Info, "Sicherheitseinrichtung ausgefallen", 0);
                        info.KassenID = StammDaten.KassenID;
                        info.setDate(sret.bon.BelegDatumUhrzeit, StammDaten.TagEnde, Globals.StammDaten.TagEnde24h);
                        bonList.Insert(0, info);
                    }
                }
                // Every line, including an inserted info line, takes the BelegNummer and timestamp
                // chosen by the server, so all lines of one receipt agree.
                bonList.ForEach(new Action<Bon>(b => { b.BelegNummer = sret.bon.BelegNummer; }));
                bonList.ForEach(new Action<Bon>(b => { b.setDate(sret.bon.BelegDatumUhrzeit, StammDaten.TagEnde, Globals.StammDaten.TagEnde24h); }));

                // Only the first line for which FileBon.IsSummenZeile is true receives the
                // server's Umsatz and signature chain (previous signature, signature, certificate
                // serial). If there is no such line, these values are not stored in the list.
                var summenzeile = bonList.Find(b=>{return FileBon.IsSummenZeile(b.bonArt,b.ZeileArt);});
                if (summenzeile != null)
                {
                    summenzeile.Umsatz = sret.bon.Umsatz;
                    summenzeile.Base64SignaturPrev = sret.bon.Base64SignaturPrev;
                    summenzeile.Base64Signatur = sret.bon.Base64Signatur;
                    summenzeile.CertSerial = sret.bon.CertSerial;
                }
            }
            return sret;
        }
        /// <summary>
        /// Frame layout: 32 bytes of header text, then one Bon.SatzLaenge-byte record per line.
        /// Example: task Beleg with 3 lines gives "Beleg;" plus the number 3*SatzLaenge plus ";",
        /// padded with spaces to 32 characters. With bons null the count field is empty and only
        /// the header is sent.
        /// </summary>
        public SignaturRet CallServer(string strWorkstation, FileBon.BonArt aufgabe, BonListe bons)
        {
            SignaturRet sret = new SignaturRet();

            // erstelle Buffer
            MemoryStream bufWrk = new MemoryStream();

            string strHeader = Enum.GetName(typeof(FileBon.BonArt), aufgabe) + ";" + ((bons != null) ? (bons.Count * Bon.SatzLaenge).ToString() : "") + ";";
            // Write copies exactly the first 32 bytes, which is the fixed block DoWork reads
            // before any records.
            strHeader = strHeader.PadRight(32);
            byte[] header = Encoding.UTF8.GetBytes(strHeader);
            bufWrk.Write(header, 0, 32);

            // erstelle Buffer
            if (bons != null)
            {
                for (int i = 0; i < bons.Count; ++i)
                {
                    // toBinary receives the line index i; DoWork passes the same index to
                    // fromBinary when it decodes the record.
                    byte[] bonRaw = bons[i].toBinary(i);
                    bufWrk.Write(bonRaw,0,bonRaw.Length);
                }
            }
            // TCP Partner aus StammDaten:Workstation einlesen
            string retMessage = "";
            // An empty stream means resolving, connecting or sending failed, or no reply arrived
            // within the wait. In that case sret stays as constructed.
            MemoryStream res = CallServer(strWorkstation, bufWrk, strHeader, ref retMessage);
            if (res.Length > 0)
            {
                try
                {
                    // The reply is the SignaturRet that DoWork encodes with toBinary.
                    sret.fromBinary(res.GetBuffer());
                    // Only failures and unsigned Beleg results are logged; unsigned results of
                    // other tasks pass silently.
                    if (!sret.success || (!sret.signiert && aufgabe == FileBon.BonArt.Beleg))
                    {
                        Log("FileBonThread:CallServer() sret:{0}, succsess = {1}, signiert = {2}", sret.Message, sret.success, sret.signiert);
                    }
                }
                catch(Exception e)
                {
                    // A reply that cannot be decoded is logged, and sret is returned as far as it
                    // was filled. The exception does not reach the caller.
                    Log("FileBonThread:CallServer SignaturRet.fromBinary(\"{0}\",BonListe,{1}) {2} {3}", strWorkstation, Enum.GetName(typeof(FileBon.BonArt), aufgabe), e.GetType(), e.Message);
                }
            }
            return sret;
        }
        /// <summary>
        /// Versucht, mit der im strWorkstation encodierten Adresse eine Verbindung herzustellen.
        /// </summary>
        /// <param name="strWorkstation">Zieladresse als IPv4-/IPv6-Adresse oder Hostname</param>
        /// <param name="buffer">Daten, die zum Server gesendet werden.</param>
        /// <param name="strHeader"></param>
        /// <param name="retMessage">Informationen über den Verbindungsaufbau, für Debugausgaben.</param>
        /// <returns>Leerer Stream, wenn ein Fehler auftrat.</returns>
        public static MemoryStream CallServer(string strWorkstation, MemoryStream buffer, string strHeader, ref string retMessage)
        {
            // res is the only result. Every failure path returns it empty, so callers test Length
            // to detect failure.
            MemoryStream res = new MemoryStream();
            byte[] bufRd = new byte[1024];
            IPHostEntry hostInfo = new IPHostEntry();
            IPAddress ipAddr = new IPAddress(0);
            IPEndPoint remoteEP = null;
            Socket sender = null;
            bool tryIPV6;

            try
            {
                // Literal IPv4 or IPv6 addresses are parsed directly. Anything else goes through
                // DNS, taking the first IPv4 address, or else the first address of any family. An
                // empty AddressList throws here and ends in the catch below.
                UriHostNameType u = Uri.CheckHostName(strWorkstation);
                if ((u == UriHostNameType.IPv4) || (u == UriHostNameType.IPv6))
                {
                    ipAddr = IPAddress.Parse(strWorkstation);
                }
                else
                {
                    hostInfo = Dns.GetHostEntry(strWorkstation);
                    ipAddr = null;
                    for (int i = 0; i < hostInfo.AddressList.Length; ++i)
                    {
                        if (hostInfo.AddressList[i].AddressFamily == AddressFamily.InterNetwork)
                        {
                            ipAddr = hostInfo.AddressList[i];
                            break;
                        }
                    }
                    if (ipAddr == null)
                    {
                        ipAddr = hostInfo.AddressList[0];
                    }
                }
                // Same port that DoWork listens on.
                remoteEP = new IPEndPoint(ipAddr, 24154);
            }
            catch(Exception e)
            {
                // hr is the HRESULT tied to the exception, logged in hex next to its message.
                int hr = Marshal.GetHRForException(e);
                retMessage = string.Format("FileBonThread:CallServer Init:\"{0}\"\n\"{1}\"\nipAddr: {2}\nEndPoint: {3}\nException: {4} ({5:x}) {6}",
                                strWorkstation, strHeader, ipAddr, remoteEP, e.GetType(), hr, e.Message);
                Log(retMessage);
                return res;
            }

            // retMessage collects the target and each later failure for the caller, in addition to
            // what goes to Log.
            retMessage += string.Format("\n --> {0}", remoteEP);

            // Create a TCP socket.
            tryIPV6 = remoteEP.AddressFamily == AddressFamily.InterNetworkV6;
            // For an IPv6 target a dual-mode socket is tried first, with IPv6Only switched off. If
            // that throws, tryIPV6 is cleared and an IPv4 socket is built instead.
            if (tryIPV6)
            {
                try
                {
                    sender = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                    sender.ExclusiveAddressUse = false;
                    sender.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                }
                catch(Exception e)
                {
                    string logMessage = string.Format("FileBonThread::CallServer TryIPV6 {0}, {1}\n{2} --> Versuche IP V4",
                        strWorkstation, remoteEP, e.Message);
                    retMessage += "\n" + logMessage;
                    Log(logMessage);
                    tryIPV6 = false;                    
                }
            }

            if (!tryIPV6)
            {
                try
                {
                    sender = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    sender.ExclusiveAddressUse = false;
                }
                catch(Exception e)
                {
                    string logMessage = "FileBonThread::CallServer TryIPV4 - " + e.Message;
                    retMessage += "\n" + logMessage;
                    Log(logMessage);
                    tryIPV6 = false;                    
                }
            }
            // sender is still null only when both socket constructors threw.
            if (sender == null)
            {
                string logMessage = "FileBonThread::CallServer Socket sender = null";
                retMessage += "\n" + logMessage;
                Log(logMessage);
                return res;
            }
            try
            {
                // Connect to Remote EndPoint
                sender.Connect(remoteEP);

                // GetBuffer exposes the stream's whole underlying array, so the explicit Length
                // limits the send to the bytes written. Shutdown(Send) marks the end of the
                // request, which lets DoWork's receive loops see Receive return 0.
                int bytesSent = sender.Send(buffer.GetBuffer(), (int)buffer.Length, SocketFlags.None);
                sender.Shutdown(SocketShutdown.Send);

                if (bytesSent != buffer.Length)
                {
                    Log("FileBonThread:CallServer send(buffer,{0}) != {1} (bytesSent)", buffer.Length, bytesSent);
                }
                // The caller's buffer is closed on success, on send failure and on timeout, so it
                // cannot be reused after this call.
                buffer.Close();
            }
            catch (Exception e)
            {
                string logMessage = string.Format("FileBonThread:CallServer:\nremoteEP = {0} {1}", remoteEP, Enum.GetName(typeof(AddressFamily), remoteEP.AddressFamily));
                retMessage += "\n" + logMessage;
                Log(logMessage);
                int hr = Marshal.GetHRForException(e);
                logMessage = string.Format("FileBonThread:CallServer Send(\"{0}\",\"{1}\")\n{2}\n({3:x}) {4}", strWorkstation, strHeader, e.GetType(), hr, e.Message);
                retMessage += "\n" + logMessage;
                Log(logMessage);
                buffer.Close();
                sender.Close();
                return res;
            }

            try
            {
                // warte 5 sec auf Antwort 
                for (int nW = 0; nW < 50; nW++)
                {
                    // Waits about 5 seconds: 50 rounds of a 100-microsecond Poll plus a 100 ms
                    // Sleep. Poll's timeout is in microseconds, so almost all of the wait is the
                    // Sleep.
                    if (sender.Poll(100, SelectMode.SelectRead)) break;
                    Thread.Sleep(100);
                }
                // Last check. If nothing is readable yet, the call gives up and returns the empty
                // stream.
                if (!sender.Poll(50, SelectMode.SelectRead))
                {
                    buffer.Close();
                    sender.Close();
                    return res;
                }
                // The reply is read until the server closes, as it may come in several parts.
                int bytes;
                while ((bytes = sender.Receive(bufRd)) > 0)
                    res.Write(bufRd, 0, bytes);
                sender.Shutdown(SocketShutdown.Both);
                sender.Close();
            }
            catch (Exception e)
            {
                // A receive error after some data has arrived keeps those bytes in res, which is
                // still returned.
                int hr = Marshal.GetHRForException(e);
                string logMessage = string.Format("FileBonThread:CallServer(\"{0}\",\"{1}\" \n{2} ({3:x}) {4}", strWorkstation, strHeader, e.GetType(), hr, e.Message);
                retMessage += "\n" + logMessage;
                Log(logMessage);
                sender.Close();
            }

            return res;                
        }

        /// <summary>
        /// False if no worker was ever started or it has ended. Otherwise true only while it is
        /// Running or WaitSleepJoin.
        /// </summary>
        public bool IsAktiv()
        {
            if ((TCP_Thread == null) || (!TCP_Thread.IsAlive)) return false;
            // The worker spends most of its time polling or sleeping.
            return (TCP_Thread.ThreadState == ThreadState.Running || TCP_Thread.ThreadState == ThreadState.WaitSleepJoin);
        }
        /// <summary>
        /// Starts the listener only if this machine is the configured workstation or the machine
        /// named in Globals.AbrMachineName (TagAbschluss), and only if that entry's KassaServer
        /// flag equals bIsServer. Returns false when neither holds, when the worker is already
        /// running, or on any exception.
        /// </summary>
        public bool Start(bool bIsServer)
        {
            Log("FileBonThread::Start(bIsServer = {0})", bIsServer);

            try
            {
                DatenKassaFO kassaDaten = new DatenKassaFO(StammDaten, new LogFormat(Globals.KassaLog.ErrorFormat));

                // Nur Server oder Client Thread starten
                bool thisIsServer = (!string.IsNullOrEmpty(kassaDaten.Workstation) &&
                                     FileBon.IsLocalHost(kassaDaten.Workstation) &&
                                     bIsServer == kassaDaten.KassaServer);
                //         oder auf Kassen, wo ein TagAbschluss läuft
                StammSystem AbrStammSystem = Globals.StammDaten.getStammSystem(StammSystem.Key.TagAbschluss, false);
                bool thisIsTagAbschluss = (!string.IsNullOrEmpty(Globals.AbrMachineName) &&
                                     FileBon.IsLocalHost(Globals.AbrMachineName) &&
                                     bIsServer == AbrStammSystem.KassaServer);
                // Without either role, any running worker is asked to stop.
                if (!thisIsServer && !thisIsTagAbschluss)
                {
                    Log("FileBonThread::Stop - Kein Server");
                    RequestStop();
                    return false;
                }
                // starte Thread, wenn bisher nicht gestartet:
                if ((TCP_Thread == null) || (!TCP_Thread.IsAlive))
                {
                    // A thread that has finished cannot be started again, so a new Thread object
                    // is created.
                    TCP_Thread = new Thread(new ThreadStart(this.DoWork));
                }
                // An alive thread is never Unstarted, so calling Start while the worker runs
                // returns false and changes nothing.
                if (TCP_Thread.ThreadState != ThreadState.Unstarted) return false;
                // Cleared before starting, so DoWork's loops run even after an earlier
                // RequestStop.
                _shouldStop = false;
                TCP_Thread.Start();
                return true;
            }
            catch (Exception ex)
            {
                Log("FileBonThread::Start({0}) {1}\n{2}", bIsServer, ex.Message, ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Only sets the flag. It neither waits for nor interrupts the worker, which exits after
        /// its current poll or blocking call. If the worker is already gone, the reference is
        /// dropped so that Start builds a new thread.
        /// </summary>
        public void RequestStop()
        {
            _shouldStop = true;
            if ((TCP_Thread == null) || (!TCP_Thread.IsAlive))
            {
                TCP_Thread = null;
                return;
            }
            Log("FileBonThread::RequestStop");
        }
        /// <summary>
        /// The outer loop rebuilds the listening socket after any exception; the inner loop serves
        /// one connection per pass. Each connection sends a 32-byte header split on ';'. Ping,
        /// BelegNummer and BelegNummerRes are answered at once. Otherwise nBonBytes of records are
        /// read and stored through BonDaten.AddListe, and the resulting SignaturRet is sent back.
        /// </summary>
        private void DoWork()
        {
            // Error code of the last logged Win32Exception, so that the same error repeated on
            // every rebuild is logged only once. It is reset to 0 on each serving pass of the
            // inner loop.
            int logWarnFilter = 0;
            Log("FileBonThread: DoWork() - Start");
            while (!_shouldStop)
            {
                IPEndPoint localEndPoint;
                Socket listener;
                Socket handler = null;
                try
                {
                    // A dual-mode IPv6 socket accepts both IPv4 and IPv6 clients on port 24154. If
                    // it cannot be created, an IPv4-only listener is used.
                    localEndPoint = new IPEndPoint(IPAddress.IPv6Any, 24154);
                    listener = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.Tcp);
                    listener.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, 0);
                    listener.ExclusiveAddressUse = false;
                }
                catch(Exception e)
                {
                    Log("FileBonThread: localEndPoint, listener: " + e.Message);
                    localEndPoint = new IPEndPoint(IPAddress.Any, 24154);
                    listener = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    listener.ExclusiveAddressUse = false;
                }
                try
                {
                    listener.Bind(localEndPoint);
                    // Up to 10 pending connections are queued.
                    listener.Listen(10);
                    while (!_shouldStop)
                    {
                        // While Globals.CanRun() is false, no connection is accepted; clients wait
                        // in the backlog.
                        if (!Globals.CanRun())
                        {
                            Thread.Sleep(200);
                            continue;
                        }
                        logWarnFilter = 0;
                        SignaturRet sret = new SignaturRet();
                        FileBon.BonArt aufgabe = FileBon.BonArt.Beleg;
                        int nBonBytes = 0;

                        // A 100-microsecond Poll followed by a 100 ms Sleep rechecks the stop flag
                        // about ten times a second, and Accept is only called once a connection is
                        // pending.
                        if (!listener.Poll(100, SelectMode.SelectRead))
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                        handler = listener.Accept();

                        bool bStartValid = false;
                        byte[] bytes = new Byte[1024];
                        // Reads at most the 32 header bytes; the record data is read separately
                        // below.
                        int bytesRec = handler.Receive(bytes,32,System.Net.Sockets.SocketFlags.None);
                        String[] header = (Encoding.ASCII.GetString(bytes, 0, 32)).Split(';');
                        // At least two ';'-separated fields are needed. Besides the three
                        // commands, the only accepted first field is a BonArt name, followed by
                        // the byte count; only then are records read.
                        if (header.Length >= 2)
                        {
                            // Ping echoes the second header field back as UTF-8 and closes the
                            // connection without touching any data.
                            if (header[0] == "Ping")
                            {
                                handler.Send(Encoding.UTF8.GetBytes(header[1]));
                                Thread.Sleep(100);
                                handler.Shutdown(SocketShutdown.Both);
                                handler.Close();
                                continue;
                            }
                            // header[1] must parse as a BereichArt, otherwise the connection is
                            // closed without a reply. The number from FileBon.NeueBelegNummer goes
                            // back as the raw bytes of BitConverter.GetBytes, so the client must
                            // decode it with the same width and byte order.
                            if (header[0] == "BelegNummer")
                            {
                                BereichArt ba;
                                if (!Enum.TryParse<BereichArt>(header[1], out ba))
                                {
                                    handler.Close();
                                    continue;
                                }
                                byte[] r = BitConverter.GetBytes(FileBon.NeueBelegNummer(header[1], header[2].Trim(), true, false, 0));
                                handler.Send(r);
                                Thread.Sleep(100);
                                handler.Shutdown(SocketShutdown.Both);
                                handler.Close();
                                continue;
                            }
                            // Same as BelegNummer, but NeueBelegNummer also receives true and the
                            // expected number from header[3]; an unparsable value is passed as 0.
                            if (header[0] == "BelegNummerRes")
                            {
                                BereichArt ba;
                                if (!Enum.TryParse<BereichArt>(header[1], out ba))
                                {
                                    handler.Close();
                                    continue;
                                }
                                long expectedBelegNummer = 0;
                                long.TryParse(header[3].Trim(), out expectedBelegNummer);
                                byte[] r = BitConverter.GetBytes(FileBon.NeueBelegNummer(header[1], header[2].Trim(), true, true, expectedBelegNummer));
                                handler.Send(r);
                                Thread.Sleep(100);
                                handler.Shutdown(SocketShutdown.Both);
                                handler.Close();
                                continue;
                            }
                            // Neuer Header interpretieren
                            if (Enum.TryParse<FileBon.BonArt>(header[0], out aufgabe)
                                && Int32.TryParse(header[1].Trim(), out nBonBytes))
                            {
                                // Erwartete Daten im Buffer
                                bStartValid = true;
                            }
                        }

                        // A header that could not be read, or a count smaller than one record,
                        // makes the server drain the connection until the client stops sending. It
                        // then replies with a default SignaturRet.
                        if (!bStartValid || nBonBytes < Bon.SatzLaenge)
                        {
                            // alte Version
                            do 
                            {
                                // restliches Buffer wegwerfen
                                bytesRec = handler.Receive(bytes);
                            } while (bytesRec > 0);
                        }
                        else
                        {
                            // Copies at most nBonBytes; bytes beyond the announced count are
                            // dropped. Reading ends once nBonBytes are collected or the client
                            // closes its side.
                            MemoryStream rawStream = new MemoryStream();
                            int nRaw = 0;
                            bytesRec = handler.Receive(bytes);
                            do
                            {
                                int nCopy = Math.Min(bytesRec, nBonBytes - nRaw);
                                if (nCopy > 0)
                                {
                                    rawStream.Write(bytes, 0, nCopy);
                                    nRaw += nCopy;
                                }
                                bytesRec = handler.Receive(bytes);
                            } while (bytesRec > 0 && nRaw < nBonBytes);

                            BonListe _bons = new BonListe();

                            // numBons is the announced record count, capped by the records
                            // actually received, with a trailing partial record counted as one.
                            // Example: announced 3*SatzLaenge and received 2.5*SatzLaenge gives
                            // min(3, 2+1) = 3. SetLength then extends the stream with zero bytes,
                            // so the partial record decodes from a full slot.
                            int numBons = Math.Min(nBonBytes / Bon.SatzLaenge, nRaw / Bon.SatzLaenge + ((nRaw % Bon.SatzLaenge) != 0 ? 1 : 0));
                            rawStream.SetLength((long)numBons * Bon.SatzLaenge);
                            byte[] rawBons = rawStream.ToArray();
                            Log("FileBonThread:DoWork() {0} bons empfangen", numBons);
                            for (int i = 0; i < numBons; ++i)
                            {
                                Bon _bon = new Bon();
                                // Index i and offset i*SatzLaenge match toBinary(i) on the sending
                                // side.
                                _bon.fromBinary(rawBons, i, i * Bon.SatzLaenge, false, false);
                                _bons.Add(_bon);
                            }
                            // The decoded list is stored through the shared FileBon, and its
                            // SignaturRet becomes the reply that CallServer decodes.
                            sret = BonDaten.AddListe(_bons, aufgabe, true, "", false);
                            if (!sret.success || !sret.signiert)
                            {
                                Log("FileBonThread:DoWork() sret:{0}, succsess = {1}, signiert = {2}", sret.Message, sret.success, sret.signiert);
                            }
                        }
                        byte[] msg = sret.toBinary();
                        handler.Send(msg);
                        Thread.Sleep(100);
                        handler.Shutdown(SocketShutdown.Both);
                        handler.Close();
                    }
                    listener.Shutdown(SocketShutdown.Both);
                    listener.Close();
                }
                catch (Exception e)
                {
                    // Nothing is logged once a stop was requested. SocketException derives from
                    // Win32Exception, so a socket error with the same ErrorCode as the last logged
                    // one is also skipped.
                    if (!_shouldStop)
                    {
                        Win32Exception w = e as Win32Exception;
                        if (w == null || logWarnFilter != w.ErrorCode)
                        {
                            FileBonThread.Log("FileBonThread:DoWork() {0}\n{1}", e.Message, e.StackTrace);
                            if (w != null && logWarnFilter != w.ErrorCode) logWarnFilter = w.ErrorCode;
                        }
                    }
                    // Both sockets are closed. Unless stopping, the outer loop rebuilds the
                    // listener after 200 ms.
                    if (listener != null)
                    {
                        listener.Close();
                    }
                    handler?.Close();
                    if (_shouldStop) break;
                    Thread.Sleep(200);
                }
            }
        }
    }
}
