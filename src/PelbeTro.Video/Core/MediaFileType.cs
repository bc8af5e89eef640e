/*
 * Sorts a media file into audio, video or image. UnknownFile is 0, the default for unset fields.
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
	public enum MediaFileType
	{
		AudioFile = 3,
		VideoFile = 2,
		ImageFile = 1,
		UnknownFile = 0
	}
}
