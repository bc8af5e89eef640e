/*
 * Seven MPEG output types numbered 0 to 6. Mpeg1 is 0, so an unset field of this type selects
 * Mpeg1.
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
	public enum MpegTypeEnum
	{
		HD1080p = 6,
		HD720p = 5,
		Dvd = 4,
		Svcd = 3,
		Mpeg2 = 2,
		Vcd = 1,
		Mpeg1 = 0
	}
}
