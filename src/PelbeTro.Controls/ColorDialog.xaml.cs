/*
 * Modal window for picking a colour. The constructor stores the starting colour and the picker
 * receives it on Loaded. OK copies the picker's colour into SelectedColor, while Cancel leaves it
 * at the starting value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelbeTro.Graphics;

namespace PelbeTro.Controls
{
    public partial class ColorDialog : Window
    {
        private Color _SelectedColor;

        public Color SelectedColor
        {
            get
            {
                return _SelectedColor;
            }
        }
        
        public ColorDialog(Color currentColor)
        {
            this.InitializeComponent();
            _SelectedColor = currentColor;
            Loaded += BrushDialog_Loaded;
            OkBtn.Click += OkBtn_Click;
            CancelBtn.Click += CancelBtn_Click;
        }

        private void BrushDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ColorPicker.Color = _SelectedColor;
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            CancelBtn.Click -= CancelBtn_Click;
            DialogResult = false;
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            OkBtn.Click -= OkBtn_Click;
            _SelectedColor = ColorPicker.Color;
            // Setting DialogResult closes a window opened with ShowDialog and becomes its return
            // value.
            DialogResult = true;
        }
    }
}
