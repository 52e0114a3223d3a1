namespace Kassa
{
    /// <summary>
    /// Payment type. The values are slot numbers of BetragArr and the Index of StammZahlArt, so
    /// they run from 0 without gaps; none stands for "no payment type".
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
        LIEFERSCHEIN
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

    /// <summary>
    /// Cash class of a line or payment, used to split totals into cash, non-cash, other (vouchers,
    /// till), delivery note. alle is the filter value "any"; unbekannt the unset value.
    /// (Department master data has its own StammSparte.BarTyp.)
    /// </summary>
    public enum BarTyp
    {
        unbekannt,
        BAR,
        UNBAR,
        SONSTIGE,
        LIEFER,
        alle
    }

    /// <summary>
    /// Kind of report or list a journal read is made for (AbrFilter.abrTyp); it steers the
    /// pre-filter and the result shape in FileBon.readBonFile.
    /// </summary>
    public enum AbrTyp
    {
        ALLES,
        BONLIST,
        EINZELBON,
        JOURNAL,
        BEDIENER,
        BEREICHE,
        BEREICHLIST,
        DETAIL,
        SPARTE,
        SUMME_TAEGLICH,
        LAGER,
        LAGER_ANF,
        LAGER_ZUG
    }

    /// <summary>
    /// Kind of card-terminal transaction of a payment.
    /// </summary>
    public enum ECRArt
    {
        Kauf
    }
}
