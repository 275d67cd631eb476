using System.Windows.Forms;

namespace MailClient.Common.UI.Controls;

public class ComboBoxWithDataGrid : ComboBox
{
	/// <summary>
	/// When set, typed letters look up the first item that starts with them and complete the text to it.
	/// </summary>
	public bool UseLetterLookup
	{
		get => AutoCompleteSource == AutoCompleteSource.ListItems;
		set
		{
			AutoCompleteSource = value ? AutoCompleteSource.ListItems : AutoCompleteSource.None;
			AutoCompleteMode = value ? AutoCompleteMode.Append : AutoCompleteMode.None;
		}
	}
}
