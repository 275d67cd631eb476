using System;
using System.Windows.Forms;

namespace MailClient.Common.UI.Controls.ControlTextBox;

public class ControlTextBox : TextBox
{
	/// <summary>
	/// Occurs when the text changes, by typing or by setting Text.
	/// </summary>
	public new event EventHandler<TextChangedEventArgs> TextChanged;

	protected override void OnTextChanged(EventArgs e)
	{
		base.OnTextChanged(e);
		TextChanged?.Invoke(this, new TextChangedEventArgs());
	}
}

public class TextChangedEventArgs : EventArgs
{
}
