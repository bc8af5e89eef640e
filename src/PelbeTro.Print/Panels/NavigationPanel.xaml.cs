/*
 * Code-behind for a WPF navigation panel that links zoom controls and a document-element list to
 * the shared designer and document manager. The constructor sets up two two-way bindings: a toggle
 * button's IsChecked to the current designer's fitted state, and the list's selected index to the
 * document manager's current element. It also swaps the list's collection view source whenever the
 * current document changes. Zoom buttons act directly on the current designer. Three grips resize
 * their bordered sections by capturing the mouse on press and resizing while the pointer moves
 * with capture held.
 */
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Print.Core;

namespace PelbeTro.Print.Panels
{
    /// <summary>
    /// NavigationPanel.xaml 的交互逻辑
    /// </summary>
    public partial class NavigationPanel : UserControl
    {
        /// <summary>
        /// Static, so one tracked radio button is shared by every panel instance; it is written
        /// only through CheckedRadio.
        /// </summary>
        private static RadioButton _checkedRadio;
        public static RadioButton CheckedRadio
        {
            set
            {
                // Setting null unchecks the previously tracked radio before forgetting it, while a
                // non-null value is stored without touching the old one.
                if (null == value && null != _checkedRadio)
                {
                    _checkedRadio.IsChecked = false;
                }
                _checkedRadio = value;
            }
        }

        public CollectionViewSource DocElementsViewSource { get { return (CollectionViewSource)Resources["docElementsViewSource"]; } }

        public NavigationPanel()
        {
            InitializeComponent();

            DocumentManager.Current.CurrentDocumentChanged += OnCurrentDocumentChanged;

            Binding binding = new Binding(ZoomViewer.IsFittedProperty.Name);
            binding.Mode = BindingMode.TwoWay;
            // Designer.CurrentDesigner is read once here, so the binding stays on the designer
            // that was current at construction.
            binding.Source = Designer.CurrentDesigner;
            BindingOperations.SetBinding(zoomAuto, ToggleButton.IsCheckedProperty, binding);

            binding = new Binding("CurrentDocElement");
            binding.Source = DocumentManager.Current;
            binding.Mode = BindingMode.TwoWay;
            // SelectedIndex is bound, so the value exchanged with CurrentDocElement in either
            // direction is a position in the list.
            BindingOperations.SetBinding(docElementList, ListBox.SelectedIndexProperty, binding);
        }

        private void OnCurrentDocumentChanged(object sender, EventArgs e)
        {
            // Reads PrintDocument.Current rather than the sender, and replacing Source rebuilds
            // the view over the new document's elements.
            DocElementsViewSource.Source = PrintDocument.Current.DocElements;
        }

        public static void FitExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            Designer.CurrentDesigner.OnFit();
        }

        private void Radio_Checked(object sender, RoutedEventArgs e)
        {
            RadioButton radio = sender as RadioButton;
            // If the already tracked radio fires Checked again, passing null unchecks it;
            // otherwise the sender becomes the tracked radio.
            CheckedRadio = _checkedRadio == radio ? null : radio;
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e)
        {
            Designer.CurrentDesigner.ZoomContentPresenter.ZoomIn();
        }

        private void ZoomOut_Click(object sender, RoutedEventArgs e)
        {
            Designer.CurrentDesigner.ZoomContentPresenter.ZoomOut();
        }

        private void Zoom_Click(object sender, RoutedEventArgs e)
        {
            ToolManager.Current.ActiveTool = Designer.CurrentDesigner.ZoomAdorner;
        }

        private void ZoomMin_Click(object sender, RoutedEventArgs e)
        {
            Designer.CurrentDesigner.Zoom = Designer.CurrentDesigner.MinZoom;
        }

        private void Zoom100_Click(object sender, RoutedEventArgs e)
        {
            Designer.CurrentDesigner.Zoom = (double)1;
        }

        private void ZoomMax_Click(object sender, RoutedEventArgs e)
        {
            Designer.CurrentDesigner.Zoom = Designer.CurrentDesigner.MaxZoom;
        }

        /// <summary>
        /// Capture keeps move events reaching the grip after the pointer leaves it, and the move
        /// handler resizes only while capture is held.
        /// </summary>
        private void ResizeGrip_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).CaptureMouse();
        }

        private void ResizeGrip_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((UIElement)sender).ReleaseMouseCapture();
        }

        private void ResizeGrip_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.Arrow;
        }

        private void ResizeGrip_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void ResizeGrip_MouseMove(FrameworkElement grip,  FrameworkElement element, MouseEventArgs e)
        {
            if (grip.IsMouseCaptured && e.LeftButton == MouseButtonState.Pressed)
            {

                // The grip's bottom-right corner in screen coordinates; its offset from the
                // pointer is the drag delta.
                Point gripPoint = grip.PointToScreen(new Point(grip.ActualWidth, grip.ActualHeight));
                Point screenPoint = PointToScreen(e.GetPosition(this));

                if (element.MinWidth > 0)
                {
                    // Example: width 200, corner X 300, pointer X 280 gives a delta of 20 and a
                    // width of 220, so moving left of the corner widens the element. Results at or
                    // below MinWidth clamp to MinWidth, and a MinWidth of zero skips horizontal
                    // resizing.
                    if (element.Width + gripPoint.X - screenPoint.X > element.MinWidth)
                    {
                        element.Width += gripPoint.X - screenPoint.X;
                    }
                    else
                    {
                        element.Width = element.MinWidth;
                    }
                }

                if (element.MinHeight > 0)
                {
                    // The sign is reversed for height. With height 150, corner Y 400 and pointer Y
                    // 430, the delta is -30 and the height becomes 180, so dragging down grows the
                    // element.
                    if (element.Height - (gripPoint.Y - screenPoint.Y) > element.MinHeight)
                    {
                        element.Height -= gripPoint.Y - screenPoint.Y;
                    }
                    else
                    {
                        element.Height = element.MinHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Each grip sets the north-south cursor while moving, and MouseLeave restores the arrow.
        /// </summary>
        private void PageResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.SizeNS;
            ResizeGrip_MouseMove((FrameworkElement)sender, pageBorder, e);
        }

        private void LayerResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.SizeNS;
            ResizeGrip_MouseMove((FrameworkElement)sender, layerBorder, e);
        }

        private void HoldCaseResizeGrip_MouseMove(object sender, MouseEventArgs e)
        {
            Cursor = Cursors.SizeNS;
            ResizeGrip_MouseMove((FrameworkElement)sender, holdCaseBorder, e);
        }
    }
}
