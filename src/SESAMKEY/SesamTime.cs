/*
 * Wraps a DateTime in which zero ticks means "no time". It converts to and from a short text form,
 * and to and from the 6-byte record of 16-bit year, month, day, hour and minute used inside key
 * files; seconds are not kept.
 */
using System;
using System.Globalization;

namespace SESAMKEY
{
    public class SesamTime
    {
        private DateTime _DateTime;
        public SesamTime()
        { _DateTime = new DateTime(0); }
        public SesamTime(DateTime dt)
        { _DateTime = dt; }
        public DateTime DateTime
        { get { return _DateTime; } set { _DateTime = value; } }
        public long Ticks
        { get { return _DateTime.Ticks; } set { _DateTime = new DateTime(value); } }
        public override string ToString() { return ((_DateTime.Ticks != 0) ? _DateTime.ToShortDateString() : "....."); }
        public void FromString(string strDate)
        {
            // Text shorter than four characters, or starting with '.' as the empty ToString form
            // does, gives zero ticks. Other text is parsed with the current culture and throws if
            // it does not parse.
            if ((strDate.Length < 4)
            || (strDate.Trim().Substring(0, 1) == "."))
            { _DateTime = new DateTime(0); }
            else
            {
                _DateTime = DateTime.Parse(strDate, CultureInfo.CurrentCulture,
                    (DateTimeStyles.AllowLeadingWhite | DateTimeStyles.AllowTrailingWhite
                     | DateTimeStyles.AllowInnerWhite | DateTimeStyles.AssumeLocal));
            }
        }

        public DateTime FromByteArray(byte[] b, ref int o)
        {
            try
            {
                int y = ByteArray.Read_I16(b, ref o);
                int m = b[o++];
                int d = b[o++];
                int h = b[o++];
                int i = b[o++];
                // A zero year, month or day marks an empty time. An invalid value such as month 13
                // makes the constructor throw after all six bytes are read. The catch then returns
                // DateTime.Now, leaves the stored time as it was, and still leaves the offset
                // advanced.
                if ((y == 0) || (m == 0) || (d == 0))
                { _DateTime = new DateTime(0); }
                else { _DateTime = new DateTime(y, m, d, h, i, 0); }
                return _DateTime;
            }
            catch (Exception) { return DateTime.Now; }
        }

        public void ToByteArray(byte[] b, ref int o)
        {
            // Zero ticks are written as six zero bytes, which FromByteArray reads back as empty.
            if (_DateTime.Ticks == 0)
            { for (int i = 0; i < 6; i++) { b[o++] = 0; } return; }
            ByteArray.Write_I16(b, ref o, _DateTime.Year);
            b[o++] = (byte)_DateTime.Month;
            b[o++] = (byte)_DateTime.Day;
            b[o++] = (byte)_DateTime.Hour;
            b[o++] = (byte)_DateTime.Minute;
        }
    }
}
