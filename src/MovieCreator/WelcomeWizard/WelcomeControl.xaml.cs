namespace MovieCreator.WelcomeWizard
{
    using PelbeTro.Video.AddIn.Host.View;
    using PelbeTro.Video.Utilities;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The class implements the logic for displaying the welcome window.
    /// </summary>
    public partial class WelcomeControl
    {
        /// <summary>
        /// Gets or sets the value which holds all the plugins of MainModule addin type.
        /// </summary>
        public AddInCollection<MainModuleHostView> Addins { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WelcomeControl()
        {
            // Loads the XAML, creating the named elements Welcome, welcomeControl and btnClose and
            // wiring Close_Click; touching any of them before this call finds null.
            this.InitializeComponent();
        }

        #region Event Handling

        /// <summary>
        /// Represents the click event of the close button of the welcome wizard.
        /// And marks the Welcome radio button checked.
        /// </summary>
        /// <param name="sender">Button from which the event is raised.</param>
        /// <param name="e">Event arguments.</param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Welcome is a collapsed radio button, so the user never sees it; checking it only
            // raises its Checked state for whatever listens. Setting it again while already
            // checked raises no new Checked event.
            this.Welcome.IsChecked = true;
        }

        #endregion Event Handling
    }
}
