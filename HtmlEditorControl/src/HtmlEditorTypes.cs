using System.Drawing;

namespace HtmlEditorControl;

/// <summary>
/// Size of an image in the editor: a preset, its natural size (Default) or any other (Custom).
/// </summary>
public enum ImageSize
{
	Default,
	Small,
	Medium,
	Large,
	Custom
}

/// <summary>
/// HTML font size steps 1–7; 0 when the size is unknown.
/// </summary>
public enum HtmlFontSize
{
	Default,
	XXSmall,
	XSmall,
	Small,
	Medium,
	Large,
	XLarge,
	XXLarge
}

public enum HtmlTextAlignment
{
	Left,
	Center,
	Right,
	Justify
}

public enum HtmlTextDirection
{
	Unspecified,
	LeftToRight,
	RightToLeft
}

public enum HorizontalAlignOption
{
	Default,
	Left,
	Center,
	Right
}

public enum VerticalAlignOption
{
	NotSpecified,
	Top,
	Bottom
}

public enum MeasurementOption
{
	Pixel,
	Percent
}

/// <summary>
/// Font attributes of the text at the caret.
/// </summary>
public readonly struct HtmlFontProperty
{
	public string Name { get; }
	public HtmlFontSize Size { get; }
	public bool Bold { get; }
	public bool Italic { get; }
	public bool Underline { get; }
	public bool Strikeout { get; }
	public bool Subscript { get; }
	public bool Superscript { get; }
	/// <summary>Exact size in RealSizeUnit; 0 when unknown.</summary>
	public float RealSize { get; }
	public GraphicsUnit RealSizeUnit { get; }
	public HtmlTextAlignment Alignment { get; }
	public HtmlTextDirection Direction { get; }

	public HtmlFontProperty(string name, HtmlFontSize size, bool bold, bool italic, bool underline, bool strikeout, bool subscript, bool superscript,
		float realSize, GraphicsUnit realSizeUnit, HtmlTextAlignment alignment, HtmlTextDirection direction)
	{
		Name = name;
		Size = size;
		Bold = bold;
		Italic = italic;
		Underline = underline;
		Strikeout = strikeout;
		Subscript = subscript;
		Superscript = superscript;
		RealSize = realSize;
		RealSizeUnit = realSizeUnit;
		Alignment = alignment;
		Direction = direction;
	}
}

/// <summary>
/// What the selection is in: a table, and the word at the caret.
/// </summary>
public class HtmlSelectionProperty
{
	public bool TableSelected { get; set; }
	public string CurrentWord { get; set; }
	public int PositionInsideWord { get; set; }
}

/// <summary>
/// Attributes of the selected image.
/// </summary>
public class HtmlImageProperty
{
	public ImageSize SizeType { get; }
	public Size RealSize { get; }
	/// <summary>The largest preset that the natural size reaches.</summary>
	public ImageSize NaturalSizeType { get; }
	public string Source { get; }
	public string AltText { get; }

	public HtmlImageProperty(ImageSize sizeType, Size realSize, Size naturalSize, ImageSize naturalSizeType, string source, string altText)
	{
		SizeType = sizeType;
		RealSize = realSize;
		NaturalSizeType = naturalSizeType;
		Source = source;
		AltText = altText;
	}
}

/// <summary>
/// Properties of a table to insert or edit.
/// </summary>
public struct HtmlTableProperty
{
	public string CaptionText { get; set; }
	public HorizontalAlignOption CaptionAlignment { get; set; }
	public VerticalAlignOption CaptionLocation { get; set; }
	public HorizontalAlignOption TableAlignment { get; set; }
	public byte BorderSize { get; set; }
	public byte TableRows { get; set; }
	public byte TableColumns { get; set; }
	public byte CellPadding { get; set; }
	public byte CellSpacing { get; set; }
	public ushort TableWidth { get; set; }
	public MeasurementOption TableWidthMeasurement { get; set; }
	public string Title { get; set; }
	public string Summary { get; set; }

	/// <summary>
	/// With defaults, a full-width 3×3 table with a thin border; without, all empty.
	/// </summary>
	public HtmlTableProperty(bool defaults)
	{
		CaptionText = Title = Summary = string.Empty;
		if (defaults)
		{
			BorderSize = 1;
			TableRows = 3;
			TableColumns = 3;
			CellPadding = 2;
			TableWidth = 100;
			TableWidthMeasurement = MeasurementOption.Percent;
		}
	}
}

public static class HtmlFontConversion
{
	// Point sizes of the HTML font sizes 1–7.
	private static readonly float[] htmlPointSizes = { 8, 10, 12, 14, 18, 24, 36 };

	/// <summary>
	/// The HTML size nearest to a font size in points or pixels, e.g. 11pt gives 3 and 16px gives 3.
	/// </summary>
	public static HtmlFontSize FontSizeToHtml(float emSize, GraphicsUnit unit)
	{
		float points = unit == GraphicsUnit.Pixel ? emSize * 0.75f : emSize;
		for (int i = 0; i < htmlPointSizes.Length - 1; i++)
		{
			if (points < (htmlPointSizes[i] + htmlPointSizes[i + 1]) / 2)
			{
				return (HtmlFontSize)(i + 1);
			}
		}
		return HtmlFontSize.XXLarge;
	}
}
