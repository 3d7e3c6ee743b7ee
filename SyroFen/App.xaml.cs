/*
 * Loads the application's XAML, then configures the Telerik chart library.
 */
using System.Linq;
using Telerik.XamarinForms.Chart;
using Xamarin.Forms;


namespace SyroFen
{
    public partial class App : Application
    {

        void InitializeApp()
        {
            InitializeComponent();
            // Filters the available products so that only Chart is initialized.
            TelerikConfiguration.Initialize(TelerikConfiguration.GetAvailableProducts().Where(p => p.Product == LibraryProduct.Chart).ToList(), "YOUR_TELERIK_LICENSE_KEY");
        }
    }
}
