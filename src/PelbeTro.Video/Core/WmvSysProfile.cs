/*
 * Names fourteen system profiles numbered 0 to 13 with no gaps. WMProfile_None is 0 and the
 * default. Declaration order is not numeric: WMProfile_V80_700PALVideo is declared last but holds
 * the highest value.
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
	public enum WmvSysProfile
	{
		WMProfile_V80_384PALVideo = 12,
		WMProfile_V80_1400NTSCVideo = 11,
		WMProfile_V80_700NTSCVideo = 10,
		WMProfile_V80_768Video = 9,
		WMProfile_V80_384Video = 8,
		WMProfile_V80_256Video = 7,
		WMProfile_V80_100Video = 6,
		WMProfile_V80_56Video = 5,
		WMProfile_V80_288Video = 4,
		WMProfile_V80_288100VideoMBR = 3,
		WMProfile_V80_100768VideoMBR = 2,
		WMProfile_V80_28856VideoMBR = 1,
		WMProfile_V80_700PALVideo = 13,
		WMProfile_None = 0
	}
}
