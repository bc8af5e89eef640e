using System.Windows;

namespace PelbeTro.Controls.Transitionable
{
    /// <summary>
    /// A named size range that content of a given size matches or not.
    /// </summary>
    public interface IContentResolution
    {
        string Alias { get; set; }
        bool Matches(Size size);
    }
}
