/*
 * Reads and writes StammKassaFO settings kept in the shared FileStamm, under the section named by
 * StammKassaFO.strSection. getIStamm_Element finds an entry by key and can create and insert it.
 * getValue and setValue work on the entry's integer Value, while getString, setString, getDate and
 * setDate work on its strValue. The typed properties sit on top of these helpers: booleans become
 * 1/0 integers, dates become fixed-format text and the package number becomes decimal text.
 * Reading a missing key returns the default of a newly built StammKassaFO without storing it,
 * while writing creates the entry first.
 */
namespace Kassa
{
    using System;

    #region DatenKassaFO
    public class DatenKassaFO
    {
        /// <summary>
        /// Shared store; its Prog collection is also the lock object used by getIStamm_Element, so
        /// lookups here are serialized with other code that locks Prog.
        /// </summary>
        private FileStamm StammDaten;
        private LogFormat logDelegate;
        /// <summary>
        /// Forwards to the optional delegate; when none was supplied, log messages are dropped.
        /// </summary>
        private void Log(string strFormat, params object[] args)
        {
            logDelegate?.Invoke(strFormat, args);
        }

        public DatenKassaFO(FileStamm _StammDaten, LogFormat _logDelegate = null)
        {
            StammDaten = _StammDaten;
            logDelegate = _logDelegate;
        }

        #region find StammKassaFO in StammListe

