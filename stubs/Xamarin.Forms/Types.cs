// Stand-in for Xamarin.Forms (no registry serves it): the value types and enums that pages and XAML use.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public readonly record struct Color(double R, double G, double B, double A)
    {
        public Color(double value) : this(value, value, value, 1) { }

        public static Color Default { get; } = new Color(-1, -1, -1, -1);

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB.
        public static Color FromHex(string hex)
        {
            // Xamarin.Forms returns Color.Default for strings shorter than three digits. This stub
            // has no such check, so an empty string or non-hex characters make uint.Parse throw
            // FormatException.
            hex = hex.TrimStart('#');
            if (hex.Length <= 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            var argb = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            return new Color((argb >> 16 & 255) / 255.0, (argb >> 8 & 255) / 255.0, (argb & 255) / 255.0, hex.Length == 8 ? (argb >> 24) / 255.0 : 1);
        }
    }

    public readonly record struct Thickness(double Left, double Top, double Right, double Bottom)
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public readonly record struct Rectangle(double X, double Y, double Width, double Height);

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength(double Value, GridUnitType GridUnitType)
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public static GridLength Auto { get; } = new GridLength(1, GridUnitType.Auto);
        public static GridLength Star { get; } = new GridLength(1, GridUnitType.Star);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly record struct LayoutOptions(LayoutAlignment Alignment, bool Expands)
    {
        public static LayoutOptions Start { get; } = new LayoutOptions(LayoutAlignment.Start, false);
        public static LayoutOptions Center { get; } = new LayoutOptions(LayoutAlignment.Center, false);
        public static LayoutOptions End { get; } = new LayoutOptions(LayoutAlignment.End, false);
        public static LayoutOptions Fill { get; } = new LayoutOptions(LayoutAlignment.Fill, false);
        public static LayoutOptions StartAndExpand { get; } = new LayoutOptions(LayoutAlignment.Start, true);
        public static LayoutOptions CenterAndExpand { get; } = new LayoutOptions(LayoutAlignment.Center, true);
        public static LayoutOptions EndAndExpand { get; } = new LayoutOptions(LayoutAlignment.End, true);
        public static LayoutOptions FillAndExpand { get; } = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public sealed class Keyboard
    {
        Keyboard() { }
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public readonly record struct Font(double FontSize);

    public enum NamedSize { Micro, Medium, Large }

    public enum TextAlignment { Start, Center, End }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1 }

    public enum LineBreakMode { WordWrap, TailTruncation }

    public enum Aspect { AspectFit, AspectFill }

    public enum StackOrientation { Vertical, Horizontal }

    public enum TableIntent { Settings, Data }

    public enum ConstraintType { RelativeToParent }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        PositionProportional = 3,
        All = 15
    }

    public enum FlexDirection { Row, Column }

    public enum FlexAlignItems { Stretch, Center }

    public enum FlexAlignSelf { Auto, Center }

    public enum FlexJustify { Start, SpaceEvenly }
}
