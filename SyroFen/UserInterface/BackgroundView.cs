using Xamarin.Forms;

namespace SyroFen
{
	// The pages' background with the RALVIDOR logo (the art is a blank placeholder in the head's drawables).
	public class BackgroundView : Grid
	{
		public Image Logo { get; }

		public BackgroundView()
		{
			// A plain string converts to a file image source, looked up by name on each platform.
			Logo = new Image { Source = "logo" };
			Children.Add(Logo);
		}
	}
}
