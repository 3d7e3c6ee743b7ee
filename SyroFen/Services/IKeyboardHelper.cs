/*
 * Single-method contract whose implementer hides the on-screen keyboard.
 */
namespace SyroFen.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
