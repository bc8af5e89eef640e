/*
 * Encoder quality levels where a larger number names a lower quality. Highest is 0 and so the
 * default.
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
	public enum Mp4EncoderQuality
	{
		Low = 3,
		Medium = 2,
		High = 1,
		Highest = 0
	}
}
