/*
 * Describes one element of a label layout: its kind (ItemArt), size, position, font and text, plus
 * a flag set whose bit 0 mirrors Enable and bit 1 is ET_RECHTS. ItemText produces the element's
 * content, from the PLU passed in or from the element's own Text. fromCSV always resets to
 * defaults before reading. It takes the index only from the Index column. LstDisplay always
 * carries the current kind as a prefix, so it must be set after itemArt.
 */
using System;
using System.Linq;

namespace Kassa
{
	public class StammEtikettElem : IStamm, IComparable
	{
		public bool ET_ENA { get { return Flags[0]; } set { Flags[0] = value; } }
		public bool ET_RECHTS { get { return Flags[1]; } set { Flags[1] = value; } }

		/// <summary>
		/// Stored in the CSV by name, through string.Format, and read back with Enum.Parse, which
		/// throws ArgumentException for a name not listed here.
		/// </summary>
		public enum ItemArt { Text, SPA_Nummer, SPA_Name, PLU_Name, PLU_Nummer, PLU_Barcode, BARCODE, Preis, Einheit, Faktor };

		public const string strSection = "EtikettElem";
		public const string strCsvHead = "Index;Enable;Value;Flags;ItemArt;Width;Height;PosX;PosY;FontName;FontSize;Text";
		public const string strFlagHead = "";
		private static int[] HeadInd = null;

		private bool _Enable;
		public int CompareTo(object other) { if (Index < ((IStamm)other).Index) return -1; if (Index > ((IStamm)other).Index) return 1; return 0; }
		public IStamm neu(int _Index) { return new StammEtikettElem(_Index); }
		public bool Exist { get; set; }
		public bool Enable { get { return _Enable; } set { ET_ENA = _Enable = value; } }
		public int Min { get { return 0; } } public int Max { get { return 1000; } }
		public int Index { get { return _Index; } set { _Index = value; } }
		public int Value { get { return _Value; } set { _Value = value; } }

		private int _Value;
		private int _Index;
		public int Width;
		public int Height;	
		public string strFontName;
		public float fFontSize;
		public int PosX;
		public int PosY;
		public ItemArt itemArt;
		public string Text;
		public System.Collections.BitArray Flags;

		public string Section(LayoutFilter filt) { return filt == LayoutFilter.local ? strSection : null; }
		public bool bLayout { get { return false; } } public bool bLocalFile { get { return false; } }
		public string CsvHead { get { return strCsvHead; } }
		public string CsvHeadKurz { get { return strCsvHead; } } public string CsvFlagHead { get { return ""; } }
		public string toCSVKurz() { return toCSV(); }
		/// <summary>
		/// With Value 0 and Index 3 the text is "Elem 0/3", and LstDisplay becomes "Text - Elem
		/// 0/3" while the kind is Text.
		/// </summary>
		public void DefaultText() { Text = string.Format("Elem {0}/{1}",_Value,_Index); LstDisplay = Text; }

		private string _LstDisplay;
		public string LstDisplay 
		{
			get { return _LstDisplay; }
			// The prefix uses itemArt at the moment of writing, which is why Default, fromCSV and
			// Copy set LstDisplay only after itemArt.
			set { _LstDisplay = string.Format("{0} - {1}", itemArt, value); }
		}
		public string ItemText(StammPLU plu)
		{
			string str = "";
			// Without a PLU only Text and PLU_Barcode yield anything, the latter the placeholder
			// "Barcode"; every other kind returns "".
			if (plu == null)
			{
				if (itemArt == ItemArt.Text)
					str = Text;
				if (itemArt == ItemArt.PLU_Barcode)
					str = "Barcode";
			}
			else
			switch (itemArt)
			{
				// BARCODE prints the element's own Text, while PLU_Barcode uses the PLU's barcode,
				// or "Barcode" when that is empty.
				case ItemArt.BARCODE: str = Text; break;
				case ItemArt.Einheit: str = plu.Einheit; break;
				// Faktor yields the literal "Faktor".
				case ItemArt.Faktor: str = itemArt.ToString(); break;
				case ItemArt.PLU_Barcode: str = string.IsNullOrEmpty(plu.Barcode)?"Barcode":plu.Barcode; break;
				case ItemArt.PLU_Name: str = plu.Display; break;
				case ItemArt.PLU_Nummer: str = plu.Value.ToString(); break;
				// Uses only the first entry of plu.Preis, passed to helper.Ziff2Komm with a comma.
				case ItemArt.Preis: str = helper.Ziff2Komm(plu.Preis[0], ','); break;
				// If no division record is found, a one-based label is shown instead: nSparte 2
				// gives "Sparte - 3".
				case ItemArt.SPA_Name:
					StammSparte sp = Globals.StammDaten.getStammSparte(plu.nSparte, false);
					if (sp != null)
						str = sp.Display;
					else
						str = string.Format("Sparte - {0}", plu.nSparte + 1);
					break;
				case ItemArt.SPA_Nummer: str = (plu.nSparte+1).ToString(); break;
				case ItemArt.Text: str = Text; break;
			}
			return str;
		}

