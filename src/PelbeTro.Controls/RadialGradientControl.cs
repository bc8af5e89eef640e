/*
 * Edits the center of a RadialGradientBrush through a control derived from ShadowControl. On
 * resize the brush center, in 0-to-1 units, is turned into a pixel handle position. On a
 * left-button drag the handle position is turned back into the center, and the gradient origin
 * follows it.
 */
namespace PelbeTro.Controls
{
  using System;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Media;
  using PelbeTro;

  public class RadialGradientControl : ShadowControl
  {
    public static readonly DependencyProperty BrushProperty =
        DependencyProperty.Register("Brush", typeof(Brush), typeof(RadialGradientControl),
          new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public Brush Brush
    {
      get { return (Brush)GetValue(BrushProperty); }
      set { SetValue(BrushProperty, value); }
    }

    public RadialGradientControl()
    {
      DistanceMax = 100;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
      base.OnRenderSizeChanged(sizeInfo);

      RadialGradientBrush brh = Brush as RadialGradientBrush;

      if (brh != null)
      {
        double x, y;
        bool changed = false;
        x = brh.Center.X;
        y = brh.Center.Y;

        // A NaN center component becomes 0.5, and only then is the gradient origin moved onto the
        // center; a valid center leaves the origin alone.
        if (Double.IsNaN(x))
        {
          x = 0.5;
          changed = true;
        }

        if (Double.IsNaN(y))
        {
          y = 0.5;
          changed = true;
        }

        brh.Center = new Point(x, y);

        if (changed)
        {
          brh.GradientOrigin = brh.Center;
        }

        // Example: center (0.5, 0.25) on a 200 by 100 control puts the handle at (100, 25).
        _handlePos = new Point(x * ActualWidth, y * ActualHeight);

        UpdateDistanceFromHandlePos();
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      if (e.LeftButton == MouseButtonState.Pressed)
      {
        UpdateBrushGradients();
      }
    }

    public void UpdateBrushGradients()
    {
      RadialGradientBrush brh = Brush as RadialGradientBrush;

      if (brh != null)
      {
        // Inverse of the resize mapping: a handle at (50, 80) on a 200 by 100 control gives center
        // (0.25, 0.8).
        brh.Center = new Point(_handlePos.X / ActualWidth, _handlePos.Y / ActualHeight);
        brh.GradientOrigin = brh.Center;
      }
    }
  }
}
