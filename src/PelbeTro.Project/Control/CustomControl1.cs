/*
 * Declares a control that picks up its default theme style by its own type instead of the base
 * Control's.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Project.Control
{
  public class CustomControl1 : System.Windows.Controls.Control
  {
    static CustomControl1()
    {
      DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomControl1),
          new FrameworkPropertyMetadata(typeof(CustomControl1)));
    }
  }
}
