/*
 * Computes per-block sunlight for a chunk stored as columns of 128 blocks. CalculateLighting first
 * gives non-solid blocks in the chunk's height range a base level. It then spreads light outward
 * from bright cells and pulls light in across borders from neighbouring chunks. UpdateSunlight
 * recalculates and queues each cell whose sunlight changed. Rng is a shared random source that
 * other screens also draw from.
 */
using System;
using Labyrinth.BloxEngine.Core;

public sealed class LightingEngine
{
	public LightingEngine()
	{
	}

	public static Random Rng = new Random();

	public static void CalculateLighting(Chunk chunk)
	{
		FillSunLight(chunk);
		SpreadLight(chunk);
	}

	private static void FillSunLight(Chunk chunk)
	{
		// Any exception stops the fill and is swallowed, leaving the chunk partly lit.
		try
		{
			// Every open cell in the range gets level 2, not only the cells above the first solid
			// one.
			byte sunLight = 2;
			for (byte x = 0; x < GameSettings.ChunkWidth; x++)
			{
				for (byte z = 0; z < GameSettings.ChunkDepth; z++)
				{
					// Column start; for example, x=1 and z=2 with width 16 give 2048 + 256 = 2304,
					// and y=5 is then index 2309.
					int column = x * GameSettings.ChunkWidth * 128 + z * 128;
					// Scans from one above the highest block, capped at 127, down to the lowest
					// block.
					for (int y = Math.Min(127, chunk.GetMaxHeight() + 1); y >= chunk.GetMinHeight(); y--)
					{
						if (!chunk.GetBlocks()[column + y].Solid)
						{
							chunk.GetBlocks()[column + y].SunLight = sunLight;
						}
					}
				}
			}
		}
		catch (Exception)
		{
		}
	}

	private static byte Attenuate(byte light)
	{
		// Integer 90%: 10 becomes 9, 2 becomes 1, and 1 becomes 0.
		return (byte)(light * 9 / 10);
	}

	private static void PropagateLight(Chunk chunk, byte x, byte y, byte z, byte light)
	{
		int index = x * GameSettings.ChunkWidth * 128 + z * 128 + y;
		if (chunk.GetBlocks()[index].Solid)
		{
			return;
		}
		// A cell that is already at least this bright stops the spread. Each cell only ever grows
		// brighter, so the recursion ends.
		if (chunk.GetBlocks()[index].SunLight >= light)
		{
			return;
		}
		chunk.SetSunLight(x, y, z, light);
		// Only levels above 1 spread further; from the base level 2, neighbours receive 1 and stop
		// there.
		if (light > 1)
		{
			light = Attenuate(light);
			if (x > 0)
			{
				PropagateLight(chunk, (byte)(x - 1), y, z, light);
			}
			if (x < GameSettings.ChunkWidth - 1)
			{
				PropagateLight(chunk, (byte)(x + 1), y, z, light);
			}
			if (y > 0)
			{
				PropagateLight(chunk, x, (byte)(y - 1), z, light);
			}
			if (y < 127)
			{
				PropagateLight(chunk, x, (byte)(y + 1), z, light);
			}
			if (z > 0)
			{
				PropagateLight(chunk, x, y, (byte)(z - 1), light);
			}
			if (z < GameSettings.ChunkDepth - 1)
			{
				PropagateLight(chunk, x, y, (byte)(z + 1), light);
			}
			// At a chunk edge the attenuated light also enters the facing cell of the adjoining
			// chunk, when that neighbour exists.
			if (x == 0 && chunk.GetWestChunk() != null)
			{
				PropagateLight(chunk.GetWestChunk(), (byte)(GameSettings.ChunkWidth - 1), y, z, light);
			}
			if (x == GameSettings.ChunkWidth - 1 && chunk.GetEastChunk() != null)
			{
				PropagateLight(chunk.GetEastChunk(), 0, y, z, light);
			}
			if (z == 0 && chunk.GetNorthChunk() != null)
			{
				PropagateLight(chunk.GetNorthChunk(), x, y, (byte)(GameSettings.ChunkDepth - 1), light);
			}
			if (z == GameSettings.ChunkDepth - 1 && chunk.GetSouthChunk() != null)
			{
				PropagateLight(chunk.GetSouthChunk(), x, y, 0, light);
			}
		}
	}

