/*
 * Defines the Schedule kind of numbered record for StammNummer, which does the CSV work. Its
 * default-name prefix gives it the four-column header that includes Name.
 */
namespace Kassa
{
    #region Schedule
    /// <summary>
    /// One price level (Preisebene) that function locks name by Display.
    /// </summary>
    public class StammSchedule : StammNummer
    {
        public const string strSection = "Schedule";

        protected override string strSektion
        {
            get
            {
                return strSection;
            }
        }

        /// <summary>
        /// Example: Default(4) names record 4 "Preisebene 5".
        /// </summary>
        protected override string strNameVorgabe
        {
            get
            {
                return "Preisebene";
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
            return new StammSchedule(_Index);
        }

        public StammSchedule() : base(0)
        {
        }

        public StammSchedule(int s) : base(s)
        {
        }
    }

    #endregion //Schedule
}
