/*
 * Holds the settings a selection tool and its toolbar share: selection mode and options, aspect
 * ratio, the circle-or-square constraint, done, cancel and button flags, and a set of Is…Enabled
 * switches. Ratio, SelectionOptions, SelectionMode, UpdateCursorsNow, CircleOrSquare and
 * ButtonClicked raise PropertyChanged on every set. The other properties are plain auto-properties
 * and announce nothing. A static table, built once, maps ratio labels to numbers, with the
 * localized free label mapped to -1. IInnerSelectionToolPlugin and INeedSelectionAdornerPlugin
 * pass instances of this class around.
 */
using System.Collections.Generic;
using System.ComponentModel;
using PelbeTro.Utilities.Helpers;
using System;

namespace PelbeTro.Plugin
{
    public class InnerSelectionParameters : INotifyPropertyChanged
    {
        private InnerSelectionOptions _SelectionOptions;
        private bool _UpdateCursorsNow;
        private InnerSelectionToolMode _SelectionMode;
        /// <summary>
        /// -1 is also the value of the localized free entry in RatiosDictionary, so a new instance
        /// starts on that entry's value.
        /// </summary>
        private double _Ratio = -1;
        private bool _CircleOrSquare;
        /// <summary>
        /// IsDone, IsCanceled and SelectionToolType raise no PropertyChanged, so bindings see their
        /// changes only when they re-read them.
        /// </summary>
        public bool IsDone { get; set; }
        public bool IsCanceled { get; set; }
        public System.Type SelectionToolType { get; set; }

        public double Ratio
        {
            get
            {
                return _Ratio;
            }
            set
            {
                // Raised on every set, even when the value has not changed.
                _Ratio = value;
                RaisePropertyChanged("Ratio");
            }
        }
        private bool _ButtonClicked;
        private static Dictionary<string, double> _ratioDictionary;

        /// <summary>
        /// Runs once per process, before first use. Dictionary.Add throws on a repeated key, so if
        /// the localized free text equalled one of the fraction keys, type initialization would
        /// fail.
        /// </summary>
        static InnerSelectionParameters()
        {
            _ratioDictionary = new Dictionary<string, double>();
            String freeString = StringTableHelper.GetString(typeof(InnerSelectionParameters), "free");
            _ratioDictionary.Add(freeString, -1);
            _ratioDictionary.Add("1/1", 1.0);
            // Each value is the written fraction rounded to a few digits; 16/9 is stored as
            // 1.777777777, so an exact comparison with 16.0 / 9 is false.
            _ratioDictionary.Add("16/9", 1.777777777);
            _ratioDictionary.Add("15/10", 1.5);
            _ratioDictionary.Add("15/9", 1.666666666);
            _ratioDictionary.Add("14/9", 1.55555);
            _ratioDictionary.Add("13/9", 1.44444444);
            _ratioDictionary.Add("12/9", 1.33333333);
            _ratioDictionary.Add("10/15", 0.66666666);
            // 9/12 and 3/4 share 0.75 under different keys, while 12/9 and 4/3 are stored with
            // different rounding. A reverse lookup from value to label can therefore find two
            // keys, or miss one.
            _ratioDictionary.Add("9/12", 0.75);
            _ratioDictionary.Add("9/13", 0.69230769);
            _ratioDictionary.Add("9/14", 0.64285714);
            _ratioDictionary.Add("9/15", 0.6);
            _ratioDictionary.Add("9/16", 0.5625);
            _ratioDictionary.Add("4/3", 1.333333);
            _ratioDictionary.Add("3/4", 0.75);
            _ratioDictionary.Add("1/2", 0.5);
            _ratioDictionary.Add("2/1", 2.0);
        }

        public InnerSelectionOptions SelectionOptions
        {
            get
            {
                return _SelectionOptions;
            }
            set
            {
                _SelectionOptions = value;
                RaisePropertyChanged("SelectionOptions");
            }
        }
        public bool UpdateCursorsNow
        {
            get
            {
                return _UpdateCursorsNow;
            }
            set
            {
                _UpdateCursorsNow = value;
                RaisePropertyChanged("UpdateCursorsNow");
            }
        }
        public InnerSelectionToolMode SelectionMode
        {
            get
            {
                return _SelectionMode;
            }
            set
            {
                _SelectionMode = value;
                RaisePropertyChanged("SelectionMode");
            }
        }

