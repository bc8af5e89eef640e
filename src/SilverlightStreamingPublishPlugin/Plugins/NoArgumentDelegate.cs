/*
 * Declares a callback delegate type with no parameters and no result.
 */
namespace PelbeTro.Plugins
{
  public delegate void NoArgumentDelegate();
}
