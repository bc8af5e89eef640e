/*
 * Resizes a pixel buffer by separate horizontal and vertical scale factors, which are held as WPF
 * dependency properties, using a Leadtools ResizeCommand. The by-reference Apply first reads the
 * settings on the application dispatcher. It swaps the factors for portrait images when
 * AutoOrientation is on, then builds a destination raster clamped to 1 to 5000 pixels per side. It
 * resizes into that raster and replaces the caller's width, height and buffer with the result.
 * Command progress is forwarded through RaiseProgress only while the resize runs.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using PelbeTro.Plugin;
using Leadtools.ImageProcessing;

namespace PelbeTro.Plugins.BitmapEffects
{
  [BitmapEffect(
    Name = "name_scale", 
    Description = "desc_scale", 
    Category = "cat_adjust", 
    Author = "Sample Author",
    Version = "1.0.0.0"
  )]

  public class ScaleEffect : BitmapEffectPlugin
  {
    #region Properties

    /// <summary>
    /// The attribute declares a 0.01 to 4 range for the editor. The metadata gives a default of
    /// 1.0, meaning no scaling, and routes changes to OnPropertyChanged.
    /// </summary>
    [ArgumentAttribute(
      Name = "argname_scaleX", 
      ControlType = "PercentBox", Minimum = 0.01, Maximum = 4
    )]
    public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register(
      "ScaleX", 
      typeof(double),
      typeof(ScaleEffect), 
      new UIPropertyMetadata(1.0d, OnPropertyChanged)
    );

    public double ScaleX
    {
      get { return (double)GetValue(ScaleXProperty); }
      set { SetValue(ScaleXProperty, value); }
    }

    [ArgumentAttribute(
      Name = "argname_scaleY", 
      ControlType = "PercentBox", Minimum = 0.01, Maximum = 4
    )]
    public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register(
      "ScaleY", 
      typeof(double),
      typeof(ScaleEffect), 
      new UIPropertyMetadata(1.0d, OnPropertyChanged)
    );

    public double ScaleY
    {
      get { return (double)GetValue(ScaleYProperty); }
      set { SetValue(ScaleYProperty, value); }
    }

    [ArgumentAttribute(
      Name = "argname_filtering", 
      ControlType = "ComboBox"
    )]
    public static readonly DependencyProperty FilteringProperty = DependencyProperty.Register(
      "Filtering", 
      typeof(Filtering),
      typeof(ScaleEffect), 
      new UIPropertyMetadata(Filtering.Bilinear, OnPropertyChanged)
    );

    public Filtering Filtering
    {
      get { return (Filtering)GetValue(FilteringProperty); }
      set { SetValue(FilteringProperty, value); }
    }

    [ArgumentAttribute(
      Name = "argname_autoOrientation",
      ControlType = "CheckBox"
    )]
    public static readonly DependencyProperty AutoOrientationProperty = DependencyProperty.Register(
      "AutoOrientation",
      typeof(bool),
      typeof(ScaleEffect),
      new UIPropertyMetadata(true, OnPropertyChanged)
    );

    public bool AutoOrientation
    {
      get { return (bool)GetValue(AutoOrientationProperty); }
      set { SetValue(AutoOrientationProperty, value); }
    }

    #endregion

    #region Methods

    public override void Apply(int width, int height, IntPtr pixels)
    {
    }

    public override unsafe void Apply(ref int width, ref int height, ref Byte[] pixels)
    {
      // Local copies are needed because dependency properties can only be read on the dispatcher's
      // thread. Invoke is synchronous, so these locals hold the property values before any use
      // below.
      double scaleX = 1, scaleY = 1;
      var autoOrientation = true;
      var flags = Leadtools.RasterSizeFlags.None;
      
      Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, (NoArgumentDelegate)delegate{
        scaleX = ScaleX;
        scaleY = ScaleY;
        autoOrientation = AutoOrientation;

        // Any Filtering value other than Bilinear or Bicubic leaves the flags as None.
        if (Filtering == Filtering.Bilinear) {
          flags |= Leadtools.RasterSizeFlags.Resample;
        } else if (Filtering == Filtering.Bicubic) {
          flags |= Leadtools.RasterSizeFlags.Bicubic;
        }
      });

      // Portrait images get swapped factors. For example, 800x1200 with ScaleX 0.5 and ScaleY 1
      // scales by 1 across and 0.5 down, giving 800x600.
      if (autoOrientation && height > width) {
        var val = scaleY;
        scaleY = scaleX;
        scaleX = val;
      }

      // Pinning keeps the array from moving while the raster is built from its address.
      fixed (Byte* ptr = pixels) {
        var source = (IntPtr)ptr;
        var image = ToRaster(width, height, source, null);
        // Width 3000 at scale 2 gives 6000, which clamps to 5000. Width 10 at scale 0.01 gives
        // 0.1, which is raised to 1.
        var w = (int)System.Math.Round(System.Math.Min(5000, System.Math.Max(1, width * scaleX)));
        var h = (int)System.Math.Round(System.Math.Min(5000, System.Math.Max(1, height * scaleY)));

        // The destination copies bit depth, order, view perspective and palette from the source,
        // so only the dimensions change.
        var result = new Leadtools.RasterImage(
          Leadtools.RasterMemoryFlags.Conventional,
          w, h, image.BitsPerPixel, image.Order,
          image.ViewPerspective, image.GetPalette(), IntPtr.Zero, 0
        );

        var command = new ResizeCommand(result, flags);
        command.Progress += command_Progress;
        command.Run(image);
        command.Progress -= command_Progress;

        width = result.Width;
        height = result.Height;
        // The new buffer is sized at four bytes per pixel, so 800x600 needs 1,920,000 bytes. That
        // many bytes are copied out of the result raster.
        pixels = new byte[width * height * 4];
        System.Runtime.InteropServices.Marshal.Copy(result.Data, pixels, 0, pixels.Length);
        result.Dispose();
        image.Dispose();
      }
    }

    private void command_Progress(object sender, RasterCommandProgressEventArgs e)
    {
      RaiseProgress(e);
    }

    #endregion
  }
}
