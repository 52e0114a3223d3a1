/*
 * Maps strings to MwstTyp, ZahlArt and BereichArt values using case-insensitive comparison under
 * the current culture. Each method checks the candidates in order and falls back to a default when
 * nothing matches, so unknown or misspelt text is not rejected but becomes that default.
 */
using System;
using System.Windows.Forms;

namespace Kassa {
	public static class parseEnum {
		public static MwstTyp mwstTyp(string str) {
			// Either the name or its digit is accepted; digits compare exactly, so " 0" or "00"
			// fall through to the default.
			if (str.Equals("Normal", StringComparison.CurrentCultureIgnoreCase) || str == "0" ) {
				return MwstTyp.Normal;
			}
			if (str.Equals("Erm1", StringComparison.CurrentCultureIgnoreCase) || str == "1") {
				return MwstTyp.Erm1;
			}
			if (str.Equals("Erm2", StringComparison.CurrentCultureIgnoreCase) || str == "2") {
				return MwstTyp.Erm2;
			}
			if (str.Equals("Null", StringComparison.CurrentCultureIgnoreCase) || str == "3") {
				return MwstTyp.Null;
			}
			if (str.Equals("Besonders", StringComparison.CurrentCultureIgnoreCase) || str == "4") {
				return MwstTyp.Besonders;
			}
			// Anything else, for example "5" or "Erm3", yields Normal.
			return MwstTyp.Normal;
		}

		public static ZahlArt zahlArt(string strName) {
			if (strName.Equals("BAR", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.BAR;
			}
			if (strName.Equals("KARTE", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.KARTE;
			}
			if (strName.Equals("BANKCARD", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.BANKCARD;
			}
			if (strName.Equals("CREDITCARD", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.CREDITCARD;
			}
			if (strName.Equals("GUTSCHEIN", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.GUTSCHEIN;
			}
			if (strName.Equals("EINLADUNG", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.EINLADUNG;
			}
			if (strName.Equals("RECHNUNG", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.RECHNUNG;
			}
			if (strName.Equals("LIEFERSCHEIN", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.LIEFERSCHEIN;
			}
			// LIEFER is a short alias, and the whole string must match, so "LIEFERUNG" falls
			// through to BAR.
			if (strName.Equals("LIEFER", StringComparison.CurrentCultureIgnoreCase)) {
				return ZahlArt.LIEFERSCHEIN;
			}

			// Unknown names default to ZahlArt.BAR.
			return ZahlArt.BAR;
		}

		public static BereichArt bereichArt(string str) {
			if (str.Equals("BAR", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.BAR;
			}
			if (str.Equals("Tisch", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Tisch;
			}
			if (str.Equals("Kunde", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Kunde;
			}
			if (str.Equals("Zimmer", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Zimmer;
			}
			if (str.Equals("Auftrag", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Auftrag;
			}
			if (str.Equals("Lieferschein", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Lieferschein;
			}
			// This is the same short alias as in zahlArt; unknown area kinds fall back to
			// BereichArt.BAR below.
			if (str.Equals("Liefer", StringComparison.CurrentCultureIgnoreCase)) {
				return BereichArt.Lieferschein;
			}

			return BereichArt.BAR;
		}
	}

}
