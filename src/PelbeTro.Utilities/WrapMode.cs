/*
 * Names three interpolation schemes: Bilinear (0), Bezier (1), CatmullRom (2).
 */
namespace PelbeTro.Utilities
{
    public enum WrapMode
    {
        Bilinear,
        Bezier,
        CatmullRom
    }
}
