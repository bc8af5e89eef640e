using System;
using System.ComponentModel;

namespace PelbeTro.Video.Controls.ViewModels
{
    /// <summary>
    /// Serial number entry of the activation dialogs. Checking a serial belongs to the licence
    /// server, which is not part of this build: every serial is refused, so nothing is activated.
    /// </summary>
    public class SerialNumberViewModel : INotifyPropertyChanged
    {
        private string _serialNumber;
        private string _message;

        /// <summary>Registry key name of the product (the program's SNAPKeyName setting).</summary>
        public static string KeyName { get; set; }

        /// <summary>
        /// Raised when a serial is activated, so the program reads the licence state again. Nothing
        /// is activated in this build, so it is never raised.
        /// </summary>
        public static event EventHandler Activated;

        public event PropertyChangedEventHandler PropertyChanged;

        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; OnPropertyChanged("SerialNumber"); }
        }

        /// <summary>Outcome of the last activation attempt, shown by the dialog.</summary>
        public string Message
        {
            get { return _message; }
            private set { _message = value; OnPropertyChanged("Message"); }
        }

        /// <summary>
        /// Tries to activate SerialNumber; the licence check refuses (no licence server here), so
        /// this returns false.
        /// </summary>
        public bool Activate()
        {
            Message = PelbeTro.Utilities.Helpers.StringTableHelper.GetString(typeof(SerialNumberViewModel), "SerialNumberInvalid");
            return false;
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
