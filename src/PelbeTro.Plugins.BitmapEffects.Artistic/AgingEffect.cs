using System;
using System.Windows;
using PelbeTro.Plugin;

using Leadtools;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.SpecialEffects;

namespace PelbeTro.Plugins.BitmapEffects
{
    [BitmapEffect(Name = "name_aging", Description = "desc_aging", Category = "cat_artistic", Author = "Paul Lambert", Version = "1.1.1.0")]
    public class AgingEffect : BitmapEffectPlugin
	{
		#region BitmapEffectPlugin Members
		/// <summary>
		/// Applies the effect to an image.
		/// </summary>
		/// <param name="pixels">The pointer to the image buffer.</param>
		/// <param name="width">The width of the image.</param>
		/// <param name="height">The height of the image.</param>
        public override void Apply(int width, int height, IntPtr pixels)
        {
            //wrap a Leadtools image around the image buffer and run the command.
            RasterImage img = ToRaster(width, height, pixels, null);
            // The effect takes no user parameters; every setting below is fixed, so the result
            // depends only on the command's own randomness.
            AgingCommand cmd = new AgingCommand();

            cmd.HorizontalScratchCount = 10;
            cmd.VerticalScratchCount = 2;
            cmd.MaximumScratchLength = 50;
            cmd.DustDensity = 2;
            cmd.PitsDensity = 5;
            cmd.MaximumPitSize = 6;
            cmd.ScratchColor = new RasterColor(255, 255, 0);
            cmd.DustColor = new RasterColor(0, 0, 0);
            cmd.PitsColor = new RasterColor(0, 0, 255);
            // All three defects are enabled; removing a flag makes the matching count, size and
            // colour settings have no effect.
            cmd.Flags = AgingCommandFlags.Scratches | AgingCommandFlags.Dust | AgingCommandFlags.Pits;
            cmd.Progress += new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);
            // Runs directly on the caller's buffer through the wrapping image, so the pixels are
            // changed in place.
            cmd.Run(img);
            cmd.Progress -= new EventHandler<Leadtools.ImageProcessing.RasterCommandProgressEventArgs>(command_Progress);
        }

        private void command_Progress(object sender, Leadtools.ImageProcessing.RasterCommandProgressEventArgs e)
        {
            RaiseProgress(e);
        }
        #endregion
	}
}
