/*
 * Flips a pixel buffer from the host by turning it into a LEADTOOLS raster image with ToRaster and
 * running a flip command on it, passing the command's progress reports on through the plugin's
 * progress event.
 */
using System;
using Leadtools.ImageProcessing;
using System.Windows;

namespace PelbeTro.Plugins.BitmapEffects
{
	[Plugin.BitmapEffect(Name = "name_horizontalFlip", Category = "cat_adjust")]
	public class HorizontalFlipEffect: BitmapEffectPlugin
	{
		public override void  Apply(int width, int height, IntPtr pixels)
		{
			Leadtools.RasterImage rasterImage = ToRaster(width, height, pixels, null);
			// The constructor flag picks the flip axis; true here.
			FlipCommand flipCommand = new FlipCommand(true);
			flipCommand.Progress += new EventHandler<RasterCommandProgressEventArgs>(command_Progress);
			flipCommand.Run(rasterImage);
			flipCommand.Progress -= command_Progress;
		}
		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}
}
