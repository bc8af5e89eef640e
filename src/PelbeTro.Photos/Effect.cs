/*
 * Wraps a bitmap effect plugin as a WPF dependency object that a UI can bind to and toggle. A
 * constructor either takes a plugin instance or creates one from its type, and reads the display
 * name from the type's BitmapEffectAttribute through StringTableHelper. The IsEnabled dependency
 * property is copied into the _isEnabled field on every change. Apply then reads that field to
 * decide whether to run the plugin over the pixel buffer.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media.Effects;
using PelbeTro.Plugin;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Photos
{
	/// <summary>
	/// Base class for all bitmap effects that can be applied to an image.
	/// </summary>
    public class Effect: DependencyObject, INotifyPropertyChanged
    {
       	private string _name;
        public bool _isEnabled = true;
	    #region Dependency properties

        /// <summary>
        /// Defaults to true, matching the initial value of _isEnabled, so both agree before the
        /// first change callback.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register(
            "IsEnabled",
            typeof (bool), typeof (Effect),
            new UIPropertyMetadata(true, IsEnabledPropertyChanged));

        #endregion

	    #region	Events
		
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler IsEnabledChanged;
		
        #endregion

        #region	Constructors

        public Effect()
        {
        }

        public Effect(IBitmapEffectPlugin plugin)
        {
            // The plugin's type must carry a BitmapEffectAttribute; without one, indexing the
            // empty array throws before anything is assigned.
            var pa =
				(BitmapEffectAttribute)plugin.GetType().GetCustomAttributes(typeof(BitmapEffectAttribute),
                                                                        false)[0];
			_effect = plugin;
			// The attribute's Name is a key resolved against the plugin type's string table, not
			// the display text itself.
			_name = StringTableHelper.GetString(plugin.GetType(), pa.Name);
		}

	    public Effect(Type type)
        {
            var pa =
				(BitmapEffectAttribute)type.GetCustomAttributes(typeof(BitmapEffectAttribute),
                                                                          false)[0];
			// If creating the instance or reading its name fails, the message is traced and the
			// effect keeps a null plugin and a null or unset name.
			try
			{
				_effect = (IBitmapEffectPlugin)Activator.CreateInstance(type);
				_name = StringTableHelper.GetString(type, pa.Name);
			}
			catch (System.Reflection.ReflectionTypeLoadException ex) 
			{
                   Trace.WriteLine(ex.Message);
			}catch (Exception ex) 
			{
				Trace.WriteLine(ex.Message);
			}
        }

		#endregion

        #region	Public Properties

        public IBitmapEffectPlugin BitmapEffectPlugin
        {
			get { return _effect; }
			set { _effect = value; }
        }
		
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }
		
		public bool IsEnabledValue
		{
			get { return _isEnabled; }
		}
		
		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}
		
		public IBitmapEffectPlugin Plugin
		{
			get { return _effect; }
		}

		internal IBitmapEffectPlugin _effect;
		int _percent;
		public int Percent
		{
			get { return _percent; }
			set { _percent = value; }
		}
		
		public int Progress{ get; set;}
		#endregion
		
		#region	Events

        /// <summary>
        /// Keeps the plain _isEnabled field in step with the property, then notifies both
        /// PropertyChanged listeners and IsEnabledChanged subscribers.
        /// </summary>
        private static void IsEnabledPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var effect = (Effect) d;
            effect._isEnabled = (bool)e.NewValue;
            effect.RaisePropertyChanged("IsEnabled");

            if (effect.IsEnabledChanged != null) 
                effect.IsEnabledChanged(effect, null);
        }
		
		#endregion
		
		#region	Public Methods

		/// <summary>
		/// Does nothing when disabled; otherwise any exception from the plugin is traced and
		/// swallowed, and Progress then stays at 0.
		/// </summary>
		public virtual void Apply(ref int width, ref int height, ref byte[] pixels)
		{
			if(_isEnabled)
			{
				try{
					Progress= 0;
					// The plugin may change the dimensions or replace the pixel array through the
					// ref parameters.
					_effect.Apply(ref width,ref height,ref pixels);
					Progress= 100;
				}
				catch(Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
			}
		}
		
		#endregion

        #region Utility Methods

        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
