/*
 * Declares an empty public class that has no members or behavior.
 */
namespace AutoEffects
{
    public class AutoEffectsMarker
    {
    }
}
