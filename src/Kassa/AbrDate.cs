/*
 * Holds a calendar day as separate year, month and day fields, optionally taken from a timestamp
 * and moved back one day when its hour is before a cut-off hour, so late-night sales count toward
 * the previous business day.
 */
using System;

namespace Kassa
{
    public class AbrDate
    {
        public int Year;
        public int Month;
        public int Day;

        public AbrDate()
        {
            Year = 0;
            Month = 0;
            Day = 0;
        }

        public AbrDate(int y, int m, int d)
        {
            Year = y;
            Month = m;
            Day = d;
        }

        public AbrDate(int nTagEnde)
        {
            DateTime today = DateTime.Now;
            // With a cut-off of 4, a call at 02:30 yields yesterday's date and one at 04:00 yields
            // today's.
            if(today.Hour < nTagEnde) today = today.AddDays(-1);
            Year = today.Year;
            Month = today.Month;
            Day = today.Day;

        }
        public AbrDate(DateTime datum, int nTagEnde)
        {
            if (datum.Hour < nTagEnde) datum = datum.AddDays(-1);
            Year = datum.Year;
            Month = datum.Month;
            Day = datum.Day;

        }
    }

}
