namespace Kassa
{
    /// <summary>
    /// The program's settings as public fields, which IniFile.MakeDict/ParseDict store in the
    /// settings file (IniFile.getFileName).
    /// </summary>
    public class IniVars
    {
        public string LfdPath = "";
        public string base64Pass = "";
        public string CertFile = "";
        public string KassaPath = "";
        public string LANTAZOPath = "";
        public bool ActivLog = false;
    }

    public static partial class Globals
    {
        private const string strIniSection = "BrineVan";

        public static IniVars iniVar = new IniVars();

        /// <summary>
        /// The folder of the current master data: the register folder chosen with "Stamm Wahl".
        /// </summary>
        public static string ActualStammPath
        {
            get
            {
                return iniVar.KassaPath;
            }
        }

        /// <summary>
        /// Reads the settings; keys missing from the file keep their current values.
        /// </summary>
        public static void ReadIni()
        {
            IniFile.ParseDict(IniFile.Read(IniFile.getFileName(), strIniSection, IniFile.MakeDict(iniVar)), iniVar);
        }

        public static void SaveIni()
        {
            IniFile.Save(IniFile.getFileName(), strIniSection, IniFile.MakeDict(iniVar));
        }
    }
}
