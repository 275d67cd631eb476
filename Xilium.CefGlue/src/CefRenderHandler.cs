namespace Xilium.CefGlue
{
	/// <summary>
	/// Implement this interface to handle events when window rendering is disabled.
	/// The methods of this class will be called on the UI thread.
	/// </summary>
	public abstract class CefRenderHandler
	{
	}
}
