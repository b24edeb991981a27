/*
 * Holds a quantity and a sign, both kept as text strings.
 */
using System.Web;

namespace solmevel
{
    public class Product
    {
        public string Quantity { get; set; }
        public string Sign { get; set; }
    }
}
