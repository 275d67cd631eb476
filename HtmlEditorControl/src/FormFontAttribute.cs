/*
 * Dialog that loads an HtmlFontProperty into a font-name box, a size list and six style
 * checkboxes, and builds a new value from them on each read. The exact size, its unit, alignment
 * and direction have no control and pass through from the last value set.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Edits the family, HTML size and styles of a font.
/// </summary>
public class FormFontAttribute : FormDialog
{
	private readonly ComboBox comboName;
	private readonly ComboBox comboSize;
	private readonly CheckBox checkBold;
	private readonly CheckBox checkItalic;
	private readonly CheckBox checkUnderline;
	private readonly CheckBox checkStrikeout;
	private readonly CheckBox checkSubscript;
	private readonly CheckBox checkSuperscript;
	/// <summary>
	/// Last value set through HtmlFont; the default struct until then.
	/// </summary>
	private HtmlFontProperty font;

	/// <summary>
	/// The exact size, alignment and direction are kept as given.
	/// </summary>
	public HtmlFontProperty HtmlFont
	{
		// When no size is selected, the size of the stored value is used instead.
		get => new(comboName.Text, comboSize.SelectedItem is HtmlFontSize size ? size : font.Size, checkBold.Checked, checkItalic.Checked,
			checkUnderline.Checked, checkStrikeout.Checked, checkSubscript.Checked, checkSuperscript.Checked, font.RealSize, font.RealSizeUnit,
			font.Alignment, font.Direction);
		set
		{
			font = value;
			comboName.Text = value.Name;
			comboSize.SelectedItem = value.Size;
			checkBold.Checked = value.Bold;
			checkItalic.Checked = value.Italic;
			checkUnderline.Checked = value.Underline;
			checkStrikeout.Checked = value.Strikeout;
			checkSubscript.Checked = value.Subscript;
			checkSuperscript.Checked = value.Superscript;
		}
	}

	public FormFontAttribute() : base("Font")
	{
		comboName = AddField("Font:", new ComboBox());
		// Editable list of installed family names; a name that is not installed can still be set
		// or typed as text.
		comboName.Items.AddRange(FontFamily.Families.Select(family => (object)family.Name).ToArray());
		comboSize = AddField("Size:", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
		// Skip(1) leaves out Default, the first value, so only XXSmall to XXLarge can be picked.
		comboSize.Items.AddRange(Enum.GetValues(typeof(HtmlFontSize)).Cast<object>().Skip(1).ToArray());
		checkBold = AddCheck("Bold");
		checkItalic = AddCheck("Italic");
		checkUnderline = AddCheck("Underline");
		checkStrikeout = AddCheck("Strikeout");
		checkSubscript = AddCheck("Subscript");
		checkSuperscript = AddCheck("Superscript");
		AddOkCancel(DialogResult.OK);
	}
}
