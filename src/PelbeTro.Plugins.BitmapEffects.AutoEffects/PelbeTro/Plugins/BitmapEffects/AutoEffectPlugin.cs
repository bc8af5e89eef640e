/*
 * Applies automatic contrast to a 32-bit BGR pixel buffer by wrapping the caller's buffer as a
 * raster image and running the auto color level command in contrast mode. Command progress is
 * forwarded through the base class, whose Progress handlers can cancel the run. The file also
 * declares a parameterless delegate type.
 */
using System;
using PelbeTro.Plugin;
using PelbeTro.Plugins.BitmapEffects;
using Leadtools.ImageProcessing.Color;
using System.Windows;
using PelbeTro.Utilities.Helpers;
using Leadtools;
using Leadtools.ImageProcessing;

namespace PelbeTro.Plugins.BitmapEffects
{
	[IconablePlugin(Icon = "ImageBrush_AutoContrast", UIOrder = 100)]
	[BitmapEffect(
		  Name = "name_autoContrast",
		  Description = "desc_autoContrast",
		  Category = "cat_color",
		  SubCategory = "cat_auto",
		  Author = "Jordan Sample",
		  Version = "1.0.0.0")]
	public class AutoContrastEffect : BitmapEffectPlugin, IPremiumPlugin

	{
		public override void Apply(int width, int height, System.IntPtr pixels)
		{
			RasterImage raster = ToRaster(width, height, pixels, null);

			AutoColorLevelCommand command = new AutoColorLevelCommand();
			command.Type = AutoColorLevelCommandType.Contrast;
			// The handler is attached only around Run, so progress reports reach RaiseProgress
			// while the command works.
			command.Progress += command_Progress;
			command.Run(raster);
			command.Progress -= command_Progress;
		}

		void command_Progress(object sender, RasterCommandProgressEventArgs e)
		{
			RaiseProgress(e);
		}
	}

	public delegate void NoArgumentDelegate();
}
