/*
 * Defines the Schank kind of numbered record. StammNummer does all reading, writing and
 * defaulting, and this class adds only the section name, a largest number of 100 and a factory.
 * Without a default name, its rows have three columns.
 */
namespace Kassa
{
    #region Schank
    /// <summary>
    /// One drink dispensing system (Schankanlage). Only the IStamm members are used.
    /// </summary>
    public class StammSchank : StammNummer
    {
        public const string strSection = "Schank";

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
            return new StammSchank(_Index);
        }

        public StammSchank() : base(0)
        {
        }

        public StammSchank(int s) : base(s)
        {
        }
    }

    #endregion //Schank
}
