using System;

namespace PelbeTro.Controls
{
    /// <summary>
    /// What a <see cref="CalendarControl"/> shows: one day, one week or one month.
    /// </summary>
    public enum CalendarType
    {
        Day,
        Week,
        Month,
        /// <summary>Same as Month; the calendar entity names it so.</summary>
        month = Month
    }

    /// <summary>
    /// How a calendar writes the day names: shortest ("M"), abbreviated ("Mon") or full ("Monday").
    /// </summary>
    public enum DayType
    {
        SmallDays,
        MediumDays,
        LongDays,
        /// <summary>Same as MediumDays (three-letter names); the calendar entity names it so.</summary>
        short3 = MediumDays
    }

    /// <summary>
    /// Font style flags of a calendar text: bold, italic and underlined may be combined.
    /// </summary>
    [Flags]
    public enum FontStyleEnh
    {
        None = 0,
        Bold = 1,
        Italic = 2,
        Underline = 4
    }
}
