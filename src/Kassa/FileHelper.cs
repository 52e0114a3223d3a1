/*
 * Writes text lines to a target file that may change between calls, and provides static helpers
 * that read and write fields of fixed-layout byte records. ChkNeue must be called before WriteLine
 * or Write, which do nothing while no writer is open. Switching to a new path closes the old
 * writer and truncates the new file; repeating the same path keeps or reopens it in append mode.
 * The static read/write pairs use little-endian values at nOff and always advance nOff by the full
 * field width, even when raw is too short, so later fields keep their offsets.
 */
using System;
using System.Text;
using System.Collections;
using System.IO;
using System.Linq;

namespace Kassa
{
    public class FileHelper
    {
        /// <summary>
        /// Open writer for lastFile, or null before the first ChkNeue and after Close.
        /// </summary>
        private StreamWriter writer;
        private Encoding enc;
        /// <summary>
        /// Path the writer targets, compared by ChkNeue to detect a switch. Close leaves it set, so
        /// a later ChkNeue for the same path reopens that file with Append.
        /// </summary>
        public string lastFile;

        public FileHelper(Encoding encoding)
        {
            writer = null;
            lastFile = "";
            enc = encoding;
        }

        /// <summary>
        /// Prüft, ob in eine neue Datei geschrieben werden muss, und öffnet den Writer.
        /// </summary>
        /// <param name="destFile"></param>
        /// <param name="bForce"></param>
        /// <returns>true, wenn die Datei neu angelegt wurde.</returns>
        public bool ChkNeue(string destFile, bool bForce = false, string AppendOnEnd = null)
        {
            // A new path, bForce, or a missing file all reopen with FileMode.Create and return
            // true. Otherwise an open writer is kept, or a closed one is reopened with Append, and
            // false is returned. AppendOnEnd is written to the previous file just before switching
            // away, and only if a writer is open.
            bool new_file_created = bForce;
            if (lastFile != destFile)
            {
                if (writer != null && lastFile.Length > 0 && !string.IsNullOrEmpty(AppendOnEnd))
                    writer.WriteLine(AppendOnEnd);
                lastFile = destFile;
                new_file_created = true;
            }
            // A file deleted while its writer is open also forces a fresh writer created with
            // FileMode.Create.
            if (!File.Exists(destFile) | new_file_created)
            {
                if (writer != null) writer.Close();
                writer = null;
                new_file_created = true; // init own file marker.
            }
            if (writer == null)
            {
                writer = new StreamWriter(File.Open(destFile, new_file_created ? FileMode.Create : FileMode.Append), enc);
            }
            return new_file_created;
        }

        public void WriteLine(string strLine)
        {
            // Without an open writer from ChkNeue the line is silently dropped.
            if (writer == null) return;
            writer.WriteLine(strLine);
        }
        public void Write(string strLine)
        {
            if (writer == null) return;
            writer.Write(strLine);
        }
        /// <summary>
        /// A second call does nothing, because writer is already null.
        /// </summary>
        public void Close()
        {
            if (writer == null) return;
            writer.Close();
            writer.Dispose();
            writer = null;
        }

