/*
 * Asks which of six animation channels to act on, one checkbox each; the choices live in static
 * fields, so every new dialog opens with those last confirmed by OK, while Cancel leaves them as
 * they were.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Project.Design.Animation.Controls
{
    public partial class DeleteKeyDialog : Window
    {
        /// <summary>
        /// Static, so the remembered choices last for the whole process and are shared by all
        /// instances; all start checked.
        /// </summary>
        static bool s_positionX = true;
        static bool s_positionY = true;
        static bool s_rotationB = true;
        static bool s_scaleX = true;
        static bool s_scaleY = true;
        static bool s_opacity = true;

        public DeleteKeyDialog()
        {
            InitializeComponent();

            positionX.IsChecked = s_positionX;
            positionY.IsChecked = s_positionY;
            rotationB.IsChecked = s_rotationB;
            scaleX.IsChecked = s_scaleX;
            scaleY.IsChecked = s_scaleY;
            opacity.IsChecked = s_opacity;
        }

        private void ok_Click(object sender, RoutedEventArgs e)
        {
            // .Value needs a definite checked state; an indeterminate box would throw here.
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
