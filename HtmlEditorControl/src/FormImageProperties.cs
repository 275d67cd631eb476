/*
 * Dialog for an image's width and height, each 0 to 10000, and two options read after it closes:
 * preserve proportions, checked at start, and enlarge smaller images.
 */
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Asks for the size of an image and how to fit the image into it.
/// </summary>
public class FormImageProperties : FormDialog
{
	private readonly NumericUpDown numericWidth;
	private readonly NumericUpDown numericHeight;
	private readonly CheckBox checkPreserve;
	private readonly CheckBox checkEnlarge;

	public int ImageWidth
	{
		get => (int)numericWidth.Value;
		// NumericUpDown throws for a value outside 0 to 10000, since AddNumber leaves Minimum at
		// 0.
		set => numericWidth.Value = value;
	}

	public int ImageHeight
	{
		get => (int)numericHeight.Value;
		set => numericHeight.Value = value;
	}

	public bool PreserveProportions => checkPreserve.Checked;

	public bool EnlargeSmaller => checkEnlarge.Checked;

	public FormImageProperties() : base("Image Properties")
	{
		numericWidth = AddNumber("Width:", 10000);
		numericHeight = AddNumber("Height:", 10000);
		checkPreserve = AddCheck("Preserve proportions");
		checkPreserve.Checked = true;
		checkEnlarge = AddCheck("Enlarge smaller images");
		AddOkCancel(DialogResult.OK);
	}
}
