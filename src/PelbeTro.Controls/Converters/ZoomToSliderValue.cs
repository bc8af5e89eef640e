/*
 * Maps a zoom value onto a slider scale along a curve: Convert builds a flattened quadratic Bezier
 * from (minimum, 0) to (maximum, 100) and returns the curve's Y where its X meets the current
 * value, while ConvertBack reads the slider value as a percent of the curve's length and returns
 * the X there. Both share the cached curve and bounds, so ConvertBack needs Convert to have run
 * first.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace PelbeTro.Controls.Converters {
  public class ZoomToSliderValue : IMultiValueConverter {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
      _minValue = (double)values[0];
      _maxValue = (double)values[1];
      // The curve is built only once, so later calls keep the first minimum and maximum for its
      // shape even though the fields are updated.
      if (_path == null) {
        var sp = new System.Windows.Point(_minValue, 0);
        var pf = new PathFigure { StartPoint = sp };
        pf.Segments.Add(new QuadraticBezierSegment(new System.Windows.Point(1, 100), new System.Windows.Point(_maxValue, 100), true));
        _path = new PathGeometry();
        _path.Figures.Add(pf);
        _path = _path.GetFlattenedPathGeometry();
      }
      return FindValue((double)values[2], 50, 25);
    }

    // fait une dichomopie sur la courbe pour trouver l'ordonnée associée à l'abscisse passée en parametre
    private object FindValue(double value, double position, double step) {
      const double precision = 0.00001;
      System.Windows.Point pos;
      System.Windows.Point tan;
      _path.GetPointAtFractionLength(position / 100, out pos, out tan);
      if (step <= precision || System.Math.Abs(pos.X - value) < precision)
        return pos.Y;
      // Binary search over the length percent, e.g. 50, then 25 or 75, then 12.5 or 37.5, the step
      // halving each call until it drops to 0.00001.
      position += (pos.X > value ? -step : step);
      return FindValue(value, position, step / 2);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
      var result = new object[3];
      result[0] = _minValue;
      result[1] = _maxValue;
      System.Windows.Point pos;
      System.Windows.Point tan;
      _path.GetPointAtFractionLength((double)value / 100, out pos, out tan);
      result[2] = pos.X;
      return result;
    }
    private PathGeometry _path;
    private double _maxValue = 100;
    private double _minValue;
  }
}
