/*
 * Holds one numbered colour slot: an index and a chosen Color, with a built-in palette for the
 * first eleven indices and white for the rest. Instances sort by Index, write themselves as an
 * "Index;Color" CSV row and read it back, and give a section name only for the local layout
 * filter.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Kassa
{
    public class StammColor : IStamm, IComparable
    {
        public const string strSection  = "Color";
        
        public const string strCsvHead = "Index;Color";

        public bool    Exist { get; set; }
        private bool   _Enable;
        /// <summary>
        /// Compares by Index alone, and other must be an IStamm for the cast to work.
        /// </summary>
        public int     CompareTo(object other)               { if (Index < ((IStamm)other).Index) return -1; if (Index > ((IStamm)other).Index) return 1; return 0; }
        public IStamm  neu(int _Index)                       { return new StammColor(_Index); }
        
        public bool    Enable    { get { return _Enable; } set { _Enable = value; } }
        public int     Min       { get { return 0; } }
        public int     Max       { get { return 16; } }
        private int    _Index;
        /// <summary>
        /// The setter ignores its value, so Index changes only through Default, fromCSV or Copy.
        /// </summary>
        public int     Index     { get { return _Index; }      set { ; } }
        public int     Value     { get { return 0; }           set { ; } }

        public string      Section(LayoutFilter filt) { if (filt == LayoutFilter.local) return strSection; else return null; }
        public bool        bLayout { get { return false; } }
        public bool        bLocalFile { get { return false; } }
        public string      CsvHead { get { return strCsvHead; } }
        public string      CsvHeadKurz { get { return strCsvHead; } }
        public string      CsvFlagHead { get { return "";    } }
        public string      toCSVKurz() { return toCSV(); }
        public Color ColorWahl;

        public void Default(int i)
        {
            Color[] Def = new Color[] { Color.BurlyWood, Color.RosyBrown, Color.SandyBrown,
                                          Color.Goldenrod, Color.DarkGoldenrod,           Color.Peru,      Color.Chocolate, Color.SaddleBrown, Color.Sienna, Color.Brown, Color.Maroon };
            Exist = true;
            _Index = i;
            // For example, i = 3 picks Goldenrod, while any i from 11 up gets White.
            if (i < Def.Length)
                ColorWahl = Def[i];
            else
                ColorWahl = Color.White;
        }
        public string toCSV()
        {
            return string.Format("{0};{1}", _Index, ColorWahl.Name);
        }
        public void   fromCSV(string[] str, int off, int[] ind)
        {
            // Resetting first means an empty row still gives index 0 with BurlyWood; a failed
            // TryParse also leaves index 0.
            Default(0);
            if (str.Length > off)
                int.TryParse(str[off++], out _Index);
            // This reloads the palette colour for the parsed index, so a row "3" with no colour
            // column yields Goldenrod.
            Default(Index);
            if (str.Length > off)
                ColorWahl = helper.GetColorFromString(str[off++]);
        }
        public void Copy(IStamm o)
        {
            StammColor Old = o as StammColor;
            Exist    = Old.Exist;
            _Index   = Old._Index;
            _Enable  = Old._Enable;
            ColorWahl = Old.ColorWahl;
        }
        /// <summary>
        /// A new instance starts as slot 0 with its default colour.
        /// </summary>
        public StammColor()
        {
            Default(0);
        }
        public StammColor(int i)
        {
            Default(i);
        }
    }
}
