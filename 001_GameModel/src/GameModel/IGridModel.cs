/*
 * A read-only grid that GameData.SetupCells copies, indexed by row and then column.
 */
namespace GameModel
{
    public interface IGridModel
    {
        SerializedCell this[int y, int x] { get; }
        int Height { get; }
        int Width { get; }
    }
}
