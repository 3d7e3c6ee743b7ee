/*
 * Picks the app's first screen from the Bluetooth adapter's state and rebuilds it on each resume.
 * The adapter given to the constructor is kept in a static field that later page creation reads,
 * so it must be set before StartWithBluetoothCheck runs. Missing hardware, missing LE support or
 * disabled Bluetooth each lead to a BluetoothUnavailablePage; otherwise a splash page or the
 * device list becomes MainPage. Sleep and resume both leave an open measurement chart alone, so a
 * running measurement keeps its connection.
 */
using System.Linq;
using Robotics.Mobile.Core.Bluetooth.LE;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using SyroFen.Services;
using Plugin.DeviceOrientation;
using Plugin.DeviceOrientation.Abstractions;
using SyroFen.Pages;

namespace SyroFen
{
	public partial class App : Application
	{
		public static IAdapter Adapter = null;
		public Page mainPage;
        RALVIDORDeviceListing deviceListing;

		public App(IAdapter adapter)
		{
			Adapter = adapter;
			InitializeApp();
			StartWithBluetoothCheck();
		}

		protected override void OnStart()
		{
			base.OnStart();
			AppCenter.Start("ios={ios-app-secret};android={android-app-secret}", typeof(Analytics), typeof(Crashes));
			// Handle when your app starts
			DependencyService.Get<INotificationManager>().Initialize();

			if(Device.RuntimePlatform == Device.iOS ){

			CrossDeviceOrientation.Current.LockOrientation(DeviceOrientations.Portrait);
			}

		}

		protected override void OnResume()
		{
			base.OnResume();

			MessagingCenter.Send(this, "OnResume");

			// Resuming rebuilds the page stack, which would drop the chart, so the check is
			// skipped while measuring.
			if (!IsInMeasurementScreen())
			{
				StartWithBluetoothCheck();
			}

		}

		bool IsInMeasurementScreen()
		{
			// True only when MainPage is a navigation stack whose top page is the chart; the
			// splash or unavailable page counts as not measuring.
			return MainPage is NavigationPage && ((NavigationPage)MainPage).Pages.Last() is RALVIDORChartView;
		}

		protected override void OnSleep()
		{
			MessagingCenter.Send(this, "OnSleep");
			if (!IsInMeasurementScreen()){
				if (RALVIDORDevice.CurrentDevice != null)
				{
					RALVIDORDevice.CurrentDevice.Disconnect();
				}
			}

			base.OnSleep();
		}

		void StartWithBluetoothCheck()
		{
			if (Device.OS != TargetPlatform.WinPhone)
			{
				// The resource culture is set before any page is built, so new pages show text in
				// the device's language.
				RALVIDORRes.Culture = DependencyService.Get<IGlobalization>().GetCurrentCultureInfo();
			}

			if (!Adapter.HasBluetooth)
				MainPage = new BluetoothUnavailablePage(BluetoothUnavailablePage.BluetoothMissingCause.BluetoothMissing);
			else if (!Adapter.HasBLESupport)
				MainPage = new BluetoothUnavailablePage(BluetoothUnavailablePage.BluetoothMissingCause.LESupportMissing);
			else if (!Adapter.BluetoothIsEnabled)
				MainPage = new BluetoothUnavailablePage(BluetoothUnavailablePage.BluetoothMissingCause.BluetoothDisabled);
			else
				CreateSyroFenPages();
		}

		void CreateSyroFenPages()
		{
			// mainPage is null only before the first splash, so on non-iOS platforms the splash
			// shows once per process and later resumes go straight to a new device list.
			if (Device.OS != TargetPlatform.iOS && mainPage == null)
			{
				mainPage = new SplashPage(this);
				MainPage = mainPage;
			}
			else
			{
				OpenMainView();
			}
		}


     

		public void OpenMainView()
		{
			deviceListing = new RALVIDORDeviceListing(App.Adapter);
			mainPage = new NavigationPage(new RALVIDORDeviceList(deviceListing));
			MainPage = mainPage;
		}
	}
}
