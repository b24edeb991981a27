/*
 * Plain data holder with SKlep, Produkt and Stan as string properties.
 */
using System.Web;

namespace solmevel
{
    public class SklepProdukt
    {
        public string SKlep { get; set; }
        public string Produkt { get; set; }
        public string Stan { get; set; }
    }
}
