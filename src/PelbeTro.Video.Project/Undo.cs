/*
 * A linear undo/redo history of a Title, where each state is an XML serialization of the whole
 * title. Add serializes the current title, drops any redo states past the cursor, discards the
 * oldest states to keep at most 20, and moves the cursor to the newest. DoUndo and DoRedo
 * deserialize the neighbouring state and copy it into the caller's title, moving the cursor only
 * if loading succeeded. Every cursor change raises PropertyChanged for CanUndo and CanRedo.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;

namespace PelbeTro.Video.Project
{
    public class Undo : INotifyPropertyChanged
    {
        #region Members
        public const int MAX_UNDO_STATES = 20;
        private List<string> _states = new List<string>();
        /// <summary>
        /// Index in _states of the state that matches the title as it is now.
        /// </summary>
        private int _pos;
        #endregion

        #region Initialization
        public Undo(Title first)
        {
            _pos = 0;
            Add(first);
        }
        #endregion

        #region Interface
        public void Add(Title title)
        {
            string state = SaveToState(title);
            // A failed serialization adds nothing, but the cursor still moves to the last state.
            // If the first state fails, the list stays empty and _pos becomes -1.
            if (!string.IsNullOrEmpty(state))
            {
                if (_pos < _states.Count - 1)
                {
                    // Example: with 5 states and the cursor at 2, indexes 3 and 4 are removed, so
                    // the new state becomes index 3.
                    _states.RemoveRange(_pos + 1, _states.Count - _pos - 1);
                }
                if (_states.Count >= MAX_UNDO_STATES)
                    _states.RemoveRange(0, _states.Count - MAX_UNDO_STATES + 1);
                _states.Add(state);
            }
            _pos = _states.Count - 1;
            RaisePropertyChanged();
        }
        #endregion

        #region Private
        private string SaveToState(Title title)
        {
            StringBuilder builder = new StringBuilder();
            try
            {
                using (StringWriter sw = new StringWriter(builder))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Title));
                    xs.Serialize(sw, title);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Failed to save to undo state :" + exception.Message);
                // Null tells Add to skip this state.
                return null;
            }
            
            return builder.ToString();
        }

        private Title LoadFromState(string state)
        {
            Title title = null;
            try
            {
                using (StringReader sr = new StringReader(state))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Title));
                    title = (Title)xs.Deserialize(sr);
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Failed to load from undo state :" + exception.Message);
            }
            // Null on failure. The callers then leave both the title and the cursor unchanged.
            return title;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs("CanUndo"));
                PropertyChanged(this, new PropertyChangedEventArgs("CanRedo"));
            }
        }
        #endregion
        #endregion

        #region Command
        public void DoUndo(Title title)
        {
            Title newTitle = null;
            // Undo needs a state before the cursor. The loaded state is copied into the caller's
            // existing title object rather than replacing it.
            if (_pos>0 && _states.Count > 0)
                if ((newTitle = LoadFromState(_states[_pos - 1])) != null)
                {
                    title.CopyFrom(newTitle);
                    _pos--;
                    RaisePropertyChanged();
                }
        }

        public void DoRedo(Title title)
        {
            Title newTitle = null;
            // Redo needs a state after the cursor, which exists only if no Add has run since the
            // last undo.
            if (_states.Count > 0 && _pos < _states.Count - 1)
                if ((newTitle = LoadFromState(_states[_pos+1])) != null)
                {
                    title.CopyFrom(newTitle);
                    _pos++;
                    RaisePropertyChanged();
                }
        }
        #endregion
        #region properties
        public bool CanUndo
        {
            get { return (_pos > 0 && _states.Count > 0); }
        }

        public bool CanRedo
        {
            get { return (_pos < _states.Count - 1); }
        }
        #endregion
    }
}
