/*
 * Dialog for creating an animation key that remembers its six checkbox choices in static fields.
 * The constructor copies the choices into the boxes, OK writes them back and closes with true, and
 * Cancel closes with false and keeps the earlier choices.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PelbeTro.Project.Design.Animation.Controls
{
    public partial class CreateKeyDialog : Window
	{
        /// <summary>
        /// These fields are static, so the choices last for the process and all dialogs share them.
        /// All start checked.
        /// </summary>
        private static bool s_positionX = true;
        private static bool s_positionY = true;
        private static bool s_rotationB = true;
        private static bool s_scaleX = true;
        private static bool s_scaleY = true;
        private static bool s_opacity = true;

        public CreateKeyDialog()
        {
            this.InitializeComponent();
            positionX.IsChecked = s_positionX;
            positionY.IsChecked = s_positionY;
            rotationB.IsChecked = s_rotationB;
            scaleX.IsChecked = s_scaleX;
            scaleY.IsChecked = s_scaleY;
            opacity.IsChecked = s_opacity;
            this.Loaded += new RoutedEventHandler(CreateKeyDialog_Loaded);
        }

        private void CreateKeyDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Selecting keyAt's text lets the user type over it at once.
            keyAt.Focus();
            keyAt.SelectAll();
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked.Value needs each box to be true or false, because a null state would
            // throw.
            s_positionX = positionX.IsChecked.Value;
            s_positionY = positionY.IsChecked.Value;
            s_rotationB = rotationB.IsChecked.Value;
            s_scaleX = scaleX.IsChecked.Value;
            s_scaleY = scaleY.IsChecked.Value;
            s_opacity = opacity.IsChecked.Value;
            this.DialogResult = true;
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
	}
}
