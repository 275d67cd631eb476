using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace MailClient.Common.UI;

public static class ImageExtensions
{
	/// <summary>
	/// Appends the image, encoded in the given format, as base64.
	/// </summary>
	public static void SaveAsBase64(this Image image, StringBuilder sb, ImageFormat format)
	{
		using var stream = new MemoryStream();
		image.Save(stream, format);
		sb.Append(Convert.ToBase64String(stream.GetBuffer(), 0, (int)stream.Length));
	}

	/// <summary>
	/// Saves the image as a PNG file under a new name in the temporary folder and returns its path, or null when it
	/// cannot be saved.
	/// </summary>
	public static string SaveToTemporaryFile(this Image image)
	{
		string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
		try
		{
			image.Save(path, ImageFormat.Png);
			return path;
		}
		catch (ExternalException)
		{
			return null;
		}
	}
}
