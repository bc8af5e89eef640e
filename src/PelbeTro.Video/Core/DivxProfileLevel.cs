/*
 * Lists fourteen profile levels numbered 1 to 14, rising from QMOBILE_LOW to MODE_1080_HIGH, with
 * LOW below MEDIUM below HIGH in each group. No member is 0, so default(DivxProfileLevel) has no
 * name.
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
	public enum DivxProfileLevel
	{
		MODE_1080_HIGH = 14,
		MODE_1080_MEDIUM = 13,
		HDTV_HIGH = 12,
		HDTV_MEDIUM = 11,
		HDTV_LOW = 10,
		HOME_THEATER_HIGH = 9,
		HOME_THEATER_MEDIUM = 8,
		HOME_THEATER_LOW = 7,
		MOBILE_HIGH = 6,
		MOBILE_MEDIUM = 5,
		MOBILE_LOW = 4,
		QMOBILE_HIGH = 3,
		QMOBILE_MEDIUM = 2,
		QMOBILE_LOW = 1
	}
}
