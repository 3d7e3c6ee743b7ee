// Stand-in for Xamarin.Forms (no registry serves it): the value types and enums that pages and XAML use.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public readonly record struct Color(double R, double G, double B, double A)
    {
        public Color(double r, double g, double b) : this(r, g, b, 1) { }
        public Color(double value) : this(value, value, value, 1) { }

        public static Color Default { get; } = new Color(-1, -1, -1, -1);

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB.
        public static Color FromHex(string hex)
        {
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
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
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
        readonly string name;
        Keyboard(string name) { this.name = name; }
        public static Keyboard Default { get; } = new Keyboard(nameof(Default));
        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));
        public override string ToString() => name;
    }

    public readonly record struct Font(double FontSize);

    public enum NamedSize { Default, Micro, Small, Medium, Large }

    public enum TextAlignment { Start, Center, End }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum Aspect { AspectFit, AspectFill, Fill }

    public enum StackOrientation { Vertical, Horizontal }

    public enum TableIntent { Menu, Settings, Form, Data }

    public enum ConstraintType { RelativeToParent, RelativeToView, Constant }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = 15
    }

    public enum FlexDirection { Row, RowReverse, Column, ColumnReverse }

    public enum FlexAlignItems { Stretch, Center, Start, End }

    public enum FlexAlignSelf { Auto, Stretch, Center, Start, End }

    public enum FlexJustify { Start, Center, End, SpaceBetween, SpaceAround, SpaceEvenly }
}
