/*
 * Wraps a RichTextBox with a toolbar of font family, size and color pickers that format the
 * current selection, and moves the pickers to match whenever the selection changes. Hovering over
 * the font list previews each font on the selection. MouseEnter remembers the current family,
 * MouseMove applies the family under the pointer, and MouseLeave puts the remembered family back.
 * A real choice replaces the remembered family, so leaving the list keeps it. The static
 * UseColorButton switch picks which of two color pickers is shown and listened to, and each
 * formatting change needs a non-empty selection.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;

namespace PelbeTro.Controls
{
   
    public partial class RichTextControl : UserControl
    {
        #region method
        /// <summary>
        /// The font family restored on MouseLeave after a hover preview; null means there is
        /// nothing to restore.
        /// </summary>
        private System.Windows.Media.FontFamily _oldFontFamily;
        /// <summary>
        /// Static and read in the constructor, so it must be set before a control is created. It
        /// also decides which picker fontColor_ColorChanged and the selection sync use.
        /// </summary>
        public static bool UseColorButton = false;

        #endregion

        #region Constructor

        public RichTextControl()
        {
            InitializeComponent();
            this.fontComboBox.SelectedItem = richTextBox.FontFamily;
            // The cast truncates, so a box size of 12.5 shows as 12.
            this.fontSize.Value = (int)richTextBox.FontSize;
            if (richTextBox.Foreground is SolidColorBrush)
            {
                this.fontColor.Color = ((SolidColorBrush)richTextBox.Foreground).Color;
            }

            // Hooked after the initial values are set, so filling the pickers above formats
            // nothing.
            fontSize.ValueChanged += new RoutedPropertyChangedEventHandler<int>(fontSize_ValueChanged);
            if(UseColorButton)
            {
                fontColor.Visibility = System.Windows.Visibility.Collapsed;
                fontColor2.Visibility = System.Windows.Visibility.Visible;
                fontColor2.ColorChanged += new RoutedPropertyChangedEventHandler<Color>(fontColor_ColorChanged);
            }
            else
                fontColor.ColorChanged += new RoutedPropertyChangedEventHandler<Color>(fontColor_ColorChanged);

            Loaded += RichTextControl_Loaded;
        }
        #endregion

        private void fontComboBox_MouseEnter(object sender, MouseEventArgs e)
        {
            _oldFontFamily = fontComboBox.SelectedItem as System.Windows.Media.FontFamily;
        }

        private void fontComboBox_MouseMove(object sender, MouseEventArgs e)
        {
            {
                // Finds the list item under the pointer and applies its font to the selection as a
                // preview.
                var comboBoxItem = GetAt(e.GetPosition(fontComboBox));

                if (richTextBox != null &&  comboBoxItem != null)
                {
                    var fontFamily = comboBoxItem.Content as System.Windows.Media.FontFamily;

                    if (fontFamily != null && richTextBox.Selection != null && richTextBox.Selection.Text.Length > 0)
                    {
                        richTextBox.Selection.ApplyPropertyValue(Control.FontFamilyProperty, fontFamily);
                    }
                }
            }
        }

        private void fontComboBox_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_oldFontFamily != null)
            {
                if (richTextBox != null && richTextBox.Selection != null && richTextBox.Selection.Text.Length > 0)
                {
                    richTextBox.Selection.ApplyPropertyValue(Control.FontFamilyProperty, _oldFontFamily);
                }

                _oldFontFamily = null;
            }
        }

        /// <summary>
        /// Tests a 1x1 rectangle at the pointer against the bounds of each generated item
        /// container. For example, a pointer at (10, 45) hits an item spanning y 40 to 60, and that
        /// item is returned. Items without a container are skipped, and null comes back when
        /// nothing is hit.
        /// </summary>
        private ComboBoxItem GetAt(Point point)
        {
            Rect itemRectangle = new Rect(point, new Size(1, 1));

            foreach (var item in fontComboBox.Items)
            {
                ComboBoxItem comboBoxItem = (ComboBoxItem)fontComboBox.ItemContainerGenerator.ContainerFromItem(item);

                if (comboBoxItem != null)
                {
                    Rect rectangle = GetRectFromItem(comboBoxItem);

                    if (rectangle.IntersectsWith(itemRectangle))
                    {
                        return comboBoxItem;
                    }
                }
            }

            return null;
        }

        private Rect GetRectFromItem(ComboBoxItem comboBoxItem)
        {
            // Maps the item's corners through screen coordinates into fontComboBox space, the same
            // space as the pointer point passed to GetAt.
            Point topLeft = this.fontComboBox.PointFromScreen(comboBoxItem.PointToScreen(new Point(0, 0)));
            Point bottomRight = this.fontComboBox.PointFromScreen(comboBoxItem.PointToScreen(new Point(comboBoxItem.ActualWidth, comboBoxItem.ActualHeight)));

            return new Rect(topLeft, bottomRight);
        }

        private void fontComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (richTextBox != null && richTextBox.Selection != null && richTextBox.Selection.Text != null && richTextBox.Selection.Text.Length > 0)
            {
                richTextBox.Selection.ApplyPropertyValue(Control.FontFamilyProperty, fontComboBox.SelectedItem);
                // Makes the chosen family the one MouseLeave restores, so the end of the hover
                // preview does not undo the choice.
                _oldFontFamily = fontComboBox.SelectedItem as System.Windows.Media.FontFamily;
            }
        }

        void RichTextControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.RichTextBox.Focus();
        }

        /// braucht man erstmal nichts da es ein Usercontrol ist
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        /// braucht man erstmal nichts da es ein Usercontrol ist
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return base.ArrangeOverride(arrangeBounds);
        }

        public System.Windows.Controls.ToolBar ToolBar
        {
            get { return toolBar; }
        }

        public System.Windows.Controls.RichTextBox RichTextBox
        {
            get { return richTextBox; }
        }

        void fontSize_ValueChanged(object sender, RoutedPropertyChangedEventArgs<int> e)
        {
            if (richTextBox != null && richTextBox.Selection != null && richTextBox.Selection.Text.Length > 0)
            {
                // The int picker value is widened to double for FontSize.
                richTextBox.Selection.ApplyPropertyValue(Control.FontSizeProperty, (double)fontSize.Value);
            }
        }

        void fontColor_ColorChanged(object sender, RoutedPropertyChangedEventArgs<Color> e)
        {
            if (richTextBox != null && richTextBox.Selection != null && richTextBox.Selection.Text.Length > 0)
            {
                // Reads whichever picker UseColorButton makes visible.
                richTextBox.Selection.ApplyPropertyValue(Control.ForegroundProperty, new SolidColorBrush(UseColorButton ? fontColor2.Color: fontColor.Color));
            }
        }

        void richTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (richTextBox != null && richTextBox.Selection != null)
            {
                try
                {
                    // Mixed fonts in the selection make GetPropertyValue return
                    // DependencyProperty.UnsetValue instead of a family; any exception from this
                    // sync is swallowed.
                    fontComboBox.SelectedItem = richTextBox.Selection.GetPropertyValue(Control.FontFamilyProperty);
                }
                catch (Exception)
                {
                }
                try
                {
                    object fontsizeResult = richTextBox.Selection.GetPropertyValue(Control.FontSizeProperty);
                    // Only a single size comes back as a double; mixed sizes leave the picker
                    // unchanged.
                    if (fontsizeResult is double)
                    {
                        // Unhooked while the picker follows the selection, so
                        // fontSize_ValueChanged does not write the size back; the finally block
                        // hooks it again even on error.
                        fontSize.ValueChanged -= fontSize_ValueChanged;
                        try
                        {
                            this.fontSize.Value = (int)((double)fontsizeResult);
                        }
                        finally
                        {
                            fontSize.ValueChanged += fontSize_ValueChanged;
                        }
                    }
                }
                catch (Exception)
                {
                }
                try
                {
                    Brush foreGround = richTextBox.Selection.GetPropertyValue(Control.ForegroundProperty) as Brush;
                    // Only a solid brush has a single color the pickers can show; any other brush
                    // leaves them as they are.
                    if (foreGround != null && foreGround is SolidColorBrush)
                    {
                        if(UseColorButton)
                            this.fontColor2.Color = ((SolidColorBrush)foreGround).Color;
                        else
                        this.fontColor.Color = ((SolidColorBrush)foreGround).Color;
                    }
                     
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
