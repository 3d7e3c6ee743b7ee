using System;
using System.Globalization;
using Xamarin.Forms;
using System.Resources;
using System.Reflection;
using Xamarin.Forms.Xaml;

namespace SyroFen
{
    /// <summary>
    /// Null, blank and any name starting with EMGZ310 all display as the fixed EMGZ310 name.
    /// </summary>
    public class EmptyStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = (string)value;
            if (str != null)
            {
				//replace all lines for EMGZ310 if sensor name is "EMGZ310" or begins with "EMGZ310". (New sensors begins with "EMGZ310-xx" but displays EMGZ310.ComAct)
                if (str.StartsWith("EMGZ310"))
                {
                    str = "EMGZ310.ComACT";
                }
            }

            if (string.IsNullOrWhiteSpace(str))
            {
                return "EMGZ310.ComACT";
            }
            return str;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("EmptyStringConverter is one-way");
        }
    }

    public class GuidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be a Guid; null fails the unboxing cast.
            return ((Guid)value).ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("GuidConverter is one-way");
        }
    }

    /// <summary>
    /// Localized Strings.
    /// </summary>
    [ContentProperty("Text")]
    public class ResxMarkupExtension : IMarkupExtension
    {
        readonly CultureInfo ci;

        /// <summary>
        /// Initializes a new instance of the <see cref="SyroFen.ResxMarkupExtension"/> class.
        /// </summary>
        public ResxMarkupExtension()
        {
            // The culture is read once, so a language change after construction is not picked up.
            ci = DependencyService.Get<IGlobalization>().GetCurrentCultureInfo();
        }

        /// <summary>
        /// Gets or sets the text to be localized from the resource file.
        /// </summary>
        /// <value>The text.</value>
        public string Text { get; set; }


		/// <summary>
		/// Returns the localized text, or the text itself when the resource file has no entry for it.
		/// </summary>
		public object ProvideValue(IServiceProvider serviceProvider)
		{
			// A missing key falls back to the key text itself, so the UI never shows null.
			if (Text == null)
			{
				return "";
			}

			var dicClass = typeof(ResxMarkupExtension);

			var resMgr = new ResourceManager(ResourceId, dicClass.GetTypeInfo().Assembly); //(Filename, despond Class)

			string ret = resMgr.GetString(Text, ci);
			if (ret == null)
				ret = Text;

			return ret;
		}

        const string ResourceId = "SyroFen.RALVIDORRes";

		/// <summary>
		/// Created on first use, so its culture is the one current at that moment. Unlike
		/// ProvideValue, a missing key returns null here.
		/// </summary>
		static ResxMarkupExtension Instance;
		ResourceManager resmgr;
		public static string GetString(string text)
		{
			if (Instance == null)
			{
				Instance = new ResxMarkupExtension();
				Instance.resmgr = new ResourceManager(ResourceId, typeof(ResxMarkupExtension).GetTypeInfo().Assembly);
			}
			return Instance.resmgr.GetString(text, Instance.ci);
		}
    }

	public class SerialConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return ConvertString((string)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("SerialConverter is one-way");
		}

		/// <summary>
		/// The last 6 characters are read as hex and shown as the last 4 decimal digits. For
		/// example, "…00ABCD" is 43981 and shows "3981". "1F" is 31 and shows "0031". Text that is
		/// not hex parses as 0 and shows "0000".
		/// </summary>
		public static string ConvertString(string idString)
		{
			string displayString = "unknown";
			try
			{
				var subPos = Math.Max(idString.Length - 6, 0); //we want the last 6 numbers of the ServiceID as serial
				displayString = idString.Substring(subPos);

				uint number = 0;
				uint.TryParse(displayString, System.Globalization.NumberStyles.HexNumber, CultureInfo.CurrentCulture, out number);
				displayString = string.Format("{0:D4}", number);
				displayString = displayString.Substring(displayString.Length - 4);
			}
			catch (Exception exc)
			{
				displayString = exc.ToString();
			}
			return displayString;
		}
	}
}
