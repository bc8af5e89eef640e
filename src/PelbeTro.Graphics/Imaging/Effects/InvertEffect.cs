/*
 * Declares an image effect type that adds no behavior.
 */
namespace PelbeTro.Graphics.Imaging.Effects
{
    class InvertEffect : Effect
    {
        public InvertEffect()
        {

        }
    }
}
