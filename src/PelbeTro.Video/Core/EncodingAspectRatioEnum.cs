/*
 * Three aspect-ratio choices. AspectNone is 0, so it is the value an unset field of this type
 * holds.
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
	public enum EncodingAspectRatioEnum
	{
		Aspect16x9 = 2,
		Aspect4x3 = 1,
		AspectNone = 0
	}
}
