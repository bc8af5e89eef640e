/*
 * Pans the zoomed design area by left-button mouse drags or by multi-touch pan gestures from the
 * shared Scene.GestureHandler. Mouse down records the cursor and captures the mouse, each move
 * shifts the ZoomContentPresenter offsets by the cursor movement since the last event, and mouse
 * up releases capture. The owner has to attach and detach gesture handling through
 * AddGestureHandler and RemoveGestureHandler.
 */
using System;
using System.IO.Packaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelbeTro.Controls;
using PelbeTro.Design;
using PelbeTro.Utilities.Helpers;
using Windows7.Multitouch;

namespace PelbeTro.Project.Design.Adorners
{
    /// <summary>
    /// A tool for panning the design area.
    /// </summary>
    public class PanAdorner : Tool
    {
        /// <summary>
        /// Cursor position at the previous mouse event, used to compute each move's delta.
        /// </summary>
        private Win32Point _cursorPos;

        public PanAdorner(UIElement adornedElement)
            : base(adornedElement)
        {
            DefaultCursor = Cursors.SizeAll;
        }

        /// <summary>
        /// Nothing is subscribed when no gesture handler was set or the digitizer is not
        /// multi-touch ready; one method handles begin, update and end alike.
        /// </summary>
        public void AddGestureHandler()
        {
            if (Scene.GestureHandler != null && Handler.DigitizerCapabilities.IsMultiTouchReady)
            {
                Scene.GestureHandler.Pan += new EventHandler<GestureEventArgs>(ProcessPan);
                Scene.GestureHandler.PanBegin += new EventHandler<GestureEventArgs>(ProcessPan);
                Scene.GestureHandler.PanEnd += new EventHandler<GestureEventArgs>(ProcessPan);
            }
        }

        public void RemoveGestureHandler()
        {
            if (Scene.GestureHandler != null && Handler.DigitizerCapabilities.IsMultiTouchReady)
            {
                // A new delegate with the same target and method compares equal, so these removals
                // detach the handlers added above.
                Scene.GestureHandler.Pan -= new EventHandler<GestureEventArgs>(ProcessPan);
                Scene.GestureHandler.PanBegin -= new EventHandler<GestureEventArgs>(ProcessPan);
                Scene.GestureHandler.PanEnd -= new EventHandler<GestureEventArgs>(ProcessPan);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _cursorPos = MouseHelper.CursorPos;
            // Capture keeps move events arriving while the pointer is outside the adorner.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (Mouse.Captured == this)
            {
                ReleaseMouseCapture();
                e.Handled = true;
            }
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Win32Point cursorPos = MouseHelper.CursorPos;
                // The offset moves against the cursor so the content follows it: dragging 10
                // pixels to the right lowers the horizontal offset by 10.
                Vector relative = new Vector(cursorPos.X - _cursorPos.X, cursorPos.Y - _cursorPos.Y);
                _cursorPos = cursorPos;

                // The adorned element must be a ZoomContentPresenter, or this cast throws.
                ZoomContentPresenter zoomContentPresenter = (ZoomContentPresenter)AdornedElement;
                zoomContentPresenter.SetHorizontalOffset(zoomContentPresenter.Offset.X - relative.X);
                zoomContentPresenter.SetVerticalOffset(zoomContentPresenter.Offset.Y - relative.Y);

                e.Handled = true;
            }
        }

        private void ProcessPan(object sender, GestureEventArgs args)
        {
            // Apply the X and Y translation
            ZoomContentPresenter zoomContentPresenter = (ZoomContentPresenter)AdornedElement;
            // Gesture translation is applied the same way as a mouse drag, against the movement.
            zoomContentPresenter.SetHorizontalOffset(zoomContentPresenter.Offset.X - args.PanTranslation.Width);
            zoomContentPresenter.SetVerticalOffset(zoomContentPresenter.Offset.Y - args.PanTranslation.Height);
        }
    }
}
