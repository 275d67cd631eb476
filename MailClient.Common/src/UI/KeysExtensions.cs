using System.Windows.Forms;

namespace MailClient.Common.UI;

/// <summary>
/// The editing shortcuts. Each compares the whole key data, so a shortcut with an extra modifier does not match.
/// </summary>
public static class KeysExtensions
{
	/// <summary>
	/// Ctrl+C or Ctrl+Insert.
	/// </summary>
	public static bool IsCopy(this Keys keys)
	{
		return keys == (Keys.Control | Keys.C) || keys == (Keys.Control | Keys.Insert);
	}

	/// <summary>
	/// Ctrl+V or Shift+Insert.
	/// </summary>
	public static bool IsPaste(this Keys keys)
	{
		return keys == (Keys.Control | Keys.V) || keys == (Keys.Shift | Keys.Insert);
	}

	/// <summary>
	/// Ctrl+X or Shift+Delete.
	/// </summary>
	public static bool IsCut(this Keys keys)
	{
		return keys == (Keys.Control | Keys.X) || keys == (Keys.Shift | Keys.Delete);
	}

	/// <summary>
	/// Ctrl+Z or Alt+Backspace.
	/// </summary>
	public static bool IsUndo(this Keys keys)
	{
		return keys == (Keys.Control | Keys.Z) || keys == (Keys.Alt | Keys.Back);
	}

	/// <summary>
	/// Ctrl+Y or Ctrl+Shift+Z.
	/// </summary>
	public static bool IsRedo(this Keys keys)
	{
		return keys == (Keys.Control | Keys.Y) || keys == (Keys.Control | Keys.Shift | Keys.Z);
	}

	/// <summary>
	/// Whether the command modifier (Ctrl) is held, with or without others.
	/// </summary>
	public static bool HasCommandModifier(this Keys keys)
	{
		return (keys & Keys.Control) == Keys.Control;
	}
}
