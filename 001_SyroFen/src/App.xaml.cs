using System;
using System.Linq;
using Telbero.Framework.Interface.Common;
using SyroFen.Data;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Telerik.XamarinForms.Chart;
using Telbero.Framework.Logging;
using Xamarin.Forms;


namespace SyroFen
{
    public partial class App : Application
    {

        public App()
        {
            InitializeComponent();
            CrashHandle();
            var mainPage = new SplashPage(this);
            MainPage = mainPage;
            TelerikConfiguration.Initialize(TelerikConfiguration.GetAvailableProducts().Where(p => p.Product == LibraryProduct.Chart).ToList(), "YOUR_TELERIK_LICENSE_KEY");
        }

        void CrashHandle()
        {
            try
            {
                AppCenter.Start("ios=" + ConfigSettings.AppSettings("iOSCrash") + ";" + "android=" + ConfigSettings.AppSettings("AndroidCrash") + ";",

                       typeof(Analytics), typeof(Crashes));
                AppCenter.CrashesEnabled = true;

            }
            catch (Exception)
            {
                // No LOG
            }
        }

        async public void OpenMainView()
        {
            if (MobileApp.PCSE)
            {
                MainPage = new PCSEMainView(this);
            }
            else
            {
                MainPage = new MainPage(this);
            }
        }
    }
}
