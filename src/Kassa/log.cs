/*
 * Appends log lines to a file beside the executable, named after it with ".log" unless setName or
 * strLogFile changes it. Level methods such as Info or ErrorFormat go through write, which drops
 * messages above MaxLevel, to writeLog, which rolls the file over by size, writes the CSV header
 * into a new file and appends the formatted line through SafeReadWrite.Write. A non-empty
 * strCSVHead switches the output from tab-separated text to semicolon-separated rows. Exceptions
 * while writing are caught inside writeLog and do not reach the caller.
 */
namespace Kassa
{
    using System;
    using System.IO;

    public class log : ILogger
    {
        /// <summary>
        /// Ordered by severity: a message is written when its level is at most MaxLevel, so ALLWAYS
        /// passes at every setting, and ALL, the default, lets every level through.
        /// </summary>
        public enum level { ALLWAYS, FATAL, ERROR, WARN, INFO, DEBUG, ALL }

        public string strLogFile;
        public string strCSVHead = "";
        /// <summary>
        /// Written right after the prefix in every line; logProt sets it to 's' when the process is
        /// not running interactively.
        /// </summary>
        public Char cService = ' ';
        /// <summary>
        /// Size in bytes above which the file is rolled over: 100 × 1024 × 1024 = 104,857,600.
        /// </summary>
        public long maxSize = 100 * 1024 * 1024;

        private log.level MaxLevel = level.ALL;

        /// <summary>
        /// Uses the same path rule as IniFile.getFileName, but ends the path in ".log".
        /// </summary>
        public log()
        {
            strLogFile = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            int x = strLogFile.IndexOf(".vshost");
            if (x > 0)
            {
                strLogFile = strLogFile.Substring(0, x) + ".exe";
            }

            strLogFile = Path.Combine(Path.GetDirectoryName(strLogFile), Path.GetFileNameWithoutExtension(strLogFile)) + ".log";
        }

        public void setName(string Name)
        {
            // Keeps the current folder and places Name plus ".log" there, so Name is given without
            // an extension: "Kasse" gives "Kasse.log".
            strLogFile = Path.Combine(Path.GetDirectoryName(strLogFile), Name) + ".log";

        }

        #region ILogger
        /// <summary>
        /// Erfragen des MaxLog-Level
        /// </summary>
        /// <returns>MaxLogging-Level</returns>
        public level getLevel()
        {
            return MaxLevel;
        }
        /// <summary>
        /// Festlegen des MaxLog-Level
        /// </summary>
        public void setLevel(level l)
        {
            MaxLevel = l;
        }
        public void setLevel(string strLevel)
        {
            try
            {
                // Enum.Parse needs an exact member name here, case-sensitive. On failure the level
                // stays as it was and an ERROR entry records the rejected text first, then the
                // exception message.
                MaxLevel = (level)Enum.Parse(typeof(level), strLevel);
            }
            catch (Exception ex)
            {
                write(level.ERROR, "ungültiges LOG-Level: '{1}' - {0}", ex.Message, strLevel);
            }
        }
        #endregion ILogger
        #region logger

        public void writeLog(string pre, string str)
        {
            // An empty prefix becomes one space so the text-mode columns keep their width.
            if (pre == null || pre.Length == 0)
            {
                pre = " ";
            }

            try
            {
                bool bKopfVorhanden = false;
                if (File.Exists(strLogFile))
                {
                    var dateiInfo = new FileInfo(strLogFile);
                    // Rollover keeps one older file: the current log is renamed to "<name>_1.log",
                    // replacing any earlier one, so no more than two files exist.
                    if (dateiInfo.Length > maxSize)
                    {
                        string strFile_1 = Path.Combine(Path.GetDirectoryName(strLogFile), Path.GetFileNameWithoutExtension(strLogFile) + "_1.log");
                        if (File.Exists(strFile_1))
                        {
                            File.Delete(strFile_1);
                        }
                        File.Move(strLogFile, strFile_1);
                    }
                    else
                    {
                        // bKopfVorhanden is true only for an existing file that is not rolled over;
                        // a new or just moved file gets the CSV header written first.
                        bKopfVorhanden = true;
                    }
                }
                else
                {
                    File.Create(strLogFile).Close();
                }

                // The header is written only in CSV mode, and only when the file was new or had
                // just been moved aside.
                if (!bKopfVorhanden && strCSVHead.Length > 0)
                {
                    SafeReadWrite.Write(strLogFile, strCSVHead, FileShare.Read);
                }

                string strLine = "";
                if (strCSVHead.Length > 0)
                {
                    // A CSV row holds the prefix, the service char, the time in the sortable "s"
                    // form (yyyy-MM-ddTHH:mm:ss) and the caller's text, which logProt has already
                    // joined with ";".
                    strLine = String.Format("{0};{1};{2:s};{3}", pre, cService, DateTime.Now, str);
                }
                else if (str.Length > 0)
                {
                    // In text mode each further line of a multi-line message starts with "\n" and
                    // padding as wide as the machine name and the prefix, so it lines up under the
                    // message column of the first line. An empty str leaves strLine empty.
                    string vorlage = "\n{0," + Environment.MachineName.Length.ToString() + "}  {1," + pre.Length.ToString() + "}\t                     \t{2}";
                    string[] zl = str.Split('\n');
                    strLine = String.Format("{0}\t{1}  {2:s}\t{3}", pre, cService, DateTime.Now, zl[0]);
                    for (int i = 1; i < zl.Length; i++)
                    {
                        strLine += String.Format(vorlage, ' ', ' ', zl[i]);
                    }
                }
                // The machine name and two spaces lead every line in both modes; in CSV mode they
                // become part of the first column.
                SafeReadWrite.Write(strLogFile, Environment.MachineName + "  " + strLine, FileShare.Read);
            }

            catch (Exception)
            {
            }
        }
        public void write(level l, string str)
        {
            if (l <= MaxLevel)
            {
                writeLog("", str);
            }
        }
        public void write(level l, string strFormat, params object[] args)
        {
            // The message is formatted before the level check, so an invalid format string throws
            // even when the level would filter the message out.
            string str = String.Format(strFormat, args);
            if (l <= MaxLevel)
            {
                writeLog("", str);
            }
        }

