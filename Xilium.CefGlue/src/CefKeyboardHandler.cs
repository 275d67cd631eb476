namespace Xilium.CefGlue
{
	/// <summary>
	/// Implement this interface to handle events related to key press (keyboard) events.
	/// The methods of this class will be called on the UI thread.
	/// </summary>
	public abstract class CefKeyboardHandler
	{
		/// <summary>
		/// Called before a keyboard event is sent to the renderer. |event| contains
		/// information about the keyboard event. |osEvent| is the operating system
		/// event message, if any. Return true if the event was handled or false
		/// otherwise. If the event will be handled in OnKeyEvent() as a keyboard
		/// shortcut set |isKeyboardShortcut| to true and return false.
		/// </summary>
		protected virtual bool OnPreKeyEvent (CefBrowser browser, CefKeyEvent keyEvent, System.IntPtr os_event, out bool isKeyboardShortcut)
		{
			// The out flag must be assigned before returning; false keeps the key from being
			// treated as a shortcut.
			isKeyboardShortcut = false;
			return false;
		}

		/// <summary>
		/// Called after the renderer and JavaScript in the page has had a chance to
		/// handle the event. |event| contains information about the keyboard event.
		/// |osEvent| is the operating system event message, if any. Return true if the
		/// keyboard event was handled or false otherwise.
		/// </summary>
		protected virtual bool OnKeyEvent (CefBrowser browser, CefKeyEvent keyEvent, System.IntPtr osEvent)
		{
			// False means the key was not handled.
			return false;
		}
	}
}
