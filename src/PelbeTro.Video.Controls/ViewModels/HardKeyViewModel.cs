using System.ComponentModel;

namespace PelbeTro.Video.Controls.ViewModels
{
    /// <summary>
    /// Hardware key entry of HardKeyDialog, which unlocks burning. Checking a key belongs to the
    /// licence part, which is not in this build: no key is accepted, so CanContinue stays false.
    /// </summary>
    public class HardKeyViewModel : INotifyPropertyChanged
    {
        private string _hardKey;

        /// <summary>Registry key name of the product (the program's SNAPKeyName setting).</summary>
        public static string KeyName { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public string HardKey
        {
            get { return _hardKey; }
            set
            {
                _hardKey = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("HardKey"));
            }
        }

        /// <summary>True once a valid key was entered; the refusing check never gives one.</summary>
        public bool CanContinue
        {
            get { return false; }
        }

        /// <summary>Where the user gets a key; none is known to this build.</summary>
        public string NavigateUrl { get; set; }
    }
}
