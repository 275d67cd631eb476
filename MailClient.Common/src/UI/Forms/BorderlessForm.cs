using System.Drawing;
using System.Windows.Forms;

namespace MailClient.Common.UI.Forms;

/// <summary>
/// Base of the program's dialogs.
/// </summary>
public class BorderlessForm : Form
{
	/// <summary>
	/// The icon for the light theme; it is the form's icon.
	/// </summary>
	public Icon IconLight
	{
		get => Icon;
		set => Icon = value;
	}
}
