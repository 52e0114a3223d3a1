/*
 * Little-endian helpers that read and write 16- and 32-bit integers and fixed-width
 * one-byte-per-char strings in a byte buffer, each advancing the offset passed by ref so a caller
 * can walk a record field by field.
 */
namespace SESAMKEY
{
    class ByteArray
    {
        public static int Read_I32(byte[] b, ref int o)
        { return (b[o++]) + (b[o++] * 256) + (b[o++] * 256 * 256) + (b[o++] * 256 * 256 * 256); }

        public static int Read_I16(byte[] b, ref int o)
        { return (b[o++]) + (b[o++] * 256); }

        public static string ReadString(byte[] b, ref int o, int l)
        {
            string str = "";
            for (int i = 0; i < l; i++)
            {
                if (b[o] > 0)
                { str += ((char)b[o++]).ToString(); }
                else
                {
                    // On a zero byte the offset jumps past the rest of the l-byte field, so the
                    // next field is read at the original o plus l whether or not the string filled
                    // it.
                    o += l - i;
                    break;
                }
            }
            return str;
        }

        public static void Write_I32(byte[] b, ref int o, int val)
        {
            // For non-negative values this writes the same lowest-first order that Read_I32 reads
            // back.
            b[o++] = (byte)(val % 256); val /= 256;
            b[o++] = (byte)(val % 256); val /= 256;
            b[o++] = (byte)(val % 256); val /= 256;
            b[o++] = (byte)(val % 256);
        }

        public static void Write_I16(byte[] b, ref int o, int val)
        {
            b[o++] = (byte)(val % 256); val /= 256;
            b[o++] = (byte)(val % 256);
        }

        public static void WriteString(byte[] b, ref int o, string val, int l)
        {
            for (int i = 0; i < l; i++)
            {
                // Each char is cut to one byte, strings longer than l are truncated and shorter
                // ones are padded with zero bytes up to l.
                b[o++] = (i < val.Length) ? ((byte)val[i]) : (byte)0;
            }
        }

    }
}
