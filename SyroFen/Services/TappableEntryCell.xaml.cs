/*
 * A ViewCell whose content comes wholly from compiled XAML; the constructor only loads it.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SyroFen.Services;

namespace SyroFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TappableEntryCell : Xamarin.Forms.ViewCell
    {
        public TappableEntryCell()
        {
            InitializeComponent();
        }
    }
}
