namespace PAShell
{
    /// <summary>
    /// Exposes user preference values to the rest of the shell.
    /// </summary>
    public static class UserPreferenceController
    {
        /// <summary>
        /// Is Application in Designer Mode.
        /// </summary>
        public static bool ApplicationDesignerMode
        {
            // Always reports designer mode, whatever the settings say.
            get
            {
                return true;
            }
        }
    }
}
