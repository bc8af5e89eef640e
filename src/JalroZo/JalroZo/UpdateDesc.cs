/*
 * Holds the data describing one update (its identity, text, severity, download location, size and
 * download progress) and exposes a property-change event for observers. The properties are plain
 * auto-properties that never raise the event themselves, so change notification happens only when
 * RaisePropertyChanged is called with a property name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace JalroZo
{
    public class UpdateDesc : INotifyPropertyChanged
    {
        private PropertyChangedEventHandler propertyChangedHandler;

        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized locks on the instance, so concurrent add and remove calls each combine
            // against the current delegate and cannot drop a handler.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                propertyChangedHandler = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedHandler, value);
            }

            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                propertyChangedHandler = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedHandler, value);
            }
        }

        internal bool IsPropertyChangedListened
        {
            get
            {
                // True while any handler is attached; removing the last handler makes
                // Delegate.Remove return null, so this goes back to false.
                return !object.Equals(null, propertyChangedHandler);
            }
        }

        internal void RaisePropertyChanged(string name)
        {
            if (propertyChangedHandler != null)
                propertyChangedHandler(this, new PropertyChangedEventArgs(name));
        }

        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public UpdateSeverity Severity { get; set; }
        public UpdateType Type { get; set; }
        public bool Allowed { get; set; }
        public bool WannaCancel { get; set; }
        public string DownloadURL { get; set; }
        public long Size { get; set; }
        public string BannerURL { get; set; }
        public string LocalPath { get; set; }

        public long DownloadedSize { get; set; }
        public bool IsFinished { get; set; }
    }
}
