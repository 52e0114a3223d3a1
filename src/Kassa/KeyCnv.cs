/*
 * Holds one key mapping: a Windows key with a control flag, the till key it stands for, a display
 * text, a description and a list of modes, all filled in by the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Kassa
{
    public class KeyCnv
    {
        public Keys winKey = Keys.None;
        public Boolean control = false;
        public KEY.ID tillKey = KEY.ID.none;
        public string Text = "";
        public string Beschreibung = "";
        public List<string> Modes = null;

        public KeyCnv(Keys win, Boolean bControl, KEY.ID till, string strText, string strBeschreibung, List<string> lstModes)
        {
            control = bControl;
            winKey = win;
            tillKey = till;
            Text = strText;
            Beschreibung = strBeschreibung;
            Modes = lstModes;
        }
    }
}
