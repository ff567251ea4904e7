using System;
using System.Windows.Data;
using System.Drawing.Imaging;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.IO;
using Solvelin.Ace.Util;

namespace Solvelin.Ace.UI
{
	/// <summary>
	/// Converts a string into a bitmap image
	/// </summary>
	[ValueConversion(typeof(object), typeof(string))]
	public class IconConverter : IValueConverter
	{
		/// <summary>
		/// Maps a tree item's symbol to "ParamsTree/&lt;symbol&gt;.png", falling back to
		/// "none.png", and returns null when neither loads; the value must be non-null or ToString
		/// throws.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string imageSymbol = value.ToString();
			string imageLocation = Path.Combine("ParamsTree", imageSymbol.Trim() + ".png");
			Image image = ImageLoader.LoadOrNull(imageLocation, false);

			if (image == null)
			{
				// No png was found for the current element, try to load a default image
				imageLocation = Path.Combine("ParamsTree", "none.png");
				image = ImageLoader.Load(imageLocation);
			}

			if (image == null)
			{
				// Even the default image was not found...
				return null;
			}

			MemoryStream ms = new MemoryStream();
			image.Save(ms, ImageFormat.Png);
			// Rewinds the stream so BitmapImage reads the PNG from its start rather than from the
			// end left by Save.
			ms.Seek(0, System.IO.SeekOrigin.Begin);


			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.StreamSource = ms;
			bi.EndInit();

			return bi;

		}

		/// <summary>
		/// One-way conversion only; anything written back becomes null.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return null;
		}
	}

}
