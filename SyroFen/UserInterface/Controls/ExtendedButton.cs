/*
 * Adds vertical and horizontal content alignment to a Forms button as bindable properties, both
 * centred by default.
 */
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
	public class ExtendedButton : Button
	{
		public TextAlignment VerticalContentAlignment
		{
			get { return (TextAlignment)GetValue(VerticalContentAlignmentProperty); }
			set { SetValue(VerticalContentAlignmentProperty, value); }
		}

		public TextAlignment HorizontalContentAlignment
		{
			get { return (TextAlignment)GetValue(HorizontalContentAlignmentProperty); }
			set { SetValue(HorizontalContentAlignmentProperty, value); }
		}

		/// <summary>
		/// The generic Create overload takes the property name from the expression, keeping it
		/// matched to the property; binding defaults to one-way.
		/// </summary>
		public static readonly BindableProperty VerticalContentAlignmentProperty =
			BindableProperty.Create<ExtendedButton, TextAlignment>(p => p.VerticalContentAlignment, TextAlignment.Center, BindingMode.OneWay);

		public static readonly BindableProperty HorizontalContentAlignmentProperty =
			BindableProperty.Create<ExtendedButton, TextAlignment>(p => p.HorizontalContentAlignment, TextAlignment.Center, BindingMode.OneWay);
	}
}
