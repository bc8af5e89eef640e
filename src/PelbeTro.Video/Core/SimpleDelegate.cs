/*
 * A parameterless void delegate that the renderer hands to Dispatcher.Invoke.
 */
namespace PelbeTro.Video.Core
{
	internal delegate void SimpleDelegate();
}
