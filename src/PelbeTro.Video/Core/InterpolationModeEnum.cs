using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Media.Animation;
using System.Windows.Automation;

namespace PelbeTro.Video.Core
{
	/// <summary>
	/// How values change between keyframes; Linear is 0.
	/// </summary>
	public enum InterpolationModeEnum
	{
		Jump = 1,
		Linear = 0,
		// Names the callers use for the same modes; left out of XML, which keeps Jump and Linear.
		[System.Xml.Serialization.XmlIgnore] None = Jump,
		[System.Xml.Serialization.XmlIgnore] NONE = Jump,
		[System.Xml.Serialization.XmlIgnore] LINEAR = Linear
	}
}
