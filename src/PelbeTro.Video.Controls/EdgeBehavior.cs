/*
 * Names three easing choices: ease in, ease out, or both.
 */
namespace PelbeTro.Video.Controls
{
    public enum EdgeBehavior
    {
        EaseIn,
        EaseOut,
        EaseInOut
    }
}
