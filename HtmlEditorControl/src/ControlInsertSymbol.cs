using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace HtmlEditorControl;

/// <summary>
/// Grid of the symbols of a charset drawn in a font. A click or an arrow key focuses a symbol, a
/// double click selects it.
/// </summary>
public class ControlInsertSymbol : UserControl
{
	public enum Charset
	{
		Unicode,
		ASCII
	}

	private const int cellSize = 32;
	private readonly VScrollBar scrollBar = new() { Dock = DockStyle.Right };
	private FontFamily fontFamily;
	private Font symbolFont;
	private Charset selectedCharset;
	private int[] codes = charsetCodes(Charset.Unicode);
	private int focusedIndex = -1;

	/// <summary>
	/// Occurs when the focused symbol is double-clicked.
	/// </summary>
	public event EventHandler SymbolSelected;

	/// <summary>
	/// Occurs when another symbol, or none, gets the focus.
	/// </summary>
	public event EventHandler SymbolFocused;

	public FontFamily FontFamily
	{
		get => fontFamily;
		set
		{
			fontFamily = value;
			symbolFont?.Dispose();
			var style = new[] { FontStyle.Regular, FontStyle.Bold, FontStyle.Italic, FontStyle.Bold | FontStyle.Italic }.First(value.IsStyleAvailable);
			symbolFont = new Font(value, cellSize / 2, style, GraphicsUnit.Pixel);
			Invalidate();
		}
	}

	/// <summary>
	/// A symbol focused before stays focused when the new charset holds it.
	/// </summary>
	public Charset SelectedCharset
	{
		get => selectedCharset;
		set
		{
			int code = focusedIndex < 0 ? -1 : codes[focusedIndex];
			selectedCharset = value;
			codes = charsetCodes(value);
			updateScrollBar();
			focusSymbol(Math.Max(-1, Array.BinarySearch(codes, code)));
		}
	}

	/// <summary>
	/// The focused symbol, or empty.
	/// </summary>
	public string SelectedSymbol => focusedIndex < 0 ? string.Empty : char.ConvertFromUtf32(codes[focusedIndex]);

	private int columns => Math.Max(1, (ClientSize.Width - scrollBar.Width) / cellSize);

	private int visibleRows => Math.Max(1, ClientSize.Height / cellSize);

	public ControlInsertSymbol()
	{
		DoubleBuffered = true;
		Controls.Add(scrollBar);
		scrollBar.ValueChanged += (s, e) => Invalidate();
	}

	/// <summary>
	/// Focuses the symbol of a code, hexadecimal for Unicode and decimal for ASCII, e.g. "20AC" or
	/// "65". A code not in the charset changes nothing.
	/// </summary>
	public void SelectSymbol(string code)
	{
		var style = selectedCharset == Charset.Unicode ? NumberStyles.AllowHexSpecifier : NumberStyles.None;
		if (int.TryParse(code, style, CultureInfo.InvariantCulture, out int value) && Array.BinarySearch(codes, value) is int index and >= 0)
		{
			focusSymbol(index);
		}
	}

	/// <summary>
	/// The printable characters: of ASCII with Latin-1, or of the basic multilingual plane.
	/// </summary>
	private static int[] charsetCodes(Charset charset)
	{
		int last = charset == Charset.ASCII ? 0xFF : 0xFFFF;
		return Enumerable.Range(0x20, last - 0x1F).Where(c => (c < 0x7F || c > 0x9F) && (c < 0xD800 || c > 0xDFFF)).ToArray();
	}

	private void updateScrollBar()
	{
		scrollBar.LargeChange = visibleRows;
		scrollBar.Maximum = Math.Max(0, (codes.Length - 1) / columns);
		scrollBar.Value = Math.Min(scrollBar.Value, Math.Max(0, scrollBar.Maximum - visibleRows + 1));
	}

	private void focusSymbol(int index)
	{
		focusedIndex = index;
		if (index >= 0)
		{
			int row = index / columns;
			if (row < scrollBar.Value)
			{
				scrollBar.Value = row;
			}
			else if (row >= scrollBar.Value + visibleRows)
			{
				scrollBar.Value = row - visibleRows + 1;
			}
		}
		Invalidate();
		SymbolFocused?.Invoke(this, EventArgs.Empty);
	}

	protected override void OnResize(EventArgs e)
	{
		base.OnResize(e);
		updateScrollBar();
		Invalidate();
	}

	protected override void OnPaint(PaintEventArgs e)
	{
		base.OnPaint(e);
		using var format = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center };
		int first = scrollBar.Value * columns;
		for (int i = first; i < codes.Length && i < first + (visibleRows + 1) * columns; i++)
		{
			var cell = new Rectangle(i % columns * cellSize, (i / columns - scrollBar.Value) * cellSize, cellSize, cellSize);
			bool focused = i == focusedIndex;
			if (focused)
			{
				e.Graphics.FillRectangle(SystemBrushes.Highlight, cell);
			}
			e.Graphics.DrawRectangle(SystemPens.ControlLight, cell);
			e.Graphics.DrawString(char.ConvertFromUtf32(codes[i]), symbolFont ?? Font, focused ? SystemBrushes.HighlightText : SystemBrushes.ControlText, cell, format);
		}
	}

	protected override void OnMouseDown(MouseEventArgs e)
	{
		base.OnMouseDown(e);
		Focus();
		int column = e.X / cellSize;
		int index = (e.Y / cellSize + scrollBar.Value) * columns + column;
		if (column < columns && index < codes.Length)
		{
			focusSymbol(index);
		}
	}

	protected override void OnDoubleClick(EventArgs e)
	{
		base.OnDoubleClick(e);
		if (focusedIndex >= 0)
		{
			SymbolSelected?.Invoke(this, EventArgs.Empty);
		}
	}

	protected override void OnMouseWheel(MouseEventArgs e)
	{
		base.OnMouseWheel(e);
		scrollBar.Value = Math.Max(0, Math.Min(scrollBar.Maximum - visibleRows + 1, scrollBar.Value - Math.Sign(e.Delta) * 3));
	}

	protected override bool IsInputKey(Keys keyData)
	{
		return keyData is Keys.Left or Keys.Right or Keys.Up or Keys.Down || base.IsInputKey(keyData);
	}

	protected override void OnKeyDown(KeyEventArgs e)
	{
		base.OnKeyDown(e);
		int step = e.KeyCode switch
		{
			Keys.Left => -1,
			Keys.Right => 1,
			Keys.Up => -columns,
			Keys.Down => columns,
			Keys.PageUp => -columns * visibleRows,
			Keys.PageDown => columns * visibleRows,
			_ => 0
		};
		if (step != 0)
		{
			focusSymbol(Math.Max(0, Math.Min(codes.Length - 1, focusedIndex + step)));
			e.Handled = true;
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			symbolFont?.Dispose();
		}
		base.Dispose(disposing);
	}
}
