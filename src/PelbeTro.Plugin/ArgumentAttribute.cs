/*
 * Attribute that describes one adjustable parameter: a localizable name, description, control
 * type, numeric range, category placement, width, style, and advanced and large flags. Minimum,
 * Maximum and ValueChange use explicit backing fields, so their starting values match the
 * DefaultValue each one declares.
 */
using System;
using System.ComponentModel;
using PelbeTro.Utilities;

namespace PelbeTro.Plugin
{
    public class ArgumentAttribute : Attribute
    {
        [Localize(true)]
        public string Name { get; set; }
        public string Description { get; set; }
        public string ControlType { get; set; }
        /// <summary>
        /// DefaultValue only records the default for designers and serializers. The field
        /// initializer is what actually sets it.
        /// </summary>
        [DefaultValue(double.MinValue)]
        public double Minimum { 
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }

        [DefaultValue(double.MaxValue)]
        public double Maximum { 
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }
        public string Category { get; set; }
        public string Subcategory { get; set; }
        [DefaultValue(0.0)]
        public Double DefaultWidth { get;set; }
        public string Style { get; set;}
        public bool IsAdvanced { get; set; }
        public bool IsLarge { get; set; }
        /// <summary>
        /// NaN compares unequal to everything, itself included, so check it with double.IsNaN.
        /// </summary>
        [DefaultValue(double.NaN)]
        public double ValueChange
        {
            get { return _valueChange; }
            set { _valueChange = value; }
        }

        private double _valueChange = double.NaN;
        private double _minimum = double.MinValue;
        private double _maximum = double.MaxValue;
    }
}
