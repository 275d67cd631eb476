/*
 * Dialog of one multiline text box with OK and Cancel; HTML and ReadOnly read and write that box
 * directly.
 */
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Shows text or HTML for editing; OK keeps the edit.
/// </summary>
public class FormEditHtml : FormDialog
{
	private readonly TextBox textHtml;

	public string HTML
	{
		get => textHtml.Text;
		set => textHtml.Text = value;
	}

	public bool ReadOnly
	{
		get => textHtml.ReadOnly;
		set => textHtml.ReadOnly = value;
	}

	public FormEditHtml() : base("HTML")
	{
		// AcceptsReturn lets Enter break a line instead of pressing OK.
		textHtml = AddField(null, new TextBox { Multiline = true, AcceptsReturn = true, AcceptsTab = true, ScrollBars = ScrollBars.Both, WordWrap = false, Width = 600, Height = 400 });
		AddOkCancel(DialogResult.OK);
	}

	public void SetCaption(string caption)
	{
		Text = caption;
	}
}
