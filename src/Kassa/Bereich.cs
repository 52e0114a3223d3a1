/*
 * Bereich describes an area by a kind, a number string and a name, BetragArr holds a fixed row of
 * long amounts, and Splitbon extends Bon with two counters. The Bereich number string can carry
 * two embedded parts, a three-digit prefix ended by "_" (Kel) and a suffix after "*" (Platz). The
 * private static helpers strip or parse these parts, and the properties, Set, Equals and
 * BereichString build on them. BetragArr checks every index against its length, so an enum value
 * beyond it is ignored on write and reads as zero.
 */
using System;
using System.Linq;

namespace Kassa
{
  //==================================================================================================================
  //==================================================================================================================
  //==================================================================================================================
  // ACHTUNG! gleiche Felder in DLL und EXE!

  public class Bereich
  {
    public BereichArt art;
    public string num = "";
    public string nam = "";

    public const string Platz_ = "*";

    public Bereich() { Clear(); }
    public Bereich(Bereich b) { Copy(b); }
    /// <summary>
    /// When strNam is null, the name comes from BereichString, which reads num, so num must be
    /// assigned before it.
    /// </summary>
    public Bereich(BereichArt a, string strNum, string strNam)
    {
      art = a;
      num = strNum;
      if (strNam == null)
        nam = BereichString();
      else
        nam = strNam;
    }
    /// <summary>
    /// A null strNam gives the kind name, a space and the number, e.g. nr 12 gives "&lt;kind
    /// name&gt; 12".
    /// </summary>
    public Bereich(BereichArt a, int nr, string strNam = null)
    {
      art = a;
      num = nr.ToString();
      if (strNam == null)
        nam = string.Format("{0} {1}", Stamm.BereichName(art, false), nr);
      else
        nam = strNam;
    }

    public bool IsEmpty
    {
      get
      {
        // Only kind BAR can be empty, and only with no number (or "0") and a name that is blank or
        // equals the default BAR kind name.
        if (art != BereichArt.BAR) return false;
        if (!string.IsNullOrEmpty(num) && num != "0") return false;
        if (!string.IsNullOrEmpty(nam) && Stamm.BereichName(art, false) != nam) return false;
        return true;
      }
    }
    public bool IsBar { get { return art == BereichArt.BAR; } }
    public string strArt { get {return Stamm.BereichName(art, false);} }
    public string Name
    {
      get
      {
        // For other kinds a missing name falls back to the enum text plus num, e.g. "<art> 5*2",
        // while a set name gets a nonzero seat appended, e.g. nam "A5" with num "5*2" gives
        // "A5*2".
        if ( art == BereichArt.BAR && (string.IsNullOrEmpty(num) || num == "0") ) return "";
        if ( string.IsNullOrEmpty(nam) )
          return string.Format("{0} {1}", art, num);
        int p = Platz;
        if (p > 0)
          return string.Format("{0}{1}{2}", nam, Platz_, p);
        return nam;
      }
    }

    /// <summary>
    /// Only the trailing digits count, e.g. "A 12" gives 12 and "12A" gives 0.
    /// </summary>
    public int nName { get { return getValue(nam); } }
    public int nNum
    {
      get
      {
        if (num.Length == 0) return 0;
        // The seat is removed first and then the prefix, so "007_12*3" becomes "007_12", then
        // "12", then 12.
        return getValue(ohneKel(ohnePlatz(num)));
      }
    }

    //---------------------------------------
    // Platz, KellnerKel
    //---------------------------------------
    public bool HasKel
    {
      get
      {
        if (string.IsNullOrEmpty(num)) return false;
        // The prefix counts only when "_" sits at index 3, which is the position the setter's
        // three-digit format produces.
        return num.IndexOf("_") == 3;
      }
    } 
    public int Kel
    {
      get
      {
        return getKelVal(num);
      }
      set
      {
        // ohneKel cuts at the first "_" anywhere after index 0, so any old prefix is replaced,
        // e.g. value 7 on "12*3" gives "007_12*3".
        string strKel = ohneKel(num);
        num = string.Format("{0:000}_{1}", value, strKel);
      }
    }
    public int Platz
    {
      get
      {
        return getPlatz(num);
      }
      set
      {
        string strPl = ohnePlatz(num);
        // Zero removes the seat, any other value replaces it, e.g. "12*3" with value 4 gives
        // "12*4".
        if (value == 0)
        {
          num = strPl;
          return;
        }
        num = strPl+"*"+value;
      }
    }
    public string ohnePlatzNr
    {
      get
      {
        // Unlike Name, no seat is ever appended here.
        if (art == BereichArt.BAR)
        {
          if (string.IsNullOrEmpty(num) || num == "0")
            return "";
          return string.Format("{0} {1}", art, num);
        }
        if (string.IsNullOrEmpty(nam))
          return string.Format("{0} {1}", art, num);
        return nam;
      }
    }
    //---------------------------------------
    public void Clear()
    {
      art = BereichArt.BAR;
      num = "";
      nam = "";
    }

