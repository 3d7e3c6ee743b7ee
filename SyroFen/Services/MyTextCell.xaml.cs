/*
 * A list cell whose four properties pass straight through to two labels defined in its XAML. Reads
 * and writes of text and colour go directly to TextLabel and DetailLabel, with no copy kept in the
 * cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyTextCell : ViewCell
    {
        public MyTextCell()
        {
            // Must run before any property is used, since it creates the labels every getter and
            // setter dereferences.
            InitializeComponent();
        }


        /// <summary>
        /// Plain CLR properties rather than bindable ones, so XAML bindings cannot target them.
        /// </summary>
        public string Text
        {
            get
            {
                return TextLabel.Text;
            }
            set
            {
                TextLabel.Text = value;
            }
        }

        public string Detail
        {
            get
            {
                return DetailLabel.Text;
            }
            set
            {
                DetailLabel.Text = value;
            }
        }

        public Color TextColor
        {
            get
            {
                return TextLabel.TextColor;
            }
            set
            {
                TextLabel.TextColor = value;
            }
        }

        public Color DetailColor
        {
            get
            {
                return DetailLabel.TextColor;
            }
            set
            {
                DetailLabel.TextColor = value;
            }
        }
    }
}
