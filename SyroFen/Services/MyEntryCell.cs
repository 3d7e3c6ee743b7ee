using System;
using Xamarin.Forms;

namespace SyroFen
{
    public class MyEntryCell : EntryCell
    {
        // Raised by the platform's cell renderer from its own done button.
        public event EventHandler MyCompleted;

        // Numeric keyboard with a minus sign.
        public bool Signed { get; set; }

        public bool IsFocused { get; private set; }

        /// <summary>
        /// Only records the state; nothing here moves the keyboard focus.
        /// </summary>
        public void SetFocus(bool focus)
        {
            IsFocused = focus;
        }
    }
}
