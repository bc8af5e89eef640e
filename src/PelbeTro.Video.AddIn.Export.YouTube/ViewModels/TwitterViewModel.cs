/*
 * Extends the login model with a message capped at 140 characters: setting URL stores the result
 * of API.Bit for that value and copies it into Message, and every Message change refreshes
 * CharactersAvailable and re-runs the overridden CanConnect check.
 */
using System.Windows;
using Microsoft.Practices.Composite.Events;

namespace PelbeTro.Video.AddIn.Export.YouTube.ViewModels
{
    public class TwitterViewModel
        : LoginViewModel
    {
        #region Properties

        private string _url;
        public string URL
        {
            get { return _url; }
            set
            {
                // The stored URL is what API.Bit returns, not the assigned value, and assigning
                // Message here re-runs UpdateCanConnect.
                _url = API.Bit("BITLY_LOGIN", "BITLY_API_KEY", value, "Shorten");
                this.Message = _url;
                this.RaisePropertyChanged(s => s.URL);
            }
        }


        public int CharactersAvailable
        {
            // E.g. a 150-character message gives -10.
            get { return 140 - (Message == null ? 0 : Message.Length); }
        }


        private string _message = "";
        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                this.RaisePropertyChanged(s => s.Message);
                this.RaisePropertyChanged(s => s.CharactersAvailable);
                UpdateCanConnect();
            }
        }

        #endregion




        public TwitterViewModel(IEventAggregator messagebus) : base(messagebus)
        {
        }

        protected override void UpdateCanConnect()
        {
            // The base check runs first, so the length rule can only narrow its result; since the
            // base setters call this override too, editing Login or Password also re-applies the
            // length rule.
            base.UpdateCanConnect();
            // A message of exactly 140 characters is still allowed; 141 characters disables
            // sending. A null message counts as empty.
            CanConnect = CanConnect && CharactersAvailable >= 0;
        }
        
    }
}
