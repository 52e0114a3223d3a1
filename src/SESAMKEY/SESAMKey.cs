/*
 * Loads a key file in one of two formats and unpacks its header data, passwords, five text lines
 * and per-feature enable entries into SESAMKey. Load takes timestamps from the file system, then
 * picks a format from the little-endian value of the first two bytes. Below 256, ReadV1 decodes
 * the body with a nibble XOR scheme, and V1_und_INI_From_String parses the result as an
 * '@'-separated string. Otherwise ReadV2 Blowfish-decrypts the bytes in place, inflates them with
 * zlib, checks an Adler-32 sum and reads fixed-width fields. The enable slots are cleared before
 * either loader fills them.
 */
using System;
using System.IO;
using System.Text;
using BlowfishNET;
using ComponentAce.Compression.Libs.zlib;

namespace SESAMKEY
{
    class SESAMKey
    {
        byte[] m_bytes;
        int m_nVer;
        private FileInfo m_fi;

        /// <summary>
        /// Maps the raw header value: below 256 is format 1, exactly 256 is format 2, and anything
        /// above 256 reports 0.
        /// </summary>
        public int Version
        {
            get
            {
                if (m_nVer >= 256)
                {
                    if (m_nVer != 256) return 0;
                    return 2;
                }
                return 1;
            }
        }

        // infos:
        int nIDBereich;
        int nKeyVerHigh;
        int nKeyVerLow;
        SesamTime m_CreationTime;
        public System.DateTime CreationTime { get { return m_CreationTime.DateTime; } }
        string m_szIdCreate = "";
        SesamTime m_LastChange;
        public System.DateTime LastWriteTime { get { return m_LastChange.DateTime; } }
        string m_szIdChange = "";
        int m_nChanges;
        SesamTime m_tiLastAccess;

        // Passwort
        public string m_szKennwort1;
        public string m_szKennwort2;

        // Freigaben
        int[] m_nMode = new int[SESENAANZ];
        public const int SESENAANZ = 50;
        public string[] m_szLine = new string[5];
        /// <summary>
        /// Indexed by SesEna values; the default constructor and Load put an object in every slot,
        /// so callers can index any of the 50 without a null check.
        /// </summary>
        public SESAMKeyEna[] m_Ena = new SESAMKeyEna[SESENAANZ];

        // Sonstiges
        int m_bDemo;

        /// <summary>
        /// Produces an empty key with zero timestamps and cleared enables; m_bytes stays null until
        /// Load runs.
        /// </summary>
        public SESAMKey()
        {
            // spezielle Infos
            m_LastChange = new SesamTime();
            m_CreationTime = new SesamTime();
            m_tiLastAccess = new SesamTime();
            // Enables
            for (int i = 0; i < SESENAANZ; i++)
            {
                if (m_Ena[i] == null) m_Ena[i] = new SESAMKeyEna(i);
                else m_Ena[i].Clear(i);
            }
        }
        /// <summary>
        /// File errors thrown by Load leave the constructor, and Load's return value is not kept.
        /// </summary>
        public SESAMKey(string strFile)
        {
            Load(strFile);
        }

