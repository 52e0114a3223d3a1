/*
 * Defines the Schloss kind of numbered record. StammNummer does all reading, writing and
 * defaulting, and this class adds only the section name, a largest number of 100 and a factory.
 * Without a default name, its rows have three columns.
 */
namespace Kassa
{
    #region Schloss
    /// <summary>
    /// One operator lock (Kellnerschloss). Only the IStamm members are used.
    /// </summary>
    public class StammSchloss : StammNummer
    {
        public const string strSection = "Schloss";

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
                return 100;
            }
        }

        public override IStamm neu(int _Index)
        {
            return new StammSchloss(_Index);
        }

        public StammSchloss() : base(0)
        {
        }

        public StammSchloss(int s) : base(s)
        {
        }
    }

    #endregion //Schloss
}
