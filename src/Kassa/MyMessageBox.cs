using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Kassa
{
    /// <summary>
    /// The program's message box, also used as a progress dialog: a worker thread adds lines
    /// (AddText), changes the buttons (SetButton) and waits for a button on butEvent while the
    /// dialog runs modal on the UI thread. Unless bNoTimeout is set, the dialog closes itself
    /// after nTimeoutSek seconds without a new text.
    /// </summary>
    public class MyMessageBox : Form
    {
        private const int nTimeoutSek = 40;

        /// <summary>
        /// Set when a button is pressed or the dialog closes; butEventResult holds the button.
        /// </summary>
        public ManualResetEvent butEvent = new ManualResetEvent(false);
        public DialogResult butEventResult = DialogResult.None;
        public bool bNoTimeout = false;

        private readonly TextBox txtMeldung;
        private readonly FlowLayoutPanel panButtons;
        private readonly System.Windows.Forms.Timer timer;
        private readonly object lockText = new object();
        private readonly List<string> lstZeilen = new List<string>();
        private string strStatus = null;
        private MessageBoxButtons eButtons = MessageBoxButtons.OK;
        private MessageBoxButtons? eButtonsShown = null;
        private volatile int nSekunden = 0;

        public MyMessageBox()
        {
            Text = Application.ProductName;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(440, 220);

            txtMeldung = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, TabStop = false };
            panButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft, Padding = new Padding(4) };
            Controls.Add(txtMeldung);
            Controls.Add(panButtons);

            timer = new System.Windows.Forms.Timer { Interval = 1000 };
            timer.Tick += (s, e) =>
            {
                nSekunden = bNoTimeout ? 0 : nSekunden + 1;
                if (nSekunden >= nTimeoutSek)
                {
                    base.Close();
                }
            };
            Shown += (s, e) => { Aktualisieren(); timer.Start(); };
            FormClosed += (s, e) => { timer.Stop(); butEvent.Set(); };
        }

        public static DialogResult Show(IWin32Window owner, string text)
        {
            return Show(owner, text, MessageBoxButtons.OK, true);
        }

        public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons)
        {
            return Show(owner, text, buttons, true);
        }

        /// <summary>
        /// With bNoTimeout false the box closes itself after nTimeoutSek seconds.
        /// </summary>
        public static DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, bool bNoTimeout)
        {
            return new MyMessageBox { bNoTimeout = bNoTimeout }.MessageBox(owner, text, buttons);
        }

        /// <summary>
        /// Shows the dialog modal until a button is pressed, it is closed or it times out, and
        /// disposes it. Returns the button, Cancel when closed without one.
        /// </summary>
        public DialogResult MessageBox(IWin32Window owner, string text, MessageBoxButtons buttons)
        {
            if (text != null)
            {
                AddText(text, true);
            }
            SetButton(buttons);
            try
            {
                DialogResult res = ShowDialog(owner);
                return butEventResult != DialogResult.None ? butEventResult : res;
            }
            finally
            {
                Dispose();
            }
        }

        /// <summary>
        /// bLog true adds a line that stays (headlines, errors); false shows a progress line that
        /// the next text replaces. Callable from any thread.
        /// </summary>
        public void AddText(string text, bool bLog)
        {
            lock (lockText)
            {
                if (bLog)
                {
                    lstZeilen.AddRange((text ?? "").Replace("\r", "").Split('\n'));
                    strStatus = null;
                }
                else
                {
                    strStatus = text;
                }
            }
            nSekunden = 0;
            Anzeigen();
        }

        /// <summary>
        /// Replaces the buttons; callable from any thread.
        /// </summary>
        public void SetButton(MessageBoxButtons buttons)
        {
            lock (lockText)
            {
                eButtons = buttons;
            }
            nSekunden = 0;
            Anzeigen();
        }

        /// <summary>
        /// Closes the dialog from any thread.
        /// </summary>
        public new void Close()
        {
            try
            {
                if (InvokeRequired)
                {
                    BeginInvoke(new Action(() => base.Close()));
                }
                else
                {
                    base.Close();
                }
            }
            catch (InvalidOperationException)
            {
                // already closed and disposed
            }
        }

        private void Anzeigen()
        {
            try
            {
                if (IsHandleCreated && !IsDisposed)
                {
                    if (InvokeRequired)
                    {
                        BeginInvoke(new Action(Aktualisieren));
                    }
                    else
                    {
                        Aktualisieren();
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // the dialog was closed meanwhile
            }
        }

        private void Aktualisieren()
        {
            MessageBoxButtons buttons;
            List<string> zeilen;
            lock (lockText)
            {
                buttons = eButtons;
                zeilen = new List<string>(lstZeilen);
                if (strStatus != null)
                {
                    zeilen.Add(strStatus);
                }
            }
            txtMeldung.Lines = zeilen.ToArray();
            txtMeldung.SelectionStart = txtMeldung.TextLength;
            txtMeldung.ScrollToCaret();

            if (eButtonsShown != buttons)
            {
                eButtonsShown = buttons;
                panButtons.Controls.Clear();
                DialogResult[] arrRes = Ergebnisse(buttons);
                // right to left: the last button of the list is placed leftmost
                for (int i = arrRes.Length - 1; i >= 0; i--)
                {
                    DialogResult res = arrRes[i];
                    Button but = new Button { Text = ButtonText(res), Width = 90 };
                    but.Click += (s, e) =>
                    {
                        butEventResult = res;
                        butEvent.Set();
                        base.Close();
                    };
                    panButtons.Controls.Add(but);
                }
                AcceptButton = (IButtonControl)panButtons.Controls[panButtons.Controls.Count - 1];
            }
        }

        private static DialogResult[] Ergebnisse(MessageBoxButtons buttons)
        {
            switch (buttons)
            {
                case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
                case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
                case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
                case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
                case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
                default: return new[] { DialogResult.OK };
            }
        }

        private static string ButtonText(DialogResult res)
        {
            switch (res)
            {
                case DialogResult.Cancel: return "Abbrechen";
                case DialogResult.Abort: return "Abbruch";
                case DialogResult.Retry: return "Wiederholen";
                case DialogResult.Ignore: return "Ignorieren";
                case DialogResult.Yes: return "Ja";
                case DialogResult.No: return "Nein";
                default: return "OK";
            }
        }
    }
}
