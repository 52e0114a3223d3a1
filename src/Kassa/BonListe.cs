/*
 * Holds the lines of a receipt as a list of Bon rows and provides the operations a register needs
 * on that list. These cover building the list from other lists or list box items, adding rows with
 * fresh IDs, merging one receipt into another, ordering rows, totalling, discounting, repricing
 * and building print lists. Bulk setters push one value onto every row, while getters reduce
 * across rows by "any row has the flag", bitwise OR, or "first non-zero value". Row order matters:
 * SortBon puts header rows first and closing rows last, and PrepareDruck relies on that order
 * because attachment rows take print flags from the nearest article row above them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;

namespace Kassa
{
    public class BonListe
    {
        /// <summary>
        /// Backing list of rows. The non-copying constructors adopt the caller's list, so both
        /// sides then share the same list object.
        /// </summary>
        List<Bon> Liste;

        public BonListe()
        {
            this.Liste = new List<Bon>();
        }

        /// <summary>
        /// With bCopy false the caller's List is adopted as is, so the in-place SortBon also
        /// reorders the caller's list. With bCopy true each row is rebuilt through the Bon copy
        /// constructor.
        /// </summary>
        public BonListe(List<Bon> _liste, bool bCopy = false, bool bSort = true)
        {

            if (_liste == null)
                return;
            if (!bCopy)
                this.Liste = _liste;
            else
                this.Copy(_liste);

            if (bSort)
                this.SortBon();
        }

        /// <summary>
        /// Without bCopy both BonListe objects share one backing list, so adding, removing or
        /// sorting in either one shows in the other.
        /// </summary>
        public BonListe(BonListe bons, bool bCopy = false, bool bSort = true)
        {
            if (bons == null)
                return;
            if (!bCopy)
                this.Liste = bons.Liste;
            else
                this.Copy(bons.Liste);
            if (bSort)
                this.SortBon();
        }

        /// <summary>
        /// Entries of the list box that are not Bon are skipped. Without bCopy a new List is built
        /// but holds the same Bon objects. The copy path accepts only entries whose runtime type is
        /// exactly Bon, so derived types are dropped there, whereas OfType keeps them.
        /// </summary>
        public BonListe(ListBox.ObjectCollection _liste, bool bCopy = false, bool bSort = true)
        {
            if (!bCopy)
                this.Liste = _liste.OfType<Bon>().ToList();
            else
            {
                Liste = new List<Bon>();
                foreach (object b in _liste)
                {
                    if (b.GetType() == typeof(Bon))
                        Liste.Add(new Bon((Bon)b));
                }
            }
            if (bSort)
                this.SortBon();
        }

        /// <summary>
        /// Wraps a single row without sorting and without assigning an ID.
        /// </summary>
        public BonListe(Bon bon)
        {
            this.Liste = new List<Bon>();
            this.Liste.Add(bon);
        }


        /// <summary>
        /// Returns the largest ID in the list, or 0 when the list is empty or every ID is 0 or
        /// below. Add and AddAppend use it to hand out the next ID.
        /// </summary>
        public int MaxID()
        {
            int nID = 0;
            this.Liste.ForEach(b => { if (b.ID > nID) nID = b.ID; });
            return nID;
        }

        public void Reverse()
        {
            this.Liste.Reverse();
        }
        
        public void Insert(int i, Bon b)
        {
            this.Liste.Insert(i, b);
        }

        /// <summary>
        /// A null row is ignored. A row with ID 0 gets MaxID()+1 unless its bonArt is Leer, which
        /// keeps ID 0. Example: existing IDs 3 and 7 give the new row ID 8. The passed object
        /// itself is changed and stored, not a copy.
        /// </summary>
        public void Add(Bon b)
        {
            if (b != null)
            {
                if (b.ID == 0 && b.bonArt != Bon.BonArt.Leer)
                {
                    int nID = this.MaxID();
                    b.ID = nID + 1;
                }
                this.Liste.Add(b);
            }
        }

        /// <summary>
        /// If a row that IsEqualList (second argument true) reports as equal already exists, b is
        /// folded into that row through Bon.Add and no new row appears. Otherwise b is appended
        /// with the same ID rule as Add.
        /// </summary>
        public void AddAppend(Bon b)
        {
            if (b == null)
                return;
            Bon bon = this.Liste.Find(r => r.IsEqualList(b, true));
            if (bon != null)
                bon.Add(b);
            else
            {
                if (b.ID == 0 && b.bonArt != Bon.BonArt.Leer)
                    b.ID = this.MaxID() + 1;
                this.Liste.Add(b);
            }
        }

        /// <summary>
        /// Appends the rows unchanged; unlike Add, no IDs are assigned and null entries are not
        /// filtered.
        /// </summary>
        public void AddRange(List<Bon> b)
        {
            this.Liste.AddRange(b);
        }

        public void RemoveAt(int i)
        {
            this.Liste.RemoveAt(i);
        }
        
        /// <summary>
        /// Replaces the contents with copies made by the Bon copy constructor. It creates the
        /// backing list when it does not exist yet, which is the case when a constructor calls it
        /// before Liste is assigned.
        /// </summary>
        public void Copy(List<Bon> _liste)
        {
            if (this.Liste == null)
                this.Liste = new List<Bon>();
            this.Liste.Clear();
            foreach (Bon b in _liste)
                this.Liste.Add(new Bon(b));
        }

        /// <summary>
        /// Same as the List overload but reads through this class's indexer; a null source simply
        /// leaves the list empty.
        /// </summary>
        public void Copy(BonListe _liste)
        {
            if (this.Liste == null)
                this.Liste = new List<Bon>();
            this.Liste.Clear();
            if (_liste != null)
                for (int i = 0; i < _liste.Count; i++)
                    this.Liste.Add(new Bon(_liste[i]));
        }

        public int Count
        {
            get { return this.Liste.Count; }
        }

        /// <summary>
        /// Returns the backing list itself rather than a copy, so a ListBox or other caller bound
        /// to it sees later changes and can change the rows directly.
        /// </summary>
        public System.Collections.IList Items
        {
            get
            {
                return this.Liste;
            }
        }

        public List<Bon> Bons
        {
            get 
            {
                return this.Liste;
            }
        }

        /// <summary>
        /// Collects the header part of a receipt in a fixed order: the first Head row, all Info
        /// rows, then the first Kunde, Adresse and Termin rows. Find yields null for a missing
        /// kind, and Add ignores null, so missing kinds are simply left out.
        /// </summary>
        public BonListe HeadBons()
        {
            BonListe ret = new BonListe();

            // The rows are the same objects as in this list, so Add giving an ID-0 row a new ID
            // changes the row here too.
            ret.Add(
                this.Liste.Find(bon => 
                bon.ZeileArt == Bon.Zeile.Head
                ));
            ret.AddRange(
                this.Liste.FindAll(bon =>
                bon.ZeileArt == Bon.Zeile.Info
                ));
            ret.Add(
                this.Liste.Find(bon =>
                bon.ZeileArt == Bon.Zeile.Kunde
                ));
            ret.Add(
                this.Liste.Find(bon =>
                bon.ZeileArt == Bon.Zeile.Adresse
                ));
            ret.Add(
                this.Liste.Find(bon =>
                bon.ZeileArt == Bon.Zeile.Termin
                ));

            return ret;
        }

        public Bon this[int i]
        {
            get { return this.Liste[i]; }
            set { this.Liste[i] = value; }
        }

        public Bon Find(Predicate<Bon> match)
        {
            return this.Liste.Find(match);
        }

        /// <summary>
        /// The result shares the row objects and is not sorted, so the matches keep their current
        /// order.
        /// </summary>
        public BonListe FindAll(Predicate<Bon> match)
        {
            return new BonListe(this.Liste.FindAll(match), false, false);
        }

        public void ForEach(Action<Bon> action)
        {
            this.Liste.ForEach(action);
        }

        public bool TRAINING
        {
            set
            {
                this.Liste.ForEach(b => b.TRAIN_RC = value);
            }
        }

        /// <summary>
        /// The getter is true as soon as any row has THAUS_RC set. The setter overwrites the flag
        /// on every row.
        /// </summary>
        public bool HAUS
        {
            set
            {
                this.Liste.ForEach(b => b.THAUS_RC = value);
            }
            get
            {
                return this.Liste.Find(b => b.THAUS_RC) != null;
            }
        }

        public bool PL_NURSCHL
        {
            set
            {
                this.Liste.ForEach(b => b.PL_NURSCHL = value);
            }
        }
        

        /// <summary>
        /// The getter is true if any row has PL_BON set.
        /// </summary>
        public bool PL_BON
        {
            set
            {
                this.Liste.ForEach(b => b.PL_BON = value);
            }
            get
            {
                return this.Liste.Find(b => b.PL_BON) != null;
            }
        }
        public bool PL_BON1
        {
            set
            {
                this.Liste.ForEach(b => b.PL_BON1 = value);
            }
            get
            {
                return this.Liste.Find(b => b.PL_BON1) != null;
            }
        }
        /// <summary>
        /// The getter ORs the print flags of all rows. Example: rows with 0x1 and 0x4 give 0x5. The
        /// setter writes the same mask onto every row.
        /// </summary>
        public UInt32 PL_DRUCK_FL
        {
            set
            {
                this.Liste.ForEach(b => b.PL_DRUCK_FL = value);
            }
            get
            {
                UInt32 n = 0;

                this.Liste.ForEach(b => n |= b.PL_DRUCK_FL);
                return n;
            }
        }

        public int Bediener
        {
            get
            {
                int nBed = 0;
                // Yields the first non-zero operator number in list order, or 0 when no row has
                // one.
                if (this.Liste.Count > 0)
                    this.Liste.ForEach(b => { if (nBed == 0 && b.Bediener != 0) nBed = b.Bediener; }); 
                return nBed;
            }
            set
            {
                this.Liste.ForEach(b => { b.Bediener = value; });
            }
        }

        public int MobileNr
        {
            get
            {
                int nMob = 0;
                if (this.Liste.Count > 0)
                    this.Liste.ForEach(b => { if (nMob == 0 && b.MobileNr != 0) nMob = b.MobileNr; });
                return nMob;
            }
            set
            {
                this.Liste.ForEach(b => { b.MobileNr = value; });
            }
        }

        /// <summary>
        /// Prefers the table number parsed from the first Info row's text. If that gives nothing
        /// positive, it falls back to the first Tisch-area row with a non-zero number. If neither
        /// is found, -1 stays and is returned as 0.
        /// </summary>
        public int TischNummer
        {
            get
            {
                int nTischNum = -1;
                Bon info = this.Liste.Find(b => b.ZeileArt == Bon.Zeile.Info);
                if (info != null)
                    nTischNum = Bereich.getValue(info.Text);
                if (nTischNum <= 0)
                {
                    info = this.Liste.FindAll(b => b.bereich.art == BereichArt.Tisch).Find(b => b.bereich.nNum != 0);
                    if (info != null)
                        nTischNum = info.bereich.nNum;
                }
                return nTischNum >= 0 ? nTischNum : 0;
            }
        }

        public ZahlArt zahlArt
        {
            set
            {
                this.Liste.ForEach(b => b.zahlArt = value);
            }
        }

        /// <summary>
        /// Collects the distinct payment types used by the receipt, deduplicated by Display and
        /// zahlArt, in order of first appearance. Dru and Dru2 get the first non-zero Drucker and
        /// Drucker2 among them, and bKopie is true if any of them has BELEG_KOPIE set.
        /// </summary>
        public List<StammZahlArt> zahlArtList(out bool bKopie, out int Dru, out int Dru2)
        {
            int nDru = 0, nDru2 = 0;
            bool _bKopie = false;
            List<StammZahlArt> ret = new List<StammZahlArt>();

            this.Liste.ForEach(b =>
            {
                if (b.ZeileArt == Bon.Zeile.ZahlArt)
                {
                    // For an explicit payment row the master data entry is first matched by its
                    // display text, and only if none matches is it looked up by the row's zahlArt
                    // number.
                    List<StammZahlArt> l = Globals.StammDaten.getIStammDaten("ZahlArt").Cast<StammZahlArt>().ToList();
                    StammZahlArt za = l.Find(z => z.Display == b.Text);
                    if (za == null)
                        za = Globals.StammDaten.getStammZahlArt((int)b.zahlArt, false);
                    if (za != null && ret.Find(z => z.Display == za.Display && z.zahlArt == za.zahlArt) == null)
                    {
                        if (nDru == 0 && za.Drucker != 0)
                            nDru = za.Drucker;
                        if (nDru2 == 0 && za.Drucker2 != 0)
                            nDru2 = za.Drucker2;
                        if (!_bKopie && za.BELEG_KOPIE)
                            _bKopie = true;
                        ret.Add(za);
                    }
                }
                else
                    if (b.ZeileArt == Bon.Zeile.BonEinzel || b.ZeileArt == Bon.Zeile.BonEnde || b.ZeileArt == Bon.Zeile.BonKurz)
                    {
                        // Closing rows carry only the payment type number, so they are matched by
                        // that number alone.
                        StammZahlArt za = Globals.StammDaten.getStammZahlArt((int)b.zahlArt, false);

                        if (za != null && ret.Find(z => z.Display == za.Display && z.zahlArt == za.zahlArt) == null)
                        {
                            if (nDru == 0 && za.Drucker != 0)
                                nDru = za.Drucker;
                            if (nDru2 == 0 && za.Drucker2 != 0)
                                nDru2 = za.Drucker2;
                            if (!_bKopie && za.BELEG_KOPIE)
                                _bKopie = true;
                            ret.Add(za);
                        }
                    }
            });
            bKopie = _bKopie;
            Dru = nDru;
            Dru2 = nDru2;
            return ret;
        }
        public void Sort(Comparison<Bon> cmp)
        {
            this.Liste.Sort(cmp);
        }

        /// <summary>
        /// Ascending by receipt number; a null row on the left side counts as number 0.
        /// </summary>
        public void SortBelegNr()
        {
            this.Liste.Sort((x, y) => (x?.BelegNummer ?? 0) - (y?.BelegNummer ?? Int32.MaxValue));
        }
        /// <summary>
        /// Comparer behind SortBon. Rows with the same ZeileArt keep ID order. Leer-type rows come
        /// first, followed by Termin, Kunde, Adresse and Info rows. Everything else sits in the
        /// middle, ordered by ID. The end of the receipt runs Gegeben, CashBack, AbrSum, BonKurz,
        /// BonEinzel, and finally BonEnde as the very last row.
        /// </summary>
        private int BonSort(Bon x, Bon y)
        {
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            if (x.ZeileArt == y.ZeileArt)
                return x.ID - y.ID;
            if (x.bonArt == Bon.BonArt.Leer)
                return -1;
            if (y.bonArt == Bon.BonArt.Leer)
                return 1;
            if (x.ZeileArt == Bon.Zeile.Termin)
                return -1;
            if (y.ZeileArt == Bon.Zeile.Termin)
                return 1;
            if (x.ZeileArt == Bon.Zeile.Kunde)
                return -1;
            if (y.ZeileArt == Bon.Zeile.Kunde)
                return 1;
            if (x.ZeileArt == Bon.Zeile.Adresse)
                return -1;
            if (y.ZeileArt == Bon.Zeile.Adresse)
                return 1;
            if (x.ZeileArt == Bon.Zeile.Info)
                return -1;
            if (y.ZeileArt == Bon.Zeile.Info)
                return 1;
            // From here on, each check that returns 1 for x moves that kind later. BonEnde is
            // tested first, so it sorts after every other closing kind.
            if (x.ZeileArt == Bon.Zeile.BonEnde)
                return 1;
            if (y.ZeileArt == Bon.Zeile.BonEnde)
                return -1;
            if (x.ZeileArt == Bon.Zeile.BonEinzel)
                return 1;
            if (y.ZeileArt == Bon.Zeile.BonEinzel)
                return -1;
            if (x.ZeileArt == Bon.Zeile.BonKurz)
                return 1;
            if (y.ZeileArt == Bon.Zeile.BonKurz)
                return -1;
            if (x.ZeileArt == Bon.Zeile.AbrSum)
                return 1;
            if (y.ZeileArt == Bon.Zeile.AbrSum)
                return -1;
            if (x.ZeileArt == Bon.Zeile.CashBack)
                return 1;
            if (y.ZeileArt == Bon.Zeile.CashBack)
                return -1;
            if (x.ZeileArt == Bon.Zeile.Gegeben)
                return 1;
            if (y.ZeileArt == Bon.Zeile.Gegeben)
                return -1;
            // Remaining middle rows are ordered by ID. On equal IDs a Zeile.Leer row goes ahead of
            // the other row.
            if (x.ID != y.ID)
                return x.ID - y.ID;
            if (x.ZeileArt == Bon.Zeile.Leer)
                return -1;
            if (y.ZeileArt == Bon.Zeile.Leer)
                return 1;

            return 0;
        }

        public void SortBon()
        {
            this.Liste.Sort((x, y) => this.BonSort(x, y));
        }
        /// <summary>
        /// Orders by area type number, then by area number within the same type; null rows go
        /// first.
        /// </summary>
        private int BereichSort(Bon x, Bon y)
        {
            if (x == null)
                return -1;
            if (y == null)
                return 1;
            if (x.bereich.art != y.bereich.art)
                return (int)x.bereich.art - (int)y.bereich.art;
            return x.bereich.nNum - y.bereich.nNum;
        }

        public void SortBereich()
        {
            this.Liste.Sort((x, y) => this.BereichSort(x, y));
        }

        /// <summary>
        /// Gives the row the next free ID and inserts it at nLastIndex, or appends it when the
        /// index is negative. It then advances nLastIndex so that the next inserted row lands after
        /// this one. Example: nMax 12 and nLastIndex 5 give the row ID 13 at position 5, and
        /// nLastIndex becomes 6.
        /// </summary>
        void InsertAdd(Bon bon, BonListe Ziel, ref int nLastIndex, ref int nMax)
        {
            nMax = nMax + 1;
            bon.ID = nMax;
            if (nLastIndex >= 0)
                Ziel.Insert(nLastIndex, bon);
            else
                Ziel.Add(bon);
            nLastIndex++;
        }

        /// <summary>
        /// Returns the index of the last ZwSumme row at or before nIndexEnd, or -1 if there is
        /// none. The loop is also bounded by Count, so an index past the end is tolerated.
        /// </summary>
        int ZwSum(BonListe bons, int nIndexEnd)
        {
            int nIndex = -1;
            for (int n = 0; n <= nIndexEnd && n < bons.Count; n++)
            {
                if (bons[n].ZeileArt == Bon.Zeile.ZwSumme)
                    nIndex = n;
            }
            return nIndex;
        }

        /// <summary>
        /// Builds a new row list from this receipt and Ziel and replaces Ziel with it. Header rows
        /// come from this receipt when present, otherwise from Ziel. Then come this receipt's body
        /// rows, and then Ziel's body rows are merged in. All rows get the given area, and with
        /// bSort the IDs are renumbered and the list is sorted.
        /// </summary>
        public void MergeInto(ref BonListe Ziel, Bereich bereich, bool bSort, Boolean keepNurschl = false)
        {
            int nMax, nLastIndex = 0;

            nLastIndex = 0;
            // Counts Ziel's leading Leer-type rows. The first non-Leer position is where InsertAdd
            // starts placing rows.
            for (nLastIndex = 0; nLastIndex < Ziel.Count; nLastIndex++)
            {
                if (Ziel[nLastIndex].bonArt != Bon.BonArt.Leer)
                    break;
            }
            if (nLastIndex > Ziel.Count)
                nLastIndex = Ziel.Count;
            if (nLastIndex < 0)
                nLastIndex = 0;
            // New IDs must lie above both lists' IDs, so the larger maximum is taken.
            nMax = Ziel.MaxID();
            int n = this.MaxID();
            if (n > nMax)
                nMax = n;
            BonListe tmpZiel = new BonListe();
            Bon bonEigen = this.Liste.Find(l => l.bonArt == Bon.BonArt.Leer);
            Bon bonZiel = Ziel.Find(l => l.bonArt == Bon.BonArt.Leer);

            // For each header kind only one row is kept, and this receipt's row wins over Ziel's.
            if (bonEigen != null)
                tmpZiel.Add(bonEigen);
            else
            if (bonZiel != null)
                tmpZiel.Add(bonZiel);
            bonEigen = this.Liste.Find(l => l.ZeileArt == Bon.Zeile.Kunde);
            bonZiel = Ziel.Find(l => l.ZeileArt == Bon.Zeile.Kunde);
            if (bonEigen != null)
                tmpZiel.Add(bonEigen);
            else
            if (bonZiel != null)
                tmpZiel.Add(bonZiel);
            bonEigen = this.Liste.Find(l => l.ZeileArt == Bon.Zeile.Adresse);
            bonZiel = Ziel.Find(l => l.ZeileArt == Bon.Zeile.Adresse);
            if (bonEigen != null)
                tmpZiel.Add(bonEigen);
            else
            if (bonZiel != null)
                tmpZiel.Add(bonZiel);
            bonEigen = this.Liste.Find(l => l.ZeileArt == Bon.Zeile.Termin);
            bonZiel = Ziel.Find(l => l.ZeileArt == Bon.Zeile.Termin);
            if (bonEigen != null)
                tmpZiel.Add(bonEigen);
            else
            if (bonZiel != null)
                tmpZiel.Add(bonZiel);

            // Body rows of this receipt are appended in their current order. Adding through Add
            // gives any ID-0 row a fresh ID.
            this.Liste.ForEach(b =>
            {
                if (b.ZeileArt != Bon.Zeile.Adresse && b.ZeileArt != Bon.Zeile.Kunde && b.ZeileArt != Bon.Zeile.Termin &&
                    b.ZeileArt != Bon.Zeile.List && b.bonArt != Bon.BonArt.Leer)
                    tmpZiel.Add(b);
            });
            Ziel.ForEach((b) =>
            {
                if (b.ZeileArt != Bon.Zeile.Adresse && b.ZeileArt != Bon.Zeile.Kunde && b.ZeileArt != Bon.Zeile.Termin &&
                    b.ZeileArt != Bon.Zeile.List && b.bonArt != Bon.BonArt.Leer)
                {
                    // Rows of Ziel already flagged PL_NURSCHL are not copied. They only move the
                    // insertion point, further below.
                    if (!b.PL_NURSCHL)
                    {
                        // Rows bound to an area are marked PL_NURSCHL here unless keepNurschl is
                        // set. This changes Ziel's row object, which then goes into the result.
                        if (b.bereich.art != BereichArt.Keiner && !keepNurschl)
                            b.PL_NURSCHL = true;
                        // Rows flagged PL_EINZELN and TBEI_RC rows are always inserted as their
                        // own line, never combined with another row.
                        if (b.PL_EINZELN || b.TBEI_RC)
                            InsertAdd(b, tmpZiel, ref nLastIndex, ref nMax);
                        else
                        {
                            // The search for a matching row starts at the last subtotal at or
                            // before the insertion point, so rows are only combined within the
                            // current section.
                            int z = ZwSum(tmpZiel, nLastIndex);

                            if (z < 0)
                                z = 0;
                            Bon zielPart = null;

                            for (int i = z; i < tmpZiel.Count; i++)
                            {
                                if (tmpZiel[i].IsEqualList(b, keepNurschl))
                                {
                                    zielPart = tmpZiel[i];
                                    break;
                                }
                            }
                            // A matching row is combined only if its area also matches; otherwise
                            // the row is inserted separately with a new ID.
                            if (zielPart != null && zielPart.bereich.Equals(b.bereich, false))
                                zielPart.Add(b);
                            else
                                InsertAdd(b, tmpZiel, ref nLastIndex, ref nMax);
                        }
                    }
                    else
                    {
                        // Moves the insertion point to just after the row with the same ID, so
                        // following Ziel rows are placed after it. If no such row exists, the
                        // point stays unchanged.
                        for (int i = 0; i < tmpZiel.Count; i++)
                        {
                            if (tmpZiel[i].ID == b.ID)
                            {
                                nLastIndex = i + 1;
                                break;
                            }
                        }
                    }
                }
            });
            // Every resulting row, including those taken from this receipt, gets the target area
            // while keeping its place (second argument true).
            tmpZiel.ForEach(b => b.bereich.Set(bereich, true));
            Ziel = tmpZiel;
            if (bSort)
            {
                int nID = 1;

                // Renumbers by position: counting starts at 1 and goes up for every row, but only
                // PLU, ZwSumme and ZwText rows take the value. Example: in a 5-row list a PLU row
                // at position 2 gets ID 2.
                Ziel.ForEach(b =>
                {
                    if (b.ZeileArt == Bon.Zeile.PLU || b.ZeileArt == Bon.Zeile.ZwSumme || b.ZeileArt == Bon.Zeile.ZwText)
                        b.ID = nID;
                    nID++;
                });
                // The count continues from Count+1, so Gutschein and Kassa rows get IDs above all
                // article rows and sort after them. Example: with 5 rows, a voucher at position 4
                // gets ID 9.
                Ziel.ForEach(b =>
                {
                    if (b.ZeileArt == Bon.Zeile.Gutschein || b.ZeileArt == Bon.Zeile.Kassa)
                        b.ID = nID;
                    nID++;
                });

                Ziel.SortBon();
            }
        }
        public bool IsMonat
        {
            get
            {
                return this.Liste.Find(bh => bh.bonArt == Bon.BonArt.Monat) != null;
            }
        }
        /// <summary>
        /// True for a Monat receipt whose head text contains "Dezember".
        /// </summary>
        public bool IsJahr
        {
            get
            {
                Bon head = this.Liste.Find(bh => bh.bonArt == Bon.BonArt.Monat && bh.ZeileArt == Bon.Zeile.Head);
                if (head != null)
                    return head.Text.IndexOf("Dezember") >= 0;
                return false;
            }
        }
        /// <summary>
        /// Returns the text after the "MonatAbschluss: " marker in the Monat head row. It returns
        /// an empty string when there is no such head or no marker. Example: "MonatAbschluss: X"
        /// yields "X".
        /// </summary>
        public string getMonatName
        {
            get
            {
                Bon head = this.Liste.Find(bh => bh.bonArt == Bon.BonArt.Monat && bh.ZeileArt == Bon.Zeile.Head);

                if (head == null)
                    return "";
                String ret = "MonatAbschluss: ";
                int n = head.Text.IndexOf(ret);
                if (n < 0)
                    return "";
                return head.Text.Substring(n + ret.Length);
            }
        }

        /// <summary>
        /// Walks the rows in order. Each article or special row (TPLU_RC or TSPA_RC) sets the
        /// current print mask to its own flags. Each following TBEI_RC row receives that mask, and
        /// TBEI rows before the first article row get 0. The return value ORs the flags of all
        /// article and special rows, and the result depends on the list already being in receipt
        /// order.
        /// </summary>
        public uint PrepareDruck()
        {
            UInt32 nBereich = 0, nRet = 0;

            for (int i = 0; i < this.Liste.Count; i++)
            {
                Bon b = this.Liste[i];
                if (b.TPLU_RC || b.TSPA_RC)
                {
                    nBereich = 0;
                    UInt32 n = b.PL_DRUCK_FL;
                    nBereich |= n;
                    nRet |= n;
                }
                if (b.TBEI_RC)
                    b.SetDruckFlag(nBereich);

            }
            return nRet;
        }
        /// <summary>
        /// Builds the copies sent to area printers. First, each printable row is routed to its
        /// area's printer from master data and the printer bit is recorded. Attachment rows then
        /// inherit flags through PrepareDruck. After that, non-article rows and routed article rows
        /// are copied into the result with PL_NURKUECH set.
        /// </summary>
        public BonListe getDruckListe(bool bKopie, bool bPrintGutschein)
        {
            BonListe l = new BonListe();
            // The mask covers bits 22 to 31, the range the printer bits below are placed in.
            UInt32 nMask = 0xffc00000;
            UInt32 PL_BEREICH_DRU = 0;
            int nKopie = 0;

            this.Liste.ForEach(b =>
              {
                  // A row is printable if it is neither PL_NURSCHL nor a voucher row. Gutschein
                  // and Kassa rows count as printable only when bPrintGutschein is set.
                  if (b.bonArt != Bon.BonArt.Leer)
                      if (!b.PL_NURSCHL && b.ZeileArt != Bon.Zeile.Gutschein && b.ZeileArt != Bon.Zeile.Kassa || bPrintGutschein && (b.ZeileArt == Bon.Zeile.Gutschein || b.ZeileArt == Bon.Zeile.Kassa))
                      {
                          StammBereich sb = Globals.StammDaten.getStammBereich(b.bereich.art, false);

                          if (sb != null && sb.BONDRUCKER == true && sb.Drucker != 0)
                          {
                              b.setDruck(sb.Drucker - 1, true);
                              // Printer n maps to bit 21+n. Example: Drucker 3 gives 1u<<24, which
                              // is 0x01000000.
                              PL_BEREICH_DRU |= (1u << 22) << (sb.Drucker - 1);
                              if (sb.BELEG_KOPIE == true)
                                  nKopie++;
                          }
                      }
              });
            // Runs after routing so that attachment rows pick up the printer flags just set on
            // their article rows.
            this.PrepareDruck();
            this.Liste.ForEach(b =>
                {
                    // Rows that are neither articles, specials, attachments nor subtotal rows,
                    // such as header lines, are always copied, and AddAppend folds equal ones
                    // together.
                    if (b.bonArt != Bon.BonArt.Leer)
                        if (!b.TBEI_RC && !b.TPLU_RC && !b.TSPA_RC &&
                            (b.ZeileArt != Bon.Zeile.ZwSumme && b.ZeileArt != Bon.Zeile.ZwText))
                        {
                            Bon newBon = new Bon(b);
                            newBon.PL_NURKUECH = true;
                            newBon.PL_NURSCHL = false;
                            l.AddAppend(newBon);
                        }
                        else
                        if (!b.PL_NURSCHL && b.ZeileArt != Bon.Zeile.Gutschein && b.ZeileArt != Bon.Zeile.Kassa || bPrintGutschein && (b.ZeileArt == Bon.Zeile.Gutschein || b.ZeileArt == Bon.Zeile.Kassa))
                            if ((b.PL_DRUCK_FL & (nMask)) != 0)
                            {
                                Bon newBon = new Bon(b);
                                newBon.PL_NURKUECH = true;
                                newBon.PL_NURSCHL = false;
                                l.Add(newBon);
                            }
                });
            // A copy print is wanted, but no area asked for copies, so nothing is printed.
            if (nKopie == 0 & bKopie == true)
                return new BonListe();
            // For a copy print every row gets all printer bits that were used.
            if (bKopie == true)
                l.ForEach(b => b.SetDruckFlag(PL_BEREICH_DRU));
            return l;
        }

        /// <summary>
        /// Sets the price level 0 to 3 on article rows. A level's price nPreis1 to nPreis4 is
        /// copied only when that PLU's flag tested for the level allows it; otherwise the row keeps
        /// its price. The method returns the sum of BetragGesamt over special and article rows
        /// after repricing.
        /// </summary>
        public Int64 setPreisEbene(int nPreisEbene)
        {
            Int64 n = 0;
            bool bNetto = Globals.StammDaten.sysNetto;

            for (int i = 0; i < this.Liste.Count; i++)
            {
                Bon b = this.Liste[i];
                if (b.TSPA_RC)
                    n += b.BetragGesamt;
                if (b.TPLU_RC)
                {
                    // An unknown PLU is logged and its row keeps its old price, but is still
                    // counted in the sum.
                    StammPLU sp = Globals.StammDaten.getStammPLU(b.Plu, false, true);

                    if (sp != null)
                    {
                        if (nPreisEbene == 0 && !sp.PL_PR1)
                        {
                            b.PreisEbene = nPreisEbene;
                            b.EPreis = sp.nPreis1;
                        }
                        if (nPreisEbene == 1 && sp.PL_PR2)
                        {
                            b.PreisEbene = nPreisEbene;
                            b.EPreis = sp.nPreis2;
                        }
                        if (nPreisEbene == 2 && sp.PL_PR3)
                        {
                            b.PreisEbene = nPreisEbene;
                            b.EPreis = sp.nPreis3;
                        }
                        if (nPreisEbene == 3 && sp.PL_PR4)
                        {
                            b.PreisEbene = nPreisEbene;
                            b.EPreis = sp.nPreis4;
                        }
                    }
                    else
                        Globals.KassaLog.ErrorFormat("Ungültige PLU Nummer in BonList:setPreisEbene");
                    // The discount is applied again so that it is based on the new unit price.
                    if (b.Rabatt > 0)
                        b.setRabatt(b.Rabatt, Globals.StammDaten.RabattRundung, b.RABATT_KOMMA, bNetto);
                    n += b.BetragGesamt;
                }
            }
            return n;
        }

        public void setNummer(Bereich bereich, Boolean bKeepPlatz)
        {
            this.Liste.ForEach(b => b.bereich.Set(bereich, bKeepPlatz));
        }

        /// <summary>
        /// Applies a whole-receipt discount to article rows that do not already have a per-item
        /// discount. Rows where discount is not allowed get their discount cleared to 0. The return
        /// value sums the row amounts (net or gross according to bNetto) after the change.
        /// </summary>
        public Int64 setRabatt(int nRabatt, int nRundung, Boolean bKomma, Boolean bNetto)
        {
            Int64 n = 0;

            for (int i = 0; i < this.Liste.Count; i++)
            {
                Bon b = this.Liste[i];
                
                if (b.TPLU_RC && !b.EINZEL_RABATT)              // Wurde der Rabatt für den Einzelpreis schon berücksichtigt
                                                                // dann diese Position nicht berücksichtigen
                {
                    if (!b.PL_RAB)	// Rabatt ist nicht erlaubt, dann auf zero setzen
                        b.setRabatt(0, 0, false, false);
                    else
                    {
                        if (b.TSPA_RC)
                            n += b.Betrag(bNetto);
                        b.setRabatt(nRabatt, nRundung, bKomma, bNetto);
                    }
                    n += b.Betrag(bNetto);
                }
            }
            return n;
        }

        /// <summary>
        /// Builds tax items from article and special rows and sums them. Payment rows are always
        /// left out, and Gutschein or Kassa rows are left out unless bIncludeGutschein is set.
        /// </summary>
        public BetragArr getSumme(bool bIncludeGutschein = false)
        {
            SteuerItemList ret = new SteuerItemList();

            this.Liste.ForEach(b =>
            {
                if (b.ZeileArt != Bon.Zeile.ZahlArt && (bIncludeGutschein || (b.ZeileArt != Bon.Zeile.Gutschein && b.ZeileArt != Bon.Zeile.Kassa)) && (b.TSPA_RC || b.TPLU_RC))
                {
                    ret.AddItem(new SteuerItem(b));
                }
            });
            return ret.Sum(false);
        }
        /// <summary>
        /// Adds the amounts of sale rows and subtracts payment rows. A row counts as a sale if it
        /// is of Liste type, or if it is a cash or ReLs article or special row, stock rows
        /// excluded. With bVollPreis payments are ignored, and rows carrying a whole-receipt
        /// discount use their undiscounted amount.
        /// </summary>
        public Int64 CalcSumme(bool bOhneZahlungsArt, ZahlArt exclude, bool bVollPreis, bool bNetto)
        {
            Int64 nSumme = 0;

            this.Liste.ForEach(b =>
            {
                if (b.ZeileArt == Bon.Zeile.ZahlArt)
                {
                    // Payments are subtracted unless bOhneZahlungsArt or bVollPreis is set. When
                    // exclude is something other than none, payments of that type are skipped.
                    if (!bOhneZahlungsArt &&
                        !bVollPreis &&
                        (exclude == ZahlArt.none || exclude != b.zahlArt))
                        nSumme -= b.Umsatz;
                }
                else
                    if ((b.bonArt == Bon.BonArt.Liste || ((b.Bar || b.ReLs) && (b.TPLU_RC || b.TSPA_RC))) && b.ZeileArt != Bon.Zeile.LagEin && b.ZeileArt != Bon.Zeile.LagUeb)
                    {
                        if (bVollPreis)
                        {
                            if (b.Rabatt > 0 && !b.EINZEL_RABATT)
                                nSumme += b.BetragVoll(bNetto);
                            else
                                nSumme += b.Betrag(bNetto);
                        }
                        else
                            nSumme += b.Betrag(bNetto);
                    }
            });
            return nSumme;
        }

        /// <summary>
        /// Returns the largest whole-receipt discount. Values of rows without RABATT_KOMMA are
        /// multiplied by 100 so they can be compared with rows that have it. Example: 10 becomes
        /// 1000, which beats 950 from a row with RABATT_KOMMA.
        /// </summary>
        public int Rabatt()
        {
            int nRet = 0;

            this.Liste.ForEach(b =>
            {
                if (!b.EINZEL_RABATT)
                {
                    int nRab = b.Rabatt;
                    if (!b.RABATT_KOMMA)          
                        nRab *= 100;
                    if (nRab > nRet)
                        nRet = nRab;
                }
            });
            return nRet;
        }

        /// <summary>
        /// Closes the receipt and returns the closing row. It returns null when there are no
        /// non-voucher article or special rows, or when a BonEnde or BonKurz row already exists. A
        /// single Leer row without text is turned into a BonEinzel row in place instead of adding a
        /// new row.
        /// </summary>
        public Bon AddEndbon(int nBediener = -1, int nVK = -1, ZahlArt zahlArt = ZahlArt.BAR, String strText = "")
        {
            
            // wenn nichts drin ist, nicht weitermachen
            if (this.Liste.Find(b => (b.ZeileArt != Bon.Zeile.Gutschein && b.ZeileArt != Bon.Zeile.Kassa) && 
                (b.TPLU_RC || b.TSPA_RC)) == null)
                return null;

            // Totals are taken before the closing row exists, so the closing row is not counted in
            // them.
            BetragArr umsatz = this.getSumme();
            Bon bonEnde;

            if (this.Liste.Count == 1 && this.Liste[0].ZeileArt == Bon.Zeile.Leer && String.IsNullOrEmpty(strText))
            {
                Bon b = this.Liste[0];
                if (b.ZeileArt == Bon.Zeile.Leer)
                {
                    // The row's tax amount is recalculated through Brutto before the row becomes a
                    // single-line closing row.
                    b.BetragMwst = b.Brutto(b.BetragMwst);
                    b.ZeileArt = Bon.Zeile.BonEinzel;
                }
                else
                    b.betragArr.Copy(umsatz);
                b.zahlArt = zahlArt;
                return b;
            }
            if (this.Liste.Find(b => b.ZeileArt == Bon.Zeile.BonEnde || b.ZeileArt == Bon.Zeile.BonKurz) != null)
                return null;
            bonEnde = new Bon(Bon.BonArt.Bar, Bon.Zeile.BonEnde, strText, 0);
            bonEnde.betragArr.Copy(umsatz);
            bonEnde.Umsatz += umsatz.Sum;
            bonEnde.zahlArt = zahlArt;
            // Each flag is true if any row has it set.
            bonEnde.THAUS_RC = (this.Liste.Find(b => b.THAUS_RC) == null ? false : true);
            bonEnde.TRAIN_RC = (this.Liste.Find(b => b.TRAIN_RC) == null ? false : true);
            bonEnde.PL_BON = (this.Liste.Find(b => b.PL_BON) == null ? false : true);
            // PrepareDruck also writes the inherited print flags onto the attachment rows as a
            // side effect.
            bonEnde.PL_DRUCK_FL = this.PrepareDruck();
            bonEnde.PL_NURSCHL = true;

            // Without an explicit operator the first row's operator is used; date fields are
            // always taken from the first row.
            bonEnde.Bediener = (nBediener >= 0 ? nBediener : this.Liste[0].Bediener);
            bonEnde.BelegDatumUhrzeit = this.Liste[0].BelegDatumUhrzeit;
            bonEnde.Year = this.Liste[0].Year;
            bonEnde.Month = this.Liste[0].Month;
            bonEnde.Day = this.Liste[0].Day;
            if (nVK >= 0)
                bonEnde.VK_Stelle = nVK;
            // Appended directly to the backing list rather than through Add, so no ID is assigned
            // here and no sort happens.
            this.Liste.Add(bonEnde);
            return bonEnde;

        }
    }
}
