/*
 * Fills a chunk from the maze grid, where each maze cell covers 2 by 2 blocks. Every column gets a
 * floor at y 0 to 4 and a Dirt block at y 8, wall cells get Black at y 5 to 7, and the exit cell
 * gets its marker blocks; the chunk is then marked built.
 */
using Microsoft.Xna.Framework;
using Labyrinth.BloxEngine.Core;
using Labyrinth.BloxEngine.Utils;

public sealed class MazeChunkGenerator : IChunkRenderer
{
    public MazeChunkGenerator()
    {
    }

    public void Generate(NoiseGenerator noise, Chunk chunk)
    {
        for (int x = 0; x < GameSettings.ChunkWidth; x++)
        {
            for (int z = 0; z < GameSettings.ChunkDepth; z++)
            {
                GenerateColumn(x, z, chunk, noise);
            }
        }

        chunk.MarkBuilt();
    }

    private void GenerateColumn(int x, int z, Chunk chunk, NoiseGenerator noise)
    {
        Vector3I origin = chunk.GetOrigin();
        int worldX = origin.X + x;
        int worldZ = chunk.GetOrigin().Z + z;
        // Halving a world coordinate gives its maze cell, so blocks 4 and 5 both fall in cell 2.
        bool isExit = new Point(worldX / 2, worldZ / 2) == Fonts.Maze.GetExit();

        for (int y = 0; y < 5; y++)
        {
            chunk.SetBlock(x, y, z, Block.Gray);
        }

        if (isExit)
        {
            for (int i = 0; i < 2; i++)
            {
                chunk.SetBlock(x, 5 + i, z, Block.ExitBody);
            }

            chunk.SetBlock(x, 7, z, Block.ExitTop);
        }

        // Walls are written after the exit blocks, so a wall cell overwrites them.
        if (Fonts.Maze.GetGrid()[worldX / 2, worldZ / 2] == 1)
        {
            for (int i = 0; i < 3; i++)
            {
                chunk.SetBlock(x, 5 + i, z, Block.Black);
            }
        }

        chunk.SetBlock(x, 8, z, Block.Dirt);
    }
}
