namespace Kassa
{
    /// <summary>
    /// What a function-lock key (KEY.ID.FKT_ENABLE) switches; stored as the key's Mode.
    /// </summary>
    public enum EnableArt
    {
        PLU,
        Sparte,
        ZusatzText,
        Bediener,
        Preisebene,
        Drucker
    }

    /// <summary>
    /// What an article key (KEY.ID.FIX_ARTIKEL) books; stored as the key's Mode, in the order of
    /// KEY.ArtikelTasteModes (mode 0 is the PLU key).
    /// </summary>
    public enum ArtikelArt
    {
        PLU,
        SPARTE,
        BEILAGE
    }

    /// <summary>
    /// The System setting SplitMode ("APP-SplitterAnzahl", default 0); only cast from and to int.
    /// </summary>
    public enum SplitMode
    {
    }
}
