// Stand-in for ZOutputStream and Adler32 of ComponentAce zlib.net (namespace
// ComponentAce.Compression.Libs.zlib; only its ZStreamException.cs is in the sources and no
// package registry serves the library). ZOutputStream(Stream) is the inflating writer: zlib data
// written to it comes out decompressed on the wrapped stream. Inflation is done by
// System.IO.Compression.DeflateStream after the 2-byte zlib header.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    public class ZOutputStream
    {
        private readonly Stream m_Out;
        private readonly MemoryStream m_Input = new MemoryStream();
        private long m_nTotalOut;

        public ZOutputStream(Stream outStream)
        {
            m_Out = outStream;
        }

        /// <summary>
        /// Bytes written to the wrapped stream so far.
        /// </summary>
        public long TotalOut { get { return m_nTotalOut; } }

        /// <summary>
        /// Appends the zlib data and writes what it decompresses to beyond the output so far.
        /// DeflateStream cannot be fed piecewise, so the data gathered so far is inflated anew.
        /// </summary>
        public void Write(byte[] b, int off, int len)
        {
            m_Input.Write(b, off, len);
            byte[] arrIn = m_Input.ToArray();
            if (arrIn.Length < 2)
                return;
            if ((arrIn[0] & 0x0F) != 8 || ((arrIn[0] << 8) | arrIn[1]) % 31 != 0)
                throw new ZStreamException("incorrect header check");

            MemoryStream msOut = new MemoryStream();
            try
            {
                using (DeflateStream ds = new DeflateStream(new MemoryStream(arrIn, 2, arrIn.Length - 2), CompressionMode.Decompress))
                    ds.CopyTo(msOut);
            }
            catch (Exception ex) when (ex is InvalidDataException || ex is IOException)
            {
                // .NET reports bad data as InvalidDataException, Mono as IOException.
                throw new ZStreamException(ex.Message);
            }
            if (msOut.Length > m_nTotalOut)
            {
                m_Out.Write(msOut.GetBuffer(), (int)m_nTotalOut, (int)(msOut.Length - m_nTotalOut));
                m_nTotalOut = msOut.Length;
            }
        }
    }

    public class Adler32
    {
        private const int BASE = 65521; // largest prime below 65536
        private const int NMAX = 5552;  // most bytes before the sums must be reduced

        /// <summary>
        /// Continues the Adler-32 checksum adler over len bytes of buf from index.
        /// </summary>
        public long adler32(long adler, byte[] buf, int index, int len)
        {
            if (buf == null)
                return 1L;
            long s1 = adler & 0xFFFF;
            long s2 = (adler >> 16) & 0xFFFF;
            while (len > 0)
            {
                int k = len < NMAX ? len : NMAX;
                len -= k;
                while (k-- > 0)
                {
                    s1 += buf[index++];
                    s2 += s1;
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            return (s2 << 16) | s1;
        }
    }
}
