namespace PelbeTro.Plugin
{
    /// <summary>
    /// The defaults are the first members, None and Standard. Members are numbered by position, so
    /// inserting one shifts every later value.
    /// </summary>
    public enum InnerSelectionOptions { None,Add,Remove,Move, Intersect };
    public enum InnerSelectionToolMode { Standard, Rectangular, Elliptic, None, Feather };
}
