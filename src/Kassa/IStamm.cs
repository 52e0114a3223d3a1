namespace Kassa
{
    /// <summary>
    /// One master-data record of a *.prg section. FileStamm reads, writes and copies every
    /// section only through these members.
    /// </summary>
    public interface IStamm
    {
        IStamm neu(int _Index);
        bool Exist { get; set; }
        bool Enable { get; set; }
        int Index { get; set; }
        int Min { get; }
        int Max { get; }
        int Value { get; set; }
        string Section(LayoutFilter filt);
        bool bLayout { get; }
        bool bLocalFile { get; }
        string CsvHead { get; }
        string CsvHeadKurz { get; }
        string CsvFlagHead { get; }
        string toCSV();
        string toCSVKurz();
        void fromCSV(string[] str, int off, int[] ind);
        void Default(int i);
        void Copy(IStamm o);
    }

    /// <summary>
    /// Which layout a section belongs to: the register's own screen or the mobile devices.
    /// </summary>
    public enum LayoutFilter { local, mobile }
}
