using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Asks for the address and the alternative text of an image; OK closes with DialogResult.Yes.
/// </summary>
public class FormEnterImageAsLink : FormDialog
{
	private readonly TextBox textLink;
	private readonly TextBox textAlt;

	public string HrefLink
	{
		get => textLink.Text;
		set => textLink.Text = value;
	}

	public string AltText
	{
		get => textAlt.Text;
		set => textAlt.Text = value;
	}

	public FormEnterImageAsLink() : base("Image")
	{
		textLink = AddField("Image address:", new TextBox { Width = 320 });
		textAlt = AddField("Alternative text:", new TextBox());
		AddOkCancel(DialogResult.Yes);
	}
}
