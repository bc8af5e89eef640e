namespace PelbeTro.Controls
{
    /// <summary>
    /// Class used for a central location where controls can 
    /// send and retrieve information such as execution old ways etc.
    /// </summary>
    public class OptionsCentral
    {
        // WINF-385 disable delete dialog
        static bool _IsPermanentDeleteConfirmationNedded;

        /// <summary>
        /// Feature - WINF-385 - Disable delete dialog
        /// This is used to set or get the state of the dialog if it is needed for the user to confirm
        /// a delete action.
        /// </summary>
        public static bool IsPermanentDeleteConfirmationNedded
        {
            get
            {
                return _IsPermanentDeleteConfirmationNedded;
            }
            set
            {
                _IsPermanentDeleteConfirmationNedded = value;
            }
        }

        // WINF-384 Save operation completed promt
        static bool _IsSaveDoneMessageNeeded;
        
        /// <summary>
        /// Feature - WINF-384 Save operation completed promt
        /// This is used to set or get the state of the dialog if it is needed for the user to see
        /// a message telling him that the save operation has succeded.
        /// </summary>
        public static bool IsSaveDoneMessageNeeded
        {
            get
            {
                return _IsSaveDoneMessageNeeded;
            }
            set
            {
                _IsSaveDoneMessageNeeded = value;
            }
        }

        // WINF-674 Jukebox Crossfading Exponential
        static bool _IsActivated;

        /// <summary>
        /// Process-wide switch, false by default; any control that reads it sees the same value.
        /// </summary>
        public static bool IsActivated
        {
            get
            {
                return _IsActivated;
            }
            set { _IsActivated = value; }
        }

        /// <summary>
        /// Explicit defaults: both confirmations are on and the switch is off.
        /// </summary>
        static OptionsCentral()
        {
            _IsPermanentDeleteConfirmationNedded = true;
            _IsSaveDoneMessageNeeded = true;
            _IsActivated = false;
        }
    }
}
