/*
 * Loads the control's layout from XAML and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace MovieCreator.UsbDeviceWizard.Views
{
	public partial class VideoRecorderView : UserControl
	{
		public VideoRecorderView()
		{
			InitializeComponent();
		}
	}
}
