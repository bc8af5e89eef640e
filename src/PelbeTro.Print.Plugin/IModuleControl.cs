namespace PelbeTro.Print.Plugin
{
    /// <summary>
    /// View of a module as the host switches between modules: it is activated when shown,
    /// deactivated when left, and tells whether a document change keeps it shown.
    /// </summary>
    public interface IModuleControl
    {
        bool CanExecute();
        void Activate();
        void Deactivate();
        bool StayOnDocument();
    }
}
