/*
 * Page whose constructor builds its XAML-declared view and then asks a platform-specific service
 * to switch the screen to landscape, while its share and stop-recording click handlers only write
 * a fixed line to the console.
 */
using System;
using SyroFen.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            // Creates the controls declared in the page's XAML markup.
            InitializeComponent();

            // The native implementation is looked up through DependencyService each time the page
            // is built, and the string picks which native task runs.
            DependencyService.Get<INativeTasks>().ExecuteTask("screenorientationLandscape");
        }

        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            
        }

        private void OnEntryChanged(object sender, EventArgs e)
        {
        }

        public void OnShareButtonClicked(object sender, EventArgs args)
        {
            Console.WriteLine("bimeli");
        }

        public void StopRecordingClicked(object sender, EventArgs args)
        {
            Console.WriteLine("bimeli");
        }
    }
}