    public void Copy(Bereich b)
    {
      // A null source resets to defaults instead of throwing.
      if (b == null)
      {
        Clear();
        return;
      }
      art = b.art;
      num = string.Copy(b.num);
      nam = string.Copy(b.nam);
    }

    //---------------------------------------
    static string ohnePlatz(string t)
    {
      if (string.IsNullOrEmpty(t)) return "";
      int i = t.IndexOf(Bereich.Platz_);
      // A "*" at index 0 is not stripped, so "*3" stays whole, while getPlatz still reads 3 from
      // it.
      if (i > 0)
        return t.Substring(0, i);
      return t;
    }
    static int getPlatz(string t)
    {
      if (string.IsNullOrEmpty(t)) return 0;
      int i = t.IndexOf(Bereich.Platz_);
      if (i < 0) return 0;
      int n;
      int.TryParse(t.Substring(i + Bereich.Platz_.Length), out n);
      return n;
    }
    static string ohneKel(string t)
    {
      if (string.IsNullOrEmpty(t)) return "";
      int i = t.IndexOf("_");
      if (i > 0)
        return t.Substring(i+1);
      return t;
    }
    static int getKelVal(string t)
    {
      if (string.IsNullOrEmpty(t)) return 0;
      int i = t.IndexOf("_");
      if (i != 3) return 0; // nur int
      int n;
      int.TryParse(t.Substring(0, i), out n);
      return n;
    }
    static public int getValue(string t)
    {
      if (string.IsNullOrEmpty(t)) return 0;
      string s = "";
      // Digits are gathered backwards and stop at the first non-digit, so only a trailing run is
      // parsed, and TryParse leaves 0 when that run is empty or too large for an int.
      for (int i = t.Length - 1; i >= 0; i--)
      {
        if (t[i] < '0' || t[i] > '9') break;
        s = t[i].ToString() + s;
      }
      int n;
      Int32.TryParse(s, out n);
      return n;
    }

    //---------------------------------------

    public void Set(Bereich b, bool bKeepPlatz)
    {
      // b must not be null.
      Set(b.art, b.num, b.nam, bKeepPlatz);
    }
    public void Set(BereichArt a, string strNum, string strNam, bool bKeepPlatz)
    {
      // Kind and name are always overwritten, and only the number may be kept.
      art = a;
      nam = strNam;
      if (!bKeepPlatz)
      {
        num = strNum;
        return;
      }
      // The current number must not be null here, since IndexOf is called on it.
      int pl0 = num.IndexOf(Bereich.Platz_);
      string n0 = ohnePlatz(num);

      int pl1 = strNum.IndexOf(Bereich.Platz_);
      string n1 = ohnePlatz(strNum);

      // The old number and its seat survive when the part before "*" matches, e.g. "12*3" set to
      // "12" stays "12*3", while "14" replaces it, and so does a new seated number when the
      // current one starts with "*".
      if (n0 != n1 || (pl0 == 0 && pl1 > 0)) // neuer Bereich -> neuer Name
        num = strNum;
      return;
    }


    //---------------------------------------
    public bool Equals(Bereich b, bool bIgnorePlatz = false)
    {
      // Empty fields in b act as wildcards, and the rest compare ignoring case.
      if ( !bIgnorePlatz)
        return Equals(b.art, b.num, b.nam);

      if (art != b.art) return false;
      // Only b's seat is stripped, and this object's num is compared as it stands, so "12*3" does
      // not match b.num "12".
      if (!string.IsNullOrEmpty(b.num) && !num.Equals(ohnePlatz(b.num), StringComparison.CurrentCultureIgnoreCase)) return false;
      if (!string.IsNullOrEmpty(b.nam) && !nam.Equals(b.ohnePlatzNr, StringComparison.CurrentCultureIgnoreCase)) return false;
      return true;
    }
    public bool Equals(BereichArt a, string strNum, string strNam)
    {
      if (art != a) return false;
      // A null or empty strNum or strNam matches anything.
      if (!string.IsNullOrEmpty(strNum) && !num.Equals(strNum, StringComparison.CurrentCultureIgnoreCase)) return false;
      if (!string.IsNullOrEmpty(strNam) && !nam.Equals(strNam, StringComparison.CurrentCultureIgnoreCase)) return false;
      return true;
    }

    public override string ToString() { return string.Format("{0} - {1}/{2}", art, num, nam); }

