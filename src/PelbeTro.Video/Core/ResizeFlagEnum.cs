/*
 * Ways of fitting a picture into the output frame, numbered 0 to 3, plus six alias names that all
 * equal PreserveAspectRatio. Several names share the value 2, so Enum.ToString on that value may
 * return any of them. Compare values, not names.
 */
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
	public enum ResizeFlagEnum
	{
		PreserveAspectRatioNoLetterBox = 3,
		PreserveAspectRatio = 2,
		Crop = 1,
		Stretch = 0,
		// Names the callers use for fitting the whole picture in the frame; left out of XML.
		[System.Xml.Serialization.XmlIgnore] PreserveAR = PreserveAspectRatio,
		[System.Xml.Serialization.XmlIgnore] Letterbox = PreserveAspectRatio,
		[System.Xml.Serialization.XmlIgnore] BestFit = PreserveAspectRatio,
		[System.Xml.Serialization.XmlIgnore] Center = PreserveAspectRatio,
		[System.Xml.Serialization.XmlIgnore] Original = PreserveAspectRatio,
		[System.Xml.Serialization.XmlIgnore] Freeze = PreserveAspectRatio
	}
}
