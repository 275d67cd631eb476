namespace Xilium.CefGlue
{
	/// <summary>
	/// Implement this interface to handle printing on Linux. Each browser will have
	/// only one print job in progress at a time. The methods of this class will be
	/// called on the UI thread.
	/// </summary>
	public abstract class CefPrintHandler
    {
    }
}