        public int Load(string strFile)
        {
            for (int i = 0; i < SESENAANZ; i++)
            {
                if (m_Ena[i] == null) m_Ena[i] = new SESAMKeyEna(i);
                else m_Ena[i].Clear(i);
            }

            // bytes
            m_fi = new FileInfo(strFile);
            m_LastChange = new SesamTime(m_fi.LastWriteTimeUtc);
            // The creation time is the earlier of the file's creation and last-write times; for
            // format 2 both are later overwritten by the times stored inside the key.
            m_CreationTime = new SesamTime((m_fi.CreationTimeUtc < m_fi.LastWriteTimeUtc) ? m_fi.CreationTimeUtc : m_fi.LastWriteTimeUtc);
            m_tiLastAccess = new SesamTime();
            m_bytes = File.ReadAllBytes(strFile);
            // For example, bytes 0x00,0x01 give 256 and select format 2, while 0x05,0x00 give 5
            // and select format 1.
            m_nVer = (((int)m_bytes[0]) + ((int)m_bytes[1] << 8));

            if (m_nVer < 256)       // Version 1
            {
                string str = ReadV1();
                V1_und_INI_From_String(str);
            }
            else       // Version 2
            {
                // Load returns 0 when format 2 fails to decode and the raw version value
                // otherwise; format 1 has no failure path here.
                if (ReadV2() == false)
                    return 0;
            }
            return m_nVer;
        }
        bool ReadV2()
        {
            // The inflated data must fit this fixed 5000-byte buffer, because a MemoryStream built
            // over an array cannot grow; an overflow lands in the catch below and rejects the key.
            byte[] daten = new byte[5000]; BlowfishECB ecb;
            byte[] keyBytes = Encoding.ASCII.GetBytes("BLOWFISH_KEY_PLACEHOLDER");
            try			// Blowfish-Entschlüsselung
            {
                ecb = new BlowfishECB(keyBytes, 0, keyBytes.Length);
                byte[] bytes = new byte[8];
                // Decrypts from offset 2 in 8-byte blocks, leaving the two version bytes
                // untouched. Each block's two 4-byte halves are byte-reversed before decryption
                // and reversed back afterwards, so each half is treated as a little-endian word.
                // Positions past the end of the file are fed as zeros and are not written back, so
                // a short final block still decrypts.
                for (int r = 2; r < m_bytes.Length - 2; r += 8)
                {
                    bytes[7] = r + 4 < m_bytes.Length ? m_bytes[r + 4] : (byte)0;
                    bytes[6] = r + 5 < m_bytes.Length ? m_bytes[r + 5] : (byte)0;
                    bytes[5] = r + 6 < m_bytes.Length ? m_bytes[r + 6] : (byte)0;
                    bytes[4] = r + 7 < m_bytes.Length ? m_bytes[r + 7] : (byte)0;
                    bytes[3] = r < m_bytes.Length ? m_bytes[r] : (byte)0;
                    bytes[2] = r + 1 < m_bytes.Length ? m_bytes[r + 1] : (byte)0;
                    bytes[1] = r + 2 < m_bytes.Length ? m_bytes[r + 2] : (byte)0;
                    bytes[0] = r + 3 < m_bytes.Length ? m_bytes[r + 3] : (byte)0;
                    ecb.Decrypt(bytes, 0, bytes, 0, 8);
                    if (r + 4 < m_bytes.Length) m_bytes[r + 4] = bytes[7];
                    if (r + 5 < m_bytes.Length) m_bytes[r + 5] = bytes[6];
                    if (r + 6 < m_bytes.Length) m_bytes[r + 6] = bytes[5];
                    if (r + 7 < m_bytes.Length) m_bytes[r + 7] = bytes[4];
                    if (r < m_bytes.Length) m_bytes[r] = bytes[3];
                    if (r + 1 < m_bytes.Length) m_bytes[r + 1] = bytes[2];
                    if (r + 2 < m_bytes.Length) m_bytes[r + 2] = bytes[1];
                    if (r + 3 < m_bytes.Length) m_bytes[r + 3] = bytes[0];
                }
                ecb.Invalidate();
            }
            catch (Exception) { return false; }
            try			// Zlib-Entpacken
            {
                int dcsLen;
                // After decryption, bytes 2 to 5 hold the checksum and bytes 6 to 9 the compressed
                // length. The length is clamped to the bytes actually present, so a 100-byte file
                // that claims 200 is inflated from 90 bytes.
                dcsLen = (((int)m_bytes[6]) + ((int)m_bytes[7] << 8) + ((int)m_bytes[8] << 16) + ((int)m_bytes[9] << 24));
                if (dcsLen > m_bytes.Length - 10) dcsLen = m_bytes.Length - 10;

                ZOutputStream dataOutput = new ZOutputStream(new MemoryStream(daten));
                dataOutput.Write(m_bytes, 10, dcsLen);

                ulong dssCRC;
                dssCRC = (((ulong)m_bytes[2]) +
                           (((ulong)m_bytes[3]) << 8) +
                           (((ulong)m_bytes[4]) << 16) +
                           (((ulong)m_bytes[5]) << 24));

                Adler32 c32 = new Adler32();
                // The checksum covers only the TotalOut bytes that were actually inflated, and any
                // mismatch rejects the key.
                if ((long)dssCRC != c32.adler32(0, daten, 0, (int)dataOutput.TotalOut))
                    return false;
            }
            catch (Exception) { return false; }

            int i = 0;
            // Every read below advances i, so the fields must be read in exactly this order and
            // with these widths. A wrong header value puts an error text into the first line and
            // rejects the key.
            int magic = ByteArray.Read_I16(daten, ref i);
            if (magic != 0x8e6)        // 2278
            { m_szLine[0] = "Fehlerhafter Key"; return false; }
            nIDBereich = ByteArray.Read_I16(daten, ref i);
            nKeyVerHigh = daten[i++];
            nKeyVerLow = daten[i++];
            // These stored times replace the file-system times set in Load.
            m_CreationTime.FromByteArray(daten, ref i);
            m_szIdCreate = ByteArray.ReadString(daten, ref i, 10);
            m_LastChange.FromByteArray(daten, ref i);
            m_szIdChange = ByteArray.ReadString(daten, ref i, 10);
            m_nChanges = ByteArray.Read_I16(daten, ref i);
            m_tiLastAccess.FromByteArray(daten, ref i);
            // Two 50-byte password fields, each cut at its first zero byte.
            m_szKennwort1 = ByteArray.ReadString(daten, ref i, SESENAANZ);
            m_szKennwort2 = ByteArray.ReadString(daten, ref i, SESENAANZ);
            for (int j = 0; j < SESENAANZ; j++)
                m_nMode[j] = daten[i++];
            for (int j = 0; j < 5; j++)
                m_szLine[j] = ByteArray.ReadString(daten, ref i, 256);
            m_bDemo = ByteArray.Read_I16(daten, ref i);
            // Each enable entry takes 16 bytes: an 8-byte name, an enable byte, a mode byte and a
            // 6-byte expiry time.
            for (int j = 0; j < SESENAANZ; j++)
                m_Ena[j].FromByteArray(daten, ref i);
            return true;
        }

