namespace Labyrinth.BloxEngine.Core
{
    /// <summary>
    /// The kinds of block a chunk holds; None is empty space.
    /// </summary>
    public enum BlockType : byte
    {
        None,
        Grass,
        Dirt,
        ExitTop,
        ExitBody,
        Gray,
        Water,
        Black
    }

    /// <summary>
    /// The tiles of the terrain atlas, one row left to right in this order.
    /// </summary>
    public enum BlockTexture : byte
    {
        Grass,
        Dirt,
        ExitTop,
        ExitBody,
        Gray,
        Water
    }
}
