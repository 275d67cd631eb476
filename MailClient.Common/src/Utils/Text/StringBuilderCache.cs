using System;
using System.Text;

namespace MailClient.Utils.Text;

/// <summary>
/// Keeps one small StringBuilder per thread for reuse. Builders that have grown large are not kept.
/// </summary>
public static class StringBuilderCache
{
	private const int MaxBuilderSize = 360;

	[ThreadStatic]
	private static StringBuilder cachedInstance;

	/// <summary>
	/// Returns the cached builder emptied, or a new one when none is cached.
	/// </summary>
	public static StringBuilder Acquire()
	{
		var sb = cachedInstance;
		if (sb == null)
			return new StringBuilder();
		cachedInstance = null;
		sb.Clear();
		return sb;
	}

	public static void Release(StringBuilder sb)
	{
		if (sb.Capacity <= MaxBuilderSize)
			cachedInstance = sb;
	}

	public static string GetStringAndRelease(StringBuilder sb)
	{
		string result = sb.ToString();
		Release(sb);
		return result;
	}
}
