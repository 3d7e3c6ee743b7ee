// Stand-in for Telerik UI for Xamarin's licence registration (served by no registry): it records the products and the key
// and never reports a key as valid, so the licence check stays in force.
using System.Collections.Generic;
using System.Linq;

namespace Telerik.XamarinForms.Chart
{
    public enum LibraryProduct
    {
        Chart
    }

    public class LibraryProductInfo
    {
        public LibraryProduct Product { get; set; }
    }

    public static class TelerikConfiguration
    {
        public static IList<LibraryProductInfo> Products { get; private set; } = new List<LibraryProductInfo>();
        public static string Key { get; private set; }

        public static IEnumerable<LibraryProductInfo> GetAvailableProducts()
        {
            return new[] { LibraryProduct.Chart }.Select(p => new LibraryProductInfo { Product = p });
        }

        public static void Initialize(IList<LibraryProductInfo> products, string key)
        {
            Products = products;
            Key = key;
        }
    }
}
