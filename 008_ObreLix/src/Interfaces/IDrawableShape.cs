/*
 * A shape draws itself by calling into the IStatementPageDrawer it is given.
 */
namespace ObreLix.Interfaces
{
    public interface IDrawableShape
    {
        void Draw(IStatementPageDrawer drawer);
    }
}
