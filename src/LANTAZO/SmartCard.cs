using System;
using System.Runtime.InteropServices;

namespace LANTAZO {
    /// <summary>
    /// Delegate for the ReaderEventHandler
    /// </summary>
	public delegate void ReaderEventHandler(ReaderEventArgs ev);
}

namespace SCard {
    /// <summary>
    /// Bit flags for reader and card states; several can be set at once, so test them with a
    /// bitwise AND.
    /// </summary>
    internal enum CARD_STATE : int {
        UNAWARE     = 0x00000000,
        IGNORE      = 0x00000001,
        CHANGED     = 0x00000002,
        UNKNOWN     = 0x00000004,
        UNAVAILABLE = 0x00000008,
        EMPTY       = 0x00000010,
        PRESENT     = 0x00000020,
        ATRMATCH    = 0x00000040,
        EXCLUSIVE   = 0x00000080,
        INUSE       = 0x00000100,
        MUTE        = 0x00000200,
        UNPOWERED   = 0x00000400
    }

    /// <summary>
    /// Delegate for the CardInsertedEventHandler
    /// </summary>
	public delegate void CardInsertedEventHandler();

    /// <summary>
    /// Delegate for the CardRemovedEventHandler
    /// </summary>
	public delegate void CardRemovedEventHandler();

    #region Public Enumerations

    /// <summary>
    /// Disposition of the card when the connection is closed.
    /// </summary>
    public enum DISCONNECT : int {
        Leave       = 0x00000000,
        Reset       = 0x00000001,
        Unpower     = 0x00000002,
        Eject       = 0x00000003,
    }

    /// <summary>
    /// Enumeration of the Protocols.
    /// </summary>
    public enum PROTOCOL : int {
        Undefined   = 0x00000000,
        T0          = 0x00000001,
        T1          = 0x00000002,
        Raw         = 0x00010000,
        /// <summary>
        /// The top bit does not fit a positive int, so the cast has to be unchecked.
        /// </summary>
        Default     = unchecked((int)0x80000000),
        /// <summary>
        /// Accepts either T0 or T1.
        /// </summary>
        T0orT1      = T0 | T1,
    }

    /// <summary>
    /// Enumeration of the Scopes.
    /// </summary>
    public enum SCOPE {
        User        = 0x00000000,
        Terminal    = 0x00000001,
        System      = 0x00000002,
    }

    /// <summary>
    /// Enumeration of the ShareMode.
    /// </summary>
    public enum SHARE : int {
        Exclusive   = 0x00000001,
        Shared      = 0x00000002,
        Direct      = 0x00000003,
    }

    #endregion

    #region Public Structures

    /// <summary> 
    /// Structure for the SCard Request.
    /// </summary>
    public struct SCard_IO_Request {
        /// <summary>
        /// Protocol that the request header belongs to.
        /// </summary>
        public uint m_dwProtocol;		// Protokol
        public uint m_cbPciLength;		// Länge des Headers
    }

    /// <summary>
    /// Structure of the reader state.
    /// </summary>
    public struct SCard_ReaderState {
        public string m_szReader;       // Readername.
        public IntPtr m_pvUserData;     // User definierter Zeiger
        public uint m_dwCurrentState;   // Der aktuelle Status des Lesers.
        public uint m_dwEventState;     // Der letzte Status des Lesers.
        public uint m_cbAtr;            // Die Länge des ATR in byte.
        /// <summary>
        /// Fixed 32-byte buffer so the structure keeps a constant size when marshalled; m_cbAtr
        /// gives how many of those bytes are used.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray,
                        SizeConst = 32)]
        public byte[] m_rgbAtr;         // Der Inhalt des ATR.
    }
    #endregion
}
