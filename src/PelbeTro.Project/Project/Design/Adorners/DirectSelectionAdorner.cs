/*
 * A tool that finishes as soon as the left button is pressed on it, through the base Finish call;
 * the cast of AdornedElement to ContainerEntity throws unless the element is one.
 */
using System.Windows;
using System.Windows.Input;

using PelbeTro.Design;
using PelbeTro.Utilities.Extensions;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Project.Design.Adorners
{
	public class DirectSelectionAdorner : Tool
	{
		#region constructors

		public DirectSelectionAdorner(UIElement adornedElement)
			: base(adornedElement)
		{
		}

		#endregion

		#region mouse events

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			ContainerEntity element = (ContainerEntity)AdornedElement;

			Finish();
		}

		#endregion
	}
}
