/*
 * Converts between bytes and Base32 text by moving bits through an int buffer: ToString pushes in
 * 8 bits per byte and takes out 5 per character, and ToBytes does the reverse.
 */
using System;
using System.Text;

namespace Kassa
{
    /// <summary>
    /// Base32 after RFC 4648 (alphabet A-Z, 2-7). ToString pads with '=' to a multiple of 8
    /// characters; ToBytes ignores '=' and throws an ArgumentException on any other character
    /// outside the alphabet.
    /// </summary>
    public static class Base32
    {
        private const string strAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        public static byte[] ToBytes(string strInput)
        {
            byte[] arrRet = new byte[strInput.Length * 5 / 8];
            int nBuffer = 0, nBits = 0, nPos = 0;
            foreach (char c in strInput)
            {
                if (c == '=') continue;
                int nValue = strAlphabet.IndexOf(c);
                if (nValue < 0)
                    throw new ArgumentException("Ungültiges Base32-Zeichen: '" + c + "'", "strInput");
                nBuffer = (nBuffer << 5) | nValue;
                nBits += 5;
                // Once 8 bits are buffered, the top byte is written and only the leftover low bits
                // are kept, so the buffer never holds more than 12 bits.
                if (nBits >= 8)
                {
                    nBits -= 8;
                    arrRet[nPos++] = (byte)(nBuffer >> nBits);
                    nBuffer &= (1 << nBits) - 1;
                }
            }
            // Leftover bits under 8 are padding from the last group and are dropped; '=' also
            // counted in the size above, so the array is trimmed.
            Array.Resize(ref arrRet, nPos);
            return arrRet;
        }

        public static string ToString(byte[] arrInput)
        {
            StringBuilder sb = new StringBuilder((arrInput.Length + 4) / 5 * 8);
            int nBuffer = 0, nBits = 0;
            foreach (byte b in arrInput)
            {
                nBuffer = (nBuffer << 8) | b;
                nBits += 8;
                while (nBits >= 5)
                {
                    nBits -= 5;
                    sb.Append(strAlphabet[(nBuffer >> nBits) & 0x1F]);
                }
                // Clearing the used bits keeps the shift from overflowing the int on long input.
                nBuffer &= (1 << nBits) - 1;
            }
            if (nBits > 0)
                sb.Append(strAlphabet[(nBuffer << (5 - nBits)) & 0x1F]);
            while (sb.Length % 8 != 0)
                sb.Append('=');
            return sb.ToString();
        }
    }
}