	private static void SpreadLight(Chunk chunk)
	{
		SpreadFromSources(chunk);
	}

	private static void SpreadFromSources(Chunk chunk)
	{
		for (byte x = 0; x < GameSettings.ChunkWidth; x++)
		{
			for (byte z = 0; z < GameSettings.ChunkDepth; z++)
			{
				int column = x * GameSettings.ChunkWidth * 128 + z * 128;
				for (byte y = (byte)chunk.GetMinHeight(); y < Math.Min(128, chunk.GetMaxHeight() + 1); y++)
				{
					if (!chunk.GetBlocks()[column + y].Solid)
					{
						// Cells brighter than 1 push their attenuated level into their in-chunk
						// neighbours.
						if (chunk.GetBlocks()[column + y].SunLight > 1)
						{
							byte light = Attenuate(chunk.GetBlocks()[column + y].SunLight);
							if (x > 0)
							{
								PropagateLight(chunk, (byte)(x - 1), y, z, light);
							}
							if (x < GameSettings.ChunkWidth - 1)
							{
								PropagateLight(chunk, (byte)(x + 1), y, z, light);
							}
							if (y > 0)
							{
								PropagateLight(chunk, x, (byte)(y - 1), z, light);
							}
							if (y < 127)
							{
								PropagateLight(chunk, x, (byte)(y + 1), z, light);
							}
							if (z > 0)
							{
								PropagateLight(chunk, x, y, (byte)(z - 1), light);
							}
							if (z < GameSettings.ChunkDepth - 1)
							{
								PropagateLight(chunk, x, y, (byte)(z + 1), light);
							}
						}
						// Border cells pull in the facing neighbour cell's level without
						// attenuation; PropagateLight keeps it only if it is brighter than the
						// cell's own level.
						if (x == 0 && chunk.GetWestChunk() != null)
						{
							PropagateLight(chunk, x, y, z, chunk.GetWestChunk().GetBlock(GameSettings.ChunkWidth - 1, y, z).SunLight);
						}
						if (x == GameSettings.ChunkWidth - 1 && chunk.GetEastChunk() != null)
						{
							PropagateLight(chunk, x, y, z, chunk.GetEastChunk().GetBlock(0, y, z).SunLight);
						}
						if (z == 0 && chunk.GetNorthChunk() != null)
						{
							PropagateLight(chunk, x, y, z, chunk.GetNorthChunk().GetBlock(x, y, GameSettings.ChunkDepth - 1).SunLight);
						}
						if (z == GameSettings.ChunkDepth - 1 && chunk.GetSouthChunk() != null)
						{
							PropagateLight(chunk, x, y, z, chunk.GetSouthChunk().GetBlock(x, y, 0).SunLight);
						}
					}
				}
			}
		}
	}

	public void UpdateSunlight(Chunk chunk)
	{
		Block[] previous = new Block[chunk.GetBlocks().Length];
		Array.Copy(chunk.GetBlocks(), previous, previous.Length);
		CalculateLighting(chunk);
		for (int x = 0; x < GameSettings.ChunkWidth; x++)
		{
			for (int z = 0; z < GameSettings.ChunkDepth; z++)
			{
				int column = x * GameSettings.ChunkWidth * 128 + z * 128;
				// All 128 heights are compared, not only the lit range, and every changed cell
				// goes to AddPendingCell.
				for (int y = 0; y < 128; y++)
				{
					if (previous[column + y].SunLight != chunk.GetBlocks()[column + y].SunLight)
					{
						chunk.AddPendingCell(x, y, z);
					}
				}
			}
		}
	}
}
