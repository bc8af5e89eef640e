using System;
using System.Windows.Media.Imaging;
using PelbeTro.Utilities.Extensions;

namespace PelbeTro.Photos
{
	/// <summary>
	/// Effect whose result is a whole image saved in a file (a replacing plug-in's output): applying
	/// it gives that image's size and pixels in place of the photo's.
	/// </summary>
	public class ReplaceImageEffect : Effect
	{
		private readonly string _file;

		public ReplaceImageEffect(string file)
		{
			_file = file;
			Name = System.IO.Path.GetFileNameWithoutExtension(file);
		}

		public override void Apply(ref int width, ref int height, ref byte[] pixels)
		{
			if (!IsEnabledValue)
				return;
			BitmapSource image = BitmapFrame.Create(new Uri(_file), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).ToBgra32();
			width = image.PixelWidth;
			height = image.PixelHeight;
			pixels = new byte[width * height * 4];
			image.CopyPixels(pixels, width * 4, 0);
		}
	}
}
