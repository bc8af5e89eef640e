/*
 * Audio options for FLV output. None is 0 and so the default, and declaration order differs from
 * numeric order.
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
	public enum FlvAudioMode
	{
		None = 0,
		Mp3 = 2,
		Pcm = 1
	}
}