        /// <summary>
        /// Has no level check, so prefixed messages are always written.
        /// </summary>
        public void write(string pre, string strFormat, params object[] args)
        {
            string str = String.Format(strFormat, args);
            writeLog(pre, str);
        }
        #endregion logger
        #region ILogging
        /// <summary>
        /// Each ILogging method maps to one fixed level and passes through write with it.
        /// </summary>
        public void Debug(object str)
        {
            write(level.DEBUG, str.ToString());
        }

        /// <summary>
        /// Only ex.Message is appended; the stack trace and inner exceptions are not logged.
        /// </summary>
        public void Debug(object str, Exception ex)
        {
            write(level.DEBUG, str.ToString() + " " + ex.Message);
        }

        public void DebugFormat(string str, params object[] args)
        {
            write(level.DEBUG, str, args);
        }

        /// <summary>
        /// provider is not passed on, so String.Format uses the current culture.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string str, params object[] args)
        {
            write(level.DEBUG, str, args);
        }

        public void DebugFormat(string str, object arg0)
        {
            write(level.DEBUG, str, new object[] { arg0 });
        }

        public void DebugFormat(string str, object arg0, object arg1)
        {
            write(level.DEBUG, str, new object[] { arg0, arg1 });
        }

        public void DebugFormat(string str, object arg0, object arg1, object arg2)
        {
            write(level.DEBUG, str, new object[] { arg0, arg1, arg2 });
        }

        public void Fatal(object str)
        {
            write(level.FATAL, str.ToString());
        }

        public void Fatal(object str, Exception ex)
        {
            write(level.FATAL, str.ToString() + " " + ex.Message);
        }

        public void FatalFormat(string str, params object[] args)
        {
            write(level.FATAL, str, args);
        }

        public void FatalFormat(IFormatProvider provider, string str, params object[] args)
        {
            write(level.FATAL, str, args);
        }

        public void FatalFormat(string str, object arg0)
        {
            write(level.FATAL, str, new object[] { arg0 });
        }

        public void FatalFormat(string str, object arg0, object arg1)
        {
            write(level.FATAL, str, new object[] { arg0, arg1 });
        }

        public void FatalFormat(string str, object arg0, object arg1, object arg2)
        {
            write(level.FATAL, str, new object[] { arg0, arg1, arg2 });
        }

        public void Error(object str)
        {
            write(level.ERROR, str.ToString());
        }

        public void Error(object str, Exception ex)
        {
            write(level.ERROR, str.ToString() + " " + ex.Message);
        }
        public void ErrorFormat(string str, params object[] args)
        {
            write(level.ERROR, str, args);
        }

        public void ErrorFormat(IFormatProvider provider, string str, params object[] args)
        {
            write(level.ERROR, str, args);
        }

        public void ErrorFormat(string str, object arg0)
        {
            write(level.ERROR, str, new object[] { arg0 });
        }

        public void ErrorFormat(string str, object arg0, object arg1)
        {
            write(level.ERROR, str, new object[] { arg0, arg1 });
        }

        public void ErrorFormat(string str, object arg0, object arg1, object arg2)
        {
            write(level.ERROR, str, new object[] { arg0, arg1, arg2 });
        }

        public void Info(object str)
        {
            write(level.INFO, str.ToString());
        }

        public void Info(object str, Exception ex)
        {
            write(level.INFO, str.ToString() + " " + ex.Message);
        }

        public void InfoFormat(string str, params object[] args)
        {
            write(level.INFO, str, args);
        }

        public void InfoFormat(IFormatProvider provider, string str, params object[] args)
        {
            write(level.INFO, str, args);
        }

        public void InfoFormat(string str, object arg0)
        {
            write(level.INFO, str, new object[] { arg0 });
        }

        public void InfoFormat(string str, object arg0, object arg1)
        {
            write(level.INFO, str, new object[] { arg0, arg1 });
        }

        public void InfoFormat(string str, object arg0, object arg1, object arg2)
        {
            write(level.INFO, str, new object[] { arg0, arg1, arg2 });
        }

        public void Warn(object str)
        {
            write(level.WARN, str.ToString());
        }

        public void Warn(object str, Exception ex)
        {
            write(level.WARN, str.ToString() + " " + ex.Message);
        }

        public void WarnFormat(string str, params object[] args)
        {
            write(level.WARN, str, args);
        }

        public void WarnFormat(IFormatProvider provider, string str, params object[] args)
        {
            write(level.WARN, str, args);
        }

        public void WarnFormat(string str, object arg0)
        {
            write(level.WARN, str, new object[] { arg0 });
        }

        public void WarnFormat(string str, object arg0, object arg1)
        {
            write(level.WARN, str, new object[] { arg0, arg1 });
        }

        public void WarnFormat(string str, object arg0, object arg1, object arg2)
        {
            write(level.WARN, str, new object[] { arg0, arg1, arg2 });
        }
        #endregion ILogging
    }
}
