/*
 * Shows a renderer's bitmap in a window that can play or pause the renderer and closes itself in
 * several ways. Renderer must be set before Loaded fires, because the Image binding takes its
 * source only once then. Escape, a double click on the image, or losing keyboard focus all close
 * the window through CloseWnd. Space switches the renderer between play and pause.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


using PelbeTro.Video.Core;

namespace PelbeTro.Video.Controls
{
    /// <summary>
    /// Interaction logic for FullScreenPreviewWindow.xaml
    /// </summary>
    public partial class FullScreenPreviewWindow : Window
    {
        public FullScreenPreviewWindow()
        {
            InitializeComponent();
            this.Loaded += FullScreenPreviewWindow_Loaded;
            // Losing keyboard focus, for example by switching to another window, closes the
            // preview.
            this.LostKeyboardFocus += FullScreenPreviewWindow_LostKeyboardFocus;

        }
        void FullScreenPreviewWindow_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            CloseWnd();
        }
        void CloseWnd()
        {
            // Any exception from Close is swallowed, so none of the three close paths can throw
            // out of its event handler.
            try
            {
                this.Close();
            }
            catch (Exception)
            { }
        }
        void FullScreenPreviewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Binding b = new Binding("RendererBitmap");
            // The source is read here only once; assigning Renderer after load does not change
            // what the image shows.
            b.Source = this.Renderer;
            b.Mode = BindingMode.OneWay;
            BindingOperations.SetBinding(this.imageRenderer, Image.SourceProperty, b);
        }

        private WriteableBitmapRenderer bc;
        public WriteableBitmapRenderer Renderer
        {
            get { return bc; }
            set { bc = value; }
        }
        private void FullScreenWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                CloseWnd();
            // Space does nothing until a renderer is set.
            if (e.Key == Key.Space && Renderer != null)
            {
                if (Renderer.IsPlaying)
                    Renderer.Pause();
                else
                    Renderer.Play();
            }
                
        }

        private void imageRenderer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A single click is ignored; the second click of a double click closes the window.
            if (e.ClickCount >= 2)
                CloseWnd();
        }
    }
}