        /// <summary>
        /// Decodes format 1 from byte 2 onward, one output character per stored byte. The high
        /// nibble is the stored byte XOR a key byte picked by the previous stored byte's low
        /// nibble. The low nibble uses a key byte picked by the stored byte's own high nibble. Byte
        /// 0 gives the character count and seeds the first choice. For example, 0x23 gives start
        /// (3+2) &amp; 15 = 5 and asks for 35 characters.
        /// </summary>
        string ReadV1()
        {
            byte[] keyBytes = new byte[16]; // key placeholder
            int i;
            int daten, eins, zwei, start;
            int ki = 2;
            int y = 0;
            start = (((int)m_bytes[0] & 0x0F) + ((((int)(m_bytes[0] & 0xF0)) >> 4) & 0x0F)) & 0x0F;
            int is2 = (int)m_bytes[0];
            string strReturn = "";

            daten = (int)m_bytes[ki];
            // For the first character the previous nibble is start, and a start of 0 takes the
            // high nibble unchanged.
            if (start == 0)
                eins = daten & 0xF0;
            else
                eins = (daten ^ keyBytes[start & 15]) & 0xF0;
            y = (((int)(daten & 0xF0)) >> 4) & 0x0F; zwei = (daten ^ keyBytes[y]) & 0x0F; y = daten & 15;
            strReturn += ((char)(byte)(eins | zwei)).ToString();
            ki++;

            daten = (int)m_bytes[ki];
            is2 -= 1;
            for (i = 0; i < is2; i++)
            {
                eins = (daten ^ keyBytes[y]) & 0xF0;
                y = (((int)(daten & 0xF0)) >> 4) & 0x0F;
                zwei = (daten ^ keyBytes[y]) & 0x0F; y = daten & 15;
                strReturn += ((char)(byte)(eins | zwei)).ToString();
                ki++;
                // Decoding stops at the end of the file even if byte 0 asked for more characters.
                if (ki >= m_bytes.Length)
                    break;
                daten = (int)m_bytes[ki];
            }
            return strReturn;
        }

        /// <summary>
        /// Splits on '@'. The first five parts become the text lines and the sixth is a row of flag
        /// characters, one per feature slot; '0' disables the slot and any other character enables
        /// it. Positions 0, 1, 4 and 9 also take the digit as the mode. For example, "1203" enables
        /// MESSAGEN with mode 1 and SEMESC with mode 2, disables SOFTESC, and enables SEMPROG with
        /// mode 1, because Set raises mode 0 to 1. Positions past 12 are ignored.
        /// </summary>
        public void V1_und_INI_From_String(string strKey)
        {
            int i;
            for (i = 0; i < SESENAANZ; i++)
            {
                if (m_Ena[i] == null) m_Ena[i] = new SESAMKeyEna(i);
                else m_Ena[i].Clear(i);
            }
            string[] t = strKey.Split("@".ToCharArray());
            for (i = 0; (i < 5) && (i < t.Length); i++)
                m_szLine[i] = t[i];
            if (t.Length > 5)
            {
                char[] schalt = t[5].ToCharArray();
                for (i = 0; i < schalt.Length; i++)
                {
                    bool b = (schalt[i] == '0') ? false : true;
                    switch (i)
                    {
                        case (byte)0: m_Ena[(int)SesEna.SE_MESSAGEN].Set(b, schalt[i] - '0'); break;
                        case (byte)1: m_Ena[(int)SesEna.SE_SEMESC].Set(b, schalt[i] - '0'); break;
                        case (byte)2: m_Ena[(int)SesEna.SE_SOFTESC].Set(b, 0); break;
                        case (byte)3: m_Ena[(int)SesEna.SE_SEMPROG].Set(b, 0); break;
                        case (byte)4: m_Ena[(int)SesEna.SE_SEMTASTE].Set(b, schalt[i] - '0'); break;
                        case (byte)5: m_Ena[(int)SesEna.SE_SEMTEST].Set(b, 0); break;
                        case (byte)6: m_Ena[(int)SesEna.SE_SEMPROT].Set(b, 0); break;
                        case (byte)7: m_Ena[(int)SesEna.SE_SEMRUN].Set(b, 0); break;
                        case (byte)8: m_Ena[(int)SesEna.SE_GRUPPEN].Set(b, 0); break;
                        case (byte)9: m_Ena[(int)SesEna.SE_FORMEL].Set(b, schalt[i] - '0'); break;
                        case (byte)10: m_Ena[(int)SesEna.SE_KOMMUNIKATION].Set(b, 0); break;
                        case (byte)11: m_Ena[(int)SesEna.SE_USB].Set(b, 0); break;
                        case (byte)12: m_Ena[(int)SesEna.SE_CUSTOM1].Set(b, 0); break;
                        default: break;
                    }
                }
            }
            // Whatever the string holds, SE_VIEW ends up enabled and the key version is set to
            // 1.0.
            m_Ena[(int)SesEna.SE_VIEW].Set(true, 0);
            nKeyVerHigh = 1; nKeyVerLow = 0;
        }
    }
}
