/*
 * Wraps file access in retry loops so that files briefly held by others are waited for instead of
 * failing at once. Open is the core: it retries one specific HRESULT every 100 ms until a
 * deadline, pumping window messages meanwhile, and returns null instead of throwing when opening
 * fails. The read and write helpers all go through Open and return quietly when it gives null.
 * ReadLines and ReadLastLine handle whole-file and tail reading of line-based text.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Kassa
{
    public class SafeReadWrite
    {
        public static LogFormat logDelegate = null;

        private static void Log(string strFormat, params object[] args)
        {
            if (null != logDelegate)
                logDelegate(strFormat, args);
        }

        public static Stream Open(String strFileName, FileMode mode, FileAccess access, FileShare share)
        {
            // Retries are 100 ms apart until a deadline of 15 seconds, or 20 seconds for paths
            // that start with two separators, such as UNC paths.
            int msec = 100;
            DateTime dt;
            Boolean bException = true;
            if (strFileName == null || strFileName.Length == 0)
                return null;
            int hres = 0;
            string Message = "";
            string strExcep = "";
            Stream s = null;
            int nSekTimeOut = 15;
            if (strFileName.StartsWith(new String(Path.DirectorySeparatorChar, 2)))
                nSekTimeOut = 20;

            // In append mode, the directory and an empty file are created first. Only the one
            // HRESULT is retried. Any other failure here throws instead of returning null.
            if ((mode == FileMode.Append) && !File.Exists(strFileName))
            {
                dt = DateTime.UtcNow.AddSeconds(nSekTimeOut);
                while (DateTime.UtcNow < dt)
                {
                    string Dir = System.IO.Path.GetDirectoryName(strFileName);
                    try
                    {
                        if (!Directory.Exists(Dir))
                        {
                            Log("SafeReadWrite.Open: (" + strFileName + ") Verzeichnis '" + Dir + "' erstellen");
                            Directory.CreateDirectory(Dir);
                        }
                    }
                    catch (Exception eCreateDir)
                    {
                        hres = Marshal.GetHRForException(eCreateDir);
                        if ((hres == -2147024864) && DateTime.UtcNow < dt)
                        {
                            // DoEvents keeps a Windows Forms UI responsive while this thread
                            // sleeps.
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(msec);
                            continue;
                        }
                        Log("SafeReadWrite.Open({0}): - Create Dir ({1}) HRES = {2} {3} {4}", strFileName, Dir,
                        hres, eCreateDir.GetType().ToString(), eCreateDir.Message);
                        throw new Exception("SafeReadWrite.Open - Create Dir: Path(" + strFileName + ")", eCreateDir);
                    }
                    try
                    {
                        if (!File.Exists(strFileName))
                        {
                            Log("SafeReadWrite.Open: (" + strFileName + ") Datei erstellen");
                            File.Create(strFileName).Close();
                        }
                    }
                    catch (Exception e)
                    {
                        hres = Marshal.GetHRForException(e);
                        if ((hres == -2147024864) && DateTime.UtcNow < dt)
                        {
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(msec);
                            continue;
                        }
                        Log("SafeReadWrite.Open({0}): - Create File ({1}) HRES= {2} {3} {4}", strFileName, strFileName,
                        hres, e.GetType().ToString(), e.Message);
                        throw new Exception("SafeReadWrite.Open - Create File (" + strFileName + ")", e);
                    }
                    break;
                }
            }

            dt = DateTime.UtcNow.AddSeconds(nSekTimeOut);

            bException = false;
            int count = 0;
            while (DateTime.UtcNow < dt)
            {
                try
                {
                    s = File.Open(strFileName, mode, access, share);
                }
                catch (Exception eOpen)
                {
                    if (s != null)
                    {
                        s.Dispose();
                        s = null;
                    }
                    hres = Marshal.GetHRForException(eOpen);
                    Message = eOpen.Message;
                    strExcep = eOpen.GetType().ToString();
                    // Any other error ends the loop at once and is logged below with "Exception
                    // vor Timeout".
                    if ((hres != -2147024864))
                    {
                        bException = true;
                        break;
                    }

                    Application.DoEvents();
                    System.Threading.Thread.Sleep(msec);
                    count++;
                    int imsec = count * msec;
                    // count*100 is a whole second on every 10th retry, so a waiting open logs
                    // about once per second.
                    if (imsec >= 1000 && imsec % 1000 == 0)
                    {
                        Log(String.Format("SafeReadWrite.Open: ({0}) Sleep({1} ms) Max: {2} ms; access = {3}", 
                            strFileName, count * msec, nSekTimeOut*1000, Enum.GetName(typeof(FileAccess),access)));
                    }
                    continue;
                }
                break;
            }

            // A stream that opened only after the deadline had passed is also disposed, and null
            // is returned.
            if (((s == null) && Message.Length > 0)
            || (DateTime.UtcNow > dt))
            {
                if (s != null)
                    s.Dispose();
                s = null;
                if (DateTime.UtcNow > dt)
                    Log("SafeReadWrite.Open: (" + strFileName + ") Timeout Ueberschritten");

                Log("SafeReadWrite.Open: (" + strFileName + ")" + "\n" + (bException ? "Exception vor Timeout\n" : "") + " (" + hres.ToString("x") + ") " + strExcep + " - " + Message + (DateTime.UtcNow > dt ? " Timeout Ueberschritten" : ""));
            }
            return s;
        }

        /// <summary>
        /// The reader must not have been read from yet, because seeking the base stream does not
        /// clear its buffer. With nEnde set, reading starts nEnde bytes before the end and the
        /// first line, usually partial, is dropped. Example: a 1000-byte file and nEnde 200 start
        /// at byte 800. The first line is dropped even when the file is shorter than nEnde. Empty
        /// lines are never returned.
        /// </summary>
        public static List<string> ReadLines(StreamReader reader, int nEnde)
        {
            List<string> lines = new List<string>();
            if (nEnde != 0)
            {
                if (reader.BaseStream.Length > nEnde)
                {
                    reader.BaseStream.Seek(reader.BaseStream.Length - nEnde, SeekOrigin.Begin);
                }
            }
            string line = string.Empty;
            Boolean bFirstLn = nEnde != 0;
            while ((line = reader.ReadLine()) != null)
            {
                if (line.Length != 0)
                {
                    if (bFirstLn == false)
                    {
                        lines.Add(line);
                    }
                    else
                    {
                        bFirstLn = false;
                    }
                }
            }
            return lines;
        }

        public static List<string> Read(string FileName, Encoding encoding)
        {
            List<string> lines = new List<string>();
            // A missing file or a failed open both give an empty list.
            if (!File.Exists(FileName))
                return lines;
            System.IO.Stream s = Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (s == null)
                return lines;

            StreamReader reader = new StreamReader(s, encoding);
            lines = ReadLines(reader, 0);
            reader.Close();

            s.Close();
            return lines;
        }

        public static string ReadLastLine(string FileName)
        {
            System.IO.Stream s = Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (s == null)
                return null;
            if (s.Length == 0)
            {
                s.Close();
                return null;
            }

            // The file must end with CR or LF. Otherwise null is returned.
            s.Position = s.Length - 1;
            int c = s.ReadByte();
            switch (c)
            {
                case 10:
                case 13:
                    s.Position--;
                    // Walks back from before the final line break to the previous LF. Example: for
                    // "a\nbc\n", the scan stops after the LF at byte 1, reads "bc\n" and returns
                    // "bc". With no earlier LF, the whole file is returned.
                    while (s.Position > 0)
                    {
                        s.Position--;
                        c = s.ReadByte();
                        if (c < 0)
                            throw new IOException("Error reading from file at " + FileName);
                        if (c == 0x0A) break;
                        else s.Position--;
                    }
                    byte[] data = new BinaryReader(s).ReadBytes((int)(s.Length - s.Position));
                    s.Close();
                    return Encoding.UTF8.GetString(data).Trim(new char[] { '\x0A', '\x0D' });
            }
            s.Close();
            return null;
        }

        public static void Write(string FileName, List<string> wr, FileShare share = FileShare.None, Encoding encoding = null)
        {
            // FileMode.Create replaces any existing content. Without an encoding, UTF-8 is written
            // with no byte-order mark.
            System.IO.Stream s = Open(FileName, FileMode.Create, FileAccess.Write, share);
            if (s == null)
                return;
            StreamWriter TextWriter = new StreamWriter(s, encoding == null ? new UTF8Encoding(false) : encoding);
            for (int i = 0; i < wr.Count; i++)
            {
                TextWriter.WriteLine(wr[i]);
            }
            TextWriter.Close();
            s.Close();
        }

        public static void Write(String FileName, String wr, FileShare share = FileShare.None, Encoding encoding = null)
        {
            // Appends one line. Encoding.UTF8 has a byte-order mark, which StreamWriter writes
            // only at position 0, so it appears only at the start of an empty file.
            System.IO.Stream s = Open(FileName, FileMode.Append, FileAccess.Write, share);
            if (s == null)
                return;
            StreamWriter TextWriter = new StreamWriter(s, encoding == null ? Encoding.UTF8 : encoding);
            TextWriter.WriteLine(wr);
            TextWriter.Close();
            s.Close();
        }
    }
}
