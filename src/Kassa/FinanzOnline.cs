/*
 * Holds static lookups for the message types and signature providers used in FinanzOnline
 * reporting, plus a credentials object whose format checks decide whether a logon dialog is
 * needed. The ART values fall into the groups that IsSig, IsKas and IsBeleg test, and strArt turns
 * them into labels. Anbieter looks up provider codes and labels in arrAnbieter in either
 * direction. AES_KEY_CHK derives a short check value from an AES key string.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Schema;
using System.Runtime.Serialization.Json;
using System.Management;
namespace Kassa
{
    public class FinanzOnline
    {
        /// <summary>
        /// Each row is a provider code in column 0 and its display label in column 1; Anbieter
        /// searches one column and returns the other, and uses the last row as its fallback.
        /// </summary>
        public static string[,] arrAnbieter = new string[,] {{"AT1", "A-Trust (AT1)"
    }
    , {"AT2", "Global Trust (AT2)"
    }
    , {"AT3", "PrimeSign (AT3)"
    }
    , {"AT8", "Simulation (AT8)"
    }
    , {"AT9", "Test Anbieter (AT9)"
    }};
    
        /// <summary>
        /// Values are grouped: the first four are tested by IsSig, the KAS_ four by IsKas, the
        /// Beleg values by IsBeleg, and undefined belongs to none of these groups.
        /// </summary>
        public enum ART
        {
            REGISTRIEREN,
            AUSSERBETRIEB,
            AUSFALL,
            WIEDERINBETRIEB,
            KAS_REGISTRIEREN,
            KAS_AUSSERBETRIEB,
            KAS_AUSFALL,
            KAS_WIEDERINBETRIEB,
            Startbeleg,
            Monatsbeleg,
            Jahresbeleg,
            Sammelbeleg,
            Kontrollbeleg,
            Schlussbeleg,
            undefined
        }
    
        public ART art;
        public enum AnbieterSelect
        {
            FromID,
            FromText
        }
    
        public static string AES_KEY_CHK(string strAES_KEY)
        {
            // The key passes through helper.Base64Encode first, so it is the ASCII bytes of that
            // result that get hashed with SHA-256.
            var hash = new SHA256Managed().ComputeHash(System.Text.ASCIIEncoding.ASCII.GetBytes(helper.Base64Encode(strAES_KEY)));
            // Only the first three hash bytes are kept; three bytes encode to exactly four Base64
            // characters with no padding, so the check value is always four characters long.
            var arr = new byte[3];
            Array.Copy(hash, 0, arr, 0, arr.Length);
            var strChkKey = System.Convert.ToBase64String(arr).Replace("=", "");
            return strChkKey;
        }
      
        public StammSignatur sig;
        public static bool IsSig(ART art)
        {
            switch (art)
            {
                case ART.REGISTRIEREN:
                case ART.AUSFALL:
                case ART.WIEDERINBETRIEB:
                case ART.AUSSERBETRIEB:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsKas(ART art)
        {
            switch (art)
            {
                case ART.KAS_REGISTRIEREN:
                case ART.KAS_AUSFALL:
                case ART.KAS_WIEDERINBETRIEB:
                case ART.KAS_AUSSERBETRIEB:
                    return true;
                default:
                    return false;
            }
        }
        public static bool IsBeleg(ART art)
        {
            return art == ART.Startbeleg || art == ART.Monatsbeleg || art == ART.Jahresbeleg || art ==
ART.Sammelbeleg || art == ART.Kontrollbeleg || art == ART.Kontrollbeleg || art == ART.Schlussbeleg;
        }
        public DatenKassaFO KassaFO;
        
        /// <summary>
        /// Plain and KAS_ variants map to the same label, so KAS_AUSFALL and AUSFALL both give
        /// "Ausfall"; every other value, such as Startbeleg, falls through to its enum name.
        /// </summary>
        public static string strArt(ART art)
        {
            switch (art)
            {
                case ART.AUSFALL:
                    return "Ausfall";
                case ART.REGISTRIEREN:
                    return "Registrierung";
            }
            switch (art)
            {
                case ART.KAS_AUSFALL:
                    return "Ausfall";
                case ART.KAS_REGISTRIEREN:
                    return "Registrierung";
                case ART.WIEDERINBETRIEB:
                    return "WiederInbetrieb";
                case ART.AUSSERBETRIEB:
                    return "Außerbetrieb";
            }
            switch (art)
            {
                case ART.KAS_WIEDERINBETRIEB:
                    return "WiederInbetrieb";
                case ART.KAS_AUSSERBETRIEB:
                    return "Außerbetrieb";
            }
            return Enum.GetName(typeof(ART), art);
        }
      
        public static string Anbieter(string strID, AnbieterSelect s)
        {
            // Column nSuche is the one searched and nErgebnis the one returned: FromID maps "AT2"
            // to "Global Trust (AT2)", FromText maps the label back to "AT2".
            var nSuche = AnbieterSelect.FromID == s ? 0 : 1;
            var nErgebnis = AnbieterSelect.FromID == s ? 1 : 0;
            for (int i = 0; i < arrAnbieter.GetLength(0); i++)
            {
                if (arrAnbieter[i, nSuche] == strID)
                    return arrAnbieter[i, nErgebnis];
            }
            // An ID or label not found in the table, for example "XYZ" with FromID, yields the
            // last row, "Test Anbieter (AT9)".
            return arrAnbieter[arrAnbieter.GetLength(0) - 1, nErgebnis];
        }
    }

    public class FinanzOnlineCredentials
    {
        public string strRC;
        public string strMsg;
        public string strDetail;
        public string strPaketNr = "";
        public string strFaStnr = "";
        public string strSessionID = "";
        public string strTID = "";
        public string strBENID = "";
        public string strPin = "";
        /// <summary>
        /// New credentials start in test mode, and the copy constructor carries the flag over.
        /// </summary>
        public bool bTest = true;
        public FinanzOnlineCredentials()
        {
            strPaketNr = "";
            strFaStnr = "";
            strSessionID = "";
            strTID = "";
            strBENID = "";
            strPin = "";
            bTest = true;
            strRC = "";
            strMsg = "";
        }
        public FinanzOnlineCredentials(FinanzOnlineCredentials other)
        {
            strPaketNr = other.strPaketNr;
            strFaStnr = other.strFaStnr;
            strSessionID = other.strSessionID;
            strTID = other.strTID;
            strBENID = other.strBENID;
            strPin = other.strPin;
            bTest = other.bTest;
            strRC = other.strRC;
            strMsg = other.strMsg;
        }
        public bool chkTID()
        {
            // The pattern is not anchored, so any run of 8 to 12 letters or digits inside the
            // string counts as a match.
            return System.Text.RegularExpressions.Regex.Match(strTID, "[0-9A-Za-z]{8,12}").Success;
        }
        public bool chkBENID()
        {
            // Accepts any run of 5 to 12 non-whitespace characters anywhere in the value; chkPin
            // applies the same rule to the PIN.
            return System.Text.RegularExpressions.Regex.Match(strBENID, "[^\\s]{5,12}").Success;
        }
        public bool chkPin()
        {
            return System.Text.RegularExpressions.Regex.Match(strPin, "[^\\s]{5,12}").Success;
        }
        public bool needLogonDlg()
        {
            // TID and BENID must always pass, while a failing PIN is tolerated when a session ID
            // exists: a valid TID and BENID, an empty PIN and session "abc" need no dialog.
            return !chkTID() || !chkBENID() || (!chkPin() && !(strSessionID.Length > 0));
        }
    }
}
