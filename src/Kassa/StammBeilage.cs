/*
 * Defines the side-item master record as a StammNummer with the section name "Beilage", the
 * default name "Beilage", an upper bound of 50000 and a neu factory that creates further
 * StammBeilage records for a given index.
 */
namespace Kassa
{
    #region Beilage
    /// <summary>
    /// One side item / additional text (Beilage) that keys and function locks name by Display.
    /// </summary>
    public class StammBeilage : StammNummer
    {
        public const string strSection = "Beilage";

        protected override string strSektion
        {
            get
            {
                return strSection;
            }
        }

        protected override string strNameVorgabe
        {
            get
            {
                return "Beilage";
            }
        }

        public override int Max
        {
            get
            {
                return 50000;
            }
        }

        public override IStamm neu(int _Index)
        {
            return new StammBeilage(_Index);
        }

        /// <summary>
        /// The parameterless form starts the record at index 0 through the base constructor.
        /// </summary>
        public StammBeilage() : base(0)
        {
        }

        public StammBeilage(int s) : base(s)
        {
        }
    }

    #endregion //Beilage
}
