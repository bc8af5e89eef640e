using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.Windows.Automation;

namespace PelbeTro.Video.Core
{
	/// <summary>
	/// How a source is fitted to the output frame; Stretch is 0.
	/// </summary>
	public enum ResizeFlagEnum
	{
		PreserveAspectRatioNoLetterBox = 3,
		PreserveAspectRatio = 2,
		Crop = 1,
		Stretch = 0
	}
}
