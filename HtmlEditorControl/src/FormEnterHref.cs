using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Asks for the text and the address of a link; OK closes with DialogResult.Yes.
/// </summary>
public class FormEnterHref : FormDialog
{
	private readonly TextBox textHref;
	private readonly TextBox textLink;

	public string HrefText => textHref.Text;

	public string HrefLink => textLink.Text;

	public FormEnterHref(string hrefText, string hrefLink) : base("Link")
	{
		textHref = AddField("Text:", new TextBox { Text = hrefText });
		textLink = AddField("Address:", new TextBox { Text = hrefLink, Width = 320 });
		AddOkCancel(DialogResult.Yes);
	}
}
