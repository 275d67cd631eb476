using System.Collections.Generic;

namespace MailClient.Utils.Text;

/// <summary>
/// Finds right-to-left text.
/// </summary>
public static class RtlTextUtils
{
	/// <summary>
	/// Returns the runs of right-to-left script (Hebrew, Arabic, Syriac, Thaana, N'Ko and their presentation forms).
	/// Characters that are not letters join a run only when right-to-left letters stand on both sides, so
	/// "abc אב גד." gives one range over "אב גד".
	/// </summary>
	public static IEnumerable<TextRange> GetRtlRanges(string text)
	{
		int start = -1;
		int end = -1;
		for (int i = 0; i < (text?.Length ?? 0); i++)
		{
			char c = text[i];
			if (IsRtl(c))
			{
				if (start < 0)
					start = i;
				end = i;
			}
			else if (char.IsLetter(c) && start >= 0)
			{
				yield return new TextRange(start, end - start + 1);
				start = -1;
			}
		}
		if (start >= 0)
			yield return new TextRange(start, end - start + 1);
	}

	private static bool IsRtl(char c)
	{
		return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFC');
	}
}
