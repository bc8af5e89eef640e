using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace PelbeTro.Print.Controls
{
    /// <summary>
    /// Holding case of the context panel: pictures and shapes dragged into it are kept there and
    /// can be dragged onto any page later.
    /// </summary>
    public partial class HoldCaseControl : UserControl
    {
        private ObservableCollection<object> _items = new ObservableCollection<object>();

        public HoldCaseControl()
        {
            InitializeComponent();
            listView.ItemsSource = _items;
            Loaded += (sender, e) => listView.DragAdorner = Core.Designer.DragAdorner;
        }

        private void listView_DragOver(object sender, DragEventArgs e)
        {
            // Same payload as the designer accepts: the dragged items as an IList<object>.
            e.Effects = e.Data.GetDataPresent(typeof(IList<object>)) ? DragDropEffects.Copy : DragDropEffects.None;
            e.Handled = true;
        }

        private void listView_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(typeof(IList<object>)))
            {
                foreach (object item in (IList<object>)e.Data.GetData(typeof(IList<object>)))
                {
                    if (!_items.Contains(item))
                        _items.Add(item);
                }
            }
        }
    }
}
