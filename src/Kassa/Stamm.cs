using System;

namespace Kassa
{
    /// <summary>
    /// Fixed sizes of the master data and the display name of an area kind.
    /// </summary>
    public static class Stamm
    {
        /// <summary>
        /// Number of area kinds (BereichArt values); arrays indexed by (int)BereichArt and the
        /// "Bereich" master section have this many entries.
        /// </summary>
        public const int MAXBEREICH = 7;
        /// <summary>
        /// Number of mobile devices in the "Mobile" master section.
        /// </summary>
        public const int MAXMOBILE = 60;

        /// <summary>
        /// Name of the area kind from the "Bereich" master data, else the enum name. With
        /// bOhneKeineBez an area set to show no name (KEINE_BEZ) gives "".
        /// </summary>
        public static string BereichName(BereichArt art, bool bOhneKeineBez)
        {
            StammBereich sb = Globals.StammDaten?.getStammBereich(art, false);
            if (bOhneKeineBez && (sb?.KEINE_BEZ ?? false))
                return "";
            if (!string.IsNullOrEmpty(sb?.Display))
                return sb.Display;
            return Enum.GetName(typeof(BereichArt), art);
        }
    }
}
