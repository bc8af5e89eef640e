namespace PelbeTro.Plugin
{
    /// <summary>
    /// The defaults are the first members, None and Standard. Members are numbered by position, so
    /// inserting one shifts every later value. The selection tool and its control name some members
    /// differently (NewSelection, Union, Exclude; Rect, Oval, Ellipse): those names stand for the
    /// same values. OnAfterFilter is the crop's mode: the area is marked by the selection tool its
    /// parameters name, and the effect is applied after it.
    /// </summary>
    public enum InnerSelectionOptions { None,Add,Remove,Move, Intersect, Standard = None, NewSelection = None, Union = Add, Exclude = Remove };
    public enum InnerSelectionToolMode { Standard, Rectangular, Elliptic, None, Feather, Pen, Move, OnAfterFilter, Rect = Rectangular, Ellipse = Elliptic, Oval = Elliptic };
}
