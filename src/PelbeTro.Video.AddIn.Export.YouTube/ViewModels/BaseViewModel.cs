/*
 * Base for view models: keeps the event aggregator passed to its constructor and raises
 * PropertyChanged so WPF bindings refresh.
 */
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Practices.Composite.Events;


namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Protected so derived view models can publish and subscribe through it; stored as given,
        /// without a null check.
        /// </summary>
        protected IEventAggregator _messageBus;

        #endregion

        #region Properties

        public ICommand NavigateCommand { get; private set; }

        #endregion

        #region Initialization

        public BaseViewModel(IEventAggregator messageBus)
        {
            _messageBus = messageBus;
        }

        #endregion

        #region INotifyPropertyChanged Implementation

        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising it unchecked would throw.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
