using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Controls.Transitionable
{
    /// <summary>
    /// Custom content control that allows direct setting of a single item
    /// </summary>
    public class TransitionableContentControl : ContentControl
    {
        ObservableCollection<FrameworkElement> _children;
        FrameworkElement _selectedItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public TransitionableContentControl()
        {

        }

        /// <summary>
        /// Children collection
        /// </summary>
        public ObservableCollection<FrameworkElement> Children
        {
            get
            {
                if (_children == null)
                {
                    // Created lazily on first access, so the getter never returns null.
                    _children = new ObservableCollection<FrameworkElement>();
                }
                return _children;
            }
        }

        /// <summary>
        /// Set the selected item as the content
        /// </summary>
        public FrameworkElement SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                // Content is assigned before the field, so content-change handling runs before
                // SelectedItem reports the new value.
                Content = value;
                _selectedItem = value;
            }
        }
    }
}
