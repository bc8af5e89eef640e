/*
 * Swaps an element's cursor to the wait cursor when created and puts the saved cursor back on
 * Dispose, fitting a using block.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace MovieCreator
{
    class WaitCursor : IDisposable
    {
        private Cursor               _lastOne;
        private FrameworkElement _el;

        public WaitCursor(FrameworkElement el)
        {
            _lastOne = el.Cursor;
            _el = el;
            el.Cursor = Cursors.Wait;
        }

        public void Dispose()
        {
            _el.Cursor = _lastOne;
        }
    }
}
