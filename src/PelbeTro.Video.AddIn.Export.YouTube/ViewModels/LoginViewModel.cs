/*
 * Holds login credentials and keeps CanConnect in step with them: each credential setter stores
 * the value, raises change notification, then recomputes CanConnect through an overridable method.
 */
using Microsoft.Practices.Composite.Events;

namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        #region Properties

        /// <summary>
        /// Starting empty rather than null lets UpdateCanConnect read Length directly; a null
        /// assigned later makes it throw there.
        /// </summary>
        private string _login = "";
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                this.RaisePropertyChanged(s => s.Login);
                UpdateCanConnect();
            }
        }


        private string _password = "";
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                this.RaisePropertyChanged(s => s.Password);
                UpdateCanConnect();
            }
        }

        /// <summary>
        /// False until both credentials are non-empty; e.g. Login "a" with Password "" gives false.
        /// </summary>
        private bool _canConnect;
        public bool CanConnect
        {
            get { return _canConnect; }
            set
            {
                _canConnect = value;
                this.RaisePropertyChanged(s => s.CanConnect);
            }
        }

        #endregion



        public LoginViewModel(IEventAggregator messageBus) : base(messageBus)
        {
        }

        /// <summary>
        /// Virtual so subclasses can add conditions; the setters here reach any override through
        /// virtual dispatch.
        /// </summary>
        protected virtual void UpdateCanConnect()
        {
            CanConnect = Login.Length > 0 && Password.Length > 0;
        }


    }
}
