// Stand-in for the PC/SC smart-card layer (SCard.CardNative over winscard.dll, with APDUCommand and
// APDUResponse) that the signature card code uses. The card and its reader are a device these
// machines lack, so this answers as PC/SC does with no reader attached: no readers are listed,
// every reader name is unknown, and Connect/Transmit/Disconnect fail as they would without a
// reader or card. The state enums and structures are in SmartCard.cs.
using System;
using System.Threading;

namespace SCard
{
    public class APDUCommand
    {
        public byte Class, Ins, P1, P2, Le;
        public byte[] Data;

        public APDUCommand(byte bCla, byte bIns, byte bP1, byte bP2, byte[] baData, byte bLe = 0)
        {
            Class = bCla; Ins = bIns; P1 = bP1; P2 = bP2; Data = baData; Le = bLe;
        }
    }

    public class APDUResponse
    {
        public byte[] Data;
        /// <summary>SW1 and SW2 as one number, 0x9000 for success.</summary>
        public int Status;

        public override string ToString()
        {
            return String.Format("SW={0:X4} Data={1}", Status, Data == null ? "" : BitConverter.ToString(Data).Replace("-", ""));
        }
    }

    public class CardNative
    {
        // PC/SC return codes (winscard.h)
        public const int SCARD_E_INVALID_HANDLE = unchecked((int)0x80100003);
        public const int SCARD_E_UNKNOWN_READER = unchecked((int)0x80100009);

        private static int nLastContext;

        protected IntPtr hContext = IntPtr.Zero;

        public void EstablishContext(SCOPE scope)
        {
            hContext = new IntPtr(Interlocked.Increment(ref nLastContext));
        }

        public void ReleaseContext()
        {
            hContext = IntPtr.Zero;
        }

        /// <summary>
        /// No reader is attached, so the list is empty.
        /// </summary>
        public string[] ListReaders()
        {
            return new string[0];
        }

        /// <summary>
        /// Every named reader is unknown: its event state becomes Unknown|Changed with an empty ATR
        /// (the 32-byte buffer filled in as the marshaller does).
        /// </summary>
        public static int SCardGetStatusChange(IntPtr hContext, uint dwTimeout, SCard_ReaderState[] rgReaderStates, uint cReaders)
        {
            if (hContext == IntPtr.Zero)
                return SCARD_E_INVALID_HANDLE;
            for (int i = 0; i < cReaders; i++)
            {
                rgReaderStates[i].m_dwEventState = (uint)CARD_STATE.UNKNOWN;
                if ((rgReaderStates[i].m_dwCurrentState & (uint)CARD_STATE.UNKNOWN) == 0)
                    rgReaderStates[i].m_dwEventState |= (uint)CARD_STATE.CHANGED;
                rgReaderStates[i].m_cbAtr = 0;
                rgReaderStates[i].m_rgbAtr = new byte[32];
            }
            return SCARD_E_UNKNOWN_READER;
        }

        public void Connect(string strReader, SHARE shareMode, PROTOCOL preferredProtocols)
        {
            throw Fehler("SCardConnect", SCARD_E_UNKNOWN_READER, "SCARD_E_UNKNOWN_READER");
        }

        /// <summary>
        /// No connection can exist, so the card handle is always invalid.
        /// </summary>
        public void Disconnect(DISCONNECT disposition)
        {
            throw Fehler("SCardDisconnect", SCARD_E_INVALID_HANDLE, "SCARD_E_INVALID_HANDLE");
        }

        public APDUResponse Transmit(APDUCommand apduCmd)
        {
            throw Fehler("SCardTransmit", SCARD_E_INVALID_HANDLE, "SCARD_E_INVALID_HANDLE");
        }

        private static Exception Fehler(string strFunction, int nError, string strName)
        {
            return new Exception(String.Format("{0} error: 0x{1:X8} {2}", strFunction, nError, strName));
        }
    }
}
