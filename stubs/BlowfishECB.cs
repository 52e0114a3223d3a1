// Stand-in for BlowfishNET.BlowfishECB (Markus Hahn's BlowfishNET library, which no package
// registry serves): Blowfish in ECB mode over 8-byte blocks, big-endian block order. The cipher
// itself is BouncyCastle's BlowfishEngine (NuGet BouncyCastle.Cryptography).
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;

namespace BlowfishNET
{
    public class BlowfishECB
    {
        public const int BLOCK_SIZE = 8;

        private BlowfishEngine m_Decrypt;

        public BlowfishECB(byte[] key, int offset, int length)
        {
            byte[] arrKey = new byte[length];
            System.Array.Copy(key, offset, arrKey, 0, length);
            m_Decrypt = new BlowfishEngine();
            m_Decrypt.Init(false, new KeyParameter(arrKey));
        }

        /// <summary>
        /// Decrypts count bytes (whole blocks only; a remainder is left alone). In and out may be
        /// the same buffer. Returns the number of bytes processed.
        /// </summary>
        public int Decrypt(byte[] dataIn, int posIn, byte[] dataOut, int posOut, int count)
        {
            int nBlocks = count / BLOCK_SIZE;
            for (int i = 0; i < nBlocks; i++)
                m_Decrypt.ProcessBlock(dataIn, posIn + i * BLOCK_SIZE, dataOut, posOut + i * BLOCK_SIZE);
            return nBlocks * BLOCK_SIZE;
        }

        /// <summary>
        /// Drops the key schedule; the instance cannot be used afterwards.
        /// </summary>
        public void Invalidate()
        {
            m_Decrypt = null;
        }
    }
}
