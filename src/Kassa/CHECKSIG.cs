namespace Kassa
{
    /// <summary>
    /// Which signature devices SignaturStatus.GetSignatur looks at: keine = every valid one, also
    /// when none is found; registriert = only devices registered with FinanzOnline.
    /// </summary>
    public enum CHECKSIG
    {
        keine,
        registriert
    }
}
