/*
 * Waits two seconds after building the page, then has the app open its main view.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyroFen
{
    public partial class SplashPage : ContentPage
    {
        public SplashPage(App app)
        {
            InitializeComponent();
            // Not awaited, so the constructor returns immediately.
            DelayStart(app);
		}
        async void DelayStart(App app)
        {
            await Task.Delay(2000);
            app.OpenMainView();
        }
    }
}
