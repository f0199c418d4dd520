/*
 * Checks Maze on a 32 x 32 grid. The seed alone must fix the grid, exit and spawns, and the outer
 * ring must be wall. Start, exit and every monster spawn must lie in one open region and be
 * distinct. Reachability is checked by a plain four-neighbour flood fill over the grid, not by the
 * maze's own walk.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Xunit;

/// <summary>
/// The maze rules, on the game's size: 4 chunks of 16 blocks, two blocks a cell, 32 x 32 cells.
/// </summary>
public sealed class MazeTests
{
    /// <summary>
    /// Thirty seeds, 0 to 29, so each rule is checked across many carvings.
    /// </summary>
    private static readonly int[] Seeds = Enumerable.Range(0, 30).ToArray();

    [Fact]
    public void SameSeedGivesTheSameMazeAndAnotherSeedAnother()
    {
        Maze a = new Maze(32, 32, 11, 3), b = new Maze(32, 32, 11, 3), c = new Maze(32, 32, 12, 3);

        Assert.Equal(a.GetGrid().Cast<int>(), b.GetGrid().Cast<int>());
        Assert.Equal(a.GetExit(), b.GetExit());
        Assert.Equal(a.GetMonsterSpawns(), b.GetMonsterSpawns());
        // Only the grids are compared for the other seed; seed 12 must carve a different layout.
        Assert.NotEqual(a.GetGrid().Cast<int>(), c.GetGrid().Cast<int>());
    }

    [Fact]
    public void BorderIsWallAllRound()
    {
        foreach (int seed in Seeds)
        {
            int[,] grid = new Maze(32, 32, seed, 3).GetGrid();
            for (int i = 0; i < 32; i++)
            {
                Assert.Equal(1, grid[i, 0]);
                Assert.Equal(1, grid[i, 31]);
                Assert.Equal(1, grid[0, i]);
                // At an even size, rooms sit on odd cells up to 29 and openings on even cells up
                // to 28, so rows and columns 30 and 31 are never carved.
                Assert.Equal(1, grid[31, i]);
            }
        }
    }

    [Fact]
    public void StartExitAndSpawnsAreOpenReachableAndApart()
    {
        foreach (int seed in Seeds)
        {
            // Many monsters, so that the picks cover most of the rooms they may take.
            Maze maze = new Maze(32, 32, seed, 60);
            HashSet<Point> reached = Walk(maze.GetGrid(), maze.GetStart());
            List<Point> spawns = maze.GetMonsterSpawns();

            Assert.Contains(maze.GetStart(), reached);
            Assert.Contains(maze.GetExit(), reached);
            Assert.NotEqual(maze.GetStart(), maze.GetExit());
            // Even with 60 asked, the count is capped by the far rooms left after the exit and any
            // room nearer than half its distance are dropped, so each seed needs at least three
            // such rooms.
            Assert.True(spawns.Count >= 3);
            Assert.Equal(spawns.Count, spawns.Distinct().Count());

            foreach (Point spawn in spawns)
            {
                Assert.Contains(spawn, reached);
                Assert.NotEqual(maze.GetStart(), spawn);
                Assert.NotEqual(maze.GetExit(), spawn);
            }
        }
    }

    /// <summary>
    /// The open cells reachable from the given one by steps to the four neighbours.
    /// </summary>
    private static HashSet<Point> Walk(int[,] grid, Point from)
    {
        HashSet<Point> reached = new HashSet<Point>();
        Queue<Point> queue = new Queue<Point>();
        queue.Enqueue(from);

        while (queue.Count > 0)
        {
            Point p = queue.Dequeue();
            // Out-of-range neighbours are queued freely and thrown away here; reached.Add
            // returning false keeps a cell from being expanded twice.
            if (p.X < 0 || p.Y < 0 || p.X >= grid.GetLength(0) || p.Y >= grid.GetLength(1) || grid[p.X, p.Y] != 0 || !reached.Add(p))
                continue;

            queue.Enqueue(new Point(p.X + 1, p.Y));
            queue.Enqueue(new Point(p.X - 1, p.Y));
            queue.Enqueue(new Point(p.X, p.Y + 1));
            queue.Enqueue(new Point(p.X, p.Y - 1));
        }

        return reached;
    }
}
