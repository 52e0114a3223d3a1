/*
 * Defines the customer-display master record as a StammNummer with the section name "Display", an
 * upper bound of 10 and a neu factory that creates further StammDisplay records for a given index.
 */
namespace Kassa
{
    #region Display
    /// <summary>
    /// One customer display (FileStamm.Init creates 10). Only the IStamm members are used.
    /// </summary>
    public class StammDisplay : StammNummer
    {
        public const string strSection = "Display";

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
            return new StammDisplay(_Index);
        }

        public StammDisplay() : base(0)
        {
        }

        public StammDisplay(int s) : base(s)
        {
        }
    }

    #endregion //Display
}
