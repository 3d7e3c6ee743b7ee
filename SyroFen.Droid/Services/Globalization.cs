/*
 * Supplies the current culture to shared code through the Forms dependency service. It converts
 * the Android default locale to a .NET culture name and falls back to English when .NET rejects
 * that name.
 */
using Android;
using Android.Content;
using System;
using System.Globalization;
[assembly: Xamarin.Forms.Dependency(typeof(SyroFen.Globalization))]

namespace SyroFen
{
    public class Globalization : IGlobalization
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = Java.Util.Locale.Default.ToString().Replace("_", "-");          // turns "en_US" into "en-US"
            try
            {
                return new CultureInfo(netLanguage);
            }
            catch (Exception)
            {
                return new CultureInfo("en");
            }
        }
    }
}
