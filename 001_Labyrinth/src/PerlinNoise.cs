/*
 * Seeded three-dimensional gradient noise: the same seed gives the same offsets and table, and so
 * the same samples. The constructor draws a shift for each axis and shuffles 0..255 into a lookup
 * table. Sample shifts the point, hashes its lattice cell through the table and blends the
 * gradient dot products at the cell's corners. Two-dimensional sampling is the three-dimensional
 * case at z = 0.
 */
using System;

public sealed class PerlinNoise : NoiseGenerator
{
    private float offsetX;
    private float offsetY;
    private float offsetZ;
    /// <summary>
    /// The twelve edge directions of a cube; Grad picks one by taking the hash modulo 12.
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
    /// 512 entries: the shuffled 0..255 repeated twice. Sums such as permutation[X] + Y + 1 reach
    /// at most 511, so they stay in range without wrapping.
    /// </summary>
    private int[] permutation = new int[512];

    public PerlinNoise(int seed)
    {
        Random seededRand = new Random(seed);
        // Offsets in [0, 256) shift every sample, so different seeds read different parts of the
        // lattice.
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
            // Swaps in a random entry from v..255, then copies the settled entry to its twin 256
            // places up.
            rv = seededRand.Next(256 - v) + v;
            int swap = this.permutation[v];
            this.permutation[v] = this.permutation[rv];
            this.permutation[rv] = swap;
            this.permutation[v + 256] = this.permutation[v];
        }
    }

    public override float Sample(float x, float y)
    {
        return Sample(x, y, 0f);
    }

    /// <summary>
    /// Gradient noise in about -1..1: the lattice cell around the shifted point picks a gradient
    /// at each of its eight corners, and their dot products blend with the fade curve.
    /// </summary>
    public override float Sample(float x, float y, float z)
    {
        x += offsetX;
        y += offsetY;
        z += offsetZ;

        int X = (int)Math.Floor(x);
        int Y = (int)Math.Floor(y);
        int Z = (int)Math.Floor(z);

        x -= X;
        y -= Y;
        z -= Z;

        // Cell coordinates wrap at 256 to index the table; negative floors wrap too, because & 255
        // keeps only the low bits.
        X &= 255;
        Y &= 255;
        Z &= 255;

        float u = Fade(x);
        float v = Fade(y);
        float w = Fade(z);

        int A = permutation[X] + Y;
        int AA = permutation[A] + Z;
        int AB = permutation[A + 1] + Z;
        int B = permutation[X + 1] + Y;
        int BA = permutation[B] + Z;
        int BB = permutation[B + 1] + Z;

        return Lerp(w,
            Lerp(v, Lerp(u, Grad(permutation[AA], x, y, z), Grad(permutation[BA], x - 1, y, z)),
                    Lerp(u, Grad(permutation[AB], x, y - 1, z), Grad(permutation[BB], x - 1, y - 1, z))),
            Lerp(v, Lerp(u, Grad(permutation[AA + 1], x, y, z - 1), Grad(permutation[BA + 1], x - 1, y, z - 1)),
                    Lerp(u, Grad(permutation[AB + 1], x, y - 1, z - 1), Grad(permutation[BB + 1], x - 1, y - 1, z - 1))));
    }

    private float Grad(int hash, float x, float y, float z)
    {
        int[] g = gradients[hash % 12];
        return g[0] * x + g[1] * y + g[2] * z;
    }

    /// <summary>
    /// 6t⁵ − 15t⁴ + 10t³ is 0 at 0 and 1 at 1, and flat at both ends; t = 0.5 gives 0.5, and t =
    /// 0.25 gives about 0.104.
    /// </summary>
    private static float Fade(float t)
    {
        return t * t * t * (t * (t * 6 - 15) + 10);
    }

    private static float Lerp(float t, float a, float b)
    {
        return a + t * (b - a);
    }
}
