/*
 * Lists nearby Bluetooth LE devices from a shared device listing and opens a device page when one
 * is tapped. Each time the page appears it disconnects any current device, clears the list and
 * scans again. Scan state from the listing drives IsBusy and the pull-to-refresh spinner. The
 * isTopPage flag records whether this page is showing, and it gates both navigation and PopToRoot.
 */
using System;
using System.Threading.Tasks;
using Robotics.Mobile.Core.Bluetooth.LE;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
	public partial class RALVIDORDeviceList : ContentPage
	{
		RALVIDORDeviceListing ralvidorDeviceListing;
		Command refreshCommand;
		bool isTopPage = false;

		/// <summary>
		/// Built on first read; it runs StartScanning and can run only while IsBusy is false.
		/// </summary>
		public Command RefreshCommand => refreshCommand ?? (refreshCommand = new Command(StartScanning, () => !IsBusy));

		public RALVIDORDeviceList (RALVIDORDeviceListing ralvidorDeviceListing)
		{
			InitializeComponent ();

			Title = RALVIDORRes.DeviceListTitle;
			NavigationPage.SetBackButtonTitle(this, RALVIDORRes.Back);

			this.ralvidorDeviceListing = ralvidorDeviceListing;
			this.ralvidorDeviceListing.OnScanningToggled += RalvidorDeviceListing_OnScanningToggled;

			listView.ItemsSource = this.ralvidorDeviceListing.bleDevices;
			RescanButton.Clicked += delegate
			{
				ralvidorDeviceListing.Clear();
				StartScanning();
			};

			listView.Refreshing += delegate
			{
				ralvidorDeviceListing.Clear();
				StartScanning();
			};
		}

		/// <summary>
		/// The refresh spinner is cleared only when the scan stops, so it stays up while devices
		/// are still arriving.
		/// </summary>
		private void RalvidorDeviceListing_OnScanningToggled(bool isScanning)
		{
			if(!isScanning)
			{
				listView.IsRefreshing = false;
			}
			IsBusy = isScanning;
		}

		public void OnResume()
		{
			OnAppearing();
		}

		public void PopToRoot()
		{
			// If the flag is false, another page sits above this one, so the stack is popped back
			// to the root.
			if(!isTopPage)
			{
				Navigation.PopToRootAsync();
			}
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			isTopPage = false;
		}

		protected override void OnAppearing()
		{
			isTopPage = true;
			base.OnAppearing();

			if(RALVIDORDevice.CurrentDevice != null)
			{
				RALVIDORDevice.CurrentDevice.Disconnect();
			}

			// With no device IDs known yet, the scan starts after a one second delay; otherwise it
			// starts at once.
			if(ralvidorDeviceListing.bleDeviceIDs.Count == 0)
			{
				ralvidorDeviceListing.Clear();
				StartScanningDelayed();
			} else
			{
				ralvidorDeviceListing.Clear();
				StartScanning();
			}
		}

		async void StartScanningDelayed()
		{
			await Task.Delay(1000);
			StartScanning();
		}

		void StartScanning()
		{
			// The checks run in this order, and the first failure stops the spinner and skips the
			// scan; a permission that is not yet determined shows no alert.
			if (App.Adapter.BPermissionNotDetermined)
			{
				listView.IsRefreshing = false;
				return;
			}
			if (!App.Adapter.BPermissionAllowed)
			{
				DisplayAlert(RALVIDORRes.IOS13_BLUETOOTH_PERMISSION_MSG, null, RALVIDORRes.OK);
				listView.IsRefreshing = false;
				return;
			}
			if (!App.Adapter.HasBluetooth)
			{
				DisplayAlert(RALVIDORRes.BluetoothNoAdapter, null, RALVIDORRes.OK);
				listView.IsRefreshing = false;
				return;
			}
			if (!App.Adapter.BluetoothIsEnabled)
			{
				DisplayAlert(RALVIDORRes.BluetoothNotEnabled, null, RALVIDORRes.OK);
				listView.IsRefreshing = false;
				return;
			}

			if (!App.Adapter.HasBLESupport)
			{
				DisplayAlert(RALVIDORRes.BluetoothNoLESupport, null, RALVIDORRes.OK);
				listView.IsRefreshing = false;
				return;
			}

			ralvidorDeviceListing.StartScanning();
		}

		public async void OnItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			if (((ListView)sender).SelectedItem == null)
			{
				return;
			}

			ralvidorDeviceListing.StopScanning();

			await Task.Delay(100);

			lock(this)
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					// The flag is checked on the main thread, so a page that is no longer on top
					// never pushes a device view.
					if (isTopPage)
					{
						RALVIDORDeviceView deviceView = new RALVIDORDeviceView(e.SelectedItem as IDevice, this);
						await Navigation.PushAsync(deviceView);
						((ListView)sender).SelectedItem = null;
						isTopPage = false;
					}
				});
            }
		}
	}
}
