/*
 * Parses unit expressions such as "2.54cm", "km/h" or "m^2" into a scale factor plus lists of
 * base-unit numerators and denominators, and converts values between compatible units. The static
 * constructor fills a prefix table and an ordered catalogue of units, most of them defined by
 * parsing an expression over earlier entries, so catalogue order matters. Parse reads a leading
 * number, then tokens matched by suffix against the catalogue with an optional prefix, expanding
 * derived units into base units and cancelling names found on both sides. Convert parses value and
 * target and divides their factors once both reduce to the same base-unit names in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Windows.Media;
using System.Windows;
using System.Runtime.InteropServices;

using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Utilities {
    #region Unit
    /// <summary>
    /// Instances are either catalogue entries or parse results; NoUnit marks a plain number, and
    /// IsPrimitive marks a base unit that has no lists of its own.
    /// </summary>
    public class Unit : IComparable<Unit> {

        #region strings

        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        /// <summary>
        /// Every character of an input must come from this set, checked before any parsing; the
        /// unit-name set below is narrower, so digits, separators and operators may appear only
        /// outside unit names.
        /// </summary>
        private const string validchars = "abcdèefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789°%., \t*^/+-";
        private const string unitNameCharacters = "abcdèefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ°%";
        /// <summary>
        /// '/' is not a separator here but is padded with spaces before splitting, so it always
        /// becomes its own token.
        /// </summary>
        private const string separators = " \t*-";


        /// <summary>
        /// A catalogue unit built with a kilo value of 1024 stores _toDecimalSystem = 1000 / 1024 =
        /// 0.9765625, a ratio that Convert multiplies into a value's factor.
        /// </summary>
        private double _KiloValue = 1000.0;
        private double _toDecimalSystem = 1.0;

        public double KiloValue {
            get {
                return _KiloValue;
            }
            set {
                _KiloValue = value;

            }
        }



        #endregion

        public enum UnitSeparator {
            None,
            Space
        }

        #region consts
        public static NumberFormatInfo FrenchNumberFormat = CultureInfo.CreateSpecificCulture("fr-FR").NumberFormat;
        #endregion // consts

        #region fields
        private string _name = "";
        private double _factor = 1.0;
        /// <summary>
        /// Base-unit names making up the dimension, one entry per power, so "m^2" holds meter
        /// twice; Convert compares these by name and position, so order is significant.
        /// </summary>
        private List<Unit> _numerators = new List<Unit>();
        private List<Unit> _denominators = new List<Unit>();
        #endregion // fields

        #region prefixes
        /// <summary>
        /// Maps prefix text to its multiplier, in both spelled-out and short forms; it is filled
        /// once in the static constructor.
        /// </summary>
        private static Dictionary<string, double> _prefixes;
        #endregion

        #region units
        /// <summary>
        /// Parse searches this in insertion order and takes the first unit whose name ends the
        /// token and leaves either nothing or a known prefix.
        /// </summary>
        private static List<Unit> _units;
        #endregion

        #region constructors
        private Unit() {
        }

        /// <summary>
        /// Creates a primitive base unit with factor 1; Parse also uses it to copy base-unit names
        /// into result lists.
        /// </summary>
        private Unit(string name) {
            _name = name;
            _isPrimitive = true;
            _factor = 1.0;
        }

        /// <summary>
        /// A zero kiloValue leaves _toDecimalSystem at its default of 1.
        /// </summary>
        private Unit(string name, double kiloValue) {
            KiloValue = kiloValue;
            if (KiloValue != 0)
                _toDecimalSystem = 1000.0 / KiloValue;
            _name = name;
            _isPrimitive = true;
            _factor = 1.0;
        }

        /// <summary>
        /// Defines a derived unit by parsing an expression over units already in the catalogue, so
        /// "inch" from "2.54e-2meter" gets factor 0.0254 and numerators [meter]; because Parse
        /// reads _units, every unit named in s must already be present.
        /// </summary>
        private Unit(string name, string s) {
            _name = name;
            Unit u = Parse(s);
            _isPrimitive = u.IsPrimitive;
            _factor = u.Factor;
            _numerators = u.Numerators;
            _denominators = u.Denominators;
            _toDecimalSystem = u._toDecimalSystem;
        }
        #endregion // constructors

        #region static methods
        /// <summary>
        /// A bare number like "5" is re-parsed with defaultUnit appended; if it is still unitless,
        /// its factor is returned as is. Example: "2.54cm" to "in" gives 0.0254 / 0.0254 = 1.0. A
        /// FormatException from parsing yields 0.0, while mismatched dimensions throw
        /// InvalidCastException to the caller.
        /// </summary>
        public static double Convert(string value, string targetUnit, string defaultUnit) {
            try {
                Unit v = Parse(value);
                if (v == null) return 0.0;
                if (v.NoUnit) {
                    v = Parse(value + defaultUnit);
                }
                if (v.NoUnit)
                    return v.Factor * v._toDecimalSystem;
                Unit t = Parse(targetUnit);
                if (t == null) return v.Factor * v._toDecimalSystem;
                int n;
                // Both sides are dimensionless, e.g. degree against radian (radian's meter/meter
                // cancels to nothing), so only the factors are divided.
                if ((v.Numerators.Count == 0) &&
                    (v.Denominators.Count == 0) &&
                    (t.Numerators.Count == 0) &&
                    (t.Denominators.Count == 0)) {
                    return v.Factor * v._toDecimalSystem / t.Factor;
                }
                // n stays -1 when the counts differ, so the check below fails; otherwise it stops
                // at the first name mismatch, and only a match at every position passes.
                n = -1;
                if (v.Numerators.Count == t.Numerators.Count) {
                    n = 0;
                    for (; n < v.Numerators.Count; n++)
                        if (v.Numerators[n].Name != t.Numerators[n].Name)
                            break;
                }
                if (n != v.Numerators.Count)
                    throw new InvalidCastException("incompatible units");
                n = -1;
                if (v.Denominators.Count == t.Denominators.Count) {
                    n = 0;
                    for (; n < v.Denominators.Count; n++)
                        if (v.Denominators[n].Name != t.Denominators[n].Name)
                            break;
                }
                if (n != v.Denominators.Count)
                    throw new InvalidCastException("incompatible units");
                return v.Factor * v._toDecimalSystem / t.Factor;
            }
            catch (FormatException) {
                return 0.0;
            }
        }

        /// <summary>
        /// targetUnit also serves as the default unit, so a bare number is read as already being in
        /// the target unit.
        /// </summary>
        [Obsolete("This function will be removed from future Versions. Use Convert(string value, string targetUnit, string defaultUnit) instead.")]
        public static double Convert(string value, string targetUnit) {

            return Convert(value, targetUnit, targetUnit);
        }

        /// <summary>
        /// Validates the characters, reads an optional leading factor, then walks the tokens while
        /// a flag tracks whether they sit on the numerator or the denominator side. It throws
        /// FormatException on an invalid character, a zero factor, a bad exponent or an unknown
        /// unit name; text with no unit part returns a unit with NoUnit set.
        /// </summary>
        public static Unit Parse(string s) {
            Unit resUnit = new Unit();
            // Surrounding whitespace is removed before parsing.
            s = s.Trim();

            int i = StringHelper.IndexNotOf(s, validchars);
            if (i != s.Length) {
                throw new FormatException("Invalid character '" + s[i] + "' in '" + s + "'");
            }
            // i receives how far the number reached; 0 means there is no leading number, so the
            // factor defaults to 1 and the whole text is kept for unit parsing.
            resUnit.Factor = StringHelper.ParseDouble(s, out i);
            if (i == 0) {
                resUnit.Factor = 1.0;
            }
            else {
                s = s.Substring(i);
            }

            bool numerator = true;

            s = s.Replace("/", " / ");

            string[] tokens = s.Split(separators.ToCharArray());
            // Splitting an empty remainder yields one empty token, which marks a bare number such
            // as "12".
            if (tokens.Length == 1 && tokens[0].Length == 0) {
                resUnit.NoUnit = true;
                return resUnit;
            }
            for (int n = 0; n < tokens.Length; n++) {
                string token = tokens[n];
                if (token.Length == 0)
                    continue;
                // Each '/' flips the side rather than fixing it to denominator, so "m/s/s" puts
                // the second s back in the numerator, where it cancels and leaves meter.
                if (token == "/") {
                    numerator = !numerator;
                    continue;
                }
                double scaleFactor = StringHelper.ParseDouble(token, out i);
                // A numeric token on the denominator side divides the factor and is consumed, e.g.
                // "inch/96" divides 0.0254 by 96.
                if (i != 0) {
                    if (scaleFactor == 0) {
                        throw new FormatException(string.Format("Illegal zero factor in '{0}'",
                                                  token));
                    }
                    if (numerator) {
                        resUnit.Factor *= scaleFactor;
                    }
                    else {
                        resUnit.Factor /= scaleFactor;
                        continue;
                    }
                }
                int pow = 1;
                i = token.IndexOf("^");
                if (i != -1) {
                    // The text after '^' must be a positive integer and the name before it is
                    // kept; int.Parse throws FormatException otherwise.
                    pow = int.Parse(token.Substring(i + 1));
                    token = token.Substring(0, i);
                    if (pow <= 0) {
                        throw new FormatException(string.Format("Invalid integer exponent in '{0}'",
                                                  token));
                    }
                }
                // Once the exponent is stripped, only letters, '°' and '%' are valid, so a digit
                // in a unit token is rejected here.
                i = StringHelper.IndexNotOf(token, unitNameCharacters);
                if (i != token.Length) {
                    throw new FormatException("Invalid character '" + token[i] + "' in '" + token + "'");
                }
                Unit ur = null;
                double prefixscalefactor = 1.0;
                // Matching is by suffix: "mm" first reaches unit "m", and the leftover "m" is the
                // milli prefix, giving factor 0.001; "kilometer" matches "meter" with prefix
                // "kilo". A leftover that is not a prefix lets the search go on to later units.
                foreach (Unit u in _units) {
                    if (token.EndsWith(u.Name)) {
                        if (token.Length == u.Name.Length) {
                            ur = u;
                            break;
                        }
                        else {
                            if (_prefixes.TryGetValue(token.Substring(0, token.Length - u.Name.Length), out scaleFactor)) {
                                ur = u;
                                prefixscalefactor = scaleFactor;
                                break;
                            }
                        }
                    }
                }
                if (ur == null) {
                    throw new FormatException("invalid unit name");
                }
                if (numerator) {
                    // The prefix applies pow times and is inverted on the denominator side, so
                    // "cm^2" multiplies by 0.01^2 = 1e-4 and "/cm" multiplies by 100.
                    resUnit.Factor *= System.Math.Pow(prefixscalefactor, (double)pow);
                }
                else {
                    resUnit.Factor *= System.Math.Pow(1.0 / prefixscalefactor, (double)pow);
                }
                // A base unit is added pow times by name, so "s^2" yields two second entries.
                if (ur.IsPrimitive == true) {
                    for (int p = 0; p < pow; p++) {
                        if (numerator) {
                            resUnit.Numerators.Add(new Unit(ur.Name));
                        }
                        else {
                            resUnit.Denominators.Add(new Unit(ur.Name));
                        }
                    }
                }
                else {
                    // Derived units contribute their factor pow times, plus their own numerators
                    // and denominators, swapped when the token sits below '/'; "km/h" thus gets
                    // 1000 / 3600 with numerator meter and denominator second.
                    for (int p = 0; p < pow; p++) {
                        if (numerator) {
                            resUnit.Factor *= ur.Factor;
                        }
                        else {
                            resUnit.Factor /= ur.Factor;
                        }
                    }
                    for (int p = 0; p < pow; p++) {
                        foreach (Unit u in ur.Numerators) {
                            Unit un = new Unit(u.Name);
                            if (numerator) {
                                un.Factor *= u.Factor;
                                resUnit.Numerators.Add(un);
                            }
                            else {
                                un.Factor /= u.Factor;
                                resUnit.Denominators.Add(un);
                            }
                        }
                        foreach (Unit u in ur.Denominators) {
                            Unit un = new Unit(u.Name);
                            if (numerator) {
                                un.Factor /= u.Factor;
                                resUnit.Denominators.Add(un);
                            }
                            else {
                                un.Factor *= u.Factor;
                                resUnit.Numerators.Add(un);
                            }
                        }
                    }
                }
            }
            // Cancels matching names pairwise. Walking the numerators from the end lets
            // RemoveAt(k) leave the unvisited lower indices in place, and each numerator removes
            // at most one denominator, so "m^2/m" leaves one meter.
            int k = resUnit.Numerators.Count;
            while (k-- > 0) {
                for (int p = 0; p < resUnit.Denominators.Count; p++) {
                    if (resUnit.Denominators[p].Name == resUnit.Numerators[k].Name) {
                        resUnit.Numerators.RemoveAt(k);
                        resUnit.Denominators.RemoveAt(p);
                        break;
                    }
                }
            }
            return resUnit;
        }
        #endregion // static methods

        #region constructor
        /// <summary>
        /// Runs once before first use; each derived entry is parsed from units added above it, and
        /// suffix matching takes the first hit, so reordering entries can change or break parsing.
        /// </summary>
        static Unit() {
            _prefixes = new Dictionary<string, double>();
            _units = new List<Unit>();
            _prefixes.Add("giga", 1e9);
            _prefixes.Add("mega", 1e6);
            _prefixes.Add("kilo", 1000);
            _prefixes.Add("hecto", 100);
            _prefixes.Add("deca", 10);
            _prefixes.Add("deci", 0.1);
            _prefixes.Add("centi", 0.01);
            _prefixes.Add("milli", 0.001);
            _prefixes.Add("micro", 1e-6);
            _prefixes.Add("nano", 1e-9);
            _prefixes.Add("G", 1e9);
            _prefixes.Add("M", 1e6);
            _prefixes.Add("k", 1000);
            _prefixes.Add("h", 100);
            _prefixes.Add("da", 10);
            _prefixes.Add("d", 0.1);
            _prefixes.Add("c", 0.01);
            _prefixes.Add("m", 0.001);
            _prefixes.Add("u", 1e-6);
            _prefixes.Add("n", 1e-9);
            _units.Add(new Unit("meter"));
            _units.Add(new Unit("byte", 1024.0));
            _units.Add(new Unit("second"));
            _units.Add(new Unit("percent"));
            _units.Add(new Unit("mètre", "meter"));
            _units.Add(new Unit("metre", "meter"));
            _units.Add(new Unit("octet", "byte"));
            _units.Add(new Unit("m", "meter"));
            _units.Add(new Unit("b", "byte"));
            _units.Add(new Unit("o", "octet"));
            _units.Add(new Unit("s", "second"));
            _units.Add(new Unit("radian", "meter/meter"));
            _units.Add(new Unit("inch", "2.54e-2meter"));
            _units.Add(new Unit("idu", "inch/96"));
            _units.Add(new Unit("point", "inch/72"));


            // The pixel size follows the desktop's horizontal DPI read here, so at 96 DPI a pixel
            // equals inch/96, the same as idu.
            System.Drawing.Graphics g;
            float dpix, dpiy;
            g = System.Drawing.Graphics.FromHwnd(GetDesktopWindow());
            dpix = g.DpiX;
            dpiy = g.DpiY;
            g.Dispose();

            _units.Add(new Unit("pixel", "inch/" + dpix.ToString()));
            _units.Add(new Unit("angstrom", "1.0E-10meter"));
            _units.Add(new Unit("astronomicalUnit", "1.495979E11meter"));
            _units.Add(new Unit("day", "8.64E4second"));
            _units.Add(new Unit("minute", "6.0E1second"));
            _units.Add(new Unit("year", "3.1536E7second"));
            _units.Add(new Unit("yard", "9.144E-1meter"));
            _units.Add(new Unit("fermi", "1.0E-15meter"));
            _units.Add(new Unit("foot", "3.048E-1meter"));
            _units.Add(new Unit("hour", "3.6E3second"));
            _units.Add(new Unit("micron", "1.0E-6meter"));
            _units.Add(new Unit("mil", "2.54E-5meter"));
            _units.Add(new Unit("mile", "1.609344E3meter"));
            _units.Add(new Unit("pica", "4.233333E-3meter"));
            _units.Add(new Unit("degree", "1.745329E-2radian"));
            _units.Add(new Unit("min", "minute"));
            _units.Add(new Unit("in", "inch"));
            _units.Add(new Unit("px", "pixel"));
            _units.Add(new Unit("ft", "foot"));
            _units.Add(new Unit("pt", "point"));
            _units.Add(new Unit("h", "hour"));
            _units.Add(new Unit("mi", "mile"));
            _units.Add(new Unit("yd", "yard"));
            _units.Add(new Unit("°", "degree"));
            _units.Add(new Unit("%", "percent"));
        }

        #endregion // constructor

        #region methods
        public string Name {
            get {
                return _name;
            }
            set {
                _name = value;
            }
        }

        public double Factor {
            get {
                return _factor;
            }
            set {
                _factor = value;
            }
        }
        private bool _isPrimitive = false;
        public bool IsPrimitive {
            get {
                return _isPrimitive;
            }
            set {
                _isPrimitive = value;
            }
        }

        public List<Unit> Numerators {
            get {
                return _numerators;
            }
            set {
                _numerators = value;
            }
        }

        public List<Unit> Denominators {
            get {
                return _denominators;
            }
            set {
                _denominators = value;
            }
        }

        private bool _noUnit = false;
        public bool NoUnit {
            get {
                return _noUnit;
            }
            set {
                _noUnit = value;
            }
        }
        #endregion // methods

        /// <summary>
        /// Orders by Name alone using string.CompareTo, which is culture-sensitive; factors and
        /// lists play no part.
        /// </summary>
        public int CompareTo(Unit other) {
            return this.Name.CompareTo(other.Name);
        }
    }
    #endregion
}
