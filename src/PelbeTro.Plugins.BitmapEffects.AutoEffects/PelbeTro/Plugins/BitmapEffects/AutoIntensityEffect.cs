/*
 * Applies automatic intensity correction to a 32-bit BGR pixel buffer. The buffer is wrapped as a
 * raster image with no mask, so the whole image is processed, and the auto color level command
 * runs in intensity mode. Progress goes through RaiseProgress, which lets Progress handlers cancel
 * the run.
 */
using System;
using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Color;
using PelbeTro.Plugin;

namespace PelbeTro.Plugins.BitmapEffects
{
	/// <summary>
	/// Perfoms automatic color intensity on image.
	/// </summary>
	[BitmapEffect(Name = "name_autoIntensity",
			Description = "desc_autoIntensity",
			Category = "cat_color",
			SubCategory = "cat_auto",
			Author = "Jordan Sample",
			Version = "1.0.0.0")]	
	public class AutoIntensityEffect : BitmapEffectPlugin
	{
		public override void Apply(int width, int height, IntPtr pixels)
		{
			RasterImage raster = ToRaster(width, height, pixels, null);

			AutoColorLevelCommand command = new AutoColorLevelCommand();
			command.Type = AutoColorLevelCommandType.Intensity;
			command.Progress += command_Progress;
			command.Run(raster);
			command.Progress -= command_Progress;
		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}
}
