/*
 * Holds two groups of settings, each written to and read back from one comma-separated line:
 * MobileSetup holds a web port, a password, HTTPS and server switches, and XML_ImportSetup holds
 * an import folder, a packed set of switches, a default number and a machine name. In both
 * classes, FromString first calls Default and then overwrites only the fields the line actually
 * holds, so a short or empty line leaves the rest at their defaults. Each FromString joins surplus
 * fields back onto its free-text field, because ToString writes that field without escaping.
 */
using System;
using System.Collections;
using System.Windows.Forms;

namespace Kassa
{
    public class MobileSetup
    {
        public enum TYP { WEB };
        public bool bEnable;
        public TYP typ;
        public int Port = 8090;
        public Boolean bHTTPS;
        public string PWD = "";
        public bool bServer;
        public string MachineName = "";

        public const string LizenzFehlt = "Keine Handy Lizenz vorhanden";
        public const string LizenzHandy = "Keine Handys in dieser Lizenz";

        public void Default()
        {   
            this.bEnable = false;
            this.typ = TYP.WEB;
            this.Port = 8090;
            this.bHTTPS = false;
            this.PWD = "";
            this.bServer = false;
            this.MachineName = "";
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3},{4},{5},{6}",
                (this.bEnable ? "true" : "false"),
                Enum.GetName(typeof(MobileSetup.TYP), typ),
                Port,
                this.PWD,
                (this.bServer ? "true" : "false"),
                this.MachineName,
                (this.bHTTPS ? "true" : "false")
                );
        }
        /// <summary>
        /// A line with fewer than four fields leaves every value at its default. With a password
        /// containing one comma, e.g. "true,WEB,8090,a,b,false,PC,true", there are eight fields:
        /// the loop appends ",b" and moves i to 5, so bServer, MachineName and bHTTPS are read from
        /// fields 5 to 7. A six-field line leaves bHTTPS at its default.
        /// </summary>
        public void FromString(string str)
        {
            Default();
            if (String.IsNullOrEmpty(str)) return;
            string[] csv = str.Split(',');
            if (csv == null) return;
            if (csv.Length < 4) return;
            int i = 0;
            // Each CSV helper receives the value just set by Default as its fallback.
            this.bEnable = CSV.Bool(csv[i++], this.bEnable);
            this.typ = CSV.Enum<MobileSetup.TYP>(csv[i++], this.typ);
            this.Port = CSV.Int(csv[i++], this.Port);
            this.PWD = csv[i++];
            // ToString writes seven fields, so the fields beyond seven are commas of the password.
            while (csv.Length > 7 && i < csv.Length - 3) this.PWD += "," + csv[i++];
            if (i < csv.Length) this.bServer = CSV.Bool(csv[i++], this.bServer);
            if (i < csv.Length) this.MachineName = csv[i++];
            if (i < csv.Length) this.bHTTPS = CSV.Bool(csv[i++], this.bHTTPS);

        }
    }

    public class XML_ImportSetup
    {
        public String FremdImportPath;
        public bool FremdImportEnable { get { return Flags[0]; } set { Flags[0] = value; } }
        public bool FremdImportSaveGif { get { return Flags[1]; } set { Flags[1] = value; } }
        public bool FremdImportSaveBMP { get { return Flags[2]; } set { Flags[2] = value; } }
        public bool FremdImportBonKurz { get { return Flags[3]; } set { Flags[3] = value; } }
        public bool DruckBonKurz { get { return Flags[4]; } set { Flags[4] = value; } }


        public int nDefaultSparte;
        public bool bAutoSparte;
        public bool bNettoPreis { get { return Flags[5]; } set { Flags[5] = value; } }
        public bool bServer { get { return Flags[6]; } set { Flags[6] = value; } }

        public string MachineName = "";
        /// <summary>
        /// Stores the switches behind the bool properties above, which use bits 0 to 6 of 10.
        /// ToString and FromString pass the whole array through helper.BitArray as a single field.
        /// </summary>
        BitArray Flags = new BitArray(10);

        public void Default()
        {
            FremdImportPath = System.IO.Path.Combine(Globals.ActualStammPath, "XML-Import") + System.IO.Path.DirectorySeparatorChar;
            FremdImportEnable = false;
            FremdImportSaveGif = false;
            FremdImportSaveBMP = false;
            FremdImportBonKurz = false;
            DruckBonKurz = true;
            nDefaultSparte = 1;
            this.bNettoPreis = true;
            this.bServer = false;
            this.MachineName = "";
        }

        public override string ToString()
        {
            return string.Format("{0},{1},{2},{3}",
                FremdImportPath,
                helper.BitArray(Flags),
                nDefaultSparte,
                this.MachineName
                );
        }
        /// <summary>
        /// A comma inside the path, e.g. "C:\a,b\,&lt;flags&gt;,1,PC", gives five fields. The loop
        /// appends ",b\" and stops at i = 2, so the flags, the number and the machine name are read
        /// from fields 2 to 4. Reading the flags replaces the whole BitArray, and the current
        /// length of 10 is passed along.
        /// </summary>
        public void FromString(string str)
        {
            Default();
            if (String.IsNullOrEmpty(str)) return;
            string[] csv = str.Split(',');
            if (csv == null) return;
            if (csv.Length < 1) return;
            int i = 0;
            if (i < csv.Length) FremdImportPath = csv[i++];
            // ToString writes four fields, so the fields beyond four are commas of the path.
            while (csv.Length > 4 && i < csv.Length - 3) FremdImportPath += "," + csv[i++];
            if (i < csv.Length) Flags = helper.BitArray(csv[i++], Flags.Length);
            if (i < csv.Length) nDefaultSparte = CSV.Int(csv[i++], nDefaultSparte);
            if (i < csv.Length) MachineName = csv[i++];
        }
    }
}
