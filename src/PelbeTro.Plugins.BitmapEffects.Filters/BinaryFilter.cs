/*
 * Applies a predefined binary filter, picked from a combo-box parameter, to a 32-bit BGR pixel
 * buffer in place. Apply reads Param on the UI thread, wraps the buffer as a RasterImage over the
 * same memory and runs BinaryFilterCommand. Each progress report is forwarded through
 * RaiseProgress so a listener can cancel.
 */
using System;

using System.Windows;

using Leadtools;
using PelbeTro.Plugin;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;
using System.Windows.Threading;

namespace PelbeTro.Plugins.BitmapEffects
{
        [BitmapEffect(Name = "name_BinaryFilter", Category = "cat_color", Author = "Sam Example", Version = "1.0.0.0", Description = "desc_BinaryFilter")]
		public class BinaryFilter : BitmapEffectPlugin
		{
				// This is how to define parameter with values
				[Argument(Name = "Param", ControlType = "ComboBox")]
				public static readonly DependencyProperty ParamProperty = DependencyProperty.Register("Param",
						typeof(BinaryFilterCommandPredefined), typeof(BinaryFilter), new UIPropertyMetadata(BinaryFilterCommandPredefined.ErosionOmniDirectional, OnPropertyChanged));

				public override void Apply(int width, int height, IntPtr pixels)
				{
						BinaryFilterCommandPredefined param = 0;

						// Invoke runs synchronously on the UI thread that owns this
						// DependencyObject, so Param is read safely even when Apply runs
						// elsewhere. The 0 above is always replaced before the command is built.
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate
						{
								param = this.Param;
						});
						RasterImage rimg = BitmapEffectPlugin.ToRaster(width, height, pixels, null);
						IRasterCommand command = new BinaryFilterCommand(param);
						// Code how to use progress bar within effect
						command.Progress += command_Progress;
						command.Run(rimg);
						command.Progress -= command_Progress;
				}

				/// <summary>
				/// RaiseProgress passes on the percent and copies the listener's Cancelled flag
				/// back into e.Cancel, which lets the host stop the running command.
				/// </summary>
				void command_Progress(object sender, RasterCommandProgressEventArgs e)
				{
						RaiseProgress(e);
				}

				public BinaryFilterCommandPredefined Param
				{
						get { return (BinaryFilterCommandPredefined)GetValue(ParamProperty); }
						set { SetValue(ParamProperty, value); }
				}

		}
}
