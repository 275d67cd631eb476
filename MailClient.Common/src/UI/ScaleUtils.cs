using System;
using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI;

/// <summary>
/// Scaling between logical sizes at 96 DPI and a control's device pixels.
/// </summary>
public static class ScaleUtils
{
	/// <summary>
	/// The control's DPI over 96 in each direction; 1.5 at 144 DPI.
	/// </summary>
	public static SizeF GetScaleFactor(Control control)
	{
		using var g = control.CreateGraphics();
		return new SizeF(g.DpiX / 96f, g.DpiY / 96f);
	}

	public static int Scale(Control control, int value)
	{
		return (int)Math.Round(value * GetScaleFactor(control).Width);
	}
}
