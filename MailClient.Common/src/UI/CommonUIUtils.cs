using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI;

public static class CommonUIUtils
{
	/// <summary>
	/// The unit in which the program's user interface fonts are given.
	/// </summary>
	public static GraphicsUnit UIFontUnit => Control.DefaultFont.Unit;

	/// <summary>
	/// The language identifier of the current keyboard layout, e.g. 0x040D for Hebrew.
	/// </summary>
	public static short GetCurrentInputLanguage()
	{
		return (short)InputLanguage.CurrentInputLanguage.Culture.LCID;
	}

	/// <summary>
	/// Shows a minimized form again and brings it to the front.
	/// </summary>
	public static void Restore(Form form)
	{
		if (form.WindowState == FormWindowState.Minimized)
			form.WindowState = FormWindowState.Normal;
		form.Activate();
	}

	/// <summary>
	/// The filter of the image types the program inserts, under the given description:
	/// "Images" gives "Images|*.jpg;*.jpeg;*.gif;*.bmp;*.png".
	/// </summary>
	public static string ImageFilter(FileDialog dialog, string description)
	{
		return description + "|*.jpg;*.jpeg;*.gif;*.bmp;*.png";
	}
}
