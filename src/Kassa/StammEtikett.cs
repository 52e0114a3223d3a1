/*
 * Describes a numbered label, with its printer number, paper number, test PLU and a name of at
 * most 50 characters. Enable is mirrored into bit 0 of a 32-bit flag set. Rows are read and
 * written in the order of strCsvHead. fromCSV resolves columns the same way as the other records:
 * the index comes from the Index column, or from Value minus one. Defaults apply only when no
 * column map is passed. LstDisplay is kept equal to Name after every load or copy.
 */
using System;
using System.Linq;

namespace Kassa
{
	public class StammEtikett : IStamm, IComparable
	{
		public bool ET_ENA { get { return Flags[0]; } set { Flags[0] = value; } }
		public string Display { get { return Name; } set { Name = value; } }
		public const string strSection = "Etikett";
		public const string strCsvHead = "Index;Enable;Value;Flags;Drucker;Papier;TestPlu;Name";
		public const string strFlagHead = "";

		private static int[] HeadInd = null;

		private bool _Enable;
		public int CompareTo(object other) { if (Index < ((IStamm)other).Index) return -1; if (Index > ((IStamm)other).Index) return 1; return 0; }
		public IStamm neu(int _Index) { return new StammEtikett(_Index); }
		public bool Exist { get; set; }
		/// <summary>
		/// Writing Enable also sets bit 0. Default and fromCSV assign _Enable directly, though, so
		/// bit 0 then holds whatever the Flags value carried.
		/// </summary>
		public bool Enable { get { return _Enable; } set { ET_ENA = _Enable = value; } }
		public int Min { get { return 0; } } public int Max { get { return 100; } }
		public int Index { get { return _Index; } set { } }
		public int Value { get { return _Value; } set { _Value = value; } }

		private int _Value;
		private int _Index;
		public string Name;
		public int nDrucker;
		public int nPapier;
		public int testPLU;
		public System.Collections.BitArray Flags;

		public string LstDisplay;

		public string Section(LayoutFilter filt) { return filt == LayoutFilter.local ? strSection : null; }
		public bool bLayout { get { return false; } } public bool bLocalFile { get { return false; } }
		public string CsvHead { get { return strCsvHead; } }
		public string CsvHeadKurz { get { return strCsvHead; } } public string CsvFlagHead { get { return ""; } }
		public string toCSVKurz() { return toCSV(); }

		public void Default(int i)
		{
			// A negative index is clamped: Default(-3) gives Index 0, Value 1 and Name "Etikett
			// 1".
			if (i < 0)
				i = 0;
			Flags = new System.Collections.BitArray(32);
			Flags.SetAll(false);
			_Enable = true;
			_Index = i;
			_Value = i + 1;
			Name = "Etikett "+_Value.ToString();
			LstDisplay = Name;
			nDrucker = 0;
			nPapier = 0;
			testPLU = 1;
			Exist = true;
		}
		public string toCSV() { return string.Format("{0};{1};{2};{3};{4};{5};{6};{7}", _Index, _Enable, _Value, helper.BitArray(Flags), nDrucker, nPapier, testPLU, Name); }
		public void fromCSV(string[] str, int off, int[] ind)
		{
			bool bDef = ind == null;
			if (ind == null) { if (HeadInd == null) { CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd); } ind = HeadInd; }

			int nIndex = 0;
			if (ind[off] >= 0) { if (str.Length > ind[off]) { nIndex = helper.Ziff(str[ind[off]], 0); _Index = nIndex; } }
			else if (ind[off + 2] >= 0) { if (str.Length > ind[off + 2]) nIndex = helper.Ziff(str[ind[off + 2]], 0); if (nIndex > 0) { nIndex--; _Index = nIndex; } }
			off++;
			if (bDef) Default(nIndex);

			if (ind[off] >= 0 && str.Length > ind[off]) _Enable = CSV.Bool(str[ind[off]], _Enable); off++;
			// Unlike the index fallback above, the Value column is stored here, with 0 passed as
			// the fallback.
			if (ind[off] >= 0 && str.Length > ind[off]) _Value = helper.Ziff(str[ind[off]], 0); off++;
			// With no Flags column, Enable = true turns the label on and sets bit 0, replacing any
			// Enable value read one line earlier.
			if (ind[off] >= 0 && str.Length > ind[off]) Flags = helper.BitArray(str[ind[off]], Flags.Length); else Enable = true; off++;
			// These numeric columns fall back to the current value, which is 0 (printer, paper) or
			// 1 (test PLU) after a reset.
			if (ind[off] >= 0 && str.Length > ind[off]) nDrucker = helper.Ziff(str[ind[off]], nDrucker); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) nPapier = helper.Ziff(str[ind[off]], nPapier); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) testPLU = helper.Ziff(str[ind[off]], testPLU); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) Name = helper.Str(str[ind[off]]); off++;
			// Names longer than 50 characters are cut to their first 50.
			if (Name.Length > 50) Name = Name.Substring(0,50);
			LstDisplay = Name;
			Exist = true;
		}
		public void Copy(IStamm o)
		{
			StammEtikett a = o as StammEtikett;
			Exist = a.Exist;
			_Index = a._Index;		_Enable = a._Enable;	_Value = a._Value;
			Flags = new System.Collections.BitArray(a.Flags);
			nDrucker = a.nDrucker;
			nPapier = a.nPapier;
			testPLU = a.testPLU;
			Name = a.Name;
			LstDisplay = Name;
		}

		public StammEtikett() { Default(0); }
		public StammEtikett(int s) { Default(s); }

	}
}
