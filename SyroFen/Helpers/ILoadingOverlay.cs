/*
 * Contract for showing an overlay with a text message and hiding it again.
 */
namespace SyroFen
{
    public interface ILoadingOverlay
    {
        void Show(string text);

        void Hide();
    }
}
