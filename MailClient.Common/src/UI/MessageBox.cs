/*
 * Shows message boxes through the Windows Forms message box; the two-argument form gives an OK
 * button and no icon.
 */
using System.Windows.Forms;

namespace MailClient.Common.UI;

/// <summary>
/// The program's message boxes.
/// </summary>
public static class MessageBox
{
	public static DialogResult Show(string text, string caption)
	{
		return Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.None);
	}

	public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
	{
		// Fully qualified, since the bare name would call this class again.
		return System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
	}
}
