namespace PelbeTro.Controls
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A sort criteria dictionary is a dictionary that is useful to sort collections
    /// </summary>
    public class SortCriteriaDictionary : Dictionary<SortCriteria, String>
    {
    }
}
