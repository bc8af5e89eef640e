/*
 * Runs the same steps as the horizontal flip plugin on a host pixel buffer, using the opposite
 * flip direction and forwarding LEADTOOLS progress reports to the plugin's listeners.
 */
using System;
using Leadtools.ImageProcessing;
using System.Windows;

namespace PelbeTro.Plugins.BitmapEffects
{
	[Plugin.BitmapEffect(Name = "name_verticalFlip", Category = "cat_adjust")]
	public class VerticalFlipEffect: BitmapEffectPlugin
	{
		public override void  Apply(int width, int height, IntPtr pixels)
		{
			Leadtools.RasterImage rasterImage = ToRaster(width, height, pixels, null);
			// False selects the other axis from the horizontal plugin, which passes true.
			FlipCommand flipCommand = new FlipCommand(false);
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
