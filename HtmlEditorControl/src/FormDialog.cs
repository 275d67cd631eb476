using System;
using System.Linq;
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Plain dialog of the editor: labelled fields in rows above a row of buttons, sized to its content.
/// </summary>
public class FormDialog : Form
{
	private readonly TableLayoutPanel fields = new() { Dock = DockStyle.Fill, AutoSize = true, ColumnCount = 2, Padding = new Padding(6) };
	private readonly FlowLayoutPanel buttons = new() { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Padding = new Padding(6) };

	protected FormDialog(string caption)
	{
		Text = caption;
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = MinimizeBox = ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		AutoSize = true;
		AutoSizeMode = AutoSizeMode.GrowAndShrink;
		Controls.Add(fields);
		Controls.Add(buttons);
	}

	/// <summary>
	/// Adds Cancel and, left of it, OK that closes the dialog with okResult.
	/// </summary>
	protected void AddOkCancel(DialogResult okResult)
	{
		CancelButton = AddButton("Cancel", result: DialogResult.Cancel);
		AcceptButton = AddButton("OK", result: okResult);
	}

	/// <summary>
	/// Buttons are placed from the right.
	/// </summary>
	protected Button AddButton(string text, EventHandler click = null, DialogResult result = DialogResult.None)
	{
		var button = new Button { Text = text, AutoSize = true, DialogResult = result };
		if (click != null)
		{
			button.Click += click;
		}
		buttons.Controls.Add(button);
		return button;
	}

	/// <summary>
	/// Adds a row: the label, if any, on the left and the control on the right.
	/// </summary>
	protected T AddField<T>(string label, T control) where T : Control
	{
		if (label != null)
		{
			fields.Controls.Add(new Label { Text = label, AutoSize = true, Anchor = AnchorStyles.Left }, 0, fields.RowCount);
		}
		if (control.Width < 200 && control is not CheckBox)
		{
			control.Width = 200;
		}
		fields.Controls.Add(control, 1, fields.RowCount++);
		return control;
	}

	protected NumericUpDown AddNumber(string label, int maximum)
	{
		return AddField(label, new NumericUpDown { Maximum = maximum });
	}

	protected CheckBox AddCheck(string text)
	{
		return AddField(null, new CheckBox { Text = text, AutoSize = true });
	}

	/// <summary>
	/// A drop-down list of the values of an enum.
	/// </summary>
	protected ComboBox AddChoice<T>(string label) where T : Enum
	{
		var combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
		combo.Items.AddRange(Enum.GetValues(typeof(T)).Cast<object>().ToArray());
		return AddField(label, combo);
	}
}
