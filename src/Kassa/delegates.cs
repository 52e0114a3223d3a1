/*
 * Signatures for logging callbacks: one takes a record of many separate fields, the others a
 * format string with params arguments, plus a prefix or a log.level in two cases.
 */
namespace Kassa {
    public delegate void LogAktiv(string strPlatz, string VK, string Aktion, string Wert, object Bediener, string Bereich, object PLU, string Menge, string Text, string Disp, string pluName, string strEPRS);
    public delegate void LogFormat(string strFormat, params object[] args);
    public delegate void LogSchank(string strPre, string strFormat, params object[] args);
    public delegate void LogWrite(log.level l, string strFormat, params object[] args);
}
