/*
 * Holds the window settings for an external screen: a title, position and size, fonts and colors
 * for the display and list areas, a timeout, a URL and a 20-bit flag set. The flag set holds ENA,
 * FullScreen, Mehrzeilig and EinzelPreis. The section name includes the machine name and
 * bLocalFile is true, so each PC keeps its own record. fromCSV ignores the column map and reads
 * fields by position after resetting to defaults. ElementAnz and ElementPos report the column
 * count and positions from the same header.
 */
using System;
using System.Linq;
using System.Drawing;

namespace Kassa
{
	public class StammExtScreen : IStamm, IComparable
	{
		private const string strSectionName = "ExtScreen";
		/// <summary>
		/// For example "ExtScreen - " followed by whatever Globals.MachinePC holds.
		/// </summary>
		public static string strSection { get { return strSectionName + " - " + Globals.MachinePC; } }
		/// <summary>
		/// There is no Value column, so Value is never stored; it returns as Index + 1 through
		/// Default.
		/// </summary>
		public const string strCsvHead = "Index;Enable;Flags;Bezeichnung;X;Y;W;H;FontDisplay;ColorDisplay;FontListe;ColorListe;Timeout;URL";
		private bool _Enable;

		public int CompareTo(object other) { if (Index < ((IStamm)other).Index) return -1; if (Index > ((IStamm)other).Index) return 1; return 0; }
		public IStamm neu(int _Index) { return new StammExtScreen(_Index); }
		public bool Exist { get; set; }
		public bool Enable { get { return _Enable; } set { ENA = _Enable = value; } }
		public int Min { get { return 0; } } public int Max { get { return 1; } }
		public int Index { get { return _Index; } set { _Index = value; } }
		public int Value { get { return _Value; } set { _Value = value; } }

		private int _Value;
		private int _Index;
		private System.Collections.BitArray Flags;
		public string Bezeichnung;
		public int posX;
		public int posY;
		public int posW;
		public int posH;
		public Font fontDisplay;
		public Font fontListe;
		public CtrlColor colDisplay;
		public CtrlColor colListe;
		public int nTimeout;
		public string URL;

		public string Section(LayoutFilter filt) { return filt == LayoutFilter.local ? strSection : null; }
		public bool bLayout { get { return false; } } public bool bLocalFile { get { return true; } }
		public string CsvHead { get { return strCsvHead; } }
		public string CsvHeadKurz { get { return strCsvHead; } }
		public string CsvFlagHead { get { return ""; } }
		public string toCSVKurz() { return toCSV(); }

		public void DefRect() 
		{ 
			posX = 20;
			posY = 20;
			posW = 600;
			posH = 450;
		}

		public void Default(int i)
		{
			// Flags must exist before ENA, FullScreen or Mehrzeilig are touched below, since those
			// properties index into it.
			Flags = new System.Collections.BitArray(20);
			Flags.SetAll(false);
			Exist = true;
			_Enable = ENA = false;
			_Index = i;
			_Value = i+1;
			Mehrzeilig = true;
			nTimeout = 3;
			URL = "";
			Bezeichnung = "Ext. Screen";
			DefRect();
			FullScreen = false;
			fontDisplay = new System.Drawing.Font("arial", 20, System.Drawing.FontStyle.Regular);
			fontListe = new System.Drawing.Font("arial", 20, System.Drawing.FontStyle.Regular);
			// Both color sets start from the StammSystem keys for display and list layout.
			colDisplay = new CtrlColor(StammSystem.Key.DisplayLayout);
			colListe = new CtrlColor(StammSystem.Key.BonListLayout);
		}
		public string toCSV() { return string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11};{12};{13}", 
			Index, Enable, helper.BitArray(Flags), Bezeichnung, posX, posY, posW, posH, helper.Font(fontDisplay), colDisplay.ToString(), helper.Font(fontListe), colListe.ToString(), nTimeout, URL); 
		}
		public void fromCSV(string[] str, int off, int[] ind)
		{
			// The first field is read without a length check; the current Index is passed as the
			// parse fallback.
			Index = CSV.Int(str[off++], Index);
			// After this reset, each later field applies only while the row still has entries. A
			// row that ends after Y keeps the default size, fonts, colors, timeout and URL.
			Default(Index);
			if (str.Length > off) _Enable = CSV.Bool(str[off++], _Enable); 
			// The Flags column replaces the whole bit set, so bit 0 comes from it and not from the
			// Enable column read just before.
			if (str.Length > off) Flags = helper.BitArray(str[off++], Flags.Length); 
			if (str.Length > off) Bezeichnung = str[off++];
			if (str.Length > off) posX = CSV.Int(str[off++], posX);
			if (str.Length > off) posY = CSV.Int(str[off++], posY);
			if (str.Length > off) posW = CSV.Int(str[off++], posW);
			if (str.Length > off) posH = CSV.Int(str[off++], posH);
			if (str.Length > off) fontDisplay = helper.Font(str[off++], fontDisplay);
			// FromString updates the CtrlColor object that Default created, rather than replacing
			// it.
			if (str.Length > off) colDisplay.FromString(str[off++]);
			if (str.Length > off) fontListe = helper.Font(str[off++], fontListe);
			if (str.Length > off) colListe.FromString(str[off++]);
			if (str.Length > off) nTimeout = CSV.Int(str[off++], nTimeout);
			if (str.Length > off) URL = str[off++];
			Exist = true;
		}
		public void Copy(IStamm o)
		{
			StammExtScreen a = o as StammExtScreen;
			Exist = a.Exist;
			_Index = a._Index;
			_Enable = a._Enable;
			_Value = a._Value;
			Flags = new System.Collections.BitArray(a.Flags);
			Bezeichnung = String.Copy(a.Bezeichnung);
			posX = a.posX;
			posY = a.posY;
			posW = a.posW;
			posH = a.posH;
			// Fonts are assigned by reference, so both records share the same Font objects. The
			// colors are copied into this record's own CtrlColor instances.
			fontDisplay = a.fontDisplay;
			colDisplay.Copy(a.colDisplay);
			fontListe = a.fontListe;
			colListe.Copy(a.colListe);
			nTimeout = a.nTimeout;
			URL = String.Copy(a.URL);		
		}

		public bool ENA { get { return Flags[0]; } set { Flags[0] = value; } }
		public bool FullScreen { get { return Flags[1]; } set { Flags[1] = value; } }
		public bool Mehrzeilig { get { return Flags[2]; } set { Flags[2] = value; } }
		public bool EinzelPreis { get { return Flags[3]; } set { Flags[3] = value; } }

		public static int ElementAnz()
		{
			// Counts the header's columns: 14.
			return strCsvHead.Split(";".ToCharArray()).Length;
		}
		/// <summary>
		/// Exact, case-sensitive match, zero-based: "X" gives 4, an unknown name gives -1.
		/// </summary>
		public static int ElementPos(string elem)
		{
			string[] head = strCsvHead.Split(";".ToCharArray());
			for (int i = 0; i < head.Length; i++)
			{
				if (head[i] == elem)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Builds a new Rectangle from the four fields on every read.
		/// </summary>
		public System.Drawing.Rectangle screenRect { get { return new System.Drawing.Rectangle(posX, posY, posW, posH); } }

		public StammExtScreen() { Default(0); }
		public StammExtScreen(int nIndex) { Default(nIndex); }

	}
}
