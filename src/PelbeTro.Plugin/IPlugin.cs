/*
 * Empty base interface that plugin contracts such as ICommandPlugin extend.
 */
using PelbeTro.Utilities;

namespace PelbeTro.Plugin
{
    public interface IPlugin
    {
    }
}
