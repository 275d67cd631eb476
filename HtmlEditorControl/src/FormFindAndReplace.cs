using System;
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Find and replace in the editor through its callbacks. Changing the search starts it again from
/// the start of the document.
/// </summary>
public class FormFindAndReplace : FormDialog
{
	private readonly TextBox textFind;
	private readonly TextBox? textReplace;
	private readonly CheckBox checkMatchCase;

	public FormFindAndReplace(string findText, Action reset, Action<string, bool> findNext, Action<string, string, bool> replaceOne,
		Action<string, string, bool> replaceAll, bool replace) : base(replace ? "Replace" : "Find")
	{
		textFind = AddField("Find what:", new TextBox { Text = findText, Width = 320 });
		// In find mode the replace field and buttons are left out.
		textReplace = replace ? AddField("Replace with:", new TextBox()) : null;
		checkMatchCase = AddCheck("Match case");

		CancelButton = AddButton("Close", result: DialogResult.Cancel);
		if (replace)
		{
			AddButton("Replace All", (s, e) => replaceAll(textFind.Text, textReplace.Text, checkMatchCase.Checked));
			AddButton("Replace", (s, e) => replaceOne(textFind.Text, textReplace.Text, checkMatchCase.Checked));
		}
		AcceptButton = AddButton("Find Next", (s, e) => findNext(textFind.Text, checkMatchCase.Checked));

		textFind.TextChanged += (s, e) => reset();
		checkMatchCase.CheckedChanged += (s, e) => reset();
	}
}
