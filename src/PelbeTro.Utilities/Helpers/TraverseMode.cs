/*
 * Chooses between breadth-first and depth-first traversal; BreadthFirst is zero, the default.
 */
namespace PelbeTro.Utilities.Helpers
{
    public enum TraverseMode
    {
        BreadthFirst,
        DepthFirst
    }
}
