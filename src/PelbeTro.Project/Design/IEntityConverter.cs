/*
 * Contract for any type that can produce an Entity from itself.
 */
namespace PelbeTro.Design
{
    public interface IEntityConverter
    {
        Entity ToEntity();
    }
}
