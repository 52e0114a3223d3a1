/*
 * Records till actions as CSV rows in a log file, using a fixed header, while
 * Globals.iniVar.ActivLog is set. Write turns operator and PLU arguments into display text,
 * looking up ids in Globals.StammDaten, quotes fields that hold ";" and hands the joined row to
 * log.writeLog, which adds prefix, service char and time as the first three columns. Nothing is
 * written when logging is off, no log exists or its path is empty.
 */
using System;

namespace Kassa
{
    public class logProt 
    {
        private String Server ;
        private log Log = null;
        private const string AktivCSV_Head = "Pre;Service;ZeitPunkt;Platz;VK;Aktion;Wert;Bediener;Bereich;PLU;Name;Menge;Eprs;Text;Display";

        public logProt()
        {
            Log = new log();
            Log.strCSVHead = AktivCSV_Head;
            // A non-interactive process marks its rows with prefix "s" and service char 's'; when
            // interactive, the prefix is empty and writeLog turns it into one space.
            Server = System.Environment.UserInteractive ? "" : "s";
            Log.cService = System.Environment.UserInteractive ? ' ' : 's';
        }

        public logProt(string _Server)
        {
            Log = new log();
            Log.strCSVHead = AktivCSV_Head;
            // The given name follows "s:" when the process is not interactive, and stands alone
            // otherwise.
            Server = System.Environment.UserInteractive ? "" : "s:";
            Server += _Server;
            Log.cService = System.Environment.UserInteractive ? ' ' : 's';
        }

        /// <summary>
        /// Reads or redirects the file path of the underlying log.
        /// </summary>
        public string strFile
        {
            get { return Log.strLogFile; }
            set { 
                Log.strLogFile = value;
            }
        }

        /// <param name="PLU">wenn String dann als PLU-Bereich; wenn int dann lookup im STAMM</param>
        /// <param name="Text">Memo Zusätzlich wie Winkel usw.</param>
        /// <param name="Disp">entspricht Display vom Bildschirm</param>
        public void Write( string Platz, string VK, string Aktion, string Wert, object Bediener = null, string Bereich = "", 
            object PLU = null, string Menge = "", string Text = "", string Disp = "", 
            string pluName="", string strEPRS = "")
        {
            if ( !Globals.iniVar.ActivLog )
            {
                return;
            }
            if (Log == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(Log.strLogFile))
            {
                return;
            }
            string strBediener = "";
            // A string operator is logged as given. Any other value is logged as the value, a
            // space and its lookup text: 5 gives "5 " plus getStammKellnerDisplay(5), or "5
            // Bediener" without master data, and 0 gives "0 ".
            if (Bediener != null)
            {
                if (Bediener.GetType() == typeof(string))
                {
                    strBediener = Bediener as string;
                }
                else
                {
                    if (Bediener.GetType() == typeof(int))
                    {
                        int id = (int)Bediener;
                        if (id > 0)
                        {
                            if (Globals.StammDaten != null)
                            {
                                strBediener = Globals.StammDaten.getStammKellnerDisplay(id);
                            }
                            else
                            {
                                strBediener = "Bediener";
                            }
                        }
                    }
                    strBediener = string.Format("{0} {1}", Bediener, strBediener);
                }
            }
            string strPLU = "";
            string strNumPlu = "";
            if (PLU != null)
            {
                // A string PLU fills the Name column and leaves the PLU column empty. Any other
                // value fills the PLU column with its ToString, and an int above 0 also gets its
                // master-data display; pluName, if given, then wins, so PLU 12 with pluName "Cola"
                // logs "12" and "Cola".
                if (PLU.GetType() == typeof(string))
                {
                    strPLU = PLU as string;
                }
                else
                {
                    // nimmt erst mal an dass alles int sind ;)
                    strNumPlu = PLU.ToString();
                    if (PLU.GetType() == typeof(int))
                    {
                        int id = (int)PLU;
                        if (id > 0)
                        {
                            if (Globals.StammDaten != null)
                            {
                                StammPLU stammPLU = Globals.StammDaten.getStammPLU(id, false, true);
                                if (stammPLU != null)
                                {
                                    strPLU = stammPLU.Display;
                                }
                            }
                            else
                            {
                                strPLU = "PLU";
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(pluName))
                    {
                        strPLU = pluName;
                    }
                }
            }
            // "++3" is logged as "3".
            if( VK.StartsWith("++"))
            {
                VK = VK.Substring(2);
            }
            // Fields are joined with ";". A value that holds ";" is quoted, with its quotes doubled,
            // so it keeps its column.
            Func<string, string> q = v => v != null && v.Contains(";") ? "\"" + v.Replace("\"", "\"\"") + "\"" : v;
            // Platz through Display fill the twelve header columns after ZeitPunkt, in header
            // order; a null value adds nothing between its separators.
            Log.writeLog(Server, q(Platz) + ";" + q(VK) + ";" + q(Aktion) + ";" + q(Wert) + ";" + q(strBediener) + ";" + q(Bereich) + ";" + strNumPlu + ";" + q(strPLU) + ";" + q(Menge) + ";" + q(strEPRS) + ";" + q(Text) + ";" + q(Disp));
        }
    }
}
