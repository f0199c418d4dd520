/*
 * Fills each column of a chunk from noise. A base height sets the top of the Gray fill, and a
 * second noise height stacks an extra band above it in which 3D density noise carves gaps. The
 * highest solid block of each column becomes Grass.
 */
using Labyrinth.BloxEngine.Core;
using Labyrinth.BloxEngine.Utils;

public sealed class TerrainGenerator : IChunkRenderer
{
    public TerrainGenerator()
    {
    }

    public void Generate(NoiseGenerator noise, Chunk chunk)
    {
        for (int x = 0; x < GameSettings.ChunkWidth; x++)
        {
            for (int z = 0; z < GameSettings.ChunkDepth; z++)
            {
                Vector3I origin = chunk.GetOrigin();
                int worldX = origin.X + x;
                int worldZ = chunk.GetOrigin().Z + z;
                int baseHeight = GetBaseHeight(noise, worldX, worldZ);
                int topHeight = GetTopHeight(noise, worldX, worldZ, baseHeight);
                // first stays true until a solid block is placed while scanning down from y 127,
                // so the first solid block becomes Grass. Carved gaps leave it set, so the grass
                // lands on the next solid block below a gap.
                bool first = true;

                for (int y = 127; y >= 0; y--)
                {
                    Block block;

                    if (y > topHeight)
                    {
                        block = Block.None;
                    }
                    else if (y > baseHeight)
                    {
                        float density = noise.Sample(worldX, worldZ, y, 0.04f, 0.12f, 0.5f, 3, null);

                        if (density > 0.2f)
                        {
                            block = Block.None;
                        }
                        else if (first)
                        {
                            block = Block.Grass;
                            first = false;
                        }
                        else
                        {
                            block = Block.Dirt;
                        }
                    }
                    else if (first)
                    {
                        block = Block.Grass;
                        first = false;
                    }
                    else
                    {
                        block = Block.Gray;
                    }

                    chunk.SetBlock(x, y, z, block);
                }
            }
        }
    }

    private int GetTopHeight(NoiseGenerator noise, int x, int z, int baseHeight)
    {
        // Maps a sample s to (s + 1) / 2 and scales it by 64 on top of baseHeight; s = 0 gives 32
        // blocks above the base.
        float height = (noise.Sample(x, z, 0.001f, 0.5f, 0.3f, 3, null) + 1f) * 0.5f;
        return (int)(height * 64f) + baseHeight;
    }

    private int GetBaseHeight(NoiseGenerator noise, int x, int z)
    {
        int minHeight = 32;
        int range = 64;
        // Same mapping over a range of 64 from a minimum of 32: s = 0 gives 0.5, and 0.5 * 64 + 32
        // = 64.
        float height = (noise.Sample(x, z, 0.0003f, 0.5f, 0.6f, 3, null) + 1f) * 0.5f;
        return (int)(height * range + minHeight);
    }
}
