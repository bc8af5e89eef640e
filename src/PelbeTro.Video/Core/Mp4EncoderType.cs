/*
 * Four MP4 encoder targets numbered 0 to 3. Psp is 0, so an unset field of this type means Psp.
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
	public enum Mp4EncoderType
	{
		Other = 3,
		ThreeG2 = 2,
		ThreeGP = 1,
		Psp = 0
	}
}
