/*
 * Shows a page explaining why Bluetooth can't be used: the constructor builds the XAML layout,
 * then puts the localized message matching the given cause into statusText.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
	public partial class BluetoothUnavailablePage : global::Xamarin.Forms.ContentPage
	{
        public enum BluetoothMissingCause
        {
            BluetoothMissing,
            LESupportMissing,
            BluetoothDisabled
        }

        public BluetoothUnavailablePage(BluetoothMissingCause reason)
        {
            // Must run before the switch, because it creates statusText from the XAML.
            InitializeComponent();

            // A cause value outside the three named ones matches no case and leaves statusText
            // unchanged.
            switch (reason)
            {
                case BluetoothMissingCause.BluetoothDisabled:
                    statusText.Text = RALVIDORRes.BluetoothNotEnabled;
                    break;
                case BluetoothMissingCause.BluetoothMissing:
                    statusText.Text = RALVIDORRes.BluetoothNoAdapter;
                    break;
                case BluetoothMissingCause.LESupportMissing:
                    statusText.Text = RALVIDORRes.BluetoothNoLESupport;
                    break;
            }
        }
	}
}
