/*
 * Stores an image's pixel size and resolution along with pixel limits and offsets, and returns
 * each of them in EMUs. Widths and X offsets use the horizontal resolution, and heights and Y
 * offsets use the vertical resolution.
 */
using System.Drawing;

namespace ExcelOpenXmlPlugin.Helpers
{
	class ImagePositioningEMU
	{
		public ImagePositioningEMU(Image image, int maxWidth, int maxHeight, int offsetX, int offsetY)
		{
			_maxWidth = maxWidth;
			_maxHeight = maxHeight;
			_offsetX = offsetX;
			_offsetY = offsetY;
			_width = image.Width;
			_height = image.Height;
			_horizontalResolution = image.HorizontalResolution;
			_verticalResolution = image.VerticalResolution;
		}

		public long Height => ConvertToEmu(_height, _verticalResolution);

		public long MaxHeight => ConvertToEmu(_maxHeight, _verticalResolution);

		public long MaxWidth => ConvertToEmu(_maxWidth, _horizontalResolution);

		public long OffsetX => ConvertToEmu(_offsetX, _horizontalResolution);
		public long OffsetY => ConvertToEmu(_offsetY, _verticalResolution);

		public long Width => ConvertToEmu(_width, _horizontalResolution);

		readonly long _height;
		readonly float _horizontalResolution;
		readonly long _maxHeight;
		readonly long _maxWidth;
		readonly long _offsetX;
		readonly long _offsetY;
		readonly float _verticalResolution;
		readonly long _width;

		private long ConvertToEmu(long pixels, float resolution)
		{
			// There are 914400 EMUs per inch, and resolution is in pixels per inch, so 96 pixels
			// at 96 DPI give 914400.
			return (long) (914400 * pixels / resolution);
		}
	}
}
