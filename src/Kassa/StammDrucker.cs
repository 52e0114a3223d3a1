namespace Kassa
{
    #region Drucker
    /// <summary>
    /// One printer of the register (numbered 1-based by Value; FileStamm.Init creates printer 0). Only the IStamm members are used.
    /// </summary>
    public class StammDrucker : StammNummer
    {
        public const string strSection = "Drucker";

        protected override string strSektion
        {
            get
            {
                return strSection;
            }
        }


        public override int Max
        {
            get
            {
                return 10;
            }
        }

        public override IStamm neu(int _Index)
        {
            return new StammDrucker(_Index);
        }

        public StammDrucker() : base(0)
        {
        }

        public StammDrucker(int s) : base(s)
        {
        }
    }

    #endregion //Drucker
}
