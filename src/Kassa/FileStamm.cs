/*
 * Keeps the register's master data in memory as a case-insensitive map from section name to a list
 * of IStamm entries, and reads and writes it as .prg text files. In those files each "[Section]"
 * line is followed by a CSV header and semicolon-separated rows. A section may be stored in one of
 * three files: the global file named by FileName, a local file in the same folder named after
 * StammSystem.strSectionLocal, or a "<base>_Mobile.prg" file. getSectionList decides which
 * sections a Load or Save touches and which files take part, and a lazily built static list of
 * prototype entries turns section names into new entries. Lookups run under a lock on Prog, can
 * create default entries on demand, and back the many typed getters and system-setting properties;
 * Import and Export copy sections to and from CSV files.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;

namespace Kassa
{
    /// <summary>
    /// Init must run before most members are used: it creates Prog, and getIStammElement,
    /// getIStammSysElement, getStammSystem and WithAll return early while Prog is still null.
    /// </summary>
    public class FileStamm
    {
        /// <summary>
        /// Set by Save for the whole write and cleared at its end. A second Save that starts while
        /// it is set returns at once, and FindLocals returns an empty list while it is set, so it
        /// does not read a file that is half written.
        /// </summary>
        public volatile bool bSaving;
        /// <summary>
        /// Path of the global .prg file. Load and _Save build the mobile and local file paths from
        /// its folder and base name, so changing it moves all three files together.
        /// </summary>
        public string FileName;
        /// <summary>
        /// Section name to entries. Init builds it with StringComparer.OrdinalIgnoreCase, and the
        /// instance itself is the lock object for loading, saving and lookups.
        /// </summary>
        public Dictionary<string, ProgListElement> Prog;
        /// <summary>
        /// One prototype per section kind, shared by all instances. Order matters: neu and the
        /// single-section case of getSectionList take the first prototype whose section name
        /// matches.
        /// </summary>
        private static List<IStamm> arrStamm;
        public bool ExtLocal;
        public bool TastLocal;
        public bool DruckLocal;
        public bool TastPreis;
        public bool TastPluNr;

        /// <summary>
        /// The null check makes every call after the first return at once, so the prototypes are
        /// created a single time and then reused by neu, SectionList and getSectionList.
        /// </summary>
        private static void arrStamm_Init()
        {
            if (arrStamm != null)
            {
                return;
            }

            arrStamm = new List<IStamm>();
            arrStamm.Add(new StammBediener());
            arrStamm.Add(new StammBeilage());
            arrStamm.Add(new StammBereich());
            arrStamm.Add(new StammColor());
            arrStamm.Add(new StammDisplay());
            arrStamm.Add(new StammExtScreen());
            arrStamm.Add(new StammDrucker());
            arrStamm.Add(new StammEKBerater());
            arrStamm.Add(new StammFont());
            arrStamm.Add(new StammGetrPortion());
            arrStamm.Add(new StammGetrVentil());
            arrStamm.Add(new StammLager());
            arrStamm.Add(new StammMobile());
            arrStamm.Add(new StammPLU());
            arrStamm.Add(new StammSchank());
            arrStamm.Add(new StammSchedule());
            arrStamm.Add(new StammSchloss());
            arrStamm.Add(new StammSeite());
            arrStamm.Add(new StammSignatur());
            arrStamm.Add(new StammKassaFO());
            arrStamm.Add(new StammSparte());
                arrStamm.Add(new StammSystem());
                // A second system prototype built with the local flag set, as Init does for the
                // keys of the local and mobile system sections, so the registry can also answer
                // for those section names.
                arrStamm.Add(new StammSystem(StammSystem.Key.SeiteAnzLocal, true));
            // Two key prototypes that differ only in the second constructor argument. Init builds
            // the two key sections from them with different sizes (200 entries for true, 480 for
            // false).
            arrStamm.Add(new StammTaste(0, false));
            arrStamm.Add(new StammTaste(0, true));
            arrStamm.Add(new StammZahlArt());
            arrStamm.Add(new StammECR());
            arrStamm.Add(new StammEtikett());
            arrStamm.Add(new StammEtikettElem());
        }

        /// <summary>
        /// Walks the prototypes in list order and asks the first one whose local or mobile section
        /// name equals sect, ignoring case, for a new entry at nIndex. The mobile name is only
        /// tried when the local one does not match, and once ret is set the later prototypes are
        /// skipped. Returns null when no prototype knows the section.
        /// </summary>
        private static IStamm neu(string sect, int nIndex)
        {
            IStamm ret = null;

            arrStamm_Init();

            arrStamm.ForEach((s) =>
            {
                if (ret == null)
                {
                    var actSect = s.Section(LayoutFilter.local);
                    if (!string.IsNullOrEmpty(actSect) && actSect.Equals(sect, StringComparison.InvariantCultureIgnoreCase))
                    {
                        ret = s.neu(nIndex);
                    }
                    else
                    {
                        actSect = s.Section(LayoutFilter.mobile);
                        if (!string.IsNullOrEmpty(actSect) && actSect.Equals(sect, StringComparison.InvariantCultureIgnoreCase))
                        {
                            ret = s.neu(nIndex);
                        }
                    }
                }
            });

            return ret;
        }

        /// <summary>
        /// Gathers the non-empty section name of every prototype for the given layout filter, in
        /// registry order. Names that occur more than once are kept more than once.
        /// </summary>
        private List<string> SectionList(string sect, LayoutFilter filt)
        {
            List<string> ret = new List<string>();

            arrStamm_Init();

            arrStamm.ForEach((s) =>
            {
                var actSect = s.Section(filt);
                if (!string.IsNullOrEmpty(actSect))
                {
                    ret.Add(actSect);
                }
            });

            return ret;
        }

        /// <summary>
        /// Negative indexes are refused before any prototype is asked. Both failure cases are
        /// logged and return null, so callers such as ReadSection and ReadLines must check the
        /// result.
        /// </summary>
        public static IStamm newStammFromSection(string Sect, int index)
        {
            if (index < 0)
            {
                Globals.KassaLog.ErrorFormat("newStammFromSection({0},{1}) Index zu klein", Sect, index);
                return null;
            }

            var ret = neu(Sect, index);

            if (ret != null)
            {
                return ret;
            }

            var strError = string.Format("newStammFromSection({0},{1}) section nicht vorhanden", Sect, index);
            Globals.KassaLog.ErrorFormat(strError);

            return null;
        }


        /// <summary>
        /// Finds the slot after which a new entry can go, in Globals.StammDaten rather than in this
        /// instance, assuming the list is sorted by Index. It remembers the last entry at or below
        /// nInd, then keeps following entries whose indexes rise by exactly one. It stops at the
        /// first gap or at the first entry that does not exist, which is passed out in nonExist.
        /// Example with indexes 0,1,2,5 all existing and nInd 1: ret moves 0,1,2, then 5 - 2 = 3
        /// &gt; 1, so entry 2 is returned.
        /// </summary>
        public IStamm sucheNeu(string strSection, int nInd, out List<IStamm> lst, out IStamm nonExist)
        {
            IStamm ret = null;
            nonExist = null;

            lst = Globals.StammDaten.getIStammDaten(strSection);

            if (lst == null)
                return null;

            if (lst.Count == 0)
                return null;
            // Entries at or below nInd only move ret forward; entries above it decide where the
            // run of consecutive indexes ends.
            for (int ii = 0; ii < lst.Count(); ii++)
            {
                if (lst[ii].Index <= nInd) ret = lst[ii];
                else
                {
                    if (!lst[ii].Exist)
                    {
                        nonExist = lst[ii];
                        return ret;
                    }
                    // A difference of more than one from the current candidate is a free slot, so
                    // the candidate is returned. When ret is still null, the distance is measured
                    // from 0.
                    if ((lst[ii].Index - (ret == null ? 0 : ret.Index)) > 1) return ret;
                    else
                        ret = lst[ii];
                }
            }

            return ret;
        }

        /// <summary>
        /// Returns the smallest Value above Val that no existing entry uses, trying candidates up
        /// to 49999. A null or empty list gives Val + 1 at once, and 0 means every candidate is
        /// taken. Example: Val 3 with existing values 4 and 5 gives 6. Entries with Exist false do
        /// not block a value.
        /// </summary>
        public int sucheNeuValue(List<IStamm> lst, int Val)
        {
            if (lst == null)
                return Val + 1;

            if (lst.Count == 0)
                return Val + 1;

            // Each candidate runs a full Find over the list, so the cost grows with the list size
            // times the number of values already taken.
            for (int ii = Val + 1; ii < 50000; ii++)
            {
                if (lst.Find(p => p.Value == ii && p.Exist) == null) return ii;
            }
            return 0;
        }

        /// <summary>
        /// Scans every key with a case-insensitive comparison instead of using the dictionary
        /// lookup, so the result does not depend on the comparer Prog was built with. Key must not
        /// be null because Equals is called on it. Returns null when the section is absent.
        /// </summary>
        public ProgListElement getProgListElement(string Key)
        {
            foreach (var prg in Prog)
            {
                if (Key.Equals(prg.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    return prg.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// The result is never null. A missing section or a null Daten gives a new empty list that
        /// is not stored in Prog, so adding to it changes nothing, while an existing section
        /// returns its live list.
        /// </summary>
        public List<IStamm> getIStammDaten(string Section)
        {
            ProgListElement e = getProgListElement(Section);

            if (e == null)
            {
                return new List<IStamm>();
            }

            if (e.Daten == null)
            {
                return new List<IStamm>();
            }

            return e.Daten;
        }

        /// <summary>
        /// Looks up an entry of a section by Index, or by Value when bValue is set. With
        /// bReturnDefault a negative index is logged and replaced by 0, and a missing index entry
        /// is created through the prototype registry, inserted, and the list is re-sorted. Lookups
        /// by value never create an entry, because a value is not a position in the list.
        /// </summary>
        public IStamm getIStammElement(string Section, int index, bool bReturnDefault, bool bValue = false)
        {
            var strSectionKey = Section;

            if (Prog == null)
            {
                return null;
            }

            // The Monitor lock is re-entrant for the same thread, so code already inside a lock on
            // Prog, for example an action passed to WithAll, can call back into this method.
            lock (Prog)
            {
                if (index < 0)
                {
                    Globals.KassaLog.ErrorFormat("getIStammElement({0},{1},{2}) Index zu klein", Section, index, bReturnDefault);
                    if (!bReturnDefault)
                    {
                        return null;
                    }
                    else
                    {
                        index = 0;
                    }
                }

                IStamm akt = null;
                ProgListElement prg = this.getProgListElement(Section);

                if (prg != null)
                {
                    try
                    {
                        if (bValue) // search for value
                        {
                            akt = prg.Daten.Find(p => p.Value == index);
                        }
                        else // search for index
                        {
                            akt = prg.Daten.Find(p => p.Index == index);
                        }

                        // Found, or the caller did not ask for a default: the result is returned
                        // as is, which may be null.
                        if (akt != null || !bReturnDefault)
                        {
                            return akt;
                        }

                    }
                    catch (Exception ex)
                    {
                        Globals.KassaLog.ErrorFormat("getIStammElement: Prog[{0}], Index = {1} Exception: {2}", Section, index, ex.Message);
                    }
                }
                akt = null;
                // Defaults are only made for index lookups. A value lookup that misses returns
                // null even with bReturnDefault set.
                if (bReturnDefault && !bValue)
                {
                    if (prg == null)
                    {
                        prg = new ProgListElement(strSectionKey);
                        // getProgListElement found no key that matches ignoring case, so this Add
                        // cannot collide with an existing key.
                        Prog.Add(strSectionKey, prg);
                    }

                    akt = newStammFromSection(Section, index);
                    if (akt != null)
                    {
                        prg.Daten.Add(akt);

                        // Keeps the list in ascending Index order, which getNextStammElement
                        // relies on when it takes the first and last index. Example: adding index
                        // 7 to indexes [0,3,9] gives [0,3,7,9]. A null left side counts as 0 and a
                        // null right side as int.MaxValue.
                        prg.Daten.Sort((x, y) => (x != null ? (x.Index) : 0) - (y != null ? (y.Index) : int.MaxValue));
                    }
                }

                return akt;
            }
        }

        /// <summary>
        /// Same pattern as getIStammElement, but it matches system entries by their key. The entry
        /// type must be exactly StammSystem. When a default is wanted the entry is created under
        /// the same lock, appended and the list re-sorted by Index.
        /// </summary>
        public StammSystem getIStammSysElement(string Section, StammSystem.Key Key, bool bReturnDefault)
        {
            if (Prog == null)
            {
                return null;
            }

            lock (Prog)
            {
                IStamm akt = null;
                ProgListElement prg = this.getProgListElement(Section);

                if (prg != null)
                {
                    try
                    {
                        akt = prg.Daten.Find(p => p.GetType() == typeof(StammSystem) && ((StammSystem)p).key == Key);

                        if (akt != null || !bReturnDefault)
                        {
                            return (StammSystem)akt;
                        }
                    }

                    catch (Exception ex)
                    {
                        Globals.KassaLog.ErrorFormat("getIStammSysElement: Prog[{0}], Key = {1} - {2}",
                                                                                Section,
                                                                                Enum.GetName(typeof(StammSystem.Key), Key),
                                                                                ex.Message
                                                    );
                    }
                }
                akt = null;
                if (bReturnDefault)
                {
                    if (prg == null)
                    {
                        prg = new ProgListElement(Section);
                        Prog.Add(Section, prg);
                    }

                    // Keys that are not global are built with the local flag, the same rule Init
                    // uses when it fills the local and mobile system sections.
                    akt = new StammSystem(Key, StammSystem.IsGlobal(Key) ? false : true);
                    prg.Daten.Add(akt);

                    prg.Daten.Sort((x, y) =>
                                                (x != null ? (x.Index) : 0)
                                                - (y != null ? (y.Index) : int.MaxValue));
                }

                return (StammSystem)akt;
            }
        }

        /// <summary>
        /// No default is created here, so a missing entry and an entry marked as not existing both
        /// give false.
        /// </summary>
        public bool IStammExist(int nIndex, string strSection)
        {
            IStamm akt = this.getIStammElement(strSection, nIndex, false, false);

            if (akt == null)
            {
                return false;
            }

            return akt.Exist;
        }

        /// <summary>
        /// Steps from nIndex by nDir inside the range [nMin, nMax) and wraps at both ends. A
        /// negative nMin or nMax is taken from the first index and from the last index plus one of
        /// the sorted list. Without bFilterExist the target entry is returned and created if it is
        /// missing. With the filter, only existing (and, under bFilterEnable, enabled) entries
        /// count, and the nearest one in the given direction is returned, wrapping round.
        /// </summary>
        public IStamm getNextStammElement(string strSection, int nIndex, int nDir,
                                                    int nMin, int nMax, bool bFilterExist, bool bFilterEnable)
        {
            try
            {
                ProgListElement prg = this.getProgListElement(strSection);

                // Relies on the ascending order kept by the insert paths: the last element holds
                // the highest index, so nMax becomes one past it.
                if (prg != null && nMax < 0 && prg.Daten.Count > 0)
                {
                    nMax = prg.Daten[prg.Daten.Count - 1].Index + 1;
                }

                if (prg != null && nMin < 0 && prg.Daten.Count > 0)
                {
                    nMin = prg.Daten[0].Index;
                }

                // Wrap-around. Example with nMin 0 and nMax 10: from 0 with nDir -1, nNext is -1,
                // which is below nMin, so it becomes 9; from 9 with nDir +1, nNext is 10, which is
                // not below nMax, so it becomes 0. When nMax is not positive the lower wrap goes
                // to nMin instead.
                int nNext = nIndex + nDir;

                if (nNext < nMin)
                {
                    nNext = nMax > 0 ? nMax - 1 : nMin;
                }

                if (nNext >= nMax)
                {
                    nNext = nMin;
                }

                if (!bFilterExist)
                {
                    // Without the existence filter this call may create a default entry, so
                    // stepping through a section can add entries to it.
                    return getIStammElement(strSection, nNext, true, false);
                }

                if (prg == null)
                {
                    return null;
                }

                if (prg.Daten == null || prg.Daten.Count == 0)
                {
                    return null;
                }

                // A zero step is a plain lookup of nNext that never creates an entry, and the
                // result may be null or an entry marked as not existing.
                if (nDir == 0)
                {
                    return getIStammElement(strSection, nNext, false, false);
                }

                // Only entries within [nMin, nMax] take part. If none qualify, the whole list is
                // used. Entries that do not exist, or are disabled under bFilterEnable, are passed
                // over.
                int iStart = prg.Daten.FindIndex(p => (p.Index >= nMin) && p.Exist && ((bFilterEnable == false) || p.Enable));
                int iEnde = prg.Daten.FindLastIndex(p => (p.Index <= nMax) && p.Exist && ((bFilterEnable == false) || p.Enable));

                if (iEnde < 0)
                {
                    iEnde = prg.Daten.Count - 1;
                }

                if (iStart < 0)
                {
                    iStart = 0;
                }

                int nMerk = -1;

                // Downward search: walks up from iStart, remembering the last qualifying entry
                // below nIndex. At the first qualifying entry at or above nIndex it returns the
                // remembered one, or wraps to iEnde. Example with existing indexes 2,5,9: from 5
                // it returns 2; from 2 it wraps to 9.
                if (nDir < 0) // Downwards
                {
                    for (int ii = iStart; ii <= iEnde; ii++)
                    {
                        if (!prg.Daten[ii].Exist || (bFilterEnable && !prg.Daten[ii].Enable))
                        {
                            continue;
                        }
                        if (prg.Daten[ii].Index < nIndex)
                        {
                            nMerk = ii;
                        }
                        else
                        {
                            return prg.Daten[nMerk >= 0 ? nMerk : iEnde];
                        }
                    }
                }
                else
                {
                    // Upward search mirrors the downward one: walks down from iEnde, remembering
                    // the last qualifying entry above nIndex, and at the first one at or below
                    // nIndex returns it or wraps to iStart. Example with indexes 2,5,9: from 5 it
                    // returns 9; from 9 it wraps to 2.
                    for (int ii = iEnde; ii >= iStart; ii--)
                    {
                        if (!prg.Daten[ii].Exist || (bFilterEnable && !prg.Daten[ii].Enable))
                        {
                            continue;
                        }
                        if (prg.Daten[ii].Index > nIndex)
                        {
                            nMerk = ii;
                        }
                        else
                        {
                            return prg.Daten[nMerk >= 0 ? nMerk : iStart];
                        }
                    }
                }
            }

            catch (Exception ex)
            {
                Globals.KassaLog.ErrorFormat("getNextStammElement(strSection = {0}, nIndex = {1}, nDir = {2}, nMin = {3}, nMax = {4}, bFilterExist = {5}, bFilterEnable = {6}) {7}",
                                                strSection, nIndex, nDir, nMin, nMax, bFilterExist, bFilterEnable, ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Runs action on every entry of the section while the lock on Prog is held. Each entry is
        /// cast to T without a check, so an entry of another type throws InvalidCastException,
        /// which is not caught here. A missing section, or Prog still null, runs nothing.
        /// </summary>
        public void WithAll<T>(string Section, Action<T> action)
        {
            if (Prog == null)
            {
                return;
            }

            lock (Prog)
            {
                ProgListElement e = this.getProgListElement(Section);

                if (e != null)
                {
                    for (int ii = 0; ii < e.Daten.Count; ii++)
                    {
                        T akt = (T)e.Daten[ii];
                        action.Invoke(akt);
                    }
                }
            }
        }

        /// <summary>
        /// Resets the store to its built-in defaults. It creates the system sections from the
        /// StammSystem keys, split into global and non-global by IsGlobal, and fills several
        /// sections with a fixed number of preset entries. The other sections start empty, and
        /// later loads clear and replace whatever a section read from a file holds.
        /// </summary>
        public void Init()
        {
            if (Prog != null)
            {
                // Clearing rather than replacing keeps the same dictionary, its case-insensitive
                // comparer, and the object that other threads lock on.
                Prog.Clear();
            }
            if (Prog == null)
            {
                Prog = new Dictionary<string, ProgListElement>(StringComparer.OrdinalIgnoreCase);
            }

            StammSystem s = new StammSystem();

            ProgListElement e = new ProgListElement(StammSystem.strSection);

            // Enum.GetValues returns one item per member, so members that share a number would
            // appear twice; Distinct keeps one system entry per value, and the unknown key is left
            // out.
            foreach (StammSystem.Key val in Enum.GetValues(typeof(StammSystem.Key)).Cast<StammSystem.Key>().Distinct())
            {
                if (val != StammSystem.Key.unknown)
                {
                    if (StammSystem.IsGlobal(val))
                    {
                        e.Daten.Add(new StammSystem(val, false));
                    }
                }
            }
            Prog.Add(StammSystem.strSection, e);

            // The local and mobile system sections get the same set of non-global keys, all built
            // with the local flag.
            e = new ProgListElement(StammSystem.strSectionLocal);

            foreach (StammSystem.Key val in Enum.GetValues(typeof(StammSystem.Key)).Cast<StammSystem.Key>().Distinct())
            {
                if (val != StammSystem.Key.unknown)
                {
                    if (!StammSystem.IsGlobal(val))
                    {
                        e.Daten.Add(new StammSystem(val, true));
                    }
                }
            }
            Prog.Add(StammSystem.strSectionLocal, e);

            e = new ProgListElement(StammSystem.strSectionMobile);

            foreach (StammSystem.Key val in Enum.GetValues(typeof(StammSystem.Key)).Cast<StammSystem.Key>().Distinct())
            {
                if (val != StammSystem.Key.unknown)
                {
                    if (!StammSystem.IsGlobal(val))
                    {
                        e.Daten.Add(new StammSystem(val, true));
                    }
                }
            }
            Prog.Add(StammSystem.strSectionMobile, e);

            e = new ProgListElement("KassaFinanz");

            // KassaFinanz gets one entry per StammKassaFO key except unknown.
            foreach (StammKassaFO.Key val in Enum.GetValues(typeof(StammKassaFO.Key)))
            {
                if (val != StammKassaFO.Key.unknown)
                {
                    e.Daten.Add(new StammKassaFO(val));
                }
            }
            Prog.Add("KassaFinanz", e);

            e = new ProgListElement("Signatur");
            Prog.Add("Signatur", e);

            e = new ProgListElement("Font");
            for (int ii = 0; ii < 8; ii++)
            {
                e.Daten.Add(new StammFont(ii));
            }
            Prog.Add("Font", e);

            e = new ProgListElement(StammFont.strSectionMobile);
            for (int ii = 0; ii < 8; ii++)
            {
                e.Daten.Add(new StammFont(ii));
            }
            Prog.Add(StammFont.strSectionMobile, e);

            e = new ProgListElement(StammSeite.strSection);
            for (int ii = 0; ii < 15; ii++)
            {
                e.Daten.Add(new StammSeite(ii));
            }
            Prog.Add(StammSeite.strSection, e);

            e = new ProgListElement(StammSeite.strSectionMobile);
            Prog.Add(StammSeite.strSectionMobile, e);

            StammTaste stmp = new StammTaste(0, true);
            // The key section names come from a prototype's Section call, so Init and the registry
            // use the same names for the local and mobile layouts.
            e = new ProgListElement(stmp.Section(LayoutFilter.local));
            for (int ii = 0; ii < 200; ii++)
            {
                e.Daten.Add(new StammTaste(ii, true));
            }
            Prog.Add(stmp.Section(LayoutFilter.local), e);

            e = new ProgListElement(stmp.Section(LayoutFilter.mobile));
            Prog.Add(stmp.Section(LayoutFilter.mobile), e);

            stmp = new StammTaste(0, false);
            e = new ProgListElement(stmp.Section(LayoutFilter.local));
            for (int ii = 0; ii < 480; ii++)
            {
                e.Daten.Add(new StammTaste(ii, false));
            }
            Prog.Add(stmp.Section(LayoutFilter.local), e);

            e = new ProgListElement(stmp.Section(LayoutFilter.mobile));
            Prog.Add(stmp.Section(LayoutFilter.mobile), e);

            e = new ProgListElement("PLU");
            Prog.Add("PLU", e);

            e = new ProgListElement("Bediener");
            Prog.Add("Bediener", e);

            e = new ProgListElement("LagerPLU");
            Prog.Add("LagerPLU", e);

            e = new ProgListElement("Sparte");
            for (int ii = 0; ii < 5; ii++)
            {
                e.Daten.Add(new StammSparte(ii));
            }
            Prog.Add("Sparte", e);

            e = new ProgListElement("Beilage");
            Prog.Add("Beilage", e);

            e = new ProgListElement(StammDrucker.strSection);
            e.Daten.Add(new StammDrucker(0));
            Prog.Add(StammDrucker.strSection, e);

            e = new ProgListElement("Color");
            for (int ii = 0; ii < 16; ii++)
            {
                e.Daten.Add(new StammColor(ii));
            }
            Prog.Add("Color", e);

            e = new ProgListElement(StammGetrPortion.strSection);
            Prog.Add(StammGetrPortion.strSection, e);

            e = new ProgListElement(StammSchank.strSection);
            Prog.Add(StammSchank.strSection, e);

            e = new ProgListElement("Mobile");
            Prog.Add("Mobile", e);

            e = new ProgListElement(StammSchloss.strSection);
            Prog.Add(StammSchloss.strSection, e);

            e = new ProgListElement(StammDisplay.strSection);
            for (int ii = 0; ii < 10; ii++)
            {
                e.Daten.Add(new StammDisplay(ii));
            }
            Prog.Add(StammDisplay.strSection, e);

            e = new ProgListElement(StammExtScreen.strSection);
            for (int ii = 0; ii < 1; ii++)
            {
                e.Daten.Add(new StammExtScreen(ii));
            }
            Prog.Add(StammExtScreen.strSection, e);

            e = new ProgListElement("Bereich");
            for (int ii = 0; ii < Stamm.MAXBEREICH; ii++)
            {
                e.Daten.Add(new StammBereich(ii));
            }
            Prog.Add("Bereich", e);

            e = new ProgListElement("Schedule");
            Prog.Add("Schedule", e);

            e = new ProgListElement("ZahlArt");
            // One payment-kind entry per ZahlArt member, with indexes 0 to the member count minus
            // one.
            for (int ii = 0; ii < Enum.GetValues(typeof(ZahlArt)).Length; ii++)
            {
                e.Daten.Add(new StammZahlArt(ii));
            }
            Prog.Add("ZahlArt", e);

            e = new ProgListElement("EKBerater");
            Prog.Add("EKBerater", e);

            e = new ProgListElement("ECR-Terminal");
            Prog.Add("ECR-Terminal", e);

            e = new ProgListElement("Etikett");
            e.Daten.Add(new StammEtikett(0));
            Prog.Add("Etikett", e);

            e = new ProgListElement("EtikettElem");
            e.Daten.Add(new StammEtikettElem(Enum.GetValues(typeof(ZahlArt)).Length));
            Prog.Add("EtikettElem", e);
        }

        /// <summary>
        /// Called by Load for each section it is about to read. It removes the other sections that
        /// share the part of the name before the first space, but not mobile ones. For a name
        /// ending in "Mobile" the two conditions cannot both hold, so nothing is removed. Example:
        /// for "Seite", the keys "Seite - Kasse2" and "SeiteX" are cleared and removed, while
        /// "Seite" itself and "Seite - Mobile" stay. Both StartsWith and == compare
        /// case-sensitively here.
        /// </summary>
        private void FindAndRemove(string section)
        {
            if (section.Length == 0)
            {
                return;
            }

            string sectStart = section;
            if (!section.EndsWith("Mobile"))
            {
                int nSpace = sectStart.IndexOf(' ');
                if (nSpace > 0)
                {
                    sectStart = section.Substring(0, nSpace);
                }
            }
            List<string> remSect = new List<string>();

            foreach (var prg in Prog)
            {
                if (prg.Key.StartsWith(sectStart))
                {
                    if ((prg.Key == section) || !section.EndsWith("Mobile"))
                    {
                        if ((prg.Key != section) && !prg.Key.EndsWith("Mobile"))
                        {
                            // The list is emptied before the key is dropped, so any code still
                            // holding a reference to it sees an empty list.
                            prg.Value.Daten.Clear();
                            remSect.Add(prg.Key);
                        }
                    }
                }
            }

            // Keys are removed only after the loop ends, because changing a Dictionary while
            // enumerating it throws.
            remSect.ForEach(s =>
            {
                Prog.Remove(s);
            });
        }

        /// <summary>
        /// Lists the local layout names stored in the global file: "Global" at the front when a
        /// "[Seite]" header exists, then the name from each "[Seite - Name]" header in file order,
        /// without duplicates. The current MachineNameTaste is appended when it is not "Global" and
        /// not already listed. The result is empty when the program is not the full edition, when
        /// the file is missing or empty, or while a save is running.
        /// </summary>
        public List<string> FindLocals()
        {
            List<string> lstReturn = new List<string>();

            if (!Globals.IsKomplett())
            {
                return lstReturn;
            }

            if (FileName == null)
            {
                return lstReturn;
            }

            if (FileName.Length == 0)
            {
                return lstReturn;
            }

            if (!File.Exists(FileName))
            {
                return lstReturn;
            }

            if (bSaving)
            {
                return lstReturn;
            }

            FileInfo finfo = new FileInfo(FileName);

            if (finfo.Length == 0)
            {
                return lstReturn;
            }

            // The file is read under the lock on Prog, so it cannot overlap with Load or _Save
            // running on another thread.
            lock (Prog)
            {
                var iStream = SafeReadWrite.Open(FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
                if (iStream == null)
                {
                    return lstReturn;
                }

                StreamReader reader = new StreamReader(iStream, new System.Text.UTF8Encoding(false));
                string strLine = string.Empty;

                while ((strLine = reader.ReadLine()) != null)
                {
                    if (strLine.StartsWith("[Seite]", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (!lstReturn.Contains("Global"))
                        {
                            lstReturn.Insert(0, "Global");
                        }
                    }
                    else
                    {
                        if (strLine.StartsWith("[Seite - ", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Takes the text between the "[Seite - " prefix and the first ']'.
                            // Example: "[Seite - Kasse2]" gives "Kasse2".
                            string strSection = strLine.Substring("[Seite - ".Length
                                                , strLine.IndexOf("]") - "[Seite - ".Length);
                            if ((strSection.Length > 0))
                            {
                                if (!lstReturn.Contains(strSection))
                                {
                                    lstReturn.Add(strSection);
                                }
                            }
                        }
                    }
                }

                reader.Close();
                iStream.Close();
            }

            if ((!Globals.MachineNameTaste.Equals("Global", StringComparison.InvariantCultureIgnoreCase)) && (!string.IsNullOrEmpty(Globals.MachineNameTaste)))
            {
                if (lstReturn.Exists(s => s.Equals(Globals.MachineNameTaste, StringComparison.InvariantCultureIgnoreCase)) == false)
                {
                    lstReturn.Add(Globals.MachineNameTaste);
                }
            }

            return lstReturn;
        }

        /// <summary>
        /// Chooses the file that ReadProgram and WritePrg work on, which also changes how section
        /// headers are matched against the requested list.
        /// </summary>
        private enum WriteLocation
        {
            Local,
            Mobile,
            Global
        }

        /// <summary>
        /// Turns a Load or Save request into a list of section names and tells which of the three
        /// files take part. Null or empty means every section, with all three files enabled from
        /// the start. "Global", "Layout", "LayoutMobile" and "NoLayout" are keywords. Any other
        /// text is taken as one section name and is resolved by the first prototype that knows it.
        /// </summary>
        private List<string> getSectionList(string section, bool bSave, out bool bGlobalFile, out bool bLocalFile, out bool bMobileFile)
        {
            if (section == null)
            {
                section = "";
            }
            bool bNoLayout = section.Equals("NoLayout", StringComparison.InvariantCultureIgnoreCase);
            bool bIsLayout = section.Equals("Layout", StringComparison.InvariantCultureIgnoreCase);
            bool bIsMobile = section.Equals("LayoutMobile", StringComparison.InvariantCultureIgnoreCase);
            bool bIsGlobal = section.Equals("Global", StringComparison.InvariantCultureIgnoreCase);
            bool bAlles = string.IsNullOrEmpty(section);

            bool _LocalFile = bAlles;
            bool _MobileFile = bAlles;
            bool _GlobalFile = bAlles;

            arrStamm_Init();

            List<string> lstSections = new List<string>();

            // A single section name: only the first prototype that matches adds names, because the
            // Count check stops later ones. A local-name match picks the local or the global file
            // from the prototype's bLocalFile, and a mobile-name match turns on the mobile file.
            if (!bIsGlobal && !bIsLayout && !bIsMobile && !bAlles && !bNoLayout)
            {
                arrStamm.ForEach((a) =>
                {
                    if (lstSections.Count == 0)
                    {
                        string strSect = a.Section(LayoutFilter.local);
                        if (section.Equals(strSect, StringComparison.InvariantCultureIgnoreCase))
                        {
                            lstSections.Add(section);
                            _LocalFile = a.bLocalFile;
                            if (_LocalFile == false)
                            {
                                _GlobalFile = true;
                            }
                        }

                        strSect = a.Section(LayoutFilter.mobile);
                        if (section.Equals(strSect, StringComparison.InvariantCultureIgnoreCase))
                        {
                            lstSections.Add(section);
                            _MobileFile = true;
                        }
                    }
                });
            }
            else
            {
                arrStamm.ForEach((a) =>
                {
                    string strSect = null;
                    // With "NoLayout", prototypes of layout sections are left out, except the
                    // system prototypes.
                    if ((!a.bLayout || !bNoLayout) || (a.GetType() == typeof(StammSystem)))
                    {
                        // When saving everything or saving "NoLayout", layout sections are also
                        // left out, except system ones. Loading everything still includes them.
                        // Example: Save("") writes no key or page layout, while Load("") reads it.
                        if ((!bSave || !(bAlles || bNoLayout)) || (!a.bLayout || a.GetType() == typeof(StammSystem)))
                        {
                            // The local name is taken for every request, for "Layout" only from
                            // layout prototypes, and for "Global" only from prototypes that are
                            // not stored in the local file.
                            if (bAlles || bNoLayout || (bIsLayout && a.bLayout) || (bIsGlobal && a.bLocalFile == false))
                            {
                                strSect = a.Section(LayoutFilter.local);
                            }

                            if (!string.IsNullOrEmpty(strSect))
                            {
                                if (a.bLocalFile)
                                {
                                    _LocalFile = true;
                                }
                                else
                                {
                                    _GlobalFile = true;
                                }
                                lstSections.Add(strSect);
                            }

                            // Mobile names are added for every request, "NoLayout" and
                            // "LayoutMobile". For "LayoutMobile" this includes every prototype
                            // that passed the checks above, not only layout ones.
                            if (bAlles || bNoLayout || bIsMobile)
                            {
                                strSect = a.Section(LayoutFilter.mobile);
                                if (!string.IsNullOrEmpty(strSect))
                                {
                                    _MobileFile = true;
                                    lstSections.Add(strSect);
                                }
                            }
                        }
                    }
                });
            }

            bGlobalFile = _GlobalFile;
            bLocalFile = _LocalFile;
            bMobileFile = _MobileFile;

            return lstSections;
        }

        /// <summary>
        /// Reloads the sections picked by getSectionList from the local file, then the mobile file,
        /// then the global file, each only if its flag is set. Old entries for those sections are
        /// removed first. Headers already read are recorded in lstExcludeSection, so ReadProgram
        /// skips them in the later files. The whole load holds the lock on Prog, and errors are
        /// logged as fatal rather than thrown.
        /// </summary>
        public void Load(string section)
        {
            #region Checks
            if (FileName == null)
            {
                return;
            }

            if (FileName.Length == 0)
            {
                return;
            }

            if (!File.Exists(FileName))
            {
                return;
            }

            FileInfo finfo = new FileInfo(FileName);
            if (finfo.Length == 0)
            {
                return;
            }

            #endregion
            string path = Path.GetDirectoryName(FileName);
            // Example: FileName "C:\Kassa\Stamm.prg" gives the mobile file
            // "C:\Kassa\Stamm_Mobile.prg" and a local file in C:\Kassa named after
            // StammSystem.strSectionLocal with a .prg extension.
            string MobileFile = Path.Combine(path, Path.GetFileNameWithoutExtension(FileName) + "_Mobile.prg");
            string localFileName = Path.Combine(path, StammSystem.strSectionLocal + ".prg");

            Globals.AktivLog.Write("", "", "Load Stamm(" + section + ")"
                         , Path.GetFileName(FileName), null, "", null, "", "", "", "", "");

            string files = "";
            // With Prog still null nothing is read; only the activity log entry above is written.
            if (Prog != null)
            {
                lock (Prog)
                {
                    DateTime start = DateTime.UtcNow;
                    var lstSections = getSectionList(section, false, out bool bGlobalFile, out bool bLocalFile, out bool bMobileFile);
                    try
                    {
                        foreach (var actSection in lstSections)
                        {
                            // Runs before any file is read, so the entries read for a section do
                            // not mix with entries left under related names.
                            FindAndRemove(actSection);
                        }

                        List<string> lstExcludeSection = new List<string>();

                        if ((bLocalFile) && (File.Exists(localFileName)))
                        {
                            files += "\n\tPROG.Load LocalSection: aus Datei: " + localFileName;
                            ReadProgram(localFileName, lstSections, ref lstExcludeSection, WriteLocation.Local);
                            // When the single requested section was already found in the local
                            // file, the remaining files are not opened. This return also skips the
                            // timing log at the end.
                            if (lstExcludeSection.Exists(s => s.Equals(section, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                return;
                            }

                        }

                        if ((bMobileFile) && (File.Exists(MobileFile)))
                        {
                            files += "\n\tPROG.Load MobileSection: aus Datei: " + MobileFile;
                            ReadProgram(MobileFile, lstSections, ref lstExcludeSection, WriteLocation.Mobile);
                            if (lstExcludeSection.Exists(s => s.Equals(section, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                return;
                            }
                        }

                        if (bGlobalFile)
                        {
                            files += "\n\tPROG.Load Global: aus Datei: " + FileName;
                            ReadProgram(FileName, lstSections, ref lstExcludeSection, WriteLocation.Global);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.KassaLog.write(log.level.FATAL,
                          "Load Stamm(" + section + ")" + " Machine: \"" + Globals.MachineNameTaste + "\": " + FileName + "\n" + ex.Message + files);
                    }
                    // The elapsed time since start is logged as minutes, seconds and hundredths,
                    // followed by the list of files that were read.
                    Globals.KassaLog.write(log.level.INFO, string.Format("Load Stamm({0}) Machine: \"{1}\": {2} {3:mm':'ss'.'ff} Sekunden", section, Globals.MachineNameTaste, FileName, DateTime.UtcNow - start) + files);
                }
            }

            return;
        }

        /// <summary>
        /// Skips lines until the next one starting with '[' and returns it, or returns null at the
        /// end of the file, which ends ReadProgram's loop.
        /// </summary>
        private string ReadToSection(ref StreamReader reader)
        {
            string strLine = string.Empty;
            while ((strLine = reader.ReadLine()) != null)
            {
                if (strLine.StartsWith("["))
                {
                    return strLine;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads one section body, with the reader placed just after its header. The first line is
        /// the CSV header and is matched against the prototype's CsvHead to get column offsets. The
        /// existing list is then cleared, and the rows go to a reader for system, KassaFinanz or
        /// generic sections. Returns the next header line, or an empty string at end of file or for
        /// an unknown section.
        /// </summary>
        private string ReadSection(string strAktSection, ref StreamReader reader)
        {
            string strLine = string.Empty;

            if ((strLine = reader.ReadLine()) == null)
            {
                return string.Empty;
            }

            // A '[' anywhere in the first line means the section has no header or rows. The line
            // is handed back as the next header and the section stays as it was.
            if (strLine.IndexOf('[') >= 0)
            {
                return strLine;
            }

            int[] ind = null;

            // A throwaway prototype at index 0 supplies CsvHead. For an unknown section, the empty
            // return makes ReadProgram skip the rows with ReadToSection.
            IStamm Stamm = newStammFromSection(strAktSection, 0);
            if (Stamm == null)
            {
                return string.Empty;
            }

            CSV.CSV_offsets(Stamm.CsvHead, strLine, out ind);

            ProgListElement prg = this.getProgListElement(strAktSection);
            if (prg == null)
            {
                prg = new ProgListElement(strAktSection);
                Prog.Add(strAktSection, prg);
            }
            else
            {
                // Clearing drops the defaults Init made, so after loading, the section holds only
                // what the file lists.
                prg.Daten?.Clear();
            }

            // the first line is the header -> so read the following lines
            if (strAktSection.Equals(StammSystem.strSection, StringComparison.InvariantCultureIgnoreCase)
                || strAktSection.Equals(StammSystem.strSectionLocal, StringComparison.InvariantCultureIgnoreCase)
                || strAktSection.Equals(StammSystem.strSectionMobile, StringComparison.InvariantCultureIgnoreCase))
            {
                return ReadStammSystem(strAktSection, ind, ref prg, ref reader);
            }
            if (strAktSection.Equals(StammKassaFO.strSection, StringComparison.InvariantCultureIgnoreCase))
            {
                return ReadStammKassaFO(strAktSection, ind, ref prg, ref reader);
            }
            else
            {
                return ReadLines(strAktSection, ind, ref prg, ref reader);
            }
        }

        /// <summary>
        /// Reads system rows. Column 1 names the key, and each row is parsed by fromCSV without
        /// column offsets. When a key appears twice, only the later row's Value is copied into the
        /// earlier entry. The list is sorted when the next header or the end of the file is
        /// reached.
        /// </summary>
        private string ReadStammSystem(string strAktSection, int[] ind, ref ProgListElement prg, ref StreamReader reader)
        {
            string strLine = string.Empty;

            while ((strLine = reader.ReadLine()) != null)
            {
                if (strLine.StartsWith("["))
                {
                    prg.Daten.Sort();

                    return strLine;
                }

                if (strLine.Trim() == string.Empty)
                {
                    continue;
                }

                string[] line = strLine.Split(';');
                if (line.Length <= 0)
                {
                    continue;
                }

                StammSystem.Key akt = StammSystem.Key.unknown;

                try
                {
                    // A row without ';' has no column 1, so the index access throws, and the catch
                    // below logs it as an unknown key and skips the row.
                    akt = CSV.Enum<StammSystem.Key>(line[1], akt);
                }
                catch (Exception)
                {
                    Globals.KassaLog.Error("Load Stamm().PROG.Load: '" + strAktSection + "' unbekannter key: '" + strLine + "'");
                    continue;
                }

                // Rows of the local and mobile system sections are built with the local flag,
                // matching how Init creates those sections.
                StammSystem tmp = new StammSystem(akt, (strAktSection.Equals(StammSystem.strSectionLocal, StringComparison.InvariantCultureIgnoreCase)
                                                                || string.Equals(strAktSection, StammSystem.strSectionMobile, StringComparison.InvariantCultureIgnoreCase)));
                if (tmp != null)
                {
                    try
                    {
                        tmp.fromCSV(line, 0, null);

                        // The local VK_Stelle value is also copied into the nVK field, because the
                        // VK_Stelle property reads that field and not the system entry.
                        if (strAktSection.Equals(StammSystem.strSectionLocal, StringComparison.InvariantCultureIgnoreCase)
                            && tmp.key == StammSystem.Key.VK_Stelle)
                        {
                            this.nVK = tmp.Value;
                        }

                        StammSystem sys = (StammSystem)prg.Daten.Find(s => ((StammSystem)s).key == tmp.key);

                        if (sys == null)
                        {
                            prg.Daten.Add(tmp);
                        }
                        else
                        {
                            sys.Value = tmp.Value;
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.KassaLog.write(log.level.INFO,
                                        "Load Stamm(" + this.FileName + ") StammSystem.fromCSV (" + strAktSection + ") "
                                                                    + ex.Message + "\n" + "              " + strLine);
                    }
                }
            }

            prg.Daten.Sort();

            return string.Empty;
        }

        /// <summary>
        /// Reads KassaFinanz rows keyed by the name in column 1. Unlike the system reader, the
        /// first row for a key wins and later duplicates are dropped by the Exists check.
        /// </summary>
        private string ReadStammKassaFO(string strAktSection, int[] ind, ref ProgListElement prg, ref StreamReader reader)
        {
            string strLine = string.Empty;

            while ((strLine = reader.ReadLine()) != null)
            {
                if (strLine.StartsWith("["))
                {
                    return strLine;
                }

                if (strLine.Trim() == string.Empty)
                {
                    continue;
                }

                string[] line = strLine.Split(';');
                if (line.Length <= 0)
                {
                    continue;
                }

                StammKassaFO.Key akt = StammKassaFO.Key.unknown;

                try
                {
                    akt = CSV.Enum<StammKassaFO.Key>(line[1], akt);
                }
                catch (Exception)
                {
                    Globals.KassaLog.ErrorFormat("PROG.Load: '" + strAktSection + "' ungueltiger StammSmartCard.Key: " + strLine);
                    continue;
                }

                StammKassaFO tmp = new StammKassaFO(akt);
                if (tmp != null)
                {
                    try
                    {
                        tmp.fromCSV(line, 0, null);

                        if (!prg.Daten.Exists(s => ((StammKassaFO)s).key == tmp.key))
                        {
                            prg.Daten.Add(tmp);
                        }
                    }
                    catch (Exception ex)
                    {
                        Globals.KassaLog.write(log.level.INFO,
                                        "Load Stamm: (" + this.FileName + ") StammSmartCard.fromCSV (" + strAktSection + ") "
                                                                    + ex.Message + "\n" + "              " + strLine);
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Generic sections: column 0 holds the index. Lines with a negative index are skipped, and a
        /// non-numeric index is read as 0. A later line with the same index overwrites the earlier
        /// entry via Copy.
        /// </summary>
        private string ReadLines(string strAktSection, int[] ind, ref ProgListElement prg, ref StreamReader reader)
        {
            string strLine = string.Empty;

            while ((strLine = reader.ReadLine()) != null)
            {
                if (strLine.StartsWith("["))
                {
                    return strLine;
                }

                if (strLine.Trim() == string.Empty)
                {
                    continue;
                }

                string[] line = strLine.Split(';');
                if (line.Length <= 0)
                {
                    continue;
                }

                int nIndex = -1;

                int.TryParse(line[0], out nIndex);

                if (nIndex >= 0)
                {
                    // Each row gets a new entry from the prototype, and fromCSV fills it using the
                    // header offsets.
                    IStamm tmp = newStammFromSection(strAktSection, nIndex);
                    if (prg != null && tmp != null)
                    {
                        try
                        {
                            tmp.fromCSV(line, 0, ind);

                            // The entry is placed by its Index as it stands after fromCSV, not by
                            // the number read from column 0.
                            if (tmp.Index >= 0)
                            {
                                IStamm sys = prg.Daten.Find(s => s.Index == tmp.Index);

                                if (sys == null)
                                {
                                    prg.Daten.Add(tmp);
                                }
                                else
                                {
                                    sys.Copy(tmp);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.KassaLog.write(log.level.INFO,
                                            "Load Stamm(" + this.FileName + ")(" + strAktSection + ") StammElement.fromCSV (" + strAktSection + ") "
                                                                        + ex.Message + "\n" + "              " + strLine);
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the text between the first '[' and the first ']', or "" when the line does not
        /// start with '[', is shorter than two characters, or has no ']' after the '['. Example:
        /// "[Seite - Mobile]" gives "Seite - Mobile".
        /// </summary>
        private string Section(string line)
        {
            if (!line.StartsWith("["))
            {
                return "";
            }

            if (line.Length < 2)
            {
                return "";
            }

            int i1 = line.IndexOf('[');
            int i2 = line.IndexOf(']');
            if (i1 < 0 || i1 >= i2)
            {
                return "";
            }

            return line.Substring(i1 + 1, i2 - i1 - 1);
        }

        /// <summary>
        /// Cuts the name at its last " - ". Example: "Seite - Kasse2" gives "Seite", "A - B - C"
        /// gives "A - B", and a name without " - " is returned unchanged.
        /// </summary>
        private string ZipSection(string section)
        {
            int indexMerker = section.LastIndexOf(" - ");

            if (indexMerker >= 0)
            {
                return section.Substring(0, indexMerker);
            }

            return section;
        }

        /// <summary>
        /// True when the name has no " - " suffix. Example: "Font" is true and "Font - Mobile" is
        /// false. WritePrg uses this with the prototype's bLocalFile to decide what goes into the
        /// local file.
        /// </summary>
        private bool GlobalSection(string section)
        {
            int indexMerker = section.LastIndexOf(" - ");

            if (indexMerker >= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Scans one file header by header and reads the sections that are requested and not yet
        /// taken. Local matching compares names with their suffix removed on both sides, so "[Seite
        /// - Kasse3]" matches a requested "Seite - Kasse2". Mobile matching needs the stripped name
        /// plus " - Mobile" to be in the list. Global matching compares the full name. Each section
        /// read is added to lstExclude, so a later header with the same name is skipped.
        /// </summary>
        private void ReadProgram(string strFileName, List<string> lstSections, ref List<string> lstExclude, WriteLocation type)
        {
            var streamRead = SafeReadWrite.Open(strFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (streamRead == null)
            {
                return;
            }

            StreamReader reader = new StreamReader(streamRead, new System.Text.UTF8Encoding(false));

            string actSect = "";

            string strLine = string.Empty;

            // strLine starts empty, so the first pass goes straight to ReadToSection to find the
            // first header.
            while (strLine != null)
            {
                if (strLine.StartsWith("["))
                {
                    actSect = Section(strLine);

                    bool bFind = false;
                    bool bNotUse = false;

                    if (type == WriteLocation.Local)
                    {
                        string sect = ZipSection(actSect);
                        bFind = lstSections.Exists(l => ZipSection(l).Equals(sect, StringComparison.InvariantCultureIgnoreCase));
                        bNotUse = lstExclude.Exists(l => ZipSection(l).Equals(sect, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else if (type == WriteLocation.Mobile)
                    {
                        string sect = ZipSection(actSect) + " - Mobile";
                        bFind = lstSections.Exists(l => l.Equals(sect, StringComparison.InvariantCultureIgnoreCase));
                        bNotUse = lstExclude.Exists(l => l.Equals(sect, StringComparison.InvariantCultureIgnoreCase));
                    }
                    else
                    {
                        bFind = lstSections.Exists(l => l.Equals(actSect, StringComparison.InvariantCultureIgnoreCase));
                        bNotUse = lstExclude.Exists(l => l.Equals(actSect, StringComparison.InvariantCultureIgnoreCase));
                    }

                    if (!bNotUse && bFind)
                    {
                        lstExclude.Add(actSect);
                        strLine = ReadSection(actSect, ref reader);

                        // ReadSection already read the next header, so the loop goes on with it
                        // instead of reading another line. An empty result falls through to
                        // ReadToSection, which returns null at end of file.
                        if (!string.IsNullOrEmpty(strLine) && strLine.StartsWith("["))
                        {
                            continue;
                        }
                    }
                }

                strLine = ReadToSection(ref reader);
            }

            reader.Close();
            streamRead.Close();
        }

        /// <summary>
        /// Makes sure the import target section exists with a list. With bVorherLoeschen it marks
        /// entries as not existing: all of them when nMin is negative, otherwise only indexes in
        /// [nMin, nMax). Example with nMin 100 and nMax 200: indexes 100 to 199 are marked. Rows
        /// that are imported again set Exist through their data, and Import(out ...) removes the
        /// rest at its end.
        /// </summary>
        private ProgListElement ImportInit(string file, string section, bool bVorherLoeschen, int nMin = -1, int nMax = -1)
        {
            Globals.AktivLog.Write("", "", "Import Stamm", Path.GetFileName(file) + " - " + section, null, "", null, "", "", "", "", "");

            ProgListElement akt = null;
            akt = this.getProgListElement(section);
            if (akt == null)
            {
                akt = new ProgListElement(section);
                Prog.Add(section, akt);
            }
            if (akt.Daten == null)
            {
                akt.Daten = new List<IStamm>();
            }
            if (bVorherLoeschen && nMin < 0)
            {
                akt.Daten.ForEach(s => { s.Exist = false; });
            }
            else if (bVorherLoeschen)
            {
                akt.Daten.ForEach(s => { if (s.Index >= nMin && s.Index < nMax) { s.Exist = false; } } );
            }

            return akt;
        }

        /// <summary>
        /// Updates key texts from a CSV whose header has a "Value" or "Plu" column and a "TastText"
        /// column. Each row with a numeric PLU changes every fixed-article key of the current
        /// layout section (mobile or local) whose Value plus one equals that number and whose Mode
        /// is PLU. Example: a row "12;Cola" sets the text of keys with Value 11. Returns how many
        /// keys were changed, which can exceed the number of rows, and does not save.
        /// </summary>
        public int ImportTastenText(string file, string[] lines)
        {
            int nRet = 0;

            // A header with no data rows imports nothing.
            if (lines.Count() <= 1)
            {
                return 0;
            }

            var columns = lines[0].Split(';');
            if (columns == null)
            {
                return 0;
            }

            int nPlu = -1;
            int nText = -1;

            for (int ii = 0; ii < columns.Count(); ii++)
            {
                // For each column "Value" is tested before "Plu", and the first column that
                // matches either one wins. The same first-match rule applies to "TastText".
                if (nPlu < 0 && String.Equals(columns[ii], "Value", StringComparison.CurrentCultureIgnoreCase))
                {
                    nPlu = ii;
                }
                if (nPlu < 0 && String.Equals(columns[ii], "Plu", StringComparison.CurrentCultureIgnoreCase))
                {
                    nPlu = ii;
                }
                if (nText < 0 && String.Equals(columns[ii], "TastText", StringComparison.CurrentCultureIgnoreCase))
                {
                    nText = ii;
                }
            }

            if (nPlu < 0 || nText < 0)
            {
                return 0;
            }

            var tst = new StammTaste(0, false);
            var section = tst.Section(Globals.bMobile ? LayoutFilter.mobile : LayoutFilter.local);
            var progEle = ImportInit(file, section, false, -1, -1);

            for (int ii = 1; ii < lines.Count(); ii++)
            {
                var row = lines[ii].Split(';');
                int pluNr;

                if (row.Count() > nPlu && row.Count() > nText && int.TryParse(row[nPlu], out pluNr))
                {
                    progEle.Daten.ForEach(tx =>
                    {
                        var tast = tx as StammTaste;

                        if (tast != null && tast.Value + 1 == pluNr && tast.Mode == (int)ArtikelArt.PLU && tast.KeyID == KEY.ID.FIX_ARTIKEL)
                        {
                            tast.Text = row[nText];
                            // An empty text sets TEXT_UEBERNAHME, which Taste_Text and
                            // Taste_BereichText treat as having no custom text.
                            tast.TEXT_UEBERNAHME = string.IsNullOrEmpty(row[nText]);
                            nRet++;
                        }
                    });
                }
            }

            return nRet;
        }

        /// <summary>
        /// Imports key or page definitions from a tab- or semicolon-separated export. The first
        /// non-empty line must map onto the expected column list, otherwise the loop stops and
        /// nothing is imported. Rows with fewer than six fields are skipped. Only StammTaste and
        /// StammSeite sections have a parser here, so rows for other sections are skipped. Entries
        /// marked by ImportInit and not imported again stay in the list as not existing.
        /// </summary>
        public int ImportB24(string file, string[] lines, string section, bool bReplace, int nMin, int nMax)
        {
            Globals.KassaLog.write(log.level.INFO, string.Format("B42 Import: ({0},lines = {1},{2},replace = {3},nMin = {4},nMax = {5})", file, lines.Length, section, bReplace, nMin, nMax));
            int ret = 0;
            int[] offsets = null;
            ProgListElement Import = ImportInit(file, section, bReplace, nMin, nMax);

            for (int i = 0; i < lines.Length; i++)
            {
                #region offset bestimmen
                if (lines[i].Length == 0)
                {
                    continue;
                }

                if (offsets == null)
                {
                    // A header that maps sets offsets and is consumed. Any other first line ends
                    // the import.
                    if (CSV.CSV_offsets("B24KEYLEVEL;B24KEYNR;B24KEYTYPE;B24FUNCTIONTYPE;B24FUNCTIONCODE;B24DISPLAYTEXT;B13ARTNR;B13BEZ;B13BEZTASTE", lines[i], out offsets))
                    {
                        continue;
                    }

                    break;
                }
                #endregion

                string[] line = lines[i].Split(";\t".ToCharArray());

                if (line.Length < 6)
                {
                    continue;
                }

                try
                {
                    IStamm akt = newStammFromSection(section, 0);
                    if (akt == null)
                    {
                        continue;
                    }

                    System.Type actType = akt.GetType();
                    bool bOk = false;

                    if (actType == typeof(StammTaste))
                    {
                        bOk = ((StammTaste)akt).fromCSV_B24(line, 0, offsets);
                    }
                    if (actType == typeof(StammSeite))
                    {
                        bOk = ((StammSeite)akt).fromCSV_B24(line, 0, offsets);
                    }

                    if (bOk == false)
                    {
                        continue;
                    }

                    if (akt.Index >= 0)
                    {
                        // With a range given, only indexes in [nMin, nMax) are merged into the
                        // section; the rest are dropped without counting.
                        if (nMin < 0 || akt.Index >= nMin && akt.Index < nMax)
                        {
                            IStamm imp = Import.Daten.Find(s => s.Index == akt.Index);

                            if (imp == null)
                            {
                                Import.Daten.Add(akt);
                            }
                            else
                            {
                                imp.Copy(akt);
                            }
                            ret++;
                        }
                    }
                }

                catch (Exception ex)
                {
                    Globals.KassaLog.write(log.level.INFO, "B42 Import: ("+ file + ") StammTaste.fromCSV_B24 ("+ section + ") " + ex.Message);
                }
            }
            Import.Daten.Sort((x, y) => (x != null ? (x.Index) : 0)
                                                - (y != null ? (y.Index) : int.MaxValue));
            return ret;
        }

        /// <summary>
        /// Imports rows of one section from CSV lines. head is the expected column list; its
        /// "Value" and "Index" positions identify each row's target. Lines under another
        /// "[Section]" header are ignored. The first line containing "Value;" or "Index;" is the
        /// file's header. Each row updates or creates an entry, addressed by Index plus nIndOff, by
        /// Value, or by its row position, and entries still marked as not existing are removed at
        /// the end. Returns the number of rows merged; outIndex holds the last merged index.
        /// </summary>
        public int Import(out int outIndex, string file, string[] lines, string section, string head, bool bVorherLoeschen = true, int nMin = -1, int nMax = -1, int nIndOff = 0)
        {
            outIndex = -1;
            Globals.KassaLog.write(log.level.INFO, string.Format("Import: ({0},lines = {1},{2},{3},bVorherLoeschen = {4},nMin = {5},nMax = {6})", file, lines.Length, section, head, bVorherLoeschen, nMin, nMax));
            int ret = 0;
            int zeile = 0;
            int[] offsets = null;
            ProgListElement Import = ImportInit(file, section, bVorherLoeschen, nMin, nMax);
            int column_index = -1;
            int column_value = -1;
            #region columns bestimmen
            var col = head.Split(";\t".ToCharArray());

            for (int i = 0; i < col.Length; i++)
            {
                if (column_value < 0)
                {
                    if (String.Compare(col[i], "Value", true) == 0)
                        column_value = i;
                }
                if (column_index < 0)
                {
                    if (String.Compare(col[i], "Index", true) == 0)
                        column_index = i;
                }
            }
            #endregion
            bool bSaveLines = true;
            for (int i = 0; i < lines.Length; i++)
            {
                #region offset bestimmen
                if (lines[i].Length == 0)
                {
                    continue;
                }

                // Section headers switch reading off except for the header named section, so one
                // file can hold several exported sections. Lines before any header are read.
                if (lines[i].StartsWith("["))
                {
                    bSaveLines = false;

                    if (String.Compare(lines[i].Trim(' ', '[', ']'), section, true) == 0)
                    {
                        bSaveLines = true;
                    }

                    continue;
                }

                if (!bSaveLines)
                {
                    continue;
                }

                if (offsets == null)
                {
                    if (lines[i].IndexOf("Value;", StringComparison.InvariantCultureIgnoreCase) < 0 && lines[i].IndexOf("Index;", StringComparison.InvariantCultureIgnoreCase) < 0)
                    {
                        continue;
                    }

                    // An unknown section turns reading off until another matching header appears.
                    IStamm akt_0 = newStammFromSection(section, 0);
                    if (akt_0 == null)
                    {
                        bSaveLines = false;
                        continue;
                    }

                    if (!string.IsNullOrEmpty(akt_0.CsvFlagHead))
                    {
                        // Flag columns of the entry type are added to the expected list, so the
                        // file's header may also contain them.
                        head += ";" + akt_0.CsvFlagHead;
                    }

                    // If the header cannot be mapped, the search for a header goes on with the
                    // next line.
                    if (!CSV.CSV_offsets(head, lines[i], out offsets))
                    {
                        continue;
                    }

                    // Rows without Index or Value are placed by their distance from the line after
                    // the header. Example: header at lines[2] gives zeile 3, and lines[5] maps to
                    // index 2. Blank lines still count, because i counts every line.
                    zeile = i + 1;

                    continue;
                }
                #endregion

                var lin = lines[i].Split(";\t".ToCharArray());

                if (lin.Length < 2)
                {
                    continue;
                }

                #region nur spaces -> ignorieren
                bool bSpaces = true;

                foreach (string str in lin)
                {
                    if (!string.IsNullOrWhiteSpace(str))
                    {
                        bSpaces = false;
                        break;
                    }
                }

                if (bSpaces)
                {
                    continue;
                }
                #endregion

                int nIndex = -1;

                // An offset below zero means the column is missing from the file. An empty or
                // non-numeric cell leaves the number at -1 (empty) or 0 (non-numeric).
                if (column_index >= 0 && offsets[column_index] >= 0 && !string.IsNullOrEmpty(lin[offsets[column_index]]))
                {
                    Int32.TryParse(lin[offsets[column_index]], out nIndex);
                }

                int nValue = -1;

                if (column_value >= 0 && offsets[column_value] >= 0 && !string.IsNullOrEmpty(lin[offsets[column_value]]))
                {
                    Int32.TryParse(lin[offsets[column_value]], out nValue);
                }

                // Rows with no index, no value and every mapped cell empty are skipped.
                if (nIndex == -1 && nValue == -1)
                {
                    bool bAllEmpty = true;

                    for (int ii = 0; ii < offsets.Length; ii++)
                    {
                        if (offsets[ii] >= 0 && !string.IsNullOrEmpty(lin[offsets[ii]]))
                        {
                            bAllEmpty = false;
                        }
                    }

                    if (bAllEmpty)
                    {
                        continue;
                    }
                }

                IStamm akt = null;

                // Index lookups create the entry when it is missing. A Value lookup only finds
                // existing entries, so a missing value gives null and is handled below. A value of
                // 0 falls back to the row position.
                if (nIndex >= 0)
                {
                    akt = this.getIStammElement(section, nIndex + nIndOff, true, false);
                }
                else if (nValue > 0)
                {
                    akt = this.getIStammElement(section, nValue, true, true);
                }
                else
                {
                    akt = this.getIStammElement(section, i - zeile, true, false);
                }

                // With bVorherLoeschen a missing target is built new. A row with only a Value goes
                // to index Value - 1; example: Value 7 gives index 6. Without bVorherLoeschen a
                // null target means the row is skipped.
                if (akt == null && bVorherLoeschen)
                {
                    if (nIndex < 0)
                    {
                        nIndex = nValue <= 0 ? i - zeile : nValue - 1;
                    }
                    akt = newStammFromSection(section, nIndex + nIndOff);
                }
                else if (bVorherLoeschen)
                {
                    akt.Default(akt.Index);
                }

                if (akt != null)
                {
                    try
                    {
                        akt.fromCSV(lin, 0, offsets);

                        // Example with nIndOff 120: a row with Index 5 is looked up at 125, and if
                        // fromCSV writes 5 into Index, adding the offset puts the entry at 125
                        // again.
                        akt.Index += nIndOff;

                        outIndex = akt.Index;

                        if (akt.Index >= 0)
                        {
                            // The range check uses the same offset as the lookup. Example with
                            // nMin 0, nMax 120 and nIndOff 120: indexes 120 to 239 are accepted.
                            if (nMin < 0 || akt.Index >= nMin + nIndOff && akt.Index < nMax  + nIndOff)
                            {
                                IStamm imp = Import.Daten.Find(p => p.Index == akt.Index);

                                if (imp == null)
                                {
                                    Import.Daten.Add(akt);
                                }
                                else
                                {
                                    imp.Copy(akt);
                                }
                                ret++;
                            }
                        }
                    }

                    catch (Exception ex)
                    {
                        Globals.KassaLog.write(log.level.INFO, "DragDrop: (" + file + ") StammElement.fromCSV (" + section + ") " + ex.Message);
                    }
                }
            }
            Import.Daten.RemoveAll(p => (p.Exist == false)); // gelöschte Einträge raus
            Import.Daten.Sort((x, y) => (x != null ? (x.Index) : 0) - (y != null ? (y.Index) : int.MaxValue)); // falls die Zieleinträge nicht vorhanden sind oder verschoben
            return ret;
        }

        /// <summary>
        /// Reads a file in the export encoding and imports it. If anything was imported, the
        /// section is saved. Otherwise, or when the import fails, it is reloaded from disk,
        /// dropping the deletion flags set by ImportInit.
        /// </summary>
        public int Import(string file, string section, string head, bool bVorherLoeschen = true, int nMin = -1, int nMax = -1)
        {
            Globals.KassaLog.write(log.level.INFO, string.Format("Import: ({0},{1},{2},bVorherLoeschen = {3},nMin = {4},nMax = {5})", file, section, head, bVorherLoeschen, nMin, nMax));

            int ret = 0;

            try
            {
                // The encoding follows ExportUTF8: UTF-8 without a byte-order mark, or
                // Windows-1252. Export uses the same rule, so a file exported here reads back with
                // the same characters.
                using (var i = new StreamReader(SafeReadWrite.Open(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite), ExportUTF8 ? new System.Text.UTF8Encoding(false) : System.Text.Encoding.GetEncoding("Windows-1252")))
                {
                    List<string> lstLines = SafeReadWrite.ReadLines(i, 0);
                    if (lstLines.Count > 0)
                    {
                        int outIndex = -1;
                        ret = this.Import(out outIndex, file, lstLines.ToArray(), section, head, bVorherLoeschen, nMin, nMax);

                        if (ret > 0)
                        {
                            this.Save(section);
                        }
                        else
                        {
                            this.Load(section);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.KassaLog.ErrorFormat(string.Format("FileStamm.Import {0} Section: {1} Replace:{2}\n{3}",
                                                    file, section, bVorherLoeschen, ex.Message));
                this.Load(section);
                MyMessageBox.Show(null, ex.Message, MessageBoxButtons.OK, false);
            }

            return ret;
        }

        /// <summary>
        /// Writes one section as CSV and returns how many rows were written, or 0 when the section
        /// is missing or empty. bAppend opens the file and writes after its end; otherwise the file
        /// is replaced. The full form writes only existing entries, while the short form uses
        /// CsvHeadKurz and writes every entry in range. Indexes are written minus nOff. Example:
        /// exporting 120 to 239 with nOff 120 gives rows 0 to 119, which Import reads back at the
        /// old place with nIndOff 120.
        /// </summary>
        public int Export(string file, string section, bool bKomplett = true, int nMin = -1, int nMax = -1
                               , int nOff = 0, bool bAppend = false, bool bSection = false)
        {
            Globals.KassaLog.write(log.level.INFO, string.Format("Export: ({0},{1},bKomplett = {2},nMin = {3},nMax = {4})", file, section, bKomplett, nMin, nMax));

            int ret = 0;

            try
            {
                using (var s = new StreamWriter(SafeReadWrite.Open(file, bAppend ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.ReadWrite), ExportUTF8 ? new System.Text.UTF8Encoding(false) : System.Text.Encoding.GetEncoding("Windows-1252")))
                {
                    // After Create the stream is empty and the seek does nothing. After
                    // OpenOrCreate it puts new rows after the existing content.
                    s.BaseStream.Seek(0, SeekOrigin.End);

                    ProgListElement prg = this.getProgListElement(section);

                    if (prg == null)
                    {
                        s.Close();
                        Globals.AktivLog.Write("", "", "Export Stamm", "Kein ProgListElement zu Section: " + section, null, "", null, "", "", "", "", "");
                        return 0;
                    }

                    if (prg.Daten.Count == 0)
                    {
                        s.Close();
                        Globals.AktivLog.Write("", "", "Export Stamm", "Kein ProgDaten zu Section: " + section, null, "", null, "", "", "", "", "");
                        return 0;
                    }

                    if (bKomplett == true)
                    {
                        if (bSection)
                        {
                            // A "[section]" line lets Import(out ...) pick this block out of a
                            // file holding several sections.
                            s.WriteLine("[" + section + "]");
                        }

                        // The header comes from the first entry, so every entry in the list is
                        // expected to share one column layout.
                        s.WriteLine(prg.Daten[0].CsvHead);
                        foreach (IStamm prgDat in prg.Daten)
                        {
                            if (prgDat.Exist == true)
                            {
                                if (nMin < 0 || prgDat.Index >= nMin && prgDat.Index < nMax)
                                {
                                    // The offset is taken away only while the row is formatted and
                                    // is added back right after, so the entry keeps its index in
                                    // memory.
                                    prgDat.Index -= nOff;
                                    s.WriteLine(prgDat.toCSV());
                                    prgDat.Index += nOff;

                                    ret++;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (bSection)
                        {
                            s.WriteLine("[" + section + "]");
                        }

                        s.WriteLine(prg.Daten[0].CsvHeadKurz);
                        foreach (IStamm prgDat in prg.Daten)
                        {
                            if (nMin < 0 || prgDat.Index >= nMin && prgDat.Index < nMax)
                            {
                                prgDat.Index -= nOff;
                                s.WriteLine(prgDat.toCSVKurz());
                                prgDat.Index += nOff;

                                ret++;
                            }
                        }
                    }
                    s.WriteLine("\r\n");
                    s.Flush();
                    s.Close();
                }
            }
            catch (Exception ex)
            {
                Globals.KassaLog.ErrorFormat("FileStamm.Export " + file + " Section: " + section + "\n" + ex.Message);
                MyMessageBox.Show(null, ex.Message, MessageBoxButtons.OK, false);
            }
            return ret;
        }

        /// <summary>
        /// Rewrites one .prg file with exclusive access. It first reads the file and keeps only the
        /// sections that are not being written, then empties the stream and writes the kept lines.
        /// It then appends each requested section that belongs to this kind of file. Returns false
        /// only when the file cannot be opened. Read and write errors go up to _Save, which catches
        /// them.
        /// </summary>
        private bool WritePrg(string strFileName, List<string> lstSections, WriteLocation type)
        {
            var iStream = SafeReadWrite.Open(strFileName, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            if (iStream == null)
            {
                Globals.AktivLog.Write("", "", "Save Stamm Fehler: iStream is NULL", Path.GetFileName(strFileName) + " - " + Globals.Mandant, null, "", null, "", "", "", "", "");
                Globals.KassaLog.Error("Fehler beim öffnen der Datei: " + strFileName + " zum Speichern (" + Environment.MachineName + ")");
                return false;
            }

            /* Ablauf fürs Schreiben */
            // Alle Zeilen der zu schreibenden Section löschen
            // zu schreibende Section am Ende des Files anhängen
            List<string> lstKeepLines = new List<string>();
            StreamReader reader = new StreamReader(iStream, new System.Text.UTF8Encoding(false));
            string actSect = "";
            string strLine = string.Empty;
            // Lines before the first header are never kept, because bNotDelete starts false. Empty
            // lines are dropped while reading, and each kept section gets one blank line before
            // its header.
            bool bNotDelete = false;

            while ((strLine = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(strLine))
                {
                    if (strLine.StartsWith("["))
                    {
                        string strSearchSect;
                        bNotDelete = false;
                        actSect = Section(strLine);

                        if (actSect.Length != 0)
                        {
                            strSearchSect = "";
                            if (type == WriteLocation.Local)
                            {
                                // In the local file every machine's copy of a section being saved
                                // is dropped, not only the copy for this PC. Example: with
                                // MachinePC "Kasse2", the header "[Seite - Kasse3]" maps to "Seite
                                // - Kasse2", so it is removed when that section is written.
                                strSearchSect = ZipSection(actSect) + " - " + Globals.MachinePC;
                            }
                            else if (type == WriteLocation.Mobile)
                            {
                                strSearchSect = ZipSection(actSect) + " - Mobile";
                            }
                            else
                            {
                                strSearchSect = actSect;
                            }

                            if (!(lstSections.Exists(l => l.Equals(strSearchSect, StringComparison.InvariantCultureIgnoreCase))))
                            {
                                bNotDelete = true;
                                lstKeepLines.Add("");
                                lstKeepLines.Add("[" + actSect + "]");
                            }
                        }
                    }
                    else if (bNotDelete)
                    {
                        lstKeepLines.Add(strLine);
                    }
                }
            }

            // The file is truncated only after the whole old content has been read into
            // lstKeepLines. The stream is opened with FileShare.None, so no other writer can
            // interleave.
            iStream.SetLength(0);
            iStream.Seek(0, SeekOrigin.Begin);

            StreamWriter writer = new StreamWriter(iStream, new System.Text.UTF8Encoding(false));

            lstKeepLines.ForEach(s =>
            {
                writer.WriteLine(s);
            });

            // Sections are appended in dictionary enumeration order. Empty sections are skipped,
            // because the first entry supplies the CSV header and the bLocalFile flag.
            foreach (var kPrg in Prog)
            {
                if ((kPrg.Value?.Daten?.Count ?? 0) == 0)
                {
                    continue;
                }

                IStamm stamm = kPrg.Value.Daten[0];
                // Keys ending in " - Mobile" go only to the mobile file. The local file takes
                // names with a " - " suffix whose entry type is stored locally, and the global
                // file takes the rest.
                bool bMobile = kPrg.Key.EndsWith(" - Mobile");
                if (type == WriteLocation.Mobile && !bMobile)
                {
                    continue;
                }
                if (type != WriteLocation.Mobile && bMobile)
                {
                    continue;
                }

                bool bLocal = !GlobalSection(kPrg.Key);
                if (!stamm.bLocalFile)
                {
                    bLocal = false;
                }

                if ((type == WriteLocation.Local) && !bLocal)
                {
                    continue;
                }

                if ((type == WriteLocation.Global) && bLocal)
                {
                    continue;
                }

                if (lstSections.Exists(l => l.Equals(kPrg.Key, StringComparison.InvariantCultureIgnoreCase)))
                {
                    writer.WriteLine("");
                    writer.WriteLine("[" + kPrg.Key + "]");
                    writer.WriteLine(stamm.CsvHead);

                    if (stamm.GetType() == typeof(StammSystem))
                    {
                        kPrg.Value.Daten.Sort();
                    }

                    foreach (var prgDat in kPrg.Value.Daten)
                    {
                        #region Taste ohne Inhalt nicht schreiben
                        // Keys with no function are not written, so they come back only as
                        // defaults after the next load.
                        if ((stamm.GetType() == typeof(StammTaste)) && (((prgDat as StammTaste)?.KeyID ?? KEY.ID.none) == KEY.ID.none))
                        {
                            continue;
                        }
                        #endregion
                        // Entries marked as not existing, or with a negative index, are not
                        // written. A failing toCSV only skips that entry.
                        if ((prgDat.Exist) && (prgDat.Index >= 0))
                        {
                            try
                            {
                                string line = prgDat.toCSV();
                                if (line.Length > 0)
                                {
                                    writer.WriteLine(line);
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.KassaLog.Error(string.Format("FileStamm.Save.toCSV({0} [{1}], nIndex = {2}) {3}",
                                                                    type, kPrg.Key, prgDat.Index, ex.Message));
                            }
                        }
                    }
                }
            }

            writer.Flush();
            iStream.Close();
            iStream.Dispose();

            return true;
        }

        /// <summary>
        /// Writes the requested sections. The local and mobile files are written in place by _Save.
        /// Global sections go to a temporary copy of FileName, which is copied back over it only
        /// when _Save reports a change. The bSaving flag keeps a second call from starting while
        /// one is running.
        /// </summary>
        public void Save(string strSection)
        {
            if (string.IsNullOrEmpty(FileName))
            {
                return;
            }
            if (bSaving)
            {
                return;
            }
            bSaving = true;

            // Example: FileName "D:\Kassa\Stamm.prg" gives "Stamm.tmp" in the system temp folder.
            // The same name is reused for every save, and the file is deleted at the end.
            var strTempName = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(FileName) + (".tmp"));

            bool bChanged = false;
            bool bWritten = false;

            try
            {
                if (File.Exists(FileName))
                {
                    // The temp file starts as a copy of the current file, so WritePrg can keep the
                    // sections it does not rewrite. A failed copy skips the write.
                    File.Copy(FileName, strTempName, true);
                }

                // bWritten comes back false when _Save catches an error, so a partly written temp
                // file is not copied over FileName.
                bWritten = _Save(strTempName, strSection, out bChanged);
            }

            catch (Exception ex)
            {
                Globals.KassaLog.Error("FileStamm._Save(" + strSection + ") " + ex.Message + "\n" + ex.StackTrace);
            }

            if (bWritten)
            {
                try
                {
                    if (bChanged)
                    {
                        File.Copy(strTempName, FileName, true);
                    }
                }
                catch (Exception ex)
                {
                    Globals.KassaLog.Error("FileStamm.Save Copy Tmp to " + FileName
                                                + " (strSection = " + StammSystem.strSectionLocal + ") " + ex.Message);
                }

                System.Threading.Thread.Sleep(100);
            }

            if (File.Exists(strTempName))
            {
                File.Delete(strTempName);
            }

            bSaving = false;
        }

        /// <summary>
        /// Writes the local, mobile and global files in that order, each only when getSectionList
        /// switched it on, while the lock on Prog is held. The save form of getSectionList leaves
        /// layout sections out of a full save. bChanged becomes true when any WritePrg call
        /// succeeds. Returns false only when an exception was caught, and true otherwise, even when
        /// nothing was written.
        /// </summary>
        private bool _Save(string strFileName, string strSection, out bool bChanged)
        {
            bool bGlobalFile;
            bool bLocalFile;
            bool bMobileFile;

            List<string> lstSections = getSectionList(strSection, true, out bGlobalFile, out bLocalFile, out bMobileFile);

            // Same path rules as Load. Only the global part goes to strFileName, which is the
            // temporary copy during Save.
            string path = Path.GetDirectoryName(FileName);
            string MobileFile = Path.Combine(path, Path.GetFileNameWithoutExtension(FileName) + "_Mobile.prg");
            string localFileName = Path.Combine(path, StammSystem.strSectionLocal + ".prg");

            bChanged = false;
            bool bWritten = false;

            lock (Prog)
            {
                Globals.AktivLog.Write("", "", "Save Stamm(" + strSection + "):", Path.GetFileName(strFileName) + " - " + Globals.Mandant, null, "", null, "", "", "", "", "");
                Globals.KassaLog.write(log.level.INFO, "Save Stamm(" + strSection + ") " + Globals.MachineNameTaste + ": (" + strFileName + ") - " + Globals.Mandant);
                try
                {
                    if (bLocalFile)
                    {
                        bWritten = WritePrg(localFileName, lstSections, WriteLocation.Local);
                    }
                    if (bWritten)
                    {
                        bChanged = true;
                    }
                    if (bMobileFile)
                    {
                        bWritten = WritePrg(MobileFile, lstSections, WriteLocation.Mobile);
                    }
                    if (bWritten)
                    {
                        bChanged = true;
                    }
                    if (bGlobalFile)
                    {
                        bWritten = WritePrg(strFileName, lstSections, WriteLocation.Global);
                    }
                    if (bWritten)
                    {
                        bChanged = true;
                    }
                }
                catch (Exception ex)
                {
                    Globals.KassaLog.write(log.level.INFO, "Save Stamm Fehler: (" + FileName + ") " + ex.Message);
                    return false;
                }
            }
            return true;
        }

        #region SystemHelper

        /// <summary>
        /// Returns the numeric value of a system key. getStammSystem creates a missing entry, so
        /// reading a key that was never set adds a default entry that the next save writes. Gives 0
        /// when Prog is null or an exception occurs.
        /// </summary>
        public int getStammSystemValue(StammSystem.Key t, bool bMobile = false)
        {
            try
            {
                StammSystem s = this.getStammSystem(t, bMobile);

                if (s != null)
                {
                    return s.Value;
                }
            }
            catch (Exception ex)
            {
                Globals.KassaLog.FatalFormat("getStammSystemValue({0}): \n{1}\n{2}", Enum.GetName(typeof(StammSystem.Key), t), ex.Message, ex.StackTrace);
            }

            return 0;
        }

        /// <summary>
        /// Global keys are read from the global system section, other keys from the mobile or local
        /// one. A missing entry is created and sorted in, and "" is returned only when no entry can
        /// be had.
        /// </summary>
        public string getStammSystemString(StammSystem.Key t, bool bMobile = false)
        {
            string section = StammSystem.IsGlobal(t) ? StammSystem.strSection : (bMobile ? StammSystem.strSectionMobile : StammSystem.strSectionLocal);

            StammSystem s = this.getIStammSysElement(section, t, true);

            if (s != null)
            {
                return s.strValue;
            }

            return "";
        }


        /// <summary>
        /// Picks the system section the same way, makes sure it exists, and returns the key's
        /// entry. A missing entry is added at the end of the list without re-sorting. Returns null
        /// only while Prog is null.
        /// </summary>
        public StammSystem getStammSystem(StammSystem.Key t, bool bMobile = false)
        {
            if (Prog == null)
            {
                return null;
            }

            string Section = StammSystem.IsGlobal(t) ? StammSystem.strSection : (bMobile ? StammSystem.strSectionMobile : StammSystem.strSectionLocal);

            lock (Prog)
            {
                if (!Prog.ContainsKey(Section))
                {
                    ProgListElement Item = new ProgListElement(Section);
                    Prog.Add(Item.Section, Item);
                }
            }

            StammSystem sys = this.getIStammSysElement(Section, t, false);
            if (sys == null)
            {
                sys = new StammSystem(t, StammSystem.IsGlobal(t) ? false : true);
                var prgList = Prog[Section];
                prgList.Daten.Add(sys);
            }

            return sys;
        }

        /// <summary>
        /// Changes the value in memory only. It is written to disk by the next Save that includes
        /// the system section.
        /// </summary>
        public void setStammSystemValue(StammSystem.Key t, int nValue, bool bMobile = false)
        {
            StammSystem sys = this.getStammSystem(t, bMobile);
            if (sys == null)
            {
                return;
            }

            sys.Value = nValue;
        }

        /// <summary>
        /// Always passes bMobile false, so string settings go to the local or global system
        /// section, never to the mobile one.
        /// </summary>
        public void setStammSystemString(StammSystem.Key t, string strValue)
        {
            StammSystem sys = this.getStammSystem(t, false);
            if (sys == null)
            {
                return;
            }

            sys.strValue = strValue;
        }

        #endregion

        #region Systemvariable: zentral

        /// <summary>
        /// Globals.bLocal picks the local or mobile key, and Globals.bMobile picks the local or
        /// mobile system section. The two flags are read separately.
        /// </summary>
        public int AnzZiff_X
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.AnzZiffern_X_Local : StammSystem.Key.AnzZiffern_X_Mobile, Globals.bMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.AnzZiffern_X_Local : StammSystem.Key.AnzZiffern_X_Mobile, value, Globals.bMobile); }
        }

        public int AnzZiff_Y
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.AnzZiffern_Y_Local : StammSystem.Key.AnzZiffern_Y_Mobile, Globals.bMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.AnzZiffern_Y_Local : StammSystem.Key.AnzZiffern_Y_Mobile, value, Globals.bMobile); }
        }

        public int SeitenAnzahl
        {
            // Same pattern as AnzZiff_X: the key follows Globals.bLocal, the section follows
            // Globals.bMobile.
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SeiteAnzLocal : StammSystem.Key.SeiteAnzMobile, Globals.bMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SeiteAnzLocal : StammSystem.Key.SeiteAnzMobile, value, Globals.bMobile); }
        }

        public int StartSeite
        {
            get { return getStammSystemValue(StammSystem.Key.SeiteStartLocal); }
            set { setStammSystemValue(StammSystem.Key.SeiteStartLocal, value); }
        }

        public int DefBediener
        {
            get { return getStammSystemValue(StammSystem.Key.DefBediener); }
            set { setStammSystemValue(StammSystem.Key.DefBediener, value); }
        }


        public int TabHoehe
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeisteHoeheLocal : StammSystem.Key.SeitenLeisteHoeheMobile, Globals.bMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeisteHoeheLocal : StammSystem.Key.SeitenLeisteHoeheMobile, value, Globals.bMobile); }
        }

        public int TabFont
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeisteFontLocal : StammSystem.Key.SeitenLeisteFontMobile, Globals.bMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeisteFontLocal : StammSystem.Key.SeitenLeisteFontMobile, value, Globals.bMobile); }
        }

        public string KassenID
        {
            // Underscores are stored and returned as hyphens. Example: "AB_12" is kept and shown
            // as "AB-12".
            get
            {
                string Id = this.getStammSystemString(StammSystem.Key.KassenID);

                if (string.IsNullOrEmpty(Id))
                {
                    return "";
                }

                return Id.Replace('_', '-');
            }
            set { this.setStammSystemString(StammSystem.Key.KassenID, value.Replace('_', '-')); }
        }


        public int TagEnde
        {
            get { return getStammSystemValue(StammSystem.Key.TagEnde); }
            set { setStammSystemValue(StammSystem.Key.TagEnde, value); }
        }

        /// <summary>
        /// Flags are stored as 1 or 0, and any value other than 0 reads as true.
        /// </summary>
        public bool TagEnde24h
        {
            get { return getStammSystemValue(StammSystem.Key.TagEnde24h) != 0; }
            set { setStammSystemValue(StammSystem.Key.TagEnde24h, value ? 1 : 0); }
        }

        public string UID_Nummer
        {
            get { return getStammSystemString(StammSystem.Key.UID_Nummer); }
            set { setStammSystemString(StammSystem.Key.UID_Nummer, value); }
        }

        public bool sysAusfallMeldung
        {
            get { return getStammSystemValue(StammSystem.Key.AusfallMelden) != 0; }
            set { setStammSystemValue(StammSystem.Key.AusfallMelden, value ? 1 : 0); }
        }

        public bool sysBonliste
        {
            get { return getStammSystemValue(StammSystem.Key.Bonliste) != 0; }
            set { setStammSystemValue(StammSystem.Key.Bonliste, value ? 1 : 0); }
        }

        /// <summary>
        /// No bMobile argument is passed here, so even the mobile key is read from the local
        /// section, or from the global one if the key is global.
        /// </summary>
        public bool BonListEinzelPreis
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.BonListeEinPreisLocal : StammSystem.Key.BonListeEinPreisMobile) != 0; }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.BonListeEinPreisLocal : StammSystem.Key.BonListeEinPreisMobile, value ? 1 : 0); }
        }

        public int RabattRundung
        {
            get { return getStammSystemValue(StammSystem.Key.RabattRundung); }
            set { setStammSystemValue(StammSystem.Key.RabattRundung, value); }
        }

        public bool sysExtLocal
        {
            // Reads false whenever the full edition is not active, whatever is stored. The setter
            // still stores the value.
            get
            {
                if (!Globals.IsKomplett())
                {
                    return false;
                }

                return getStammSystemValue(StammSystem.Key.ExtLocal) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.ExtLocal, value ? 1 : 0);
            }
        }

        public bool sysTastLocal
        {
            get
            {
                if (!Globals.IsKomplett())
                {
                    return false;
                }

                return getStammSystemValue(StammSystem.Key.TastLocal) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.TastLocal, value ? 1 : 0);
            }
        }
        public bool sysDruckLocal
        {
            get
            {
                return getStammSystemValue(StammSystem.Key.DruckLocal) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.DruckLocal, value ? 1 : 0);
            }
        }

        /// <summary>
        /// Needs the Plus edition; otherwise the getter reports false no matter what is stored.
        /// </summary>
        public bool sysTastPreis
        {
            get
            {
                if (!Globals.IsPlus())
                {
                    return false;
                }

                return getStammSystemValue(StammSystem.Key.TastPreis) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.TastPreis, value ? 1 : 0);
            }
        }
        public bool sysTastPluNr
        {
            get
            {
                if (!Globals.IsPlus())
                {
                    return false;
                }

                return getStammSystemValue(StammSystem.Key.TastPluNr) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.TastPluNr, value ? 1 : 0);
            }
        }
        public bool SperrSchirm
        {
            get { return getStammSystemValue(StammSystem.Key.SperrSchirm) != 0; }
            set { setStammSystemValue(StammSystem.Key.SperrSchirm, value ? 1 : 0); }
        }

        public bool SeiteTabVorh
        {
            // Without the Plus edition the page tab bar counts as present, while SeiteTabLinks and
            // LayoutType fall back to false and 0.
            get
            {
                if (Globals.IsPlus())
                {
                    return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeiste_VorhandenLocal : StammSystem.Key.SeitenLeiste_VorhandenMobile, Globals.bMobile) != 0;
                }

                return true;
            }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeiste_VorhandenLocal : StammSystem.Key.SeitenLeiste_VorhandenMobile, value ? 1 : 0, Globals.bMobile); }
        }

        public bool SeiteTabLinks
        {
            get
            {
                if (!Globals.IsPlus())
                {
                    return false;
                }

                return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeiste_LinksLocal : StammSystem.Key.SeitenLeiste_LinksMobile, Globals.bMobile) != 0;
            }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SeitenLeiste_LinksLocal : StammSystem.Key.SeitenLeiste_LinksMobile, value ? 1 : 0, Globals.bMobile); }
        }

        public int LayoutType
        {
            get
            {
                if (!Globals.IsPlus())
                {
                    return 0;
                }

                return getStammSystemValue(Globals.bLocal ? StammSystem.Key.LayoutTypeLocal : StammSystem.Key.LayoutTypeMobile, Globals.bMobile);
            }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.LayoutTypeLocal : StammSystem.Key.LayoutTypeMobile, value, Globals.bMobile); }
        }

        public SplitMode splitMode
        {
            get { return (SplitMode)getStammSystemValue(StammSystem.Key.SplitMode); }
            set { setStammSystemValue(StammSystem.Key.SplitMode, (int)value); }
        }

        public bool TastenTon
        {
            get { return getStammSystemValue(StammSystem.Key.TastenTon) != 0; }
            set { setStammSystemValue(StammSystem.Key.TastenTon, value ? 1 : 0); }
        }

        public bool KellPflicht
        {
            get { return getStammSystemValue(StammSystem.Key.KellPflicht) != 0; }
            set { setStammSystemValue(StammSystem.Key.KellPflicht, value ? 1 : 0); }
        }

        public bool SchlPflicht
        {
            get { return getStammSystemValue(StammSystem.Key.SchlPflicht) != 0; }
            set { setStammSystemValue(StammSystem.Key.SchlPflicht, value ? 1 : 0); }
        }

        public bool KellDienstAbr
        {
            get { return getStammSystemValue(StammSystem.Key.KelDienstAbr) != 0; }
            set { setStammSystemValue(StammSystem.Key.KelDienstAbr, value ? 1 : 0); }
        }
        public int SchlossDrucker
        {
            get { return getStammSystemValue(StammSystem.Key.SchlossDrucker); }
            set { setStammSystemValue(StammSystem.Key.SchlossDrucker, value); }
        }

        public bool BonAufAbrDruck
        {
            get { return getStammSystemValue(StammSystem.Key.BonAufAbrDruck) != 0; }
            set { setStammSystemValue(StammSystem.Key.BonAufAbrDruck, value ? 1 : 0); }
        }

        public int AbrechnungDrucker
        {
            get { return getStammSystemValue(StammSystem.Key.AbrechnungDrucker); }
            set { setStammSystemValue(StammSystem.Key.AbrechnungDrucker, value); }
        }

        public int AbrechnungDrucker2
        {
            get { return getStammSystemValue(StammSystem.Key.AbrechnungDrucker2); }
            set { setStammSystemValue(StammSystem.Key.AbrechnungDrucker2, value); }
        }

        public bool LagerDruck
        {
            get { return getStammSystemValue(StammSystem.Key.LagerDruck) != 0; }
            set { setStammSystemValue(StammSystem.Key.LagerDruck, value ? 1 : 0); }
        }

        public bool LagerBelegAuto
        {
            get { return getStammSystemValue(StammSystem.Key.LagerBelegAuto) != 0; }
            set { setStammSystemValue(StammSystem.Key.LagerBelegAuto, value ? 1 : 0); }
        }

        public int LagerDrucker
        {
            get { return getStammSystemValue(StammSystem.Key.LagerDrucker); }
            set { setStammSystemValue(StammSystem.Key.LagerDrucker, value); }
        }

        public string LastBeleg
        {
            get { return getStammSystemString(StammSystem.Key.LastBeleg); }
            set { setStammSystemString(StammSystem.Key.LastBeleg, value); }
        }

        public string OnScreen
        {
            get { return getStammSystemString(StammSystem.Key.OnScreen); }
            set { setStammSystemString(StammSystem.Key.OnScreen, value); }
        }

        public bool OSKStart
        {
            get { return getStammSystemValue(StammSystem.Key.OSKStart) != 0; }
            set { setStammSystemValue(StammSystem.Key.OSKStart, value ? 1 : 0); }
        }

        public int PLU_NeuOffset
        {
            get { return getStammSystemValue(StammSystem.Key.PLU_NeuOffset); }
            set { setStammSystemValue(StammSystem.Key.PLU_NeuOffset, value); }
        }

        public StammSystem.KelEnde KelEnde
        {
            get { return (StammSystem.KelEnde)getStammSystemValue(StammSystem.Key.kelEnde); }
            set { setStammSystemValue(StammSystem.Key.kelEnde, (int)value); }
        }

        public string BonPWD
        {
            get { return getStammSystemString(StammSystem.Key.BonPWD); }
            set { setStammSystemString(StammSystem.Key.BonPWD, value); }
        }

        public string AbrPWD
        {
            get { return getStammSystemString(StammSystem.Key.AbrPWD); }
            set { setStammSystemString(StammSystem.Key.AbrPWD, value); }
        }

        public string ProgPWD
        {
            get { return getStammSystemString(StammSystem.Key.ProgPWD); }
            set { setStammSystemString(StammSystem.Key.ProgPWD, value); }
        }

        public bool BonlisteUmdrehen
        {
            get { return getStammSystemValue(StammSystem.Key.BonlisteUmdrehen) != 0; }
            set { setStammSystemValue(StammSystem.Key.BonlisteUmdrehen, value ? 1 : 0); }
        }

        public int BonListHoehe
        {
            // Like BonListEinzelPreis, these layout sizes pass no bMobile, so the section is
            // chosen only by whether the key is global.
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.BonlisteHoeheLocal : StammSystem.Key.BonlisteHoeheMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.BonlisteHoeheLocal : StammSystem.Key.BonlisteHoeheMobile, value); }
        }

        public int BonListZeilen
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.BonlisteZeilenLocal : StammSystem.Key.BonlisteZeilenMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.BonlisteZeilenLocal : StammSystem.Key.BonlisteZeilenMobile, value); }
        }

        public int DisplayHoehe
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.DisplayHoeheLocal : StammSystem.Key.DisplayHoeheMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.DisplayHoeheLocal : StammSystem.Key.DisplayHoeheMobile, value); }
        }

        public int DisplayZeilen
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.DisplayZeilenLocal : StammSystem.Key.DisplayZeilenMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.DisplayZeilenLocal : StammSystem.Key.DisplayZeilenMobile, value); }
        }

        public Color BackGroundColor
        {
            // getStammSystem returns null only while Prog is null, so ButtonFace is used only
            // before Init.
            get
            {
                StammSystem e = getStammSystem(Globals.bLocal ? StammSystem.Key.HintergrundLocal : StammSystem.Key.HintergrundMobile, Globals.bMobile);

                if (e != null)
                {
                    return e.ctrlColor.BackGround;
                }

                return System.Drawing.SystemColors.ButtonFace;
            }
        }

        public Color DlgBackGroundColor
        {
            get
            {
                StammSystem e = getStammSystem(Globals.bLocal ? StammSystem.Key.DlgHintergrundLocal : StammSystem.Key.DlgHintergrundMobile, Globals.bMobile);

                if (e != null)
                {
                    return e.BackColor;
                }

                return System.Drawing.Color.Cornsilk;
            }
            set
            {
                StammSystem e = getStammSystem(Globals.bLocal ? StammSystem.Key.DlgHintergrundLocal : StammSystem.Key.DlgHintergrundMobile, Globals.bMobile);

                if (e == null)
                {
                    return;
                }

                e.BackColor = value;
            }
        }

        public void DlgButtonColor(Control but)
        {
            // Sets both colors of the control from the stored entry. Cornsilk on black is used
            // only when no entry can be had.
            StammSystem e = getStammSystem(Globals.bLocal ? StammSystem.Key.DlgButtonFarbeLocal : StammSystem.Key.DlgButtonFarbeMobile, Globals.bMobile);

            if (e != null)
            {
                but.BackColor = e.ctrlColor.BackGround;
                but.ForeColor = e.ctrlColor.ForeGround;
            }
            else
            {
                but.BackColor = Color.Cornsilk;
                but.ForeColor = Color.Black;
            }
        }

        public int getVK()
        {
            return VK_Stelle;
        }

        /// <summary>
        /// Reads the cached nVK, not the system entry. The setter updates both, and ReadStammSystem
        /// fills nVK when the local system section is loaded.
        /// </summary>
        public int VK_Stelle
        {
            get { return nVK; }
            set
            {
                nVK = value;
                setStammSystemValue(StammSystem.Key.VK_Stelle, value);
            }
        }
        private int nVK;

        public int SplitterWaagrechtDistance
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SplitterHorLocal : StammSystem.Key.SplitterHorMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SplitterHorLocal : StammSystem.Key.SplitterHorMobile, value); }
        }

        public int SplitterSenkrechtDistance
        {
            get { return getStammSystemValue(Globals.bLocal ? StammSystem.Key.SplitterVertLocal : StammSystem.Key.SplitterVertMobile); }
            set { setStammSystemValue(Globals.bLocal ? StammSystem.Key.SplitterVertLocal : StammSystem.Key.SplitterVertMobile, value); }
        }

        public string ImportExportPfad
        {

            get { return this.getStammSystemString(StammSystem.Key.ExportPfad); }
            set { this.setStammSystemString(StammSystem.Key.ExportPfad, value); }
        }

        /// <summary>
        /// Turns the stored export path into a full path. A path starting with ".\" is resolved
        /// against Globals.ActualStammPath, and an empty setting gives its "Export" subfolder.
        /// Example: ".\Daten" becomes ActualStammPath combined with "Daten".
        /// </summary>
        public string ImportExportPfadLang
        {
            get
            {
                string str = this.getStammSystemString(StammSystem.Key.ExportPfad);

                if (str.StartsWith("." + Path.DirectorySeparatorChar))
                {
                    str = Path.Combine(Globals.ActualStammPath, str.Substring(2));
                }

                if (str.Length == 0)
                {
                    str = Path.Combine(Globals.ActualStammPath, "Export");
                }

                return str;
            }
        }

        /// <summary>
        /// Builds the export folder and creates each level that does not exist: root, strSub, then
        /// a year folder (yyyy) and a month folder (MM) when requested. Empty year or month texts
        /// use the current date. Example: strSub "Journal" with both subfolders gives
        /// root\Journal\yyyy\MM. Any exception is logged and gives Globals.ActualStammPath.
        /// </summary>
        public string ExportPfad(string strSub, bool bSubdir, bool bMonSub = true
                                        , string strJahr = null, string strMon = null)
        {
            try
            {
                string strPath = this.ImportExportPfadLang;
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }
                strPath = Path.Combine(strPath, strSub);
                if (!Directory.Exists(strPath))
                {
                    Directory.CreateDirectory(strPath);
                }

                if (bSubdir)
                {
                    if (string.IsNullOrEmpty(strJahr))
                    {
                        strJahr = DateTime.Now.ToString("yyyy");
                    }
                    strPath = Path.Combine(strPath, strJahr);
                    if (!Directory.Exists(strPath))
                    {
                        Directory.CreateDirectory(strPath);
                    }

                    if (bMonSub)
                    {
                        if (string.IsNullOrEmpty(strMon))
                        {
                            strMon = DateTime.Now.ToString("MM");
                        }
                        strPath = Path.Combine(strPath, strMon);
                        if (!Directory.Exists(strPath))
                        {
                            Directory.CreateDirectory(strPath);
                        }
                    }
                }

                return strPath;
            }
            catch (Exception ex)
            {
                Globals.KassaLog.Fatal("ExportPfad: " + ex.Message);

                return Globals.ActualStammPath;
            }
        }

        public bool sysNetto
        {
            get
            {
                return getStammSystemValue(StammSystem.Key.Netto) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.Netto, value ? 1 : 0);
            }
        }
        /// <summary>
        /// Chooses the text encoding that Import and Export use: UTF-8 without a byte-order mark
        /// when set, Windows-1252 otherwise.
        /// </summary>
        public bool ExportUTF8
        {
            get
            {
                return getStammSystemValue(StammSystem.Key.ExportUTF8) != 0;
            }

            set
            {
                setStammSystemValue(StammSystem.Key.ExportUTF8, value ? 1 : 0);
            }
        }

        #endregion

        /// <summary>
        /// Maps each signature's serial to its raw certificate as Base64 and skips entries without
        /// a certificate. The serials become dictionary keys, so Add throws on a serial that
        /// appears twice.
        /// </summary>
        public Dictionary<string, string> getSignaturenForExport()
        {
            Dictionary<string, string> retVal = new Dictionary<string, string>();
            ProgListElement e = this.getProgListElement("Signatur");

            if (e == null)
            {
                return retVal;
            }

            if (e.Daten.Count == 0)
            {
                return retVal;
            }

            for (int ii = 0; ii < e.Daten.Count; ii++)
            {
                var sig = e.Daten[ii] as StammSignatur;

                if (sig != null)
                {
                    var cert = sig.Cert?.GetRawCertData();

                    if (cert != null)
                    {
                        retVal.Add(sig.strSerial, Convert.ToBase64String(cert));
                    }
                }
            }

            return retVal;
        }
        /// <summary>
        /// Returns signatures that are not taken out of service and, when bCheckSig is set, are
        /// registered; here DateTime(0) is the value for "no date". Entries whose strAnbieter is
        /// "AT8" are always included. Every entry is cast to StammSignatur.
        /// </summary>
        public List<StammSignatur> getValidStammSignaturen(bool bCheckSig)
        {
            List<StammSignatur> signaturen = new List<StammSignatur>();

            ProgListElement e = this.getProgListElement("Signatur");

            if (e == null)
            {
                return signaturen;
            }

            if (e.Daten.Count == 0)
            {
                return signaturen;
            }

            for (int ii = 0; ii < e.Daten.Count; ii++)
            {
                StammSignatur akt = (StammSignatur)e.Daten[ii];
                if (((!bCheckSig || akt.Registrierung(false) != new System.DateTime(0))
                            && akt.Ausserbetrieb(false) == new System.DateTime(0)) || akt.strAnbieter == "AT8")
                {
                    signaturen.Add(akt);
                }
            }

            return signaturen;
        }

        /// <summary>
        /// Returns the first signature, in list order, that matches the serial alone or
        /// "provider:serial", ignoring case. Example: "XY:123" matches an entry with provider "XY"
        /// and serial "123". For an "AT8" entry any query starting with "AT8:" matches.
        /// </summary>
        public StammSignatur getStammSignatur(string strSerial)
        {
            StammSignatur akt = null;
            ProgListElement e = this.getProgListElement("Signatur");

            if (e == null)
            {
                return null;
            }

            if (e.Daten.Count == 0)
            {
                return null;
            }

            for (int ii = 0; ii < e.Daten.Count; ii++)
            {
                akt = (StammSignatur)e.Daten[ii];
                if (String.Compare(akt.strSerial, strSerial, true) == 0)
                {
                    return akt;
                }
                if (String.Compare(akt.strAnbieter + ":" + akt.strSerial, strSerial, true) == 0)
                {
                    return akt;
                }
                if (akt.strAnbieter == "AT8" && strSerial.StartsWith("AT8:"))
                {
                    return akt;
                }
            }

            return null;
        }

        public StammSignatur getStammSignatur(int n)
        {
            return (StammSignatur)this.getIStammElement("Signatur", n, false, false);
        }

        /// <summary>
        /// Returns the entry that already has the same serial, compared exactly. Otherwise it sets
        /// the caller's object to the highest index plus one and stores a new StammSignatur built
        /// from it. Example: indexes 0 and 2 give the new entry index 3; an empty list gives 0.
        /// </summary>
        public StammSignatur addStammSignatur(StammSignatur signatur)
        {
            int nIndexMax = -1;
            StammSignatur akt = null;
            ProgListElement e = this.getProgListElement("Signatur");

            if (e == null)
            {
                e = new ProgListElement("Signatur");
                Prog.Add("Signatur", e);
            }

            for (int ii = 0; ii < e.Daten.Count; ii++)
            {
                akt = (StammSignatur)e.Daten[ii];
                if (akt.Index > nIndexMax)
                {
                    nIndexMax = akt.Index;
                }
                if (akt.strSerial == signatur.strSerial)
                {
                    return akt;
                }
            }
            signatur.Index = (nIndexMax + 1);

            akt = new StammSignatur(signatur);
            e.Daten.Add(akt);
            return akt;
        }

        public StammSeite getStammSeite(int n, bool bReturnDefault, bool bMobile = false)
        {
            return (StammSeite)this.getIStammElement(bMobile ? StammSeite.strSectionMobile : StammSeite.strSection
                                                                                                , n, bReturnDefault, false);
        }

        /// <summary>
        /// The entry is created when missing. The size factor is scaled so that 900 means 1.0;
        /// example: 450 halves the size and 1800 doubles it.
        /// </summary>
        public System.Drawing.Font getStammFont(int n, bool bMobile = false, int nSizeFaktor = 900)
        {
            StammFont font = (StammFont)this.getIStammElement(bMobile ? StammFont.strSectionMobile : "Font"
                                                                                                , n, true, false);

            //temporäre Schriftgröße anpassen
            float tmpSZfaktor = (float)nSizeFaktor / 900;

            return font. GetFont(tmpSZfaktor);
        }

        public bool StammTasteExist(int nIndex, bool bZiffTast)
        {
            StammTaste tst = this.getStammTaste(nIndex, bZiffTast, false);
            return tst != null && tst.Exist;
        }

        public StammTaste getStammTaste(int nIndex, bool bZiffTast, bool bReturnDefault)
        {
            return (StammTaste)this.getIStammElement(bZiffTast ? StammTaste.strSectionZiff : StammTaste.strSection, nIndex, bReturnDefault, false);
        }

        /// <summary>
        /// A page key's index is the page's TastOff plus ten per row plus the column. Example:
        /// TastOff 120, nX 3, nY 2 gives 143. A negative page addresses the digit-block keys at nY
        /// * 10 + nX.
        /// </summary>
        public StammTaste getStammTaste(int nX, int nY, int nSeite, bool bReturnDefault)
        {
            if (nSeite >= 0)
            {
                // With bReturnDefault false a missing page has no key.
                StammSeite seite = getStammSeite(nSeite, bReturnDefault);
                if (seite == null)
                {
                    return null;
                }
                int nIndex = seite.TastOff + (nY * 10) + (nX);
                return this.getStammTaste(nIndex, false, bReturnDefault);
            }

            return this.getStammTaste((nY * 10) + (nX), true, bReturnDefault);
        }

        /// <summary>
        /// Builds a caption for a key from its Bereich entry, chosen by Mode. Without that entry it
        /// shows only Value + 1. A custom text (when TEXT_UEBERNAHME is not set) has '?' turned
        /// into spaces and one round of double spaces merged. Otherwise the caption is the Bereich
        /// display plus Value + 1.
        /// </summary>
        public string Taste_BereichText(StammTaste taste)
        {
            if (taste == null)
            {
                return "";
            }

            StammBereich bereich = this.getStammBereich(taste.Mode, false);

            if (bereich == null)
            {
                return (taste.Value + 1).ToString();
            }

            if (!string.IsNullOrEmpty(taste.Text) && !taste.TEXT_UEBERNAHME)
            {
                return taste.Text.Replace('?', ' ').Replace("  ", " ");
            }

            return string.Format("{0} {1}", bereich.Display, (taste.Value + 1));
        }

        /// <summary>
        /// Works out a key's caption and whether it is enabled. bEna starts as Enable and Exist of
        /// the key and is narrowed by the target entry's flags. A custom text wins for most key
        /// kinds, and otherwise the target's display or a numbered fallback is used. Several
        /// branches set a negative Mode to 0 on the passed key. Targets are looked up in
        /// Globals.StammDaten, not in this instance.
        /// </summary>
        public string Taste_Text(StammTaste taste, bool bAddFkt, out bool bEna, bool bMobile = false)
        {
            var retVal = "";

            bEna = taste.Enable & taste.Exist;

            // The custom text is ignored when TEXT_UEBERNAHME is set and for FKT_ENABLE keys,
            // which build their own label below.
            if (!taste.TEXT_UEBERNAHME && (taste.KeyID != KEY.ID.FKT_ENABLE) && (!string.IsNullOrEmpty(taste.Text)))
            {
                retVal = taste.Text;

                // For command keys only the part before the first ':' is shown. Example:
                // "Kasse:run.exe" shows "Kasse".
                if (taste.KeyID == KEY.ID.RUN_CMD)
                {
                    int nDoppelpunkt = retVal.IndexOf(":");
                    if (nDoppelpunkt >= 0)
                    {
                        retVal = retVal.Substring(0, nDoppelpunkt);
                    }
                }
            }

            if (taste.KeyID == KEY.ID.FIX_ARTIKEL)
            {
                var artArt = (ArtikelArt)taste.Mode;

                if (artArt == ArtikelArt.PLU)
                {
                    // Looked up without creating a default, so a PLU that does not exist gives the
                    // fallback "PLU: n" with n = Value + 1, and bEna stays as set by the key.
                    var plu = Globals.StammDaten.getIStammElement("PLU", taste.Value, false, false) as StammPLU;
                    if (plu != null)
                    {
                        if (bEna)
                        {
                            bEna = plu.Enable && plu.Exist;
                        }
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return plu.Display;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return string.Format("PLU: {0}", taste.Value + 1);
                    }
                }
                else if (artArt == ArtikelArt.BEILAGE)
                {
                    var beilage = Globals.StammDaten.getIStammElement("Beilage", taste.Value, false, false) as StammBeilage;
                    if (beilage != null)
                    {
                        if (bEna)
                        {
                            bEna = beilage.Enable && beilage.Exist;
                        }
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return beilage.Display;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return string.Format("Beilage: {0}", taste.Value + 1);
                    }
                }
                else if (artArt == ArtikelArt.SPARTE)
                {
                    var sparte = Globals.StammDaten.getIStammElement("Sparte", taste.Value, false, false) as StammSparte;
                    if (sparte != null)
                    {
                        if (bEna)
                        {
                            bEna = sparte.Enable && sparte.Exist;
                        }
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return sparte.Display;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return string.Format("Sparte: {0}", taste.Value + 1);
                    }
                }
            }
            else if (taste.KeyID == KEY.ID.FIX_BEDIENER)
            {
                // Only operator values 0 to 249 are looked up. Values outside that range fall
                // through to the final return of taste.Text.
                if ((taste.Value >= 0) && (taste.Value < 250))
                {
                    var stKellner = Globals.StammDaten.getStammKellner(taste.Value, false, false);
                    if (stKellner != null)
                    {
                        if (bEna)
                        {
                            bEna = stKellner.Enable && stKellner.Exist;
                        }
                        if (!string.IsNullOrEmpty(retVal)) { return retVal; }
                        return stKellner.Display;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(retVal))
                        {
                            return retVal;
                        }
                        return string.Format("Bediener: {0}", taste.Value + 1);
                    }
                }
            }
            else if (taste.KeyID == KEY.ID.BAR || taste.KeyID == KEY.ID.STORNO)
            {
                if (taste.Mode < 0) { taste.Mode = 0; }

                var zahlArt = Globals.StammDaten.getStammZahlArt(taste.Mode, false);

                if (zahlArt != null)
                {
                    if (bEna)
                    {
                        bEna = zahlArt.Enable && zahlArt.Exist;
                    }
                    if (!string.IsNullOrEmpty(retVal)) { return retVal; }
                    // Payment keys are looked up by Mode, not Value. Storno keys get the "STORNO?"
                    // prefix in front of the payment name.
                    return (taste.KeyID == KEY.ID.STORNO ? "STORNO?" : "") + zahlArt.Display;
                }
                else
                {
                    if (!string.IsNullOrEmpty(retVal)) { return retVal; }
                    return (taste.KeyID == KEY.ID.STORNO ? "STORNO?" : "") + string.Format("ZahlArt: {0}", taste.Mode + 1);
                }
            }
            else if (taste.KeyID == KEY.ID.BEREICH || taste.KeyID == KEY.ID.FIX_BEREICH)
            {
                if (!string.IsNullOrEmpty(retVal)) { return retVal; }
                if (taste.Mode < 0) { taste.Mode = 0; }
                // A BEREICH key shows only the area name. A FIX_BEREICH key adds its number unless
                // the area is marked KEINE_BEZ or has no name, in which case only the number is
                // shown.
                retVal = Stamm.BereichName((BereichArt)taste.Mode, false);
                if (taste.KeyID == KEY.ID.BEREICH) { return retVal; }
                var bereich = Globals.StammDaten.getStammBereich(taste.Mode, false);
                if (!string.IsNullOrEmpty(retVal) && !(bereich?.KEINE_BEZ ?? false))
                {
                    return string.Format("{0} {1}", retVal, taste.Value + 1);
                }
                else
                {
                    return (taste.Value + 1).ToString();
                }
            }
            else if (taste.KeyID == KEY.ID.SEITE)
            {
                var seite = Globals.StammDaten.getStammSeite(taste.Value, false, bMobile);

                if (seite != null)
                {
                    if (bEna) { bEna = seite.Enable && seite.Exist; }

                    if (!string.IsNullOrEmpty(retVal)) { return retVal; }

                    return seite.Text;
                }
                else
                {
                    if (!string.IsNullOrEmpty(retVal)) { return retVal; }

                    return string.Format("Seite: {0}", taste.Value + 1);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(retVal)) { return retVal; }

                if (taste.KeyID == KEY.ID.ABR) // Abrechnung
                {
                    var modLst = KEY.KeyCnvFromID(taste.KeyID);
                    if (taste.Mode < 0) { taste.Mode = 0; }
                    if (!string.IsNullOrEmpty(retVal)) { return retVal; }
                    // Mode 0 and modes beyond the list show the generic "Abrechnung"; other modes
                    // show their mode name.
                    if (modLst == null || taste.Mode == 0 || taste.Mode >= modLst.Modes.Count)
                    {
                        return "Abrechnung";
                    }
                    else
                    {
                        return modLst.Modes[taste.Mode];
                    }
                }
                else if (taste.KeyID == KEY.ID.PROG) // Printforms
                {
                    return (KEY.Display(taste.KeyID, taste.Mode));
                }
                else if (taste.KeyID == KEY.ID.ZIFF) // Ziffernblock
                {
                    return (taste.Value + 1).ToString();
                }
                else if (taste.KeyID == KEY.ID.Termin) // Adr Termin
                {
                    var modLst = KEY.KeyCnvFromID(taste.KeyID);
                    if (modLst == null || taste.Mode < 0 || taste.Mode >= modLst.Modes.Count)
                    {
                        return "Adr./Termin";
                    }
                    else
                    {
                        return modLst.Modes[taste.Mode];
                    }
                }
                else if (taste.KeyID == KEY.ID.BACKUP) // Backup Ext/Int
                {
                    var modLst = KEY.KeyCnvFromID(taste.KeyID);
                    if (modLst == null || taste.Mode < 0 || taste.Mode >= modLst.Modes.Count)
                    {
                        return "Sichern";
                    }
                    else
                    {
                        return "Sichern " + modLst.Modes[taste.Mode];
                    }
                }
                else if (taste.KeyID == KEY.ID.UP) // Bildrauf
                {
                    // The arrow character converts to its code point, which char.ConvertFromUtf32
                    // turns back into a one-character string.
                    return char.ConvertFromUtf32('↑');
                }
                else if (taste.KeyID == KEY.ID.DOWN) // Bildrunter
                {
                    return char.ConvertFromUtf32('↓');
                }
                else if (taste.KeyID == KEY.ID.BS) // delete
                {
                    return char.ConvertFromUtf32('←');
                }
                else if (taste.KeyID == KEY.ID.FKT_ENABLE) // Funktionssteuerung
                {
                    // Function-lock keys are labelled with their custom text or the target's
                    // display, and bAddFkt appends "?" plus the target state: undefined, active or
                    // locked. A printer always gets the "Drucker n" default. An unrecognised mode
                    // returns "FKT Sperre" at once.
                    IStamm ziel = null;
                    var retEna = !(taste.TEXT_UEBERNAHME) ? taste.Text : "";
                    string retDefLabel = "";

                    switch ((EnableArt)taste.Mode)
                    {
                        case EnableArt.PLU:
                            ziel = Globals.StammDaten.getIStammElement("PLU", taste.Value, false, false);

                            if (ziel != null)
                            {
                                retDefLabel = (ziel != null ? ((StammPLU)ziel).Display : string.Format("PLU {0}", taste.Value + 1));
                            }
                            break;
                        case EnableArt.Sparte:
                            ziel = Globals.StammDaten.getIStammElement("Sparte", taste.Value, false, false);

                            if (ziel != null)
                            {
                                retDefLabel = (ziel != null ? ((StammSparte)ziel).Display : string.Format("Sparte {0}", taste.Value + 1));
                            }
                            break;
                        case EnableArt.ZusatzText:
                            ziel = Globals.StammDaten.getIStammElement("Beilage", taste.Value, false, false);

                            if (ziel != null)
                            {
                                retDefLabel = (ziel != null ? ((StammBeilage)ziel).Display : string.Format("Text {0}", taste.Value + 1));
                            }
                            break;
                        case EnableArt.Bediener:
                            ziel = Globals.StammDaten.getIStammElement("Bediener", taste.Value, false, false);

                            if (ziel != null)
                            {
                                retDefLabel = (ziel != null ? ((StammBediener)ziel).Display : string.Format("Bediener {0}", taste.Value + 1));
                            }
                            break;
                        case EnableArt.Preisebene:
                            ziel = Globals.StammDaten.getIStammElement("Schedule", taste.Value, false, false);

                            if (ziel != null)
                            {
                                retDefLabel = (ziel != null ? ((StammSchedule)ziel).Display : string.Format("Preisebene {0}", taste.Value + 1));
                            }
                            break;
                        case EnableArt.Drucker:
                            ziel = Globals.StammDaten.getIStammElement(StammDrucker.strSection, taste.Value, false, false); // to check if exist and enabled
                            retDefLabel = string.Format("Drucker {0}", taste.Value + 1);
                            break;
                        default:
                            return "FKT Sperre";
                    }
                    if (string.IsNullOrEmpty(retEna))
                    {
                        retEna = retDefLabel;
                    }
                    if (bAddFkt)
                    {
                        retEna += "?" + (ziel == null ? "undefiniert" : (ziel.Enable ? "Aktiv" : "Gesperrt"));
                    }

                    return retEna;
                }
                else if (taste.KeyID == KEY.ID.NOKEY)
                {
                    return "";
                }
                else if (taste.KeyID == KEY.ID.LEER)
                {
                    if (taste.Mode == 1)
                    {
                        // Returns a format string with a time placeholder for the caller to fill
                        // in. LEER keys with other modes fall through to taste.Text.
                        return "Zeit: {0:HH:mm:ss}";
                    }
                }
                else
                {
                    // Other key kinds use the fixed text from KEY.KeyCnvFromID, or the name of the
                    // current mode. A mode past the list shows "Mode: n" with n = Mode + 1.
                    var modLst = KEY.KeyCnvFromID(taste.KeyID);
                    if (!string.IsNullOrEmpty(modLst?.Text))
                    {
                        return modLst.Text;
                    }
                    else if (modLst?.Modes != null)
                    {
                        List<string> dispModes = new List<string>(modLst.Modes);
                        if (taste.Mode < 0) { taste.Mode = 0; }
                        {
                            return (taste.Mode < dispModes.Count) ? dispModes[taste.Mode] : string.Format("Mode: {0}", taste.Mode + 1);
                        }
                    }
                }
            }
            return taste.Text;
        }

        /// <summary>
        /// Reports whether any existing page has a key offset other than its index times 120. It
        /// only checks and changes nothing. Example: page 2 with TastOff 240 matches, but TastOff
        /// 250 makes it return true.
        /// </summary>
        public bool SeiteReorg()
        {
            ProgListElement e = this.getProgListElement(StammSeite.strSection);
            var nSeiteLaenge = 120;
            bool bReorg = false;

            e.Daten.ForEach(s =>
            {
                var seite = s as StammSeite;

                if (s.Exist && seite != null && (seite.Index * nSeiteLaenge) != seite.TastOff)
                {
                    bReorg = true;
                }
            });

            if (!bReorg)
            {
                return false;
            }

            return true;
        }

        public static string getEAN13(string strBC)
        {
            return strBC;
        }

        /// <summary>
        /// Returns the Value of the first PLU whose barcode equals the input, or -1. Inputs shorter
        /// than four characters are refused. Inputs longer than 13 characters are first compared
        /// after passing through getEAN13, which returns its input unchanged.
        /// </summary>
        public int getPluFromBarcode(string strInput)
        {
            if (strInput.Length < 4)
            {
                return -1;
            }

            List<IStamm> lstStamm = this.getIStammDaten("PLU");

            if (strInput.Length > 13)
            {
                string strBarcode = getEAN13(strInput);

                for (int ii = 0; ii < lstStamm.Count; ii++)
                {
                    if (((StammPLU)lstStamm[ii]).Barcode == strBarcode)
                    {
                        return ((StammPLU)lstStamm[ii]).Value;
                    }
                }
            }
            for (int ii = 0; ii < lstStamm.Count; ii++)
            {
                if (((StammPLU)lstStamm[ii]).Barcode == strInput)
                {
                    return ((StammPLU)lstStamm[ii]).Value;
                }
            }
            return -1;
        }

        public StammPLU getStammPLU(int nIndex, bool bReturnDefault, bool bValue = false)
        {
            return (StammPLU)this.getIStammElement("PLU", nIndex, bReturnDefault, bValue);
        }

        /// <summary>
        /// Finds an operator by key-token code or PIN and returns its Value, or -1. The first match
        /// in list order wins, and inputs shorter than four characters are refused. Token codes of
        /// 12 and 16 characters are also compared after dropping the first two characters of the
        /// longer one. Example: stored "ABCDEF123456" matches input "01ABCDEF123456XY". PIN and
        /// token comparisons ignore case.
        /// </summary>
        public int getKellnerFromPassword(string strInput, bool bDallas = true, bool bPIN = true)
        {
            if (strInput.Length < 4)
            {
                return -1;
            }

            strInput = strInput.ToLower();
            List<IStamm> lstBediener = this.getIStammDaten("Bediener");

            for (int ii = 0; ii < lstBediener.Count; ii++)
            {
                StammBediener kel = (StammBediener)lstBediener[ii];

                if (bDallas && kel.KB_DALLAS)
                {
                    if (String.Compare(kel.Dallas, strInput, true) == 0)
                    {
                        return kel.Value;
                    }

                    if (kel.Dallas.Length == 12 && strInput.Length == 16)
                    {
                        if (String.Compare(kel.Dallas, strInput.Substring(2, 12), true) == 0)
                        {
                            return kel.Value;
                        }
                    }

                    else if (kel.Dallas.Length == 16 && strInput.Length == 12)
                    {
                        if (String.Compare(kel.Dallas.Substring(2, 12), strInput, true) == 0)
                        {
                            return kel.Value;
                        }
                    }
                }

                if (bPIN && kel.KB_PIN)
                {
                    if (String.Compare(kel.PIN, strInput, true) == 0)
                    {
                        return kel.Value;
                    }
                }
            }
            return -1;
        }

        public StammBediener getStammKellner(int nIndex, bool bReturnDefault, bool bValue = false)
        {
            return (StammBediener)this.getIStammElement("Bediener", nIndex, bReturnDefault, bValue);
        }

        /// <summary>
        /// Looks the operator up by Value, so no default is created. A value of 0 with no match
        /// gives "", and any other missing value gives "Bediener n".
        /// </summary>
        public string getStammKellnerDisplay(int nKellnerValue)
        {
            var Kellner = this.getStammKellner(nKellnerValue, false, true);

            if (!StammBediener.IsNullOrEmpty(Kellner))
            {
                return Kellner.Display;
            }
            else if (nKellnerValue == 0)
            {
                return "";
            }
            else
            {
                return (string.Format("Bediener {0}", nKellnerValue));
            }
        }

        public StammSparte getStammSparte(int nIndex, bool bReturnDefault)
        {
            return (StammSparte)this.getIStammElement("Sparte", nIndex, bReturnDefault, false);
        }

        public StammBeilage getStammBeilage(int nIndex, bool bReturnDefault)
        {
            return (StammBeilage)this.getIStammElement("Beilage", nIndex, bReturnDefault, false);
        }

        public StammMobile getStammMobile(int nIndex, bool bReturnDefault)
        {
            return (StammMobile)this.getIStammElement("Mobile", nIndex, bReturnDefault, false);
        }
        public StammGetrVentil getStammGetrVentil(int nIndex, bool bReturnDefault)
        {
            return (StammGetrVentil)this.getIStammElement(StammGetrVentil.strSection, nIndex, bReturnDefault, false);
        }

        public StammGetrPortion getStammGetrPortion(int nIndex, bool bReturnDefault)
        {
            return (StammGetrPortion)this.getIStammElement(StammGetrPortion.strSection, nIndex, bReturnDefault, false);
        }

        public StammZahlArt getStammZahlArt(int nIndex, bool bReturnDefault)
        {
            return (StammZahlArt)this.getIStammElement("ZahlArt", nIndex, bReturnDefault, false);
        }

        /// <summary>
        /// Matches the payment kind by display name, ignoring case. Returns null when the section
        /// or a match is missing.
        /// </summary>
        public StammZahlArt getStammZahlArt(string strZahlart)
        {
            IStamm za = null;
            ProgListElement e = this.getProgListElement("ZahlArt");

            if (e != null)
            {
                za = e.Daten.Find(p => strZahlart.Equals(((StammZahlArt)p).Display, StringComparison.InvariantCultureIgnoreCase));
            }
            if (za != null)
            {
                return (StammZahlArt)za;
            }

            return null;
        }

        public StammZahlArt getStammZahlArt(ZahlArt za)
        {
            IStamm zah = null;
            ProgListElement e = this.getProgListElement("ZahlArt");

            if (e != null)
            {
                zah = e.Daten.Find(p => ((StammZahlArt)p).zahlArt == za);
            }

            if (zah != null)
            {
                return (StammZahlArt)zah;
            }

            return null;
        }


        public StammLager getStammLager(int nIndex, bool bReturnDefault)
        {
            return (StammLager)this.getIStammElement("LagerPLU", nIndex, bReturnDefault, false);
        }

        public List<StammLager> getStammLagerPLUs(int nPLU)
        {
            // Returns a new list of every LagerPLU entry tied to the given PLU; changing that list
            // does not change the section.
            return this.getIStammDaten("LagerPLU").FindAll(l => ((StammLager)l).PLU == nPLU).ConvertAll(o => (StammLager)o);
        }

        public StammDrucker getStammDrucker(int nIndex, bool bReturnDefault)
        {
            return (StammDrucker)this.getIStammElement(StammDrucker.strSection, nIndex, bReturnDefault, false);
        }

        public StammColor getStammColor(int nIndex, bool bReturnDefault)
        {
            return (StammColor)this.getIStammElement("Color", nIndex, bReturnDefault, false);
        }

        public StammSchank getStammSchank(int nIndex, bool bReturnDefault)
        {
            return (StammSchank)this.getIStammElement(StammSchank.strSection, nIndex, bReturnDefault, false);
        }

        public StammSchloss getStammSchloss(int nIndex, bool bReturnDefault)
        {
            return (StammSchloss)this.getIStammElement(StammSchloss.strSection, nIndex, bReturnDefault, false);
        }
        public StammDisplay getStammDisplay(int nIndex, bool bReturnDefault)
        {
            return (StammDisplay)this.getIStammElement(StammDisplay.strSection, nIndex, bReturnDefault, false);
        }

        public StammExtScreen getStammExtScreen(int nIndex, bool bReturnDefault)
        {
            return (StammExtScreen)this.getIStammElement(StammExtScreen.strSection, nIndex, bReturnDefault, false);
        }

        public StammSchedule getStammSchedule(int nIndex, bool bReturnDefault)
        {
            return (StammSchedule)this.getIStammElement("Schedule", nIndex, bReturnDefault, false);
        }

        public StammEKBerater getStammEKBerater(bool bReturnDefault)
        {
            return (StammEKBerater)this.getIStammElement("EKBerater", 0, bReturnDefault, false);
        }

        public StammECR getStammECR(int nIndex, bool bReturnDefault)
        {
            return (StammECR)this.getIStammElement("ECR-Terminal", nIndex, bReturnDefault, false);
        }

        /// <summary>
        /// Uses the stored area's display name, or the enum member name when no entry exists. No
        /// default is created.
        /// </summary>
        public string getStammBereichName(BereichArt art)
        {
            var bereich = getStammBereich(art);

            if (bereich != null)
            {
                return bereich.Display;
            }

            return Enum.GetName(typeof(BereichArt), art);
        }

        public StammBereich getStammBereich(BereichArt ber, bool bReturnDefault = false) => getStammBereich((int)ber, bReturnDefault);

        public StammBereich getStammBereich(int ber, bool bReturnDefault = false)
        {
            return (StammBereich)this.getIStammElement("Bereich", ber, bReturnDefault, false);
        }

        public StammEtikett getStammEtikett(int nIndex, bool bReturnDefault)
        {
            return (StammEtikett)this.getIStammElement("Etikett", nIndex, bReturnDefault, false);
        }

        public StammEtikettElem getStammEtikettElem(int nIndex, bool bReturnDefault)
        {
            return (StammEtikettElem)this.getIStammElement("EtikettElem", nIndex, bReturnDefault, false);
        }

        /// <summary>
        /// Elements belong to a label through their Value. The result is a new list, and an unknown
        /// label or a missing section gives an empty one.
        /// </summary>
        public List<StammEtikettElem> getStammEtikettElements(int nEtikett)
        {
            var retVal = new List<StammEtikettElem> { };

            ProgListElement e = this.getProgListElement("EtikettElem");

            if (e == null)
            {
                return retVal;
            }

            List<IStamm> iRet = e.Daten.FindAll(elm => ((StammEtikettElem)elm).Value == nEtikett);
            if (iRet != null)
            {
                retVal = iRet.Cast<StammEtikettElem>().ToList();
            }

            return retVal;
        }

        /// <summary>
        /// Replaces one label's elements. It removes the old ones, and the given elements are
        /// changed in place: marked existing, numbered from 0 and given the label's number as
        /// Value. The section is then sorted by label and position. Every element is renumbered to
        /// its list position, so indexes run on across labels. Example: label 0 with three elements
        /// and label 1 with two gives indexes 0 to 2 and 3 to 4.
        /// </summary>
        public void replaceStammEtikettElements(int nEtikett, List<StammEtikettElem> elem)
        {
            ProgListElement e = this.getProgListElement("EtikettElem");
            if (e == null)
            {
                e = new ProgListElement("EtikettElem");
                Prog.Add("EtikettElem", e);
            }
            else
            {
                e.Daten.RemoveAll(elm => ((StammEtikettElem)elm).Value == nEtikett);
            }

            var nLastIndex = 0;

            elem?.ForEach(s =>
            {
                s.Exist = true;
                s.Index = nLastIndex++;
                s.Value = nEtikett;
                e.Daten.Add(s);
            });

            e.Daten.Sort((x, y) => x.Value != y.Value ? x.Value - y.Value : x.Index - y.Index);

            nLastIndex = 0;
            while (nLastIndex < e.Daten.Count)
            {
                e.Daten[nLastIndex].Exist = true;
                ((StammEtikettElem)e.Daten[nLastIndex]).Index = nLastIndex++;
            }
        }
    }
}
