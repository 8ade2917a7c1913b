/*
 * Relays keyboard show and hide notifications from MainActivity.LayoutListener to shared-code
 * subscribers, passing the keyboard height when it shows.
 */
using System;
using Elronia.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Elronia.Droid.DependencyServices.KeyboardVisibility_Droid))]
namespace Elronia.Droid.DependencyServices {
	public class KeyboardVisibility_Droid : IKeyboardVisibility {
		public KeyboardVisibility_Droid() {
			// Subscribes to the static listener, and nothing here unsubscribes, so each instance
			// stays attached.
			MainActivity.LayoutListener.Showing += OnKeyboardShowing;
			MainActivity.LayoutListener.Hiding += OnKeyboardHiding;
		}

		public event EventHandler<double> KeyboardShowing;
		public event EventHandler<EventArgs> KeyboardHiding;

		public event EventHandler<double> KeyboardDidShow;
		public event EventHandler<EventArgs> KeyboardDidHide;

		private bool _areEventHandlersAttached;

		public void ClearEventHandlers() {
			// Removes only the shared-code handlers; the listener subscription stays in place.
			KeyboardShowing = null;
			KeyboardHiding = null;
		}

		public void OnKeyboardShowing(object sender, double height) {
			KeyboardShowing?.Invoke(this, height);
		}

		public void OnKeyboardHiding(object sender, EventArgs e) {
			KeyboardHiding?.Invoke(this, null);
		}

		public void HideKeyboard() {
			// Raises the hiding event only; nothing here dismisses the soft keyboard.
			KeyboardHiding?.Invoke(this, null);
		}
	}
}
