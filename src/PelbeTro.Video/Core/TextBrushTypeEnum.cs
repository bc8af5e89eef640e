/*
 * Two kinds of text brush. SolidColor is 0, so it is the default when none is set.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.Windows.Automation;

namespace PelbeTro.Video.Core
{
	public enum TextBrushTypeEnum
	{
		Gradient = 1,
		SolidColor = 0
	}
}
