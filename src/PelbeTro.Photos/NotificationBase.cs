/*
 * A base class for raising PropertyChanged, plus an Orientation wrapper that raises it for "Value"
 * whenever it is set.
 */
using System.ComponentModel;

namespace PelbeTro.Photos
{
    public abstract class NotificationBase : INotifyPropertyChanged
    {
        protected void RaiseNotifyPropertyChanged(string propertyName)
        {
            // When there are no subscribers, nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }



    public class Orientation : NotificationBase
    {
        private PhotoOrientation _value;

        public PhotoOrientation Value
        {
            get { return _value; }
            set
            {
                // The notification fires on every set, even if the value is unchanged.
                _value = value;
                RaiseNotifyPropertyChanged("Value");
            }
        }

        public Orientation(PhotoOrientation o)
        {
            // Setting through the property raises the event, but no handler can be attached yet.
            Value = o;
        }
    }
}
