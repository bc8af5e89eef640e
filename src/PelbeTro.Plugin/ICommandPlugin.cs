/*
 * Plugin contract with one Execute method that takes an untyped parameter.
 */
namespace PelbeTro.Plugin
{
    public interface ICommandPlugin : IPlugin
    {
        void Execute(object param);
    }
}
