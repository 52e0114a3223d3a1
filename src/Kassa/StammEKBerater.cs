/*
 * Holds one record of index, enable state, value, a 32-bit flag set, token, workstation, path and
 * address, and turns it into and out of a semicolon row laid out like strCsvHead. fromCSV finds
 * each field's column through an index map. That map is either the caller's or a shared one built
 * once from the class's own header. It takes the index from the Index column, or else from the
 * Value column minus one. It resets to defaults only when no map was given, then overlays each
 * column that is present. Copy duplicates another record, and CompareTo orders records by Index.
 */
using System;
using System.Linq;

namespace Kassa
{
	public class StammEKBerater : IStamm, IComparable
	{
		public const string strSection = "EKBerater";
		public const string strCsvHead = "Index;Enable;Value;Flags;Token;Workstation;Pfad;Adresse";

		/// <summary>
		/// Built by the first fromCSV call that gets no map, then reused by every instance; the
		/// header is matched against itself.
		/// </summary>
		private static int[] HeadInd = null;

		private bool _Enable;
		public int CompareTo(object other) { if (Index < ((IStamm)other).Index) return -1; if (Index > ((IStamm)other).Index) return 1; return 0; }
		public IStamm neu(int _Index) { return new StammEKBerater(_Index); }
		public bool Exist { get; set; }
		public bool Enable { get { return _Enable; } set { _Enable = value; } }
		public int Min { get { return 0; } } public int Max { get { return 0; } }
		/// <summary>
		/// The setter discards its value, so the index changes only through Default, fromCSV or
		/// Copy.
		/// </summary>
		public int Index { get { return _Index; } set { } }
		public int Value { get { return _Value; } set { _Value = value; } }

		private int _Value;
		private int _Index;

		public string Section(LayoutFilter filt) { return filt == LayoutFilter.local ? strSection : null; }
		public bool bLayout { get { return false; } } public bool bLocalFile { get { return false; } }
		public string CsvHead { get { return strCsvHead; } }
		public string CsvHeadKurz { get { return strCsvHead; } } public string CsvFlagHead { get { return ""; } }
		public string toCSVKurz() { return toCSV(); }

		public void Default(int i)
		{
			Flags = new System.Collections.BitArray(32);
			Flags.SetAll(false);
			Exist = true;
			_Enable = false;
			_Index = i;
			// Value is the one-based partner of the zero-based index: Default(3) gives Value 4.
			_Value = i+1;
			Token = "<cash-register-access-token>";
			_Workstation ="";
			_Pfad ="";
			EK_IP_Adr = "";
		}
		public string toCSV() { return string.Format("{0};{1};{2};{3};{4};{5};{6};{7}", _Index, _Enable, _Value, helper.BitArray(Flags), Token, _Workstation, _Pfad, EK_IP_Adr); }
		public void fromCSV(string[] str, int off, int[] ind)
		{
			// With a caller's map there is no reset, so fields whose column is absent keep their
			// current values.
			bool bDef = ind == null;
			if (ind == null) { if (HeadInd == null) { CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd); } ind = HeadInd; }
			int nIndex = 0;
			// The Index column wins. Otherwise the Value column is used and decremented, so Value
			// "5" gives index 4. A Value of 0 or a missing column leaves _Index untouched and
			// nIndex at 0.
			if (ind[off] >= 0) { if (str.Length > ind[off]) { nIndex = helper.Ziff(str[ind[off]], 0); _Index = nIndex; } }
			else if (ind[off + 2] >= 0) { if (str.Length > ind[off + 2]) nIndex = helper.Ziff(str[ind[off + 2]], 0); if (nIndex > 0) { nIndex--; _Index = nIndex; } }
			// off steps through the map in header order, once per column, so every field below
			// must keep its position.
			off++;
			if (bDef) Default(nIndex);

			// The second increment passes the Value column, which served above only as the index
			// fallback. _Value keeps index + 1 from Default, or its earlier value.
			if (ind[off] >= 0 && str.Length > ind[off]) _Enable = CSV.Bool(str[ind[off]], _Enable); off++; off++;
			// A row without a Flags column turns the record on, rather than keeping the default
			// off state, unless the row gave its Enable value (two columns back).
			if (ind[off] >= 0 && str.Length > ind[off]) Flags = helper.BitArray(str[ind[off]], Flags.Length); else if (ind[off - 2] < 0 || str.Length <= ind[off - 2]) Enable = true; off++;
			if (ind[off] >= 0 && str.Length > ind[off]) Token = helper.Str(str[ind[off]]); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) _Workstation = helper.Str(str[ind[off]]); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) _Pfad = helper.Str(str[ind[off]]); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) EK_IP_Adr = helper.Str(str[ind[off]]); off++;
			Exist = true;
		}
		public void Copy(IStamm o)
		{
			// The argument must be a StammEKBerater; for any other type the as-cast yields null
			// and the next line throws.
			StammEKBerater a = o as StammEKBerater;
			Exist = a.Exist;
			_Index = a._Index;
			_Enable = a._Enable;
			_Value = a._Value;
			// A new BitArray, so the two records do not share one flag set.
			Flags = new System.Collections.BitArray(a.Flags);
			Token = String.Copy(a.Token);
			_Workstation = String.Copy(a._Workstation);
			_Pfad = String.Copy(a._Pfad);
			EK_IP_Adr = String.Copy(a.EK_IP_Adr);
		}

		public const string AddrProd = "https://app.forchefs.at/api/v1/sales/receipts/line_items";
		public const string AddrTest = "https://private-anon-f66ecf3558-mbsales.apiary-mock.com/api/v1/sales/receipts/line_items";

		public string Token;
		public string _Workstation;
		private string _Pfad;
		public string Pfad { get { return _Pfad; } set { _Pfad = value; } }

		public string EK_IP_Adr;
		public System.Collections.BitArray Flags;
		/// <summary>
		/// Bit 1 of Flags; Enable lives in its own field and is not mirrored into any bit here.
		/// </summary>
		public bool EK_SERVER { get { return Flags[1]; } set { Flags[1] = value; } }


		public StammEKBerater() { Default(0); }
		public StammEKBerater(int s) { Default(s); }

	}
}
