/*
 * Runs edge detection on a 32-bit BGR pixel buffer, using a threshold from a slider and a detector
 * type from a combo box. Both values are read synchronously on the UI thread. The buffer is then
 * wrapped as a RasterImage, and EdgeDetectorCommand writes its result into it. No progress is
 * reported.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Leadtools;
using PelbeTro.Plugin;
using Leadtools.ImageProcessing;
using Leadtools.ImageProcessing.Effects;

namespace PelbeTro.Plugins.BitmapEffects
{
        [BitmapEffect(Name = "name_edgeDection", Category = "cat_color", Author = "Sam Example", Version = "1.0.0.0", Description = "desc_edgedetection")]
		public class EdgeDetection : BitmapEffectPlugin
		{
				[Argument(Name = "Thresold", ControlType = "Slider", Minimum = 5, Maximum = 60)]
				public static readonly DependencyProperty ThresoldProperty = DependencyProperty.Register("Thresold",
						typeof(Double), typeof(EdgeDetection), new UIPropertyMetadata(20.0, OnPropertyChanged));

				// This is how to define parameter with values
				[Argument(Name = "DetectionType", ControlType = "ComboBox")]
				public static readonly DependencyProperty EdgeDetectTypeProperty = DependencyProperty.Register("EdgeDetectType",
						typeof(EdgeDetectorCommandType), typeof(EdgeDetection), new UIPropertyMetadata(EdgeDetectorCommandType.PrewittBoth, OnPropertyChanged));
				public override void Apply(int width, int height, IntPtr pixels)
				{
						// These starting values match the registered defaults, but they are
						// overwritten inside the Invoke before the command is built.
						int thresold = 20;
						EdgeDetectorCommandType comtype = EdgeDetectorCommandType.PrewittBoth;
						Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate
						{
								// The slider value is a double and the cast truncates it, so 20.9
								// becomes threshold 20. The 5–60 range is only declared in the
								// Argument attribute and is not enforced by the property.
								thresold = (int)this.Thresold;
								comtype = this.EdgeDetectType;
						});
						// convert parameters to the values used in effect command
						Leadtools.RasterImage rimg = BitmapEffectPlugin.ToRaster(width, height, pixels, null);
						Leadtools.ImageProcessing.IRasterCommand command = new EdgeDetectorCommand(thresold, comtype);
						command.Run(rimg);
				}

				public double Thresold
				{
						get { return (double)GetValue(ThresoldProperty); }
						set { SetValue(ThresoldProperty, value); }
				}
				public EdgeDetectorCommandType EdgeDetectType
				{
						get { return (EdgeDetectorCommandType)GetValue(EdgeDetectTypeProperty); }
						set { SetValue(EdgeDetectTypeProperty, value); }
				}

		}
}
