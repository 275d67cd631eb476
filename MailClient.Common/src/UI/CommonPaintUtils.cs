using System;
using System.Drawing;

namespace MailClient.Common.UI;

public static class CommonPaintUtils
{
	private const int ExifOrientationId = 0x0112;

	/// <summary>
	/// Shrinks a size to fit within maxSize, keeping its proportions; a size that fits is returned unchanged. 1600x1200
	/// in 640x480 gives 640x480, and 1000x500 gives 640x320.
	/// </summary>
	public static Size GetScaledImageSize(Size size, Size maxSize)
	{
		if (size.Width <= maxSize.Width && size.Height <= maxSize.Height)
			return size;
		double ratio = Math.Min((double)maxSize.Width / size.Width, (double)maxSize.Height / size.Height);
		return new Size(Math.Max(1, (int)Math.Round(size.Width * ratio)), Math.Max(1, (int)Math.Round(size.Height * ratio)));
	}

	/// <summary>
	/// The size of the image as shown: the EXIF orientations 5 to 8 turn it by 90 degrees, so width and height swap.
	/// </summary>
	public static Size GetImageSizeWithExifRotation(Image image)
	{
		if (Array.IndexOf(image.PropertyIdList, ExifOrientationId) >= 0)
		{
			var value = image.GetPropertyItem(ExifOrientationId).Value;
			int orientation = value.Length >= 2 ? BitConverter.ToUInt16(value, 0) : value.Length == 1 ? value[0] : 0;
			if (orientation >= 5 && orientation <= 8)
				return new Size(image.Height, image.Width);
		}
		return image.Size;
	}
}
