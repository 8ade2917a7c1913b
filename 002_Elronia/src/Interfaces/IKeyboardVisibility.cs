/*
 * Raises events before and after the keyboard shows or hides, with the show events carrying a
 * double, and can hide the keyboard or clear handlers.
 */
using System;

namespace Elronia.Interfaces
{
    public interface IKeyboardVisibility
    {
        event EventHandler<double> KeyboardShowing;
        event EventHandler<EventArgs> KeyboardHiding;
        event EventHandler<double> KeyboardDidShow;
        event EventHandler<EventArgs> KeyboardDidHide;

        void HideKeyboard();

        void ClearEventHandlers();
    }
}
