/*
 * Contract for a tool that cuts ObjectToCut with CutterGeometry, using the entity's size, and
 * returns the result from Cut.
 */
using System.Windows;
using System.Windows.Media;

namespace PelbeTro.Plugin
{
	public interface ICutToolPlugin : IPlugin
	{
		Geometry CutterGeometry { get; set; }
	
		object ObjectToCut { get; set; }  
		double EntityWidth { get; set; }
		double EntityHeight { get; set; }
		
		object Cut();
	}
}
