/*
 * A ListBox that the user drags by its body and resizes from 10-pixel strips on its right and
 * bottom edges, and that ignores sizes of 40 pixels or less.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Kassa {
    public class MoveListBox : ListBox {
        private const int WM_SIZE = 0x0005;
        private const int WM_NCHITTEST = 0x0084;
        private const int HT_CLIENT = 0x0001;
        private const int HT_CAPTION = 0x0002;
        private const int HT_TRANSPARENT = -1;
        private const int HTLEFT = 10;
        private const int HTRIGHT = 11;
        private const int HTTOP = 12;
        private const int HTTOPLEFT = 13;
        private const int HTTOPRIGHT = 14;
        private const int HTBOTTOM = 15;
        private const int HTBOTTOMLEFT = 16;
        private const int HTBOTTOMRIGHT = 17;
        private const int BORDER = 10;

        /// <summary>
        /// Set while a new size is applied, so the WM_SIZE raised by setting Width or Height
        /// returns at once, skipping base.WndProc.
        /// </summary>
        private bool bIsSizing;

        public MoveListBox() { }

        protected override void WndProc(ref Message m) {
            if (m.Msg == WM_SIZE) {
                if (bIsSizing)
                    return;
                bIsSizing = true;
                // LParam holds width in the low word and height in the high word: 0x00C80064 gives
                // w = 100, h = 200.
                int w = m.LParam.ToInt32() & 0xFFFF;
                if (w > 40)
                    Width = w;
                int h = m.LParam.ToInt32() >> 16 & 0xFFFF;
                if (h > 40)
                    Height = h;
                bIsSizing = false;
            }
            if (m.Msg == WM_NCHITTEST) {
                Point p = new Point((int)m.LParam.ToInt64());
                // Left, Right, Top and Bottom are parent client coordinates, so the screen point
                // is converted to match.
                p = Parent.PointToClient(p);
                // Anything outside the strips reports a caption, so dragging the box moves it.
                m.Result = (IntPtr)HT_CAPTION;
                if (new Rectangle(Right - BORDER, Top + BORDER, BORDER, Bottom - Top - BORDER * 2).Contains(p)) {
                    m.Result = (IntPtr)HTRIGHT;
                } else if (new Rectangle(Right - BORDER, Bottom - BORDER, BORDER, BORDER).Contains(p)) {
                    m.Result = (IntPtr)HTBOTTOMRIGHT;
                } else if (new Rectangle(Left + BORDER, Bottom - BORDER, Right - Left - BORDER * 2, BORDER).Contains(p)) {
                    m.Result = (IntPtr)HTBOTTOM;
                }
            } else {
                base.WndProc(ref m);
            }
        }
    }
}
