/*
 * Decodes base64url text and applies a keystream cipher. The key stream is AES-CBC output over
 * zero blocks, and XOR with it means one call both encrypts and decrypts.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using System.Linq;


namespace Kassa
{
    class Crypt
    {
        /// <summary>
        /// Maps '-' and '_' back to '+' and '/'. With bPad set and no '=' present, it adds the
        /// missing padding. Example: "AQI" has length 3, so it gets one '=' and decodes to 01 02.
        /// If standard decoding throws, Base32.ToBytes is tried instead.
        /// </summary>
        public static byte[] base64urldecode(string arg, Boolean bPad = true)
        {
            string s = arg; 
            s = s.Replace('-', '+'); // 62nd char of encoding
            s = s.Replace('_', '/'); // 63rd char of encoding

            if (bPad && !s.EndsWith("=")) switch (s.Length % 4) // Pad with trailing '='s
                {
                    case 0: break; // No pad chars in this case
                    case 2: s += "=="; break; // Two pad chars
                    case 3: s += "="; break; // One pad char
                }
            try
            {
                return Convert.FromBase64String(s);
            }
            catch (Exception)
            {
            }
            return Base32.ToBytes(s);
        }
        /// <summary> crypt_icm CTR mode </summary>
        public static byte[] crypt_icm(byte[] value, string strIV, string base64Password)
        {
            byte[] arrIVText = System.Text.Encoding.UTF8.GetBytes(strIV);
            var sha256M = new SHA256Managed();
            // The IV is the first 16 bytes of SHA-256 over strIV, so the same strIV always gives
            // the same key stream.
            byte[] iv = sha256M.ComputeHash(arrIVText).Take(16).ToArray();
            // Rounds up to whole 16-byte blocks: 5 bytes give one block, 17 give two.
            int nBlocks = (value.Length % 16 > 0) ? 1 : 0;
            nBlocks = value.Length / 16 + nBlocks;

            byte[] inputdata = new byte[nBlocks * 16];
            byte[] retvalue = new byte[value.Length];

            // CreateEncryptor throws unless the decoded key is 16, 24 or 32 bytes long.
            byte[] Pwdkey = base64urldecode(base64Password, true);
            RijndaelManaged RijndaelSet = new RijndaelManaged
            {
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None,
            };
            var encryptor = RijndaelSet.CreateEncryptor(Pwdkey, iv);
            MemoryStream MStream = new MemoryStream();
            CryptoStream CStream = new CryptoStream(MStream, encryptor, CryptoStreamMode.Write);
            // CBC over an all-zero buffer with no padding yields exactly nBlocks*16 key-stream
            // bytes.
            CStream.Write(inputdata, 0, inputdata.Length);
            CStream.FlushFinalBlock();
            MStream.Position = 0;
            var keyStream = new byte[MStream.Length];
            MStream.Read(keyStream, 0, keyStream.Length);
            CStream.Close();
            MStream.Close();

            for (int i = 0; i < value.Length; i++)
                retvalue[i] = (byte)(keyStream[i] ^ value[i]);
            return retvalue;
        }
    }
}
