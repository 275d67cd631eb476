/*
 * Dialog mapping each HtmlTableProperty field except CaptionAlignment to a control: counts and
 * sizes to number boxes, the three enums to drop-down lists, and texts to text boxes. Setting
 * TableProperties stores the struct and fills the controls; reading writes the controls back into
 * that stored copy and returns it, so CaptionAlignment passes through unchanged.
 */
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Edits the size, layout, caption and descriptions of a table.
/// </summary>
public class FormTableProperties : FormDialog
{
	private readonly NumericUpDown numericRows;
	private readonly NumericUpDown numericColumns;
	private readonly NumericUpDown numericWidth;
	private readonly ComboBox comboWidthMeasurement;
	private readonly ComboBox comboAlignment;
	private readonly NumericUpDown numericBorder;
	private readonly NumericUpDown numericPadding;
	private readonly NumericUpDown numericSpacing;
	private readonly TextBox textCaption;
	private readonly ComboBox comboCaptionLocation;
	private readonly TextBox textTitle;
	private readonly TextBox textSummary;
	/// <summary>
	/// A struct, so this holds its own copy; the getter changes only this copy.
	/// </summary>
	private HtmlTableProperty tableProperties;

	/// <summary>
	/// The caption alignment is kept as given.
	/// </summary>
	public HtmlTableProperty TableProperties
	{
		get
		{
			// Each read overwrites the stored copy with the controls' values, so two reads in a
			// row return equal values.
			tableProperties.TableRows = (byte)numericRows.Value;
			tableProperties.TableColumns = (byte)numericColumns.Value;
			tableProperties.TableWidth = (ushort)numericWidth.Value;
			// Unboxing SelectedItem throws when nothing is selected; the constructor's reset makes
			// sure each list has a selection.
			tableProperties.TableWidthMeasurement = (MeasurementOption)comboWidthMeasurement.SelectedItem;
			tableProperties.TableAlignment = (HorizontalAlignOption)comboAlignment.SelectedItem;
			tableProperties.BorderSize = (byte)numericBorder.Value;
			tableProperties.CellPadding = (byte)numericPadding.Value;
			tableProperties.CellSpacing = (byte)numericSpacing.Value;
			tableProperties.CaptionText = textCaption.Text;
			tableProperties.CaptionLocation = (VerticalAlignOption)comboCaptionLocation.SelectedItem;
			tableProperties.Title = textTitle.Text;
			tableProperties.Summary = textSummary.Text;
			return tableProperties;
		}
		set
		{
			tableProperties = value;
			numericRows.Value = value.TableRows;
			numericColumns.Value = value.TableColumns;
			numericWidth.Value = value.TableWidth;
			comboWidthMeasurement.SelectedItem = value.TableWidthMeasurement;
			comboAlignment.SelectedItem = value.TableAlignment;
			numericBorder.Value = value.BorderSize;
			numericPadding.Value = value.CellPadding;
			numericSpacing.Value = value.CellSpacing;
			textCaption.Text = value.CaptionText;
			comboCaptionLocation.SelectedItem = value.CaptionLocation;
			textTitle.Text = value.Title;
			textSummary.Text = value.Summary;
		}
	}

	public FormTableProperties() : base("Table Properties")
	{
		// Maxima equal byte.MaxValue or ushort.MaxValue and the minimum stays 0, so the getter's
		// casts always fit and any field value can be set.
		numericRows = AddNumber("Rows:", byte.MaxValue);
		numericColumns = AddNumber("Columns:", byte.MaxValue);
		numericWidth = AddNumber("Width (0 for none):", ushort.MaxValue);
		comboWidthMeasurement = AddChoice<MeasurementOption>("Width in:");
		comboAlignment = AddChoice<HorizontalAlignOption>("Alignment:");
		numericBorder = AddNumber("Border:", byte.MaxValue);
		numericPadding = AddNumber("Cell padding:", byte.MaxValue);
		numericSpacing = AddNumber("Cell spacing:", byte.MaxValue);
		textCaption = AddField("Caption:", new TextBox());
		comboCaptionLocation = AddChoice<VerticalAlignOption>("Caption location:");
		textTitle = AddField("Title:", new TextBox());
		textSummary = AddField("Summary:", new TextBox());
		// Fills every control with an empty table, selecting the first value of each enum list,
		// e.g. Pixel, before any caller sets its own.
		TableProperties = new HtmlTableProperty(false);
		AddOkCancel(DialogResult.OK);
	}
}