    public string BereichString()
    {
      // The seat and prefix are stripped, each "?" becomes a space, and double spaces are
      // collapsed in one pass.
      string s = ohneKel(ohnePlatz(num)).Replace('?', ' ').Replace("  ", " ");
      // Only an all-digit remainder gets the kind name in front, e.g. "12" gives "<kind name> 12"
      // while "B2" stays "B2".
      bool bNr = s.All(char.IsDigit);
      string strName = bNr ? Stamm.BereichName(art, true) : "";
      if (string.IsNullOrEmpty(strName))
        strName = s;
      else
        strName = strName + " " + s;
      return strName;
    }
  }


  //==================================================================================================================
  //==================================================================================================================
  //==================================================================================================================
  // ACHTUNG! gleiche Felder in DLL und EXE!

  public class BetragArr
  {
    /// <summary>
    /// Slots are indexed by casting MwstTyp or ZahlArt to int, so both enums address the same
    /// positions.
    /// </summary>
    long[] val;

    public int Length
    {
      get { return val.Length; }
    }

    //------------------------------------------------------
    public BetragArr() { val = new long[Bon.anzBetrag]; Clear(); }
    public BetragArr(int nSize) { val = new long[nSize]; Clear(); }
    /// <summary>
    /// The size is always Bon.anzBetrag: extra input is dropped and missing slots stay zero.
    /// </summary>
    public BetragArr(long[] value) { val = new long[Bon.anzBetrag]; Copy(value);}

    //------------------------------------------------------
    public void Clear()
    {
      for (int i = 0; i < val.Length; i++)
        val[i] = 0;
    }
    public void Copy(long[] value)
    {
      Clear();
      for (int i = 0; i < val.Length && i < value.Length; i++)
        val[i] = value[i];
    }
    public void Copy(BetragArr Arr)
    {
      Copy(Arr.val);
    }

    public void Add(BetragArr Arr)
    {
      // Only the overlapping length is added, so a longer Arr has its extra slots ignored.
      for (int i = 0; i < val.Length && i < Arr.val.Length; i++)
        val[i] += Arr.val[i];
    }
    public void Add(MwstTyp typ, long Value)
    {
      // Only the upper bound is checked before writing.
      if ((int)typ < val.Length) 
        val[(int)typ] += Value;
    }
    public void Add(ZahlArt za, long Value)
    {
      if ((int)za < val.Length)
        val[(int)za] += Value;
    }
    public void Set(ZahlArt za, long Value)
    {
      if ((int)za < val.Length)
        val[(int)za] = Value;
    }

    public long Sum
    {
      get
      {
        long s = 0;
        for (int i = 0; i < val.Length; i++)
          s += val[i];
        return s;
      }
    }
    public long Item(MwstTyp m)
    { return Item((int)m); }
    public void Item(MwstTyp m, long v)
    { Item((int)m, v); }
    public long Item(ZahlArt z)
    { return Item((int)z); }

    public long Item(int i)
    {
      if (i < val.Length)
        return val[i];
      return 0;
    }
    /// <summary>
    /// This sums every slot except z, e.g. {100, 50, 20} with z at index 1 gives 120.
    /// </summary>
    public long ItemAusser(ZahlArt z)
    {
      long s = 0;
      for (int i = 0; i < val.Length; i++)
      {
        if (i != (int)z)
          s += val[i];
      }
      return s;
    }
    /// <summary>
    /// This private setter serves Item(MwstTyp, long) and ignores indexes past the end.
    /// </summary>
    void Item(int i, long value)
    {
      if (i < val.Length)
        val[i] = value;
    }
  }

  
  //==================================================================================================================
  //==================================================================================================================
  //==================================================================================================================
  // Splitbon eigene Definition - im Speicher wie ein normaler Bon, Verarbeitung aber getrennt

  public class Splitbon : Bon
  {
    public int Stk1;
    public int Stk2;

    //---------------------------------------------------------
    public Splitbon() 
    { Stk1 = Stk2 = 0; }
    public Splitbon(Bon bon) : base(bon)
    {
      // A zero count from the copied Bon becomes 1 in Stk1.
      Stk1 = (Stk != 0)? Stk : 1;
      Stk2 = 0;
    }
    public Bon Bon { get { return this; } }

    //---------------------------------------------------------
    public override string toJSON()
    {
      // The two counters are spliced in front of the base fields by dropping the base result's
      // first character, which assumes it opens with "{".
      string s = "{";
      s += helper.JSON_KeyValue("Stk1", Stk1, ',');
      s += helper.JSON_KeyValue("Stk2", Stk2, ',');
      s += base.toJSON().Substring(1); // drop 1st "{"
      return s;
    }


  }
}
