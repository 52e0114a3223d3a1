/*
 * Measures and draws text for owner-drawn list items with GDI+. The width helpers measure fixed
 * sample strings so callers can size columns, and reSplit word-wraps lines to fit a given width.
 * The DrawString overloads split text into lines, clip to a rectangle and stack the lines one font
 * height apart, handing right-aligned lines to DrawTabbedString. DrawTabbedString lays
 * tab-separated segments into columns as wide as the szSumme sample. Draw3String and
 * FormatString.Draw take an item's Graphics and bounds from DrawItemEventArgs and pass them on to
 * DrawString.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Drawing;
namespace Kassa
{
    public class GraphicHelper
    {

        /// <summary>
        /// Breite einer Uhrzeit mit Datum
        /// </summary>
        public static float szDatumUhrzeit(Graphics g, Font font)
        {
            // Each width comes from measuring a fixed sample in the given font, so a column sized
            // this way only fits values whose characters are no wider than the sample's.
            return g.MeasureString("16.12.2015  18:22", font).Width;
        }

        /// <summary>
        /// Breite eines Datums
        /// </summary>
        public static float szDatum(Graphics g, Font font)
        {
            return g.MeasureString("16.12.2015", font).Width;
        }
        /// <summary>
        /// Breite einer 5 stelligen Zahl für  FAUF 
        /// </summary>
        public static float szNummer5(Graphics g, Font font)
        {
            return g.MeasureString("  00000", font).Width;
        }
        /// <summary>
        /// Breite einer 4 stelligen Zahl 
        /// </summary>
        public static float szNum(Graphics g, Font font)
        {
            return g.MeasureString("1000", font).Width;
        }
        /// <summary>
        /// Breite einer Artikelbezeichnung zwischen 11 und 20 Zeichen breit
        /// </summary>
        public static float szName(Graphics g, Font font)
        {
            return g.MeasureString("WeißWein01WeißWein01", font).Width;
        }
        /// <summary>
        /// Breite einer Menge mit 3 Dezimalstellen
        /// </summary>
        public static float szMenge(Graphics g, Font font)
        {
            return g.MeasureString("-99.000", font).Width;
        }
        /// <summary>
        /// " * "
        /// </summary>
        public static float Mal(Graphics g, Font font)
        {
            return g.MeasureString(" * ", font).Width;
        }

        /// <summary>
        /// Measures caller-supplied text, for columns that have no fixed sample.
        /// </summary>
        public static float szFrei(string txt, Graphics g, Font font)
        {
            return g.MeasureString(txt, font).Width;
        }

        /// <summary>
        /// Breite eines Preises mit 2 Dezimalstellen, ( "-000,00€" )
        /// </summary>
        public static float szPreis(Graphics g, Font font)
        {
            return g.MeasureString("-000,00€", font).Width;
        }
        /// <summary>
        /// Breite einer Summe mit 2 Dezimalstellen und 2 Leerzeichen am Anfang
        /// </summary>
        public static float szSumme(Graphics g, Font font)
        {
            return g.MeasureString("  -000.000,00€", font).Width;
        }

        /// <summary>
        /// With bEuro true this gives the same width as the two-argument overload; otherwise the
        /// euro sign is left out of the sample.
        /// </summary>
        public static float szSumme(Graphics g, Font font, bool bEuro)
        {
            return g.MeasureString(bEuro ? "  -000.000,00€" : "  -000.000,00", font).Width;
        }
        /// <summary>
        /// Breite einer Belegnummer (0000000000)
        /// </summary>
        public static float szBeleg(Graphics g, Font font)
        {
            return g.MeasureString("0000000000",font).Width;
        }

        /// <summary>
        /// Mehrzeiligen Text in versch Bereiche aufteilen, wenn noetigt
        /// </summary>
        public static string[] reSplit(Graphics g, Font f, string[] str, float width)
        {
            // The space width is added when testing whether the next word still fits behind the
            // current line.
            float szSpace=g.MeasureString(" ", f).Width;
            List<string> ret = new List<string>();
            for (int n = 0; n < str.Length; n++)
            {
                if (g.MeasureString(str[n], f).Width < width)
                {
                    ret.Add(str[n].Trim());
                }
                else
                {
                    String s = "";
                    String[] ar = str[n].Split(' ');
                    for (int n1 = 0; n1 < ar.Length; n1++)
                    {
                        float sz = g.MeasureString(ar[n1], f).Width;
                        // The line s starts empty and each word is appended with a leading space,
                        // which Trim removes later. Example with width 100, space 5 and three
                        // 30-wide words: " aa" is built, then " aa bb" (about 35+5+30=70), then
                        // 70+5+30=105 is not below 100, so "aa bb" is emitted and "cc" starts the
                        // next line.
                        if (g.MeasureString(s, f).Width + szSpace + sz < width)
                        {
                            s = s + " " + ar[n1];
                        }
                        else if (sz < width)
                        {
                            ret.Add(s.Trim());
                            s = ar[n1];
                        }
                        else
                        {
                            
                           // A single word wider than the width ends the current line and is cut at
                           // the longest prefix that fits, again while the rest is too wide. The
                           // last rest becomes the start of the next line.
                           if (s.Trim().Length > 0)
                               ret.Add(s.Trim());
                           for (int n2=ar[n1].Length;n2>0;n2--)
                            {
                                if (g.MeasureString(ar[n1].Substring(0, n2), f).Width < width)
                                {
                                    ret.Add(ar[n1].Substring(0, n2));
                                    s = ar[n1].Substring(n2);
                                    ar[n1] = s;
                                    // Setting n2 to 0 ends the loop; setting it to s.Length+1
                                    // makes the loop restart at the full length of the remaining
                                    // rest.
                                    n2 = g.MeasureString(s, f).Width < width ? 0 : s.Length + 1;

                                }

                            }
                        }
                    }
                    // Whatever is still collected after the last word becomes the final line for
                    // this input string.
                    if (s.Trim().Length > 0)
                        ret.Add(s.Trim());
                }

            }
            return ret.ToArray();
        }

        /// <summary>
        /// Dreiteiliger String für eine Einkaufsliste
        /// </summary>
        public static float Draw3String(DrawItemEventArgs e, Brush br, Font f, String links, float liOff, String _mitte, bool bMultiLine,String rechts, int[] margin, float top,int nHoehe)
        {
            // Text from the first '<' onward is never drawn.
            String mitte = String.Copy(_mitte);


            int nKommand=_mitte.IndexOf('<');
            if (nKommand >=0 )
                mitte = _mitte.Substring(0, nKommand);
            // In single-line mode the "/@" marker and the two-character sequence backslash-n both
            // become spaces, so the text stays on one line.
            if( !bMultiLine)
                mitte = mitte.Replace("/@", " ").Replace("\\n", " ");

            DrawString(e, br, f, links, margin[0], HorizontalAlign.Left, top);

            float szRechts = String.IsNullOrEmpty(rechts) ? 0 : e.Graphics.MeasureString(rechts, f).Width;
            // The middle text starts at margin[0] plus liOff and is clipped 5 pixels before the
            // right text. Example: with bounds right at 400 and right text 60 wide, the clip edge
            // is at 335.
            float sz = DrawString(e, br, f, mitte, margin[0] + liOff, HorizontalAlign.Left, top,e.Bounds.Right - 5 - szRechts);
            DrawString(e, br, f, rechts, margin[1], HorizontalAlign.Right, top);

            // Returns the middle text's drawn height, or 0 when it is empty after the cut at '<'.
            return sz;

        }
        public static float DrawString(DrawItemEventArgs e, Brush br, Font f, string strText, float nOff, HorizontalAlign align,float _top=-1, float rightMargin=-1)
        {
            if (String.IsNullOrEmpty(strText))
                return 0;

            String[] strs = helper.Split(strText, false);


            float fontHeight = e.Graphics.MeasureString("Üq", f).Height;
            // A negative _top centres the block vertically using integer arithmetic. Example: top
            // 0, height 40, one line of height 15 gives (40-15)/2 = 12.
            float top = _top < 0 ? e.Bounds.Top + (e.Bounds.Height - (int)(strs.Length * fontHeight)) / 2 :_top;
            // Multiline is passed as false here too, so the line count used for centring matches
            // the lines that are drawn.
            return DrawString(e.Graphics, br, f, strText, false, nOff, align, e.Bounds.Left, top, rightMargin < 0 ? e.Bounds.Right : rightMargin , e.Bounds.Bottom);
             
        }

        public static float DrawString(Graphics g, Brush br, Font f, string strText, bool bMehrzeilig, float nOff, HorizontalAlign align, float left, float top, float right, float bottom)
        {

            // For right alignment the offset pulls the right edge inward; otherwise it pushes the
            // left edge inward.
            if (align == HorizontalAlign.Right)
            {
                right -= nOff;
            }
            else
                left += nOff;

            String[] strs = helper.Split(strText, bMehrzeilig);


            // The sample has both a raised accent and a descender, so its height covers a full
            // line.
            float fontHeight = g.MeasureString("Üq", f).Height;
            float _top = 0 ;

            // Every line is clipped to the rectangle, truncated to whole pixels, so text that
            // overflows is cut rather than drawn over neighbouring items.
            using (Region rgn = new Region(new Rectangle((int) left, (int) top, (int)(right-left), (int)(bottom-top))))
                g.Clip = rgn;

            foreach (String str in strs)
            {
                if (align == HorizontalAlign.Left)
                {
                    g.DrawString(str, f, br, left, top + _top);
                }
                else if (align == HorizontalAlign.Center)
                {
                    float sz = g.MeasureString(str, f).Width;
                    g.DrawString(str, f, br, left + (right - left) / 2 - sz / 2, top + _top);

                }
                else if (align == HorizontalAlign.Right)
                {
                    // The offset is passed as 0 because it has already been taken off the right
                    // edge above.
                    GraphicHelper.DrawTabbedString(g, br, f, str, 0, align, left, top + _top, right, bottom);
                }
                _top += fontHeight;
            }

            // Clears the clip set above so later drawing on the same Graphics is not confined. Any
            // clip the caller had set before is lost as well.
            g.ResetClip();
            // The height counts every split line, including lines that were clipped away.
            return  fontHeight  * strs.Length;
        }

        public static void DrawTabbedString(DrawItemEventArgs e, Brush br, Font f, string strText, float nOff, HorizontalAlign align, float top)
        {
            DrawTabbedString(e.Graphics, br, f, strText, nOff, align, e.Bounds.Left, top, e.Bounds.Right,e.Bounds.Bottom);
        }
        public static void DrawTabbedString(Graphics g, Brush br, Font f, string strText, float nOff, HorizontalAlign align, float left, float top, float right,float bottom)
        {
            // Centre alignment draws nothing in this method.
            if (align == HorizontalAlign.Center)
                return;
            
            // jeden mit der passenden Font ausgeben, der Text muss von rechts beginnend ausgegeben werden
            String[] strs = strText.Split(new String[] { "\\t","\t" }, StringSplitOptions.None);

            if (strs == null || strs.Length == 0)
                return;
            float[] fs = new float[strs.Length];
            // The width of the szSumme sample serves as the width of each tab column.
            float szSumme = GraphicHelper.szSumme(g, f);
            float nSz = 0;
            // Bold fonts get 5 extra pixels per segment, which moves bold segments further left
            // inside their columns.
            for (int n = 0; n < strs.Length; n++)
                fs[n] = g.MeasureString(strs[n], f).Width  + (f.Bold?5:0);

            nSz = nOff;
            if (align == HorizontalAlign.Right)
            {
                // Segments are placed from the last one leftwards, each right-aligned one column
                // further in. Example: right 500, column 100, offset 0: the last segment ends at
                // 500 and the one before it at 400.
                for (int n = strs.Length - 1; n >= 0; n--)
                {
                    g.DrawString(strs[n], f, br, right -  fs[n] - nSz, top);
                    nSz += szSumme;
                }
                
            }
            else if( align == HorizontalAlign.Left  )
            {
                // Each segment is right-aligned at the end of its own column counted from the left
                // edge. Example: left 0, column 100, widths 40 and 60: the first is drawn at x 60
                // and the second at 140, so they end at 100 and 200.
                for (int n = 0; n < strs.Length; n++)
                {
                    g.DrawString(strs[n], f, br, left +  szSumme - fs[n] + nSz, top);
                    nSz += szSumme;
                }
            }

        }

    }

    /// <summary>
    /// Holds one text with its formatting options so that Draw can render it into a list item's
    /// bounds.
    /// </summary>
    public class FormatString
    {
        public String strText;
        public bool bBold;
        public bool bUnderline;
        public bool bOverline;

        public HorizontalAlign align;
        public Font f;
        public Brush br;
        public int nOff;

        public FormatString(string str)
        {
            strText = str;
        }

        public FormatString(string str, bool _Bold, Font _f, HorizontalAlign _align)
        {
            strText = str;
            this.bBold = _Bold;
            this.f = _f;
            this.align = _align;
        }

        public void Draw(DrawItemEventArgs e, Brush _br)
        {
            // An explicit font takes precedence; otherwise bBold selects a bold variant of the
            // item's font, and without it the item's font is used as is.
            Font f1 = f != null ? f : ( bBold ? new Font(e.Font, FontStyle.Bold) : e.Font);
            // No top is passed, so the text is centred vertically in the item's bounds.
            GraphicHelper.DrawString(e, br != null ? br : _br, f1, strText, nOff, align) ;
            // The underline spans the full item width 3 pixels above the bottom edge; the overline
            // below sits 2 pixels under the top edge.
            if (this.bUnderline)
                e.Graphics.DrawLine(SystemPens.WindowFrame, new Point(e.Bounds.Left, e.Bounds.Bottom - 3),
                    new Point(e.Bounds.Right, e.Bounds.Bottom - 3));
            if (this.bOverline)
                e.Graphics.DrawLine(SystemPens.WindowFrame, new Point(e.Bounds.Left, e.Bounds.Top + 2),
                    new Point(e.Bounds.Right, e.Bounds.Top + 2));
        }
    }
}
