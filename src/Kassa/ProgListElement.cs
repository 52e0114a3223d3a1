using System.Collections.Generic;

namespace Kassa
{
    /// <summary>
    /// Eintrag einer ProgList: wegen der Einfachheit global im Kassa Namespace (mini-MFC-Style)
    /// </summary>
    public class ProgListElement
    {
        public List<IStamm> Daten;
        public ProgListElement()
        {
            Daten = new List<IStamm>();
        }
            
        public ProgListElement(string S)
        {
            Daten = new List<IStamm>();
            this.Section = S;
        }
        public string Section { get; set; }
    }
}
