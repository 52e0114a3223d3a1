/*
 * One enable entry of a key, holding a feature name, an enable flag, a mode and an optional expiry
 * time. IsEnabled is true only while the flag is set and the expiry is either zero or still in the
 * future.
 */
using System;

namespace SESAMKEY
{
    class SESAMKeyEna
    {
        private string strName="";
        private string strKey="";
        public bool bEna;
        public int nMode;
        private SesamTime tExpire = new SesamTime();

        public SESAMKeyEna(int i)
        {
            Clear(i);
            // The name is set again for every index, so slots 25 and up get whatever Enum.GetName
            // returns instead of the empty name that Clear gives them; for an index with no SesEna
            // name that is null.
            strName = Enum.GetName(typeof(SesEna), i) as string;
        }
        public void Clear(int i)
        {
            if (i < 25) strName = Enum.GetName(typeof(SesEna), i) as string;
            else strName = "";
            strKey = "";
            bEna = false;
            nMode = 0;
            tExpire = new SesamTime();
        }
        public void Set(bool Ena, int Mode)
        {
            bEna = Ena;
            // A disabled entry gets mode 0, and an enabled entry asked for mode 0 gets mode 1. The
            // expiry is reset to zero, so a Set entry never times out.
            nMode = (Ena ? Mode : 0);
            if(Mode==0)
                if (Ena)
                    nMode = 1;
            tExpire.Ticks = 0;
        }
        public void FromByteArray(byte[] b, ref int offset)
        {
            strKey = ByteArray.ReadString(b, ref offset, 8);
            // Only the byte value 1 counts as enabled.
            bEna = ((b[offset++] == 1) ? true : false);
            nMode = b[offset++];
            tExpire.FromByteArray(b, ref offset);
        }

        public override string ToString() { return strName + ": " + (bEna ? (IsExpired ? "Timeout" : "Enable") : "Disable"); }
        public bool IsExpired { get { if (tExpire.Ticks == 0) return false; return (tExpire.DateTime < DateTime.Now); } }
        public bool IsEnabled { get { if (bEna == false) return false; return (!IsExpired); } }
    }
}