        /// <summary>
        /// Reads a text field of len bytes. Decoding stops at the first zero byte or at the end of
        /// raw, and trailing spaces are trimmed. Example: bytes 'A','B',0 in a field of len 10 give
        /// "AB", and nOff advances by 10.
        /// </summary>
        public static string str(byte[] raw, ref int nOff, int len)
        {
            int n = nOff;
            for (; n < nOff + len && n < raw.Length; ++n)
            {
                if (raw[n] == 0) break;
            }
            n -= nOff;
            string wrk = System.Text.Encoding.UTF8.GetString(raw, nOff, n).TrimEnd(new char[] { ' ' });
            // If UTF-8 decoding produced the replacement character U+FFFD (65533), the same bytes
            // are decoded again as Windows-1252.
            if (wrk.Contains(Convert.ToChar(65533)))
            {
                wrk = System.Text.Encoding.GetEncoding("Windows-1252").GetString(raw, nOff, n).TrimEnd(new char[] { ' ' });
            }
            nOff += len;
            return wrk;
        }
        /// <summary>
        /// Writes the UTF-8 bytes of str and fills the rest of the field with zeros; text longer
        /// than len bytes is cut at len. Null or empty text writes len zeros. Nothing is written
        /// past the end of raw.
        /// </summary>
        public static void str(byte[] raw, string str, ref int nOff, int len)
        {
            int i = 0;
            if (!String.IsNullOrEmpty(str))
            {
                byte[] ostr = Encoding.UTF8.GetBytes(str);
                for (i = 0; nOff + i < raw.Length && i < len; i++)
                {
                    if (i < ostr.Length)
                    {
                        raw[nOff + i] = ostr[i];
                    }
                    else
                    {
                        raw[nOff + i] = 0;
                    }
                }
            }
            else
            {
                for (i = 0; nOff + i < raw.Length && i < len; i++)
                {
                    raw[nOff + i] = 0;
                }
            }
            nOff += len;
        }
        /// <summary>
        /// Returns a new len-byte array; positions past the end of raw stay zero.
        /// </summary>
        public static byte[] byteArr(byte[] raw, ref int nOff, int len)
        {
            byte[] ret = new byte[len];
            for (int n = 0; nOff + n < raw.Length && n < len; ++n)
            {
                ret[n] = raw[nOff + n];
            }
            nOff += len;
            return ret;
        }
        /// <summary>
        /// Copies at most len bytes of arr. A shorter arr leaves the rest of the field unchanged,
        /// not zeroed.
        /// </summary>
        public static void byteArr(byte[] raw, byte[] arr, ref int nOff, int len)
        {
            for (int n = 0; nOff + n < raw.Length && n < len && n < arr.Length; ++n)
            {
                raw[nOff + n] = arr[n];
            }
            nOff += len;
        }
        /// <summary>
        /// Like every numeric reader here, a field reaching past raw yields 0 instead of throwing,
        /// and the matching writer skips it.
        /// </summary>
        public static byte byt(byte[] raw, ref int nOff)
        {
            byte ret = 0;
            if (nOff < raw.Length)
            {
                ret = raw[nOff];
            }
            nOff++;
            return ret;
        }
        public static void byt(byte[] raw, byte b, ref int nOff)
        {
            if (nOff < raw.Length)
            {
                raw[nOff] = b;
            }
            nOff++;
        }
        /// <summary>
        /// Unsigned 16-bit little-endian: bytes 0x34, 0x12 give 0x1234 = 4660.
        /// </summary>
        public static int word(byte[] raw, ref int nOff)
        {
            int ret = 0;
            if (nOff + 1 < raw.Length)
            {
                ret = raw[nOff] + (raw[nOff + 1] << 8);
            }
            nOff += 2;
            return ret;
        }
        /// <summary>
        /// Only the low 16 bits of w are stored.
        /// </summary>
        public static void word(byte[] raw, int w, ref int nOff)
        {
            if (nOff + 1 < raw.Length)
            {
                raw[nOff] = (byte)((w) & 255);
                raw[nOff + 1] = (byte)((w) >> 8);
            }
            nOff += 2;
        }
        /// <summary>
        /// The fourth byte shifted by 24 lands in the sign bit, so stored values of 0x80000000 and
        /// above come back negative, as a signed int.
        /// </summary>
        public static int dword(byte[] raw, ref int nOff)
        {
            int ret = 0;
            if (nOff + 3 < raw.Length)
            {
                ret = raw[nOff] + (raw[nOff + 1] << 8) + (raw[nOff + 2] << 16) + (raw[nOff + 3] << 24);
            }
            nOff += 4;
            return ret;
        }
        public static void dword(byte[] raw, int d, ref int nOff)
        {
            if (nOff + 3 < raw.Length)
            {
                raw[nOff] = (byte)((d) & 255);
                raw[nOff + 1] = (byte)((d) >> 8);
                raw[nOff + 2] = (byte)((d) >> 16);
                raw[nOff + 3] = (byte)((d) >> 24);
            }
            nOff += 4;
        }
        /// <summary>
        /// 40-bit signed little-endian value.
        /// </summary>
        public static long d5word(byte[] raw, ref int nOff)
        {
            long ret = 0;
            if (nOff + 4 < raw.Length)
            {
                ret = ((long)raw[nOff]) + (((long)raw[nOff + 1]) << 8)
                                    + (((long)raw[nOff + 2]) << 16)
                                    + (((long)raw[nOff + 3]) << 24)
                                    + (((long)raw[nOff + 4]) << 32);
            }
            nOff += 5;
            // Bit 39 set means negative, so 2^40 is subtracted to sign-extend. Example: five 0xFF
            // bytes read as 0xFFFFFFFFFF and return -1.
            if (ret >= 0x8000000000) ret = ret - 0x10000000000;
            return ret;
        }
        /// <summary>
        /// Stores the low 40 bits of d; negative values round-trip through d5word. For example, -1
        /// writes five 0xFF bytes.
        /// </summary>
        public static void d5word(byte[] raw, long d, ref int nOff)
        {
            if (nOff + 4 < raw.Length)
            {
                raw[nOff] = ((byte)((d) & 255));
                raw[nOff + 1] = ((byte)((d) >> 8));
                raw[nOff + 2] = ((byte)((d) >> 16));
                raw[nOff + 3] = ((byte)((d) >> 24));
                raw[nOff + 4] = ((byte)((d) >> 32));
            }
            nOff += 5;
        }
        /// <summary>
        /// Full 64-bit little-endian; the eighth byte supplies the sign bit.
        /// </summary>
        public static long ddword(byte[] raw, ref int nOff)
        {
            long ret = 0;
            if (nOff + 7 < raw.Length)
            {
                ret = ((long)raw[nOff]) + (((long)raw[nOff + 1]) << 8)
                                    + (((long)raw[nOff + 2]) << 16)
                                    + (((long)raw[nOff + 3]) << 24)
                                    + (((long)raw[nOff + 4]) << 32)
                                    + (((long)raw[nOff + 5]) << 40)
                                    + (((long)raw[nOff + 6]) << 48)
                                    + (((long)raw[nOff + 7]) << 56);
            }
            nOff += 8;
            return ret;
        }
        public static void ddword(byte[] raw, long d, ref int nOff)
        {
            if (nOff + 7 < raw.Length)
            {
                raw[nOff] = ((byte)((d) & 255));
                raw[nOff + 1] = ((byte)((d) >> 8));
                raw[nOff + 2] = ((byte)((d) >> 16));
                raw[nOff + 3] = ((byte)((d) >> 24));
                raw[nOff + 4] = ((byte)((d) >> 32));
                raw[nOff + 5] = ((byte)((d) >> 40));
                raw[nOff + 6] = ((byte)((d) >> 48));
                raw[nOff + 7] = ((byte)((d) >> 56));
            }
            nOff += 8;
        }
        /// <summary>
        /// Reads 5 bytes as 40 flags, with bit i of the little-endian value going to ret[i]. nSize
        /// must be at least 40, or the BitArray indexer throws. Example: a first byte of 0x05 sets
        /// flags 0 and 2.
        /// </summary>
        public static BitArray flags40(byte[] raw, int nSize, ref int nOff)
        {
            BitArray ret = new BitArray(nSize);
            long flags = 0;
            if (nOff + 4 < raw.Length)
            {
                flags = ((long)raw[nOff]) + (((long)raw[nOff + 1]) << 8)
                                    + (((long)raw[nOff + 2]) << 16)
                                    + (((long)raw[nOff + 3]) << 24)
                                    + (((long)raw[nOff + 4]) << 32);
            }
            nOff += 5;
            long mask = 1;
            for (int i = 0; i < 40; ++i)
            {
                ret[i] = ((flags & mask) != 0);
                mask <<= 1;
            }
            return ret;
        }
        /// <summary>
        /// Only flags 0–39 are written here; flags40plus writes 40–47. Positions missing from a
        /// shorter BitArray are written as 0 bits.
        /// </summary>
        public static void flags40(byte[] raw, BitArray flags, ref int nOff)
        {
            long flagsVal = 0;
            long mask = 1;
            for (int i = 0; (i < 40) && (i < flags.Length); ++i)
            {
                if (flags[i]) flagsVal |= mask;
                mask <<= 1;
            }
            if (nOff + 4 < raw.Length)
            {
                raw[nOff] = ((byte)((flagsVal) & 255));
                raw[nOff + 1] = ((byte)((flagsVal) >> 8));
                raw[nOff + 2] = ((byte)((flagsVal) >> 16));
                raw[nOff + 3] = ((byte)((flagsVal) >> 24));
                raw[nOff + 4] = ((byte)((flagsVal) >> 32));
            }
            nOff += 5;
        }
        /// <summary>
        /// Reads one more byte into flags 40–47 of the given array, which needs at least 48
        /// entries. The same array is returned.
        /// </summary>
        public static BitArray flags40plus(byte[] raw, ref BitArray flags, ref int nOff)
        {
            long flagsVal = 0;
            if (nOff < raw.Length)
            {
                flagsVal = ((long)raw[nOff]);
            }
            nOff += 1;
            long mask = 1;
            for (int i = 0; (i < 8); ++i)
            {
                flags[40 + i] = ((flagsVal & mask) != 0);
                mask <<= 1;
            }
            return flags;
        }
        /// <summary>
        /// Writes flags 40–47 as one byte, with flag 40 as bit 0.
        /// </summary>
        public static void flags40plus(byte[] raw, BitArray flags, ref int nOff)
        {
            long flagsVal = 0;
            long mask = 1;
            for (int i = 40; (i < 48) && (i < flags.Length); ++i)
            {
                if (flags[i]) flagsVal |= mask;
                mask <<= 1;
            }
            if (nOff < raw.Length)
            {
                raw[nOff] = ((byte)((flagsVal) & 255));
            }
            nOff += 1;
        }
    }
}