		public void Default(int i)
		{
			if (i < 0)
				i = 0;
			Flags = new System.Collections.BitArray(32);
			Flags.SetAll(false);
			_Enable = true;
			_Index = i;
			// Value starts at 0 here, not index + 1 as in the other records.
			_Value = 0;
			itemArt = ItemArt.Text;
			DefaultText();
			Width = 100;
			Height = 35;
			Exist = true;
			PosX = 5;
			PosY = 5;
			strFontName = "Arial";
			fFontSize = 10;
		}
		public string toCSV() 
		{
			// Widths or heights under 10 are written as 100 and 40: Width 5 is saved as 100. The
			// object in memory keeps 5.
			return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}"
				, _Index, _Enable, _Value, helper.BitArray(Flags), itemArt
				, Width < 10?100:Width, Height < 10?40:Height, PosX, PosY, strFontName, fFontSize
				, Text);
		}
		public void fromCSV(string[] str, int off, int[] ind)
		{
			// There is no bDef check: Default runs on every load, so any absent column falls back
			// to the defaults.
			if (ind == null) { if (HeadInd == null) { CSV.CSV_offsets(CsvHead, CsvHead, out HeadInd); } ind = HeadInd; }

			int nIndex = 0;
			// There is no Value-column fallback; a missing Index column gives index 0.
			if (ind[off] >= 0) { if (str.Length > ind[off]) nIndex = helper.Ziff(str[ind[off]], 0); }
			_Index = nIndex;
			off++;
			Default(nIndex);

			if (ind[off] >= 0 && str.Length > ind[off]) _Enable = CSV.Bool(str[ind[off]], _Enable); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) _Value = helper.Ziff(str[ind[off]], 0); off++;
			// A missing Flags column forces Enable (and bit 0) on, overriding the Enable column.
			if (ind[off] >= 0 && str.Length > ind[off]) Flags = helper.BitArray(str[ind[off]], Flags.Length); else Enable = true; off++;
			if (ind[off] >= 0 && str.Length > ind[off]) itemArt = (ItemArt)Enum.Parse(typeof(ItemArt), str[ind[off]]); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) Width = helper.Ziff(str[ind[off]], 100); off++;
			// The parse fallback height is 30, while Default uses 35 and toCSV substitutes 40.
			if (ind[off] >= 0 && str.Length > ind[off]) Height = helper.Ziff(str[ind[off]], 30); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) PosX = helper.Ziff(str[ind[off]], 0); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) PosY = helper.Ziff(str[ind[off]], 0); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) strFontName = helper.Str(str[ind[off]]); off++;
			// TryParse uses the current culture, as string.Format in toCSV does; on failure
			// fFontSize becomes 0, not the default 10.
			if (ind[off] >= 0 && str.Length > ind[off]) float.TryParse(str[ind[off]], out fFontSize); off++;
			if (ind[off] >= 0 && str.Length > ind[off]) Text = helper.Str(str[ind[off]]); off++;
			LstDisplay = Text;
			Exist = true;
		}
		public void Copy(IStamm o)
		{
			StammEtikettElem a = o as StammEtikettElem;
			Exist = a.Exist;
			_Index = a._Index; _Enable = a._Enable; _Value = a._Value;
			Flags = new System.Collections.BitArray(a.Flags);
			itemArt = a.itemArt;
			Width = a.Width;
			Height = a.Height;
			PosX = a.PosX;
			PosY = a.PosY;
			Text = a.Text;
			strFontName = String.Copy(a.strFontName);
			fFontSize = a.fFontSize;
			LstDisplay = Text;
		}

		public StammEtikettElem() { Default(0); }
		public StammEtikettElem(int s) { Default(s); }

	}
}
