namespace PelbeTro.Controls
{
    /// <summary>
    /// Handler of an event carrying a command name (WelcomeControl.Command).
    /// </summary>
    public delegate void CommandEventHandler(object sender, CommandEventArgs e);
}
