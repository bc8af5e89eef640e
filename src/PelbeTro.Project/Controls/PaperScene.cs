/*
 * A Scene that first fills its whole actual size with Background, then lets the base Scene draw on
 * top.
 */
using System.Windows.Media;
using System.Windows;
using PelbeTro.Design;

namespace PelbeTro.Project.Controls
{
  public class PaperScene : Scene
  {
    public PaperScene()
    {
    }

    protected override void OnRender(DrawingContext dc)
    {
      dc.DrawRectangle(Background, null,
        new Rect(new Size(ActualWidth, ActualHeight)));

      base.OnRender(dc);
    }
  }
}
