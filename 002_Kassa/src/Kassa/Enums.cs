namespace Kassa
{
    /// <summary>
    /// Payment type. The values are slot numbers of BetragArr and the Index of StammZahlArt, so
    /// they run from 0 without gaps; none (also written Keine) stands for "no payment type".
    /// </summary>
    public enum ZahlArt
    {
        none,
        BAR,
        KARTE,
        BANKCARD,
        CREDITCARD,
        GUTSCHEIN,
        EINLADUNG,
        RECHNUNG,
        LIEFERSCHEIN,
        Keine = none
    }

    /// <summary>
    /// Kind of area a receipt is booked on; the values index arrays of Stamm.MAXBEREICH entries.
    /// </summary>
    public enum BereichArt
    {
        BAR,
        Tisch,
        Kunde,
        Zimmer,
        Auftrag,
        Lieferschein,
        Keiner
    }

    /// <summary>
    /// VAT class; the first five values are the slots of the receipt amounts (BetragArr).
    /// </summary>
    public enum MwstTyp
    {
        Normal,
        Erm1,
        Erm2,
        Null,
        Besonders,
        NormalNachsicht
    }
}
