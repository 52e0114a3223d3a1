using System;
using System.IO;

namespace Kassa
{
    /// <summary>
    /// Application state shared by the Kassa classes (the settings part is in GlobalsIni.cs).
    /// Nothing needs configuring before FileStamm.Load: the logs, names and receipt files exist
    /// from the start.
    /// </summary>
    public static partial class Globals
    {
        /// <summary>
        /// The master data the Kassa classes look things up in; null until a caller loads one.
        /// </summary>
        public static FileStamm StammDaten = null;

        public static FileBon BonDaten = new FileBon();
        public static FileBon OffeneBons = new FileBon();

        // log and logProt name their file after the main module, which under Mono is the runtime
        // (/usr/bin/mono-sgen); the logs are therefore put beside the program itself.
        public static log KassaLog = new log { strLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrineVan.log") };
        public static logProt AktivLog = new logProt { strFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BrineVan_Aktiv.log") };

        public static string Mandant = "";
        public static string MachinePC = Environment.MachineName;

        /// <summary>
        /// Machine whose key layout is used; empty or "Global" means the shared layout.
        /// </summary>
        public static string MachineNameTaste = "";

        /// <summary>
        /// bLocal selects the device's own layout settings, bMobile the mobile layout.
        /// </summary>
        public static bool bLocal = false;
        public static bool bMobile = false;

        /// <summary>
        /// Host that hands out receipt numbers and runs the closings; empty means this machine.
        /// </summary>
        public static string AbrMachineName = "";

        public static string AES_KEY = "";

        /// <summary>
        /// Suffix of the layout sections (" - name"), empty for the shared layout.
        /// </summary>
        public static string LayoutMachineName()
        {
            if (string.IsNullOrEmpty(MachineNameTaste) || MachineNameTaste.Equals("Global", StringComparison.InvariantCultureIgnoreCase))
            {
                return "";
            }
            return " - " + MachineNameTaste;
        }

        /// <summary>
        /// The receipt server serves requests only once master data is loaded.
        /// </summary>
        public static bool CanRun()
        {
            return StammDaten != null;
        }

        // Edition (licence) checks: this program loads no licence, so every edition is off.
        public static bool IsKomplett()
        {
            return false;
        }

        public static bool IsPlus()
        {
            return false;
        }

        public static bool IsGastro()
        {
            return false;
        }

        public static bool IsECR()
        {
            return false;
        }
    }
}