        /// <summary>
        /// Scans the section's list in order for an element whose exact runtime type is
        /// StammKassaFO (subclasses do not match) and whose key equals Key, and returns the first
        /// hit. Without a hit it returns null unless bReturnDefault is set: then it creates the
        /// section if absent, appends a new StammKassaFO(Key) and re-sorts the list, so a later
        /// scan finds it. The whole method runs under a lock on StammDaten.Prog.
        /// </summary>
        private StammKassaFO getIStamm_Element(StammKassaFO.Key Key, bool bReturnDefault = false)
        {
            lock (StammDaten.Prog)
            {
                string SectionName = StammKassaFO.strSection;
                IStamm elm = null;
                ProgListElement pe = StammDaten.getProgListElement(SectionName);

                if (pe != null)
                {
                    try
                    {
                        for (int i = 0; i < pe.Daten.Count; i++)
                        {
                            elm = pe.Daten[i];
                            if (elm.GetType() == typeof(StammKassaFO) && ((StammKassaFO)elm).key == Key)
                            {
                                return (StammKassaFO)elm;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception during the scan is only logged; control then falls through
                        // to the not-found path, so with bReturnDefault a new element is still
                        // added.
                        Log("StammKassaFO.getIStamm_Element: Prog[{0}], Key = {1} - {2}", SectionName, Enum.GetName(typeof(StammKassaFO.Key), Key), ex.Message);
                    }
                }
                elm = null;
                if (bReturnDefault)
                {
                    if (pe == null)
                    {
                        pe = new ProgListElement(SectionName);
                        StammDaten.Prog.Add(SectionName, pe);
                    }

                    elm = new StammKassaFO(Key);
                    pe.Daten.Add(elm);
                    // Restores the section list's sort order after the append.
                    pe.Daten.Sort();
                }
                return (StammKassaFO)elm;
            }
        }

        #endregion

        #region get/set StammKassaFO.Wert in StammListe

        /// <summary>
        /// Wert aus StammKassaFO auslesen
        /// </summary>
        private int getValue(StammKassaFO.Key t)
        {
            // A missing entry and a failed lookup both yield the Value of a newly built
            // StammKassaFO(t), which is the key's default, and nothing is stored.
            try
            {
                StammKassaFO elm = getIStamm_Element(t);
                if (elm != null)
                {
                    return elm.Value;
                }
            }
            catch (Exception ex)
            {
                Log("StammKassaFO.getValue({0}): \n{1}", Enum.GetName(typeof(StammKassaFO.Key), t), ex.Message);
            }
            return new StammKassaFO(t).Value;
        }
        /// <summary>
        /// Wert in StammKassaFO updaten
        /// </summary>
        private void setValue(StammKassaFO.Key t, int val)
        {
            // Passing true creates the entry when it is absent, so a write to an unknown key adds
            // it to the section.
            StammKassaFO elm = getIStamm_Element(t, true);
            if (elm == null)
            {
                return;
            }
            elm.Value = val;
        }

        #endregion

        #region get/set String, Boolean, Date

        /// <summary>
        /// Wert in StammKassaFO auslesen
        /// </summary>
        public bool getBoolean(StammKassaFO.Key t)
        {
            // setBoolean stores 1 or 0, but any non-zero value reads as true; a missing key uses
            // the default Value.
            return getValue(t) != 0;
        }
        /// <summary>
        /// Wert in StammKassaFO updaten
        /// </summary>
        public void setBoolean(StammKassaFO.Key t, bool b)
        {
            setValue(t, b ? 1 : 0);
        }

        /// <summary>
        /// Wert in StammKassaFO auslesen
        /// </summary>
        public string getString(StammKassaFO.Key t)
        {
            try
            {
                StammKassaFO elm = getIStamm_Element(t);
                if (elm != null)
                {
                    return elm.strValue;
                }
            }
            catch (Exception ex)
            {
                Log("StammKassaFO.getString({0}): \n{1}", Enum.GetName(typeof(StammKassaFO.Key), t), ex.Message);
            }
            // Falls back to the key's default strValue without storing an entry.
            return new StammKassaFO(t).strValue;
        }
        /// <summary>
        /// Wert in StammKassaFO updaten
        /// </summary>
        public void setString(StammKassaFO.Key t, string str)
        {
            StammKassaFO elm = getIStamm_Element(t, true);
            if (elm == null)
            {
                return;
            }
            elm.strValue = str;
        }

        /// <summary>
        /// Wert in StammKassaFO auslesen
        /// </summary>
        public DateTime getDate(StammKassaFO.Key t)
        {
            // Unset is represented by new DateTime(0): a missing entry, an empty strValue and text
            // that DateTime.TryParse rejects under the current culture all return it.
            StammKassaFO elm = getIStamm_Element(t);
            if (elm != null && elm.strValue.Length > 0)
            {
                if (DateTime.TryParse(elm.strValue, out DateTime d))
                {
                    return d;
                }
            }
            return new DateTime(0);
        }
        /// <summary>
        /// Wert in StammKassaFO updaten
        /// </summary>
        public void setDate(StammKassaFO.Key t, DateTime d)
        {
            StammKassaFO elm = getIStamm_Element(t, true);
            if (elm == null)
            {
                return;
            }
            // Writing the zero DateTime clears the stored text, and getDate reads that back as
            // zero again, so the unset marker round-trips.
            if (d == new DateTime(0))
            {
                elm.strValue = "";
                return;
            }
            // Stored to whole seconds with a literal T separator, so fractional seconds are lost;
            // for example, 10:15:30.750 reads back as 10:15:30.
            elm.strValue = d.ToString("yyyy-MM-ddTHH:mm:ss");
        }

        #endregion

        #region Eigenschaften

        /// <summary>
        /// Kassen-ID
        /// </summary>
        public string KassenID {
            get {
                return StammDaten.KassenID;
            }
            set {
                // Underscores become hyphens before storing, e.g. "K_1" is stored as "K-1"; the
                // getter returns the stored form.
                StammDaten.KassenID = value.Replace('_', '-');
            }
        }

        /// <summary>
        /// Die Kasse hat einen Startbeleg ausgestellt
        /// </summary>
        public bool StartBeleg {
            get {
                // Shares its key with the start-receipt date that RKSV_Mode reads, but this flag
                // lives in the entry's Value while the date lives in its strValue.
                return getBoolean(StammKassaFO.Key.StartBeleg);
            }
            set {
                setBoolean(StammKassaFO.Key.StartBeleg, value);
            }
        }
        /// <summary>
        /// Die Kasse hat eine Registrierungsnummer erhalten und in Betrieb gegangen
        /// </summary>
        public bool RKSV_Mode
        {
            get {
                // True only when a registration date is set, no out-of-service date is set and a
                // start-receipt date is set; each check reads the stored date text again.
                if (getDate(StammKassaFO.Key.Registrierung) == new DateTime(0)) {
                    return false;
                }
                if (getDate(StammKassaFO.Key.Ausserbetrieb) != new DateTime(0)) {
                    return false;
                }

                // der RKSV-Mode aktiviert erst wirklich mit dem Startbeleg
                return getDate(StammKassaFO.Key.StartBeleg) != new DateTime(0);
            }
        }

        /// <summary>
        /// Ausfall-Beginn
        /// </summary>
        public DateTime Ausfall_begin(bool bTest = false) {
            DateTime d;
            d = getDate(StammKassaFO.Key.Ausfall_begin);
            if (bTest) {
                // With bTest, a begin that is unset or earlier than the stored end, restart or
                // registration is replaced by now, so a new outage starts once the previous one
                // has been closed. A compared date that is unset (zero) can never trigger the
                // reset.
                if (d == new DateTime(0) || d < getDate(StammKassaFO.Key.Ausfall_ende) || d < getDate(StammKassaFO.Key.Wiederinbetrieb) || d < getDate(StammKassaFO.Key.Registrierung)) {
                    setDate(StammKassaFO.Key.Ausfall_begin, DateTime.Now);
                }
            }
            // Re-reads the stored value so the result reflects any write above, at the stored
            // second precision.
            return getDate(StammKassaFO.Key.Ausfall_begin);
        }
        /// <summary>
        /// Ausfall-Ende
        /// </summary>
        public DateTime Ausfall_ende(bool bTest = false) {
            DateTime d;
            d = getDate(StammKassaFO.Key.Ausfall_ende);
            if (bTest) {
                // With bTest an end that is unset or earlier than the begin, the restart or the
                // registration is moved to now and stored.
                if (d == new DateTime(0) || d < getDate(StammKassaFO.Key.Ausfall_begin) || d < getDate(StammKassaFO.Key.Wiederinbetrieb) || d < getDate(StammKassaFO.Key.Registrierung))
                {
                    setDate(StammKassaFO.Key.Ausfall_ende, DateTime.Now);
                }
            }
            return getDate(StammKassaFO.Key.Ausfall_ende);
        }

        /// <summary>
        /// Finanzamtsnummer
        /// </summary>
        public string FA_Nummer {
            get {
                return getString(StammKassaFO.Key.FA_Nummer);
            }
            set {
                setString(StammKassaFO.Key.FA_Nummer, value);
            }
        }
        /// <summary>
        /// Teilnehmer ID
        /// </summary>
        public string TeilnehmerID {
            get
            {
                return getString(StammKassaFO.Key.FO_TID);
            }
            set {
                setString(StammKassaFO.Key.FO_TID, value);
            }
        }

        /// <summary>
        /// Benutzer ID
        /// </summary>
        public string BenutzerID
        {
            get
            {
                return getString(StammKassaFO.Key.FO_BENID);
            }
            set
            {
                setString(StammKassaFO.Key.FO_BENID, value);
            }
        }

        /// <summary>
        /// Benutzer PIN
        /// </summary>
        public string PIN
        {
            get
            {
                return getString(StammKassaFO.Key.FO_PIN);
            }
            set
            {
                setString(StammKassaFO.Key.FO_PIN, value);
            }
        }

        /// <summary>
        /// Sonderteilnehmer Nummer
        /// </summary>
        public string Ste_Nummer
        {
            get
            {
                return getString(StammKassaFO.Key.ST_Nummer);
            }
            set
            {
                setString(StammKassaFO.Key.ST_Nummer, value);
            }
        }
        /// <summary>
        /// FA-/ST-Nummer als Zeichenkette
        /// </summary>
        public string FaSte_Nummer {
            get
            {
                // Only the ST part has its slashes removed and is trimmed; e.g. FA "12" and ST "
                // 345/678 " give "12345678".
                return getString(StammKassaFO.Key.FA_Nummer) + getString(StammKassaFO.Key.ST_Nummer).Replace("/", string.Empty).Trim();
            }
        }


        /// <summary>
        /// Name des Belegempfängers
        /// </summary>
        public string KundenInfo
        {
            get
            {
                return getString(StammKassaFO.Key.Kundeninfo);
            }
            set
            {
                setString(StammKassaFO.Key.Kundeninfo, value);
            }
        }


        /// <summary>
        /// Name des Arbeitsplatzes
        /// </summary>
        public string Workstation
        {
            get
            {
                return getString(StammKassaFO.Key.Workstation);
            }
            set
            {
                setString(StammKassaFO.Key.Workstation, value);
            }
        }

        /// <summary>
        /// Lokale Kasse auf Server rücksichern
        /// </summary>
        public bool KassaServer
        {
            get
            {
                return getBoolean(StammKassaFO.Key.KassaServer);
            }
            set
            {
                setBoolean(StammKassaFO.Key.KassaServer, value);
            }
        }

        /// <summary>
        /// Aktuelle Paketnummer
        /// </summary>
        public ulong PAKET_Nummer {
            get
            {
                // An empty or non-numeric stored text leaves n at 0, so the package number then
                // reads as 0.
                ulong.TryParse(getString(StammKassaFO.Key.PAKET_NR), out var n);
                return n;
            }
            set
            {
                setString(StammKassaFO.Key.PAKET_NR, value.ToString());
            }
        }

        #endregion
    }
    #endregion
}
