/*
 * Callback signature receiving the graph that raised it, plus a key and a value.
 */
using System.Windows;
using PelbeTro.Utilities.Helpers;

namespace PelbeTro.Video.Controls.Tools3D
{
    public delegate void GraphActionDelegate(BaseGraph sender, object key, object value);
}
