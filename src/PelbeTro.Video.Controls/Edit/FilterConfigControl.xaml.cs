/*
 * Edits the Filter held in DataContext through a presets list, a range slider and a defaults
 * button. On load it looks up the filter's content object through
 * AvailableContent.GetContentObject, fills the presets and slider from it, and collapses any panel
 * the object does not support. The slider writes into one slot of filter.Params. Presets and
 * defaults copy another Filter in with CopyFrom and then pull that slot back into the slider.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Project;
using static PelbeTro.Video.Project.Content;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Interaction logic for FilterConfigControl.xaml
    /// </summary>
    public partial class FilterConfigControl : UserControl
    {
        FilterContentObject _contentObj;
        bool _loaded = false;

        public FilterConfigControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(FilterConfigControl_Loaded);
        }

        void FilterConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Cleared during setup, because setting Minimum, Maximum and Value raises
            // ValueChanged. That handler could otherwise write intermediate or coerced slider
            // values into the filter.
            _loaded = false;
            Filter filter = DataContext as Filter;
            _contentObj = AvailableContent.GetContentObject(filter) as FilterContentObject;
            if (_contentObj != null && _contentObj.Presets != null && _contentObj.Presets.Count > 0)
            {
                this.PresetsList.ItemsSource = _contentObj.Presets;
            }
            else
                PresetsPanel.Visibility = Visibility.Collapsed;

            if (_contentObj != null && _contentObj.Range != null)
            {
                // Range.ParamIndex picks which element of filter.Params the slider controls.
                RangeSlider.Minimum = _contentObj.Range.Min;
                RangeSlider.Maximum = _contentObj.Range.Max;
                RangeSlider.Value = filter.Params[_contentObj.Range.ParamIndex];
            }
            else
                RangePanel.Visibility = Visibility.Collapsed;

            _loaded = true;
        }

        private void RangeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!_loaded) return;
            Filter filter = DataContext as Filter;
            if (_contentObj != null && _contentObj.Range != null)
            {
                // Truncates toward zero, so a slider value of 3.7 stores 3.
                filter.Params[_contentObj.Range.ParamIndex] = (int)e.NewValue;
            }
        }

        private void UpdateSliderValue()
        {
            // The slider is collapsed with RangePanel when there is no Range, so this check also
            // keeps a null Range from being read. Setting Value raises ValueChanged, which writes
            // the same value back.
            if (!RangeSlider.IsVisible) return;
            Filter filter = DataContext as Filter;
            RangeSlider.Value = filter.Params[_contentObj.Range.ParamIndex];
        }

        private void PresetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Filter filter = DataContext as Filter;
            if (PresetsList.SelectedIndex >= 0 && _contentObj!=null && _contentObj.Presets!=null)
            {
                // The preset is picked by index, which matches because PresetsList is bound to
                // _contentObj.Presets.
                filter.CopyFrom((_contentObj.Presets[PresetsList.SelectedIndex].Content as Filter));
                UpdateSliderValue();
            }
        }

        private void DefaultValuesBtn_Click(object sender, RoutedEventArgs e)
        {
            Filter filter = DataContext as Filter;
            if (_contentObj != null)
            {
                filter.CopyFrom(_contentObj.Content as Filter);
                UpdateSliderValue();
            }
        }
    }
}