        public bool CircleOrSquare
        {
            get
            {
                return _CircleOrSquare;
            }
            set
            {
                _CircleOrSquare = value;
                RaisePropertyChanged("CircleOrSquare");
            }
        }

        public bool ButtonClicked
        {
            get
            {
                return _ButtonClicked;
            }
            set
            {
                _ButtonClicked = value;
                RaisePropertyChanged("ButtonClicked");
            }
        }

        /// <summary>
        /// Returns the shared static instance, not a copy, so any change made through it is seen by
        /// every caller.
        /// </summary>
        public static Dictionary<String, double> RatiosDictionary
        {
            get { return _ratioDictionary; }
        }

        /// <summary>
        /// The enable switches are plain auto-properties with no change notification.
        /// </summary>
        public bool IsStandardEnabled { get; set; }
        public bool IsRectEnabled { get; set; }
        public bool IsEllipseEnabled { get; set; }
        public bool IsUnionEnabled { get; set; }
        public bool IsIntersectEnabled { get; set; }
        public bool IsExcludeEnabled { get; set; }
        public bool IsMoveEnabled { get; set; }
        public bool IsCopyPasteEnabled { get; set; }
        public bool IsRatioOneOneButtonEnabled { get; set; }
        public bool IsRatioEnabled { get; set; }
        public bool IsFeatherEnabled { get; set; }
        public bool IsOKButtonEnabled { get; set; }

        public bool HasASelection{ get; set; }

        public InnerSelectionParameters()
        {
            // The chained assignment sets all twelve named properties to true, while
            // IsOKButtonEnabled and HasASelection stay false. CircleOrSquare raises
            // PropertyChanged here, but no handler can be attached yet.
            CircleOrSquare = IsStandardEnabled = IsRectEnabled = IsEllipseEnabled = IsUnionEnabled = IsExcludeEnabled = IsMoveEnabled = IsCopyPasteEnabled = IsRatioOneOneButtonEnabled = IsRatioEnabled = IsFeatherEnabled = IsIntersectEnabled = true;
        }

        public void EnableAll()
        {
            // Turns on ten switches, IsOKButtonEnabled among them. IsRatioOneOneButtonEnabled,
            // IsIntersectEnabled and CircleOrSquare keep their current values.
            IsStandardEnabled = IsRectEnabled = IsEllipseEnabled = IsUnionEnabled = IsExcludeEnabled = IsMoveEnabled = IsCopyPasteEnabled = IsRatioEnabled = IsFeatherEnabled = IsOKButtonEnabled =  true;
        }

        public InnerSelectionParameters Clone()
        {
            // Starts from the constructor defaults, then overwrites them with this instance's
            // values. The copy has no PropertyChanged subscribers, so its setters notify no one.
            InnerSelectionParameters p = new InnerSelectionParameters();
            p.CircleOrSquare = CircleOrSquare;
            p.IsCopyPasteEnabled = IsCopyPasteEnabled;
            p.IsDone = IsDone;
            p.IsCanceled = IsCanceled;
            p.IsEllipseEnabled = IsEllipseEnabled;
            p.IsExcludeEnabled = IsExcludeEnabled;
            p.IsFeatherEnabled = IsFeatherEnabled;
            p.IsMoveEnabled = IsMoveEnabled;
            p.IsOKButtonEnabled = IsOKButtonEnabled;
            p.IsRatioEnabled = IsRatioEnabled;
            p.IsRatioOneOneButtonEnabled = IsRatioOneOneButtonEnabled;
            p.IsRectEnabled = IsRectEnabled;
            p.IsStandardEnabled = IsStandardEnabled;
            p.IsUnionEnabled = IsUnionEnabled;
            p.Ratio = Ratio;
            p.SelectionMode = SelectionMode;
            p.SelectionOptions = SelectionOptions;
            p.HasASelection = HasASelection;
            p.IsIntersectEnabled = IsIntersectEnabled;
            p.ButtonClicked = ButtonClicked;
            return p;
        }
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // PropertyChanged is null when no handler is attached, and the check keeps the invoke
            // from throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
