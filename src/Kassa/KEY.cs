using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Kassa
{
    /// <summary>
    /// The till key types (StammTaste.KeyID, stored by name) with their modes (StammTaste.Mode,
    /// stored as number) and the table of key texts.
    /// </summary>
    public class KEY
    {
        /// <summary>
        /// none (0) is the empty key, which FileStamm.Save leaves out.
        /// </summary>
        public enum ID
        {
            none,
            ZIFF,
            COMMA,
            MULTIPLY,
            CLR,
            BS,
            ENTER,
            UP,
            DOWN,
            HAUS,
            ENDE,
            TRAINING,
            ABR,
            PROG,
            DRUCK_LISTE,
            NULLBON,
            BAR,
            STORNO,
            SPLIT,
            ABSCHLUSS,
            BEDIENER,
            FIX_BEDIENER,
            VAR_BEDIENER,
            BEREICH,
            FIX_BEREICH,
            FIX_ARTIKEL,
            PREIS,
            SEITE,
            Termin,
            BACKUP,
            FKT_ENABLE,
            RUN_CMD,
            LEER,
            NOKEY
        }

        // Mode 0 is the key's plain function; the numbers are stored in the key's Mode.
        public enum AbrModes { Abrechnung, List, AZeit }
        public enum ArtikelTasteModes { Menge, Sparte, Bediener }
        public enum HausModes { Seite, Tisch }
        public enum ProgModes { Prog, Stop }
        public enum TerminTasteModes { Termin, Zahlung }

        private static KeyCnv K(ID id, string strText, string strBeschreibung, List<string> modes = null)
        {
            return new KeyCnv(Keys.None, false, id, strText, strBeschreibung, modes);
        }

        private static List<string> M(Type modes)
        {
            return Enum.GetNames(modes).ToList();
        }

        /// <summary>
        /// Text and description of each key type; key types with modes carry the mode names (by
        /// mode number) instead of a text.
        /// </summary>
        private static readonly List<KeyCnv> lstKeyCnv = new List<KeyCnv>
        {
            K(ID.ZIFF, "", "Ziffer"),
            K(ID.COMMA, ",", "Komma"),
            K(ID.MULTIPLY, "x", "Menge"),
            K(ID.CLR, "CLR", "Eingabe löschen"),
            K(ID.BS, "\u2190", "Zeichen löschen"),
            K(ID.ENTER, "Enter", "Eingabe"),
            K(ID.UP, "\u2191", "Bild rauf"),
            K(ID.DOWN, "\u2193", "Bild runter"),
            K(ID.HAUS, "", "Haus", M(typeof(HausModes))),
            K(ID.ENDE, "Ende", "Programm beenden"),
            K(ID.TRAINING, "Training", "Trainingsmodus"),
            K(ID.ABR, "", "Abrechnung", M(typeof(AbrModes))),
            K(ID.PROG, "", "Programmierung", M(typeof(ProgModes))),
            K(ID.DRUCK_LISTE, "Druck Liste", "Bonliste drucken"),
            K(ID.NULLBON, "Nullbon", "Nullbon"),
            K(ID.BAR, "Bar", "Zahlung"),
            K(ID.STORNO, "Storno", "Storno"),
            K(ID.SPLIT, "Split", "Bon teilen"),
            K(ID.ABSCHLUSS, "Abschluss", "Bereich abschließen"),
            K(ID.BEDIENER, "Bediener", "Bediener"),
            K(ID.FIX_BEDIENER, "Bediener", "fixer Bediener"),
            K(ID.VAR_BEDIENER, "Bediener", "Bediener wählen"),
            K(ID.BEREICH, "Bereich", "Bereich"),
            K(ID.FIX_BEREICH, "Bereich", "fixer Bereich"),
            K(ID.FIX_ARTIKEL, "Artikel", "Artikel"),
            K(ID.PREIS, "Preis", "Preiseingabe"),
            K(ID.SEITE, "Seite", "Seite"),
            K(ID.Termin, "", "Adr./Termin", M(typeof(TerminTasteModes))),
            K(ID.BACKUP, "", "Sichern", new List<string> { "Ext", "Int" }),
            K(ID.FKT_ENABLE, "FKT Sperre", "Funktionssteuerung"),
            K(ID.RUN_CMD, "Befehl", "Befehl ausführen"),
            K(ID.LEER, "", "Leer"),
            K(ID.NOKEY, "", "keine Taste")
        };

        /// <summary>
        /// The table entry of a key type, null for none or a type without entry.
        /// </summary>
        public static KeyCnv KeyCnvFromID(ID id)
        {
            return lstKeyCnv.Find(k => k.tillKey == id && id != ID.none);
        }

        /// <summary>
        /// Default text of a key: the name of its mode for key types with modes, else its text.
        /// </summary>
        public static string Display(ID id, int nMode)
        {
            KeyCnv k = KeyCnvFromID(id);
            if (k == null)
            {
                return "";
            }
            if (k.Modes != null && nMode >= 0 && nMode < k.Modes.Count)
            {
                return k.Modes[nMode];
            }
            return k.Text;
        }
    }
}
