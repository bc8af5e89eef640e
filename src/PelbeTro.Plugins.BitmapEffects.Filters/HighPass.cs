/*
 * Applies a high-pass filter to a 32-bit BGR pixel buffer, using a radius and an opacity taken
 * from two sliders. Apply copies both dependency properties on the UI thread and wraps the buffer
 * as a RasterImage over the same memory. It then runs HighPassCommand, relaying its progress
 * through the base class so the host can show it or cancel it.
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
        [BitmapEffect(Name = "name_HighPass", Category = "cat_color", Author = "Sam Example", Version = "1.0.1.0", Description = "desc_HighPass")]
        public class HighPass : BitmapEffectPlugin
        {
                [Argument(Name = "Radius", ControlType = "Slider", Minimum = 1, Maximum = 20)]
                public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius",
                        typeof(int), typeof(HighPass), new UIPropertyMetadata(6, OnPropertyChanged));

                /// <summary>
                /// Opacity defaults to 100, the top of its 0–100 slider range. Like Radius's 1–20,
                /// this range exists only for the UI control and is not checked here.
                /// </summary>
                [Argument(Name = "Opacity", ControlType = "Slider", Minimum = 0, Maximum = 100)]
                public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity",
                        typeof(int), typeof(HighPass), new UIPropertyMetadata(100, OnPropertyChanged));

                public override void Apply(int width, int height, IntPtr pixels)
                {
                        int radius = 0;
                        int opacity = 0;
                        // The values are copied into locals because GetValue may only be called on
                        // the thread that owns this object. Invoke blocks until both are set, so
                        // the command always sees the current values.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate
                        {
                                radius = this.Radius;
                                opacity = this.Opacity;
                        });
                        RasterImage rimg = BitmapEffectPlugin.ToRaster(width, height, pixels, null);
                        IRasterCommand command = new HighPassCommand(radius, opacity);
                        command.Progress += command_Progress;
                        command.Run(rimg);
                        command.Progress -= command_Progress;
                }

                void command_Progress(object sender, RasterCommandProgressEventArgs e)
                {
                        RaiseProgress(e);
                }

                public int Radius
                {
                        get { return (int)GetValue(RadiusProperty); }
                        set { SetValue(RadiusProperty, value); }
                }
                public int Opacity
                {
                        get { return (int)GetValue(OpacityProperty); }
                        set { SetValue(OpacityProperty, value); }
                }

        }
}
