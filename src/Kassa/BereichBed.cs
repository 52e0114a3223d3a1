/*
 * Pairs a Bereich with an operator number, customer text and amount; strBetrag shows the amount
 * comma-formatted, or an empty string for zero.
 */
using System.Windows.Forms;

namespace Kassa {
	public class BereichBed {
		public int Bediener;
		public Bereich bereich = new Bereich();
		public string strKunde;
		public long nBetrag;

		public string strBetrag {
			get {
				if (nBetrag != 0) {
					return helper.Ziff2Komm(nBetrag, ',');
				}
				return "";
			}
		}

		public BereichBed(Bereich b, int nBed, long nSum) {
			bereich.Copy(b);
			Bediener = nBed;
			nBetrag = nSum;
		}
	}
}
