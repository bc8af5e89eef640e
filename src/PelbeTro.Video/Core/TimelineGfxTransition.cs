/*
 * Defines four timeline transition types, each deriving from TimelineTransition and each
 * overriding FreeTransitionInfo to delete a native transition_info block and null the caller's
 * pointer. MaTransition, SmpteTransition and Ma3DTransition keep their settings in WPF dependency
 * properties exposed as XML attributes, so the same values serve bindings and XmlSerializer
 * output. SmpteTransition pairs most attributes with a read-only Specified flag that leaves zero
 * or empty values out of the XML, and routes its color through a string attribute. Compositor
 * instead holds a CompositorParameter in a plain field and frees the value data embedded in its
 * native block before deleting the block.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using PelbeTro.Video.Wrapper;

namespace PelbeTro.Video.Core
{
    /// <summary>The timeline MaTransition class represents a graphic transition.</summary>
    public class MaTransition : TimelineTransition
    {
        public MaTransition()
        {}

        /// <summary><see cref="DependencyProperty"/> - represents the index
        /// property <see cref="Index"/>.</summary>
        public static DependencyProperty IndexProperty =
            DependencyProperty.Register("Index", typeof(int), typeof(MaTransition), new PropertyMetadata(0));

        /// <summary>Gets or sets the index of this transition.</summary>
        [XmlAttribute()]
        public int Index
        {
            get
            {
                // Reads from the dependency property store; with no local value set this is the
                // registered default of 0.
                int val = (int)GetValue(IndexProperty);
                return val;
            }
            set
            {
                // Stores a local value, which overrides the metadata default and raises change
                // notification for any bindings.
                SetValue(IndexProperty, value);
            }
        }

        /// <summary>
        /// A null slot or a slot holding null does nothing; after deletion the slot is set to null,
        /// so a second call on the same slot is a no-op.
        /// </summary>
        unsafe internal override void FreeTransitionInfo(transition_info** info)
        {
            if (info != null && *info != (transition_info*)0)
            {
                // Deletes before clearing the slot, because the slot holds the only pointer to the
                // block.
                Module1.delete(*info);
                *info = (transition_info*)0;
            }
        }
    }

    /// <summary>The timeline SmpteTransition class represents
    /// a graphic transition.</summary>
    public class SmpteTransition : TimelineTransition
    {
        /// <summary>Gets or sets the folder that holds the masks.</summary>
        public static string MasksFolder;

        public SmpteTransition()
        {
            
        }

        #region MaskNum

        /// <summary>DependencyProperty - <value>MaskNum</value>.</summary>
        public static DependencyProperty MaskNumProperty =
            DependencyProperty.Register("MaskNum", typeof(int), typeof(SmpteTransition));

        /// <summary>
        /// Has no companion Specified flag, so XmlSerializer writes MaskNum even when it is 0,
        /// unlike the other integer attributes of this class.
        /// </summary>
        [XmlAttribute()]
        public int MaskNum
        {
            get 
            {
                // Registered without metadata, so an unset value reads as 0.
                int val = (int)GetValue(MaskNumProperty);
                return val;
            }
            set 
            { 
                this.SetValue(SmpteTransition.MaskNumProperty, value);
            }
        }

        #endregion

        #region MaskName

        /// <summary>DependencyProperty - <value>MaskName</value>.</summary>
        public static DependencyProperty MaskNameProperty = 
            DependencyProperty.Register("MaskName", typeof(string), typeof(SmpteTransition));

        [XmlAttribute()]
        public string MaskName
        {
            get 
            {
                // Null until set, since MaskName was registered without metadata.
                string val = (string)GetValue(SmpteTransition.MaskNameProperty);
                return val;
            }
            set { this.SetValue(SmpteTransition.MaskNameProperty, value); }
        }

        /// <summary>
        /// XmlSerializer checks a public bool property named after the member plus Specified to
        /// decide whether to write that member; being read-only, this flag only affects output.
        /// </summary>
        public bool MaskNameSpecified
        {
            // Marshals the bool as a single byte for native callers; the other Specified getters
            // below do the same.
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // True only for a non-null name with at least one character, so a zero-length name
                // is omitted from the XML just like null.
                bool val = MaskName != null && MaskName.Length > 0;
                return val;
            }
        }

        #endregion

        #region BorderColor

        /// <summary>DependencyProperty - <value> BorderColor</value>.</summary>
        public static DependencyProperty BorderColorProperty =
            DependencyProperty.Register("BorderColor", typeof(Color), typeof(SmpteTransition));

        /// <summary>
        /// Typed as ValueType and excluded from XML, with XmlBorderColor carrying it instead;
        /// SetValue rejects anything that is not a Color because the property was registered with
        /// type Color.
        /// </summary>
        [XmlIgnore()]
        public ValueType BorderColor
        {
            get {
                // Unset reads as default(Color), with all four channels zero.
                ValueType val = (ValueType)GetValue(SmpteTransition.BorderColorProperty);
                return val;
            }
            set { this.SetValue(SmpteTransition.BorderColorProperty, value); }
        }

        /// <summary>
        /// Writes BorderColor to XML as a string and reads it back from it.
        /// </summary>
        [XmlAttribute("BorderColor")]
        public string XmlBorderColor
        {
            get { 
                ColorConverter converter = new ColorConverter ();
                // Uses WPF's ColorConverter, so for example opaque red is written as "#FFFF0000".
                string val = converter.ConvertToString (BorderColor);
                return val;
            }
            set {
                // Accepts hex or named colors such as "Red"; the parsed object is cast to Color
                // and stored through BorderColor.
                BorderColor = (Color)ColorConverter.ConvertFromString (value);
            }
        }

        #endregion

        #region BorderSoftness
        /// <summary>DependencyProperty - <value>BorderSoftness</value>.</summary>
        public static DependencyProperty BorderSoftnessProperty = 
            DependencyProperty.Register("BorderSoftness", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int BorderSoftness
        {
            get { 
                int val = (int)GetValue(SmpteTransition.BorderSoftnessProperty);
                return val;
            }
            set { this.SetValue(SmpteTransition.BorderSoftnessProperty, value); }
        }

        /// <summary>
        /// Omits BorderSoftness when 0; on reading, a missing attribute leaves the unset default,
        /// which is also 0, so the value survives a round trip.
        /// </summary>
        public bool BorderSoftnessSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Any nonzero value, negative ones included, is written; only exactly 0 is
                // suppressed.
                bool val = BorderSoftness != 0;
                return val;
            }
        }

        #endregion

        #region BorderWidth
        /// <summary>DependencyProperty - <value>BorderWidth</value>.</summary>
        public static DependencyProperty BorderWidthProperty =
            DependencyProperty.Register("BorderWidth", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int BorderWidth
        {
            get { 
                int val = (int)GetValue(SmpteTransition.BorderWidthProperty);
                return val;
            }
            set { 
                this.SetValue(SmpteTransition.BorderWidthProperty, value);
            }
        }

        /// <summary>
        /// Same zero-suppression rule as BorderSoftnessSpecified: a width of 0 produces no
        /// BorderWidth attribute.
        /// </summary>
        public bool BorderWidthSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                bool val = BorderWidth != 0;
                return val;
            }
        }

        #endregion

        #region OffsetX
        /// <summary> DependencyProperty - <value>OffsetX</value>.</summary>
        public static DependencyProperty OffsetXProperty =
            DependencyProperty.Register("OffsetX", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int OffsetX
        {
            get { 
                int val = (int)GetValue(SmpteTransition.OffsetXProperty);
                return val;
            }
            set { 
                this.SetValue(SmpteTransition.OffsetXProperty, value);
            }
        }

        public bool OffsetXSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // An offset of 0 is left out of the XML and reads back as the unset default of 0.
                bool val = OffsetX != 0;
                return val;
            }
        }

        #endregion

        #region OffsetY
        /// <summary> DependencyProperty - <value>OffsetY</value>.</summary>
        public static DependencyProperty OffsetYProperty =
            DependencyProperty.Register("OffsetY", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int OffsetY
        {
            get { 
                int val = (int)GetValue(SmpteTransition.OffsetYProperty);
                return val;
            }
            set { 
                this.SetValue(SmpteTransition.OffsetYProperty, value);
            }
        }

        public bool OffsetYSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Same rule as OffsetXSpecified, applied to the vertical offset.
                bool val = OffsetY != 0;
                return val;
            }
        }

        #endregion

        #region ReplicateX
        /// <summary> DependencyProperty - <value>ReplicateX</value>.</summary>
        public static DependencyProperty ReplicateXProperty =
            DependencyProperty.Register("ReplicateX", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int ReplicateX
        {
            get { 
                int val = (int)GetValue(SmpteTransition.ReplicateXProperty);
                return val;
            }
            set { 
                this.SetValue(SmpteTransition.ReplicateXProperty, value);
            }
        }

        public bool ReplicateXSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Zero means no ReplicateX attribute; for example 3 is written as ReplicateX="3".
                bool val = ReplicateX != 0;
                return val;
            }
        }

        #endregion

        #region ReplicateY
        /// <summary> DependencyProperty - <value>ReplicateY</value>.</summary>
        public static DependencyProperty ReplicateYProperty =
            DependencyProperty.Register("ReplicateY", typeof(int), typeof(SmpteTransition));

        [XmlAttribute()]
        public int ReplicateY
        {
            get { 
                int val = (int)GetValue(SmpteTransition.ReplicateYProperty);
                return val;
            }
            set { 
                this.SetValue(SmpteTransition.ReplicateYProperty, value);
            }
        }

        public bool ReplicateYSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Same rule as ReplicateXSpecified, applied to ReplicateY.
                bool val = ReplicateY != 0;
                return val;
            }
        }

        #endregion

        #region ScaleX
        /// <summary> DependencyProperty - <value>ScaleX</value>.</summary>
        public static DependencyProperty ScaleXProperty = 
            DependencyProperty.Register("ScaleX", typeof(double), typeof(SmpteTransition));

        [XmlAttribute()]
        public double ScaleX
        {
            get { 
                double val = (double)GetValue(SmpteTransition.ScaleXProperty);
                return val;
            }
            set { this.SetValue(SmpteTransition.ScaleXProperty, value); }
        }

        public bool ScaleXSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Compares the double exactly against 0.0, so a small value such as 0.5 is
                // written, while -0.0 equals 0.0 and is omitted.
                bool val = ScaleX != 0.0;
                return val;
            }
        }

        #endregion

        #region ScaleY
        /// <summary> DependencyProperty - <value>ScaleY</value>.</summary>
        public static DependencyProperty ScaleYProperty =
            DependencyProperty.Register("ScaleY", typeof(double), typeof(SmpteTransition));

        [XmlAttribute()]
        public double ScaleY
        {
            get { 
                double val = (double)GetValue(SmpteTransition.ScaleYProperty);
                return val;
            }
            set { this.SetValue(SmpteTransition.ScaleYProperty, value); }
        }

        public bool ScaleYSpecified
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
                // Same exact comparison as ScaleXSpecified, applied to ScaleY.
                bool val = ScaleY != 0.0;
                return val;
            }
        }

        #endregion

        /// <summary>
        /// Same release pattern as MaTransition: delete the block when present, then null the slot
        /// so repeated calls do nothing.
        /// </summary>
        unsafe internal override void FreeTransitionInfo(transition_info** info)
        {
            if (info != null && *info != (transition_info*)0)
            {
                Module1.delete(*info);
                *info = (transition_info*)0;
            }
        }

    }

    /// <summary>The timeline Ma3DTransition class represents
    /// a 3d graphic transition.</summary>
    public class Ma3DTransition : TimelineTransition
    {
        public Ma3DTransition()
        {
            
        }

        /// <summary> DependencyProperty - <value>SourcePath</value>.</summary>
        public static DependencyProperty SourcePathProperty =
            DependencyProperty.Register("SourcePath", typeof(string), typeof(Ma3DTransition));

        /// <summary><value>SourcePath</value>: The path to the 3D animation.</summary>
        [XmlAttribute("Src")]
        public string SourcePath
        {
            get 
            {
                // Serialized under the attribute name Src rather than the property name; null
                // until set.
                string val = (string)GetValue(Ma3DTransition.SourcePathProperty);
                return val;
            }
            set { 
                this.SetValue(Ma3DTransition.SourcePathProperty, value);
            }
        }

        /// <summary>
        /// Deletes the block and clears the slot; a null slot or null block is ignored.
        /// </summary>
        unsafe internal override void FreeTransitionInfo(transition_info** info)
        {
            if (info != null && *info != (transition_info*)0)
            {
                Module1.delete(*info);
                *info = (transition_info*)0;
            }
        }
    }

    /// <summary>The timeline Compositor class represents a composite
    /// transition.</summary>
    public class Compositor : TimelineTransition
    {
        /// <summary>
        /// Backing store for Params; filled by either constructor and replaceable through the
        /// setter.
        /// </summary>
        private CompositorParameter _params;

        /// <summary>Creates an instance of a <see cref="Compositor"/> object.</summary>
        public Compositor(CompositorValue value)
        {
            // Becomes true only after CompositorParameter is built; stays false if its constructor
            // throws.
            bool flag = false;

            try
            {
                this._params = new CompositorParameter(value);
                flag = true;
            }
            finally
            {
                // When construction failed, Dispose(true) runs on the partly built object before
                // the exception propagates, because the caller never receives a reference it could
                // dispose.
                if (!flag)
                {
                    this.Dispose(true);
                }
            }
        }

        /// <summary>Creates an instance of a <see cref="Compositor"/> object.</summary>
        public Compositor()
        {
            bool flag = false;

            try
            {
                // Same guarded pattern as the other constructor, using the parameterless
                // CompositorParameter constructor.
                this._params = new CompositorParameter();
                flag = true;
            }
            finally
            {
                if (!flag)
                {
                    this.Dispose(true);
                }
            }
        }

        /// <summary>Gets or sets the parameters for this compositor transition.</summary>
        public CompositorParameter Params
        {
            get { 
                CompositorParameter val = this._params;
                return val;
            }
            set { this._params = value; }
        }

        /// <summary>
        /// Releases in two steps: the value data referenced at byte offset 16 of the block is freed
        /// first, then the block itself is deleted and the slot cleared.
        /// </summary>
        unsafe internal override void FreeTransitionInfo(transition_info** info)
        {
            if (*info != (transition_info*)0)
            {
                // Must come before the delete, since that value data lies inside the block and
                // would otherwise be read after the block is freed.
                CompositorParameter.FreeMultipleDexterValues((((System.Byte*)(*info)) + 16));
                Module1.delete(*info);
                *info = (transition_info*)0;
            }
        }
    }
}
