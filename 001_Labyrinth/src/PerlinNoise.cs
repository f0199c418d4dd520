using System;

/// <summary>
/// Seeded gradient noise: the same seed always gives the same offsets and permutation, so terrain
/// can be rebuilt identically.
/// </summary>
public sealed class PerlinNoise : NoiseGenerator
{
    private float offsetX;
    private float offsetY;
    private float offsetZ;
    /// <summary>
    /// Twelve gradient directions, each with one zero component.
    /// </summary>
    private int[][] gradients = new int[][]
    {
        new int[] { 1, 1, 0 },
        new int[] { -1, 1, 0 },
        new int[] { 1, -1, 0 },
        new int[] { -1, -1, 0 },
        new int[] { 1, 0, 1 },
        new int[] { -1, 0, 1 },
        new int[] { 1, 0, -1 },
        new int[] { -1, 0, -1 },
        new int[] { 0, 1, 1 },
        new int[] { 0, -1, 1 },
        new int[] { 0, 1, -1 },
        new int[] { 0, -1, -1 }
    };
    /// <summary>
    /// 512 entries, with the second half mirroring the first, so a lookup of a table value plus a
    /// small offset up to 255 never needs wrapping.
    /// </summary>
    private int[] permutation = new int[512];

    public PerlinNoise(int seed)
    {
        Random seededRand = new Random(seed);
        // Each offset lies in [0, 256) and shifts the sample space per seed.
        offsetX = (float)seededRand.NextDouble() * 256f;
        offsetY = (float)seededRand.NextDouble() * 256f;
        offsetZ = (float)seededRand.NextDouble() * 256f;
        int v;
        for (v = 0; v < 256; ++v)
        {
            this.permutation[v] = v;
        }
        int rv;
        for (v = 0; v < 256; ++v)
        {
            // Fisher-Yates step: pick from the slots not yet fixed, v to 255.
            rv = seededRand.Next(256 - v) + v;
            int swap = this.permutation[v];
            this.permutation[v] = this.permutation[rv];
            this.permutation[rv] = swap;
            // The mirror is written after the swap. Slot v is final at this point, since later
            // steps only swap slots above v.
            this.permutation[v + 256] = this.permutation[v];
        }
    }
}
