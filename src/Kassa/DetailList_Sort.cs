using System;
using System.Collections.Generic;

namespace Kassa
{
  /// <summary>
  /// Eine Sortierfunktion
  /// </summary>
  public class DetailList_Sort : IComparer<DetailItem>
  {
    /// <summary>
    /// When set, rows are grouped by date (year, month, day) before the chosen sort key is applied.
    /// </summary>
    public bool bTaeglich;

    public enum Sort
    {
      SPA = 0,
      PLU = 1,
      NAME = 2,
      MENGE = 3,
      SUMME = 4
    };

    public DetailList_Sort.Sort sort;
    /// <summary>
    /// Diese Funktion liefert -1,0 oder 1 (wie compareTo)
    /// je nachdem ob x vor,gleich oder nach y sortiert wird
    /// Sortierung nach spaNummer,pluNr , danach evtl. nach Rest:
    /// Storno am ende, Text nach HAUS
    /// </summary>
    /// <param name="x">erster Artikel</param>
    /// <param name="y">zweiter Artikel</param>
    /// <returns></returns>
    public int Compare(DetailItem x, DetailItem y)
    {

      if (x == null)
      {

        if (y != null)
        {
          // A null item sorts ahead of every non-null item, and two nulls are equal.
          return -1;  //null kommt immer nach ganz vorne ...
        }

        return 0;
      }

      if (y == null)
      {
        return 1;
      }
      // A filter row sorts before every other row; two filter rows are equal.
      if (x.typ == DetailItem.Typ.Filter) { return y.typ == DetailItem.Typ.Filter ? 0 : -1; }
      if (y.typ == DetailItem.Typ.Filter) { return 1; }
      //Soll nach Tagen sortiert werden? 
      if (bTaeglich)
      {
        //Dann zuerst nach Tag, Monat, Jahr... 
        if (x.Year != y.Year)
        {
          return (x.Year - y.Year);
        }
        if (x.Month != y.Month)
        {
          return (x.Month - y.Month);
        }
        if (x.Day != y.Day)
        {
          return (x.Day - y.Day);
        }
      }

      //Training geht immer nach ganz unten....
      if (x.TRAINING && !y.TRAINING) { return +1; }
      if (!x.TRAINING && y.TRAINING) { return -1; }



      if (sort == Sort.SPA)  //Sortiert wird nach SPA
      {
        if (x.SpaNummer != y.SpaNummer) { return (x.SpaNummer - y.SpaNummer); }
        if (x.PluNummer != y.PluNummer) { return (x.PluNummer - y.PluNummer); }
        if (x.PreisEbene != y.PreisEbene) { return (x.PreisEbene - y.PreisEbene); }
        if (x.EPreis != y.EPreis) { return (x.EPreis - y.EPreis); }
        // After the tie-breaking price level and unit price, voided rows come before non-voided
        // ones, then house items before others.
        if (x.STORNO && !y.STORNO) { return -1; }
        if (!x.STORNO && y.STORNO) { return 1; }
        if (x.HAUS && !y.HAUS) { return -1; }
        if (!x.HAUS && y.HAUS) { return 1; }
      }

      if (sort == Sort.PLU)  //Sortiert wird nach PLU
      {
        if (x.PluNummer != y.PluNummer) { return (x.PluNummer - y.PluNummer); }
        if (x.SpaNummer != y.SpaNummer) { return (x.SpaNummer - y.SpaNummer); }
        if (x.PreisEbene != y.PreisEbene) { return (x.PreisEbene - y.PreisEbene); }
        if (x.EPreis != y.EPreis) { return (x.EPreis - y.EPreis); }
        if (x.STORNO && !y.STORNO) { return -1; }
        if (!x.STORNO && y.STORNO) { return 1; }
        if (x.HAUS && !y.HAUS) { return -1; }
        if (!x.HAUS && y.HAUS) { return 1; }
      }

      if (sort == Sort.NAME)  //Sortiert wird nach NAME
      {
        int h;
        h = x.Name.CompareTo(y.Name);
        if (h != 0) { return h; }
        if (x.PluNummer != y.PluNummer) { return (x.PluNummer - y.PluNummer); }
        if (x.SpaNummer != y.SpaNummer) { return (x.SpaNummer - y.SpaNummer); }
        if (x.PreisEbene != y.PreisEbene) { return (x.PreisEbene - y.PreisEbene); }
        if (x.EPreis != y.EPreis) { return (x.EPreis - y.EPreis); }
        if (x.STORNO && !y.STORNO) { return -1; }
        if (!x.STORNO && y.STORNO) { return 1; }
        if (x.HAUS && !y.HAUS) { return -1; }
        if (!x.HAUS && y.HAUS) { return 1; }
      }

      if (sort == Sort.MENGE)  //wird nach Menge sortiert ........
      {
        long xx, yy;
        // Quantities flagged STK3KOM are stored with three decimals, so both are compared in
        // thousandths: 2500 (2.5) lies above a plain 2 (2000).
        xx = (x.Stk * (x.STK3KOM ? 1L : 1000L));
        yy = (y.Stk * (y.STK3KOM ? 1L : 1000L));
        // Reversed operands put the largest quantity first, unlike every other key, which sorts
        // ascending.
        if (xx != yy) { return yy.CompareTo(xx); }
        if (x.PluNummer != y.PluNummer) { return (x.PluNummer - y.PluNummer); }
        if (x.SpaNummer != y.SpaNummer) { return (x.SpaNummer - y.SpaNummer); }
        if (x.PreisEbene != y.PreisEbene) { return (x.PreisEbene - y.PreisEbene); }
        if (x.EPreis != y.EPreis) { return (x.EPreis - y.EPreis); }
        if (x.STORNO && !y.STORNO) { return -1; }
        if (!x.STORNO && y.STORNO) { return 1; }
        if (x.HAUS && !y.HAUS) { return -1; }
        if (!x.HAUS && y.HAUS) { return 1; }
      }

      if (sort == Sort.SUMME) //summe
      {
        if (x.BetragEPreis != y.BetragEPreis) { return x.BetragEPreis.CompareTo(y.BetragEPreis); }
        if (x.PluNummer != y.PluNummer) { return (x.PluNummer - y.PluNummer); }
        if (x.SpaNummer != y.SpaNummer) { return (x.SpaNummer - y.SpaNummer); }
        if (x.PreisEbene != y.PreisEbene) { return (x.PreisEbene - y.PreisEbene); }
        if (x.EPreis != y.EPreis) { return (x.EPreis - y.EPreis); }
        if (x.STORNO && !y.STORNO) { return -1; }
        if (!x.STORNO && y.STORNO) { return 1; }
        if (x.HAUS && !y.HAUS) { return -1; }
        if (!x.HAUS && y.HAUS) { return 1; }
      }
      // Rows equal on every key, or a sort value outside the enum, give 0.
      return 0;

    }

  }
}
