/*
 * Applies a preset or the defaults to the VideoEffect held in DataContext. On load, the effect's
 * content object from AvailableContent supplies the presets list. Picking a preset or pressing the
 * defaults button copies that object's effect into the current one with CopyFrom.
 */
using System.Windows;
using System.Windows.Controls;
using PelbeTro.Video.Project;
using static PelbeTro.Video.Project.Content;

namespace PelbeTro.Video.Controls.Edit
{
    /// <summary>
    /// Interaction logic for VideoEffectConfigControl.xaml
    /// </summary>
    public partial class VideoEffectConfigControl : UserControl
    {
        public VideoEffectConfigControl()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(VideoEffectConfigControl_Loaded);
        }

        void VideoEffectConfigControl_Loaded(object sender, RoutedEventArgs e)
        {
            VideoEffect effect = DataContext as VideoEffect;
            VideoEffectContentObject contentObj = AvailableContent.GetContentObject(effect) as VideoEffectContentObject;
            if (contentObj != null)
            {
                this.PresetsList.ItemsSource = contentObj.Presets;
            }
        }

        private void PresetsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection does nothing. Each preset item's Content holds the effect to
            // copy.
            if (PresetsList.SelectedIndex < 0)     
                return;
            (DataContext as VideoEffect).CopyFrom((PresetsList.SelectedItem as VideoEffectContentObject).Content as VideoEffect);
        }

        private void DefaultValuesBtn_Click(object sender, RoutedEventArgs e)
        {
            VideoEffect effect = DataContext as VideoEffect;
            // Looked up again rather than kept from loading, so the defaults match the effect
            // DataContext holds now.
            VideoEffectContentObject contentObj = AvailableContent.GetContentObject(effect) as VideoEffectContentObject;
            if (contentObj != null)
            {
                effect.CopyFrom(contentObj.Content as VideoEffect);
            }
        }
    }
}
