/*
 * Wraps one element as its content and forwards transition requests to a
 * TransitionableContentPresenter found in its applied content template. A request made before that
 * presenter can be found is kept and replayed when the wrapped element loads.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;

namespace PelbeTro.Controls.Transitionable
{
    public class TransitionableChild : ContentControl
    {
        private TransitionableContentPresenter _presenter = null;
        /// <summary>
        /// Holds the old element from a request that could not be forwarded yet; it is cleared once
        /// the presenter takes it.
        /// </summary>
        private FrameworkElement _lastOldElement;
        

        public TransitionableChild(FrameworkElement child)
        {
            this.Content = child;
            child.Loaded +=new RoutedEventHandler(child_Loaded);
        }

        void child_Loaded(object sender, RoutedEventArgs e)
        {
            if (_lastOldElement != null)
            {
                DoTransition(_lastOldElement);
            }
        }
        
        public void DoTransition(FrameworkElement oldElement)
        {
            _lastOldElement = oldElement;
            if (_presenter == null) // can only obtain the presenter after templates are applied
            {
                if (VisualChildrenCount > 0)
                {
                    ContentPresenter p = GetVisualChild(0) as ContentPresenter;
                    if (p != null && p.ContentTemplate != null)
                    {
                        // The presenter is looked up by the name UITransitionalContent inside the
                        // first visual child's content template and is cached once found.
                        _presenter = p.ContentTemplate.FindName("UITransitionalContent", p) as TransitionableContentPresenter;
                    }
                }
            }
            if (_presenter != null)
            {
                _lastOldElement = null;
                _presenter.DoTransition(oldElement);
            }
        }

    }
}
