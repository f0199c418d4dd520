/*
 * Fills each column of a chunk with layered blocks taken from two noise samples at the column's
 * world position, then marks the chunk built.
 */
using Labyrinth.BloxEngine.Utils;
using Labyrinth.BloxEngine.Core;

public sealed class TerrainGenerator2 : IChunkRenderer
{
	public TerrainGenerator2()
	{
	}

	public void Generate(NoiseGenerator noise, Chunk chunk)
	{
		for (int x = 0; x < GameSettings.ChunkWidth; x++)
		{
			for (int z = 0; z < GameSettings.ChunkDepth; z++)
			{
				this.ApplyHeightMap(x, z, chunk, noise);
			}
		}
		chunk.MarkBuilt();
	}

	private void ApplyHeightMap(int x, int z, Chunk chunk, NoiseGenerator noise)
	{
		Vector3I origin = chunk.GetOrigin();
		int workingX = origin.X + x;
		int workingZ = chunk.GetOrigin().Z + z;
		int ground = (int)(107.8f - RangeRemapper.Remap(noise.Sample((float)workingX, (float)workingZ, 0.1f, 10f, 1.2f, 3, null), 0f, 1f, -1f, 1f) * 7f);
		// The dirt floor lies below ground by a second sample times 5, taken 50 blocks over with
		// 0.025 in place of 0.1.
		int dirtFloor = (int)((float)ground - RangeRemapper.Remap(noise.Sample((float)(workingX + 50), (float)(workingZ + 50), 0.025f, 10f, 1.2f, 3, null), 0f, 1f, -1f, 1f) * 5f);
		// Top-down layering; for example, ground 105 and dirtFloor 102 give air above 105, grass
		// at 105, dirt at 102–104, gray at 1–101 and black at 0.
		for (int y = 127; y >= 0; y--)
		{
			if (y > ground)
			{
				chunk.SetBlock(x, y, z, Block.None);
			}
			else if (y == ground)
			{
				chunk.SetBlock(x, y, z, Block.Grass);
			}
			else if (y >= dirtFloor)
			{
				chunk.SetBlock(x, y, z, Block.Dirt);
			}
			else if (y > 0)
			{
				chunk.SetBlock(x, y, z, Block.Gray);
			}
			else
			{
				chunk.SetBlock(x, y, z, Block.Black);
			}
		}
	}
}
