/*
 * Reports whether the process runs on macOS; the control itself is never read.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MailClient.Common.UI;

public static class ControlExtensions
{
	public static bool IsRunningOnMac(this Control control)
	{
		return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
	}
}
