using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

/// <summary>
/// A perfect maze carved from a seed: the same seed always gives the same maze. The grid holds 1
/// for wall and 0 for passage; rooms sit on odd coordinates, the cells between them are walls
/// or openings, and the border is wall all round.
/// </summary>
public sealed class Maze
{
    private static readonly Point[] Steps = { new Point(2, 0), new Point(-2, 0), new Point(0, 2), new Point(0, -2) };

    private readonly int[,] grid;
    private readonly Point start = new Point(1, 1);
    private Point exit;
    private readonly List<Point> monsterSpawns = new List<Point>();

    public Maze(int width, int depth, int seed, int monsters)
    {
        grid = new int[width, depth];
        Random random = new Random(seed);

        for (int x = 0; x < width; x++)
            for (int z = 0; z < depth; z++)
                grid[x, z] = 1;

        // Depth-first carving: step two cells to an unvisited room, opening the wall between.
        Stack<Point> path = new Stack<Point>();
        grid[start.X, start.Y] = 0;
        path.Push(start);

        while (path.Count > 0)
        {
            Point current = path.Peek();
            List<Point> next = new List<Point>();

            foreach (Point step in Steps)
            {
                Point room = new Point(current.X + step.X, current.Y + step.Y);
                if (room.X > 0 && room.X < width - 1 && room.Y > 0 && room.Y < depth - 1 && grid[room.X, room.Y] == 1)
                    next.Add(room);
            }

            if (next.Count == 0)
            {
                path.Pop();
                continue;
            }

            Point chosen = next[random.Next(next.Count)];
            grid[(current.X + chosen.X) / 2, (current.Y + chosen.Y) / 2] = 0;
            grid[chosen.X, chosen.Y] = 0;
            path.Push(chosen);
        }

        // The exit is the room farthest from the start; monsters wait in rooms past half that walk.
        Dictionary<Point, int> distances = WalkFrom(start);
        List<Point> farRooms = new List<Point>();
        exit = start;

        foreach (KeyValuePair<Point, int> room in distances)
        {
            if (room.Key.X % 2 == 0 || room.Key.Y % 2 == 0)
                continue;
            if (room.Value > distances[exit])
                exit = room.Key;
            farRooms.Add(room.Key);
        }

        farRooms.RemoveAll(room => room == exit || distances[room] * 2 < distances[exit]);

        for (int i = 0; i < monsters && farRooms.Count > 0; i++)
        {
            int pick = random.Next(farRooms.Count);
            monsterSpawns.Add(farRooms[pick]);
            farRooms.RemoveAt(pick);
        }
    }

    private Dictionary<Point, int> WalkFrom(Point from)
    {
        Dictionary<Point, int> distances = new Dictionary<Point, int>();
        Queue<Point> queue = new Queue<Point>();
        distances[from] = 0;
        queue.Enqueue(from);

        while (queue.Count > 0)
        {
            Point current = queue.Dequeue();

            foreach (Point step in Steps)
            {
                Point near = new Point(current.X + step.X / 2, current.Y + step.Y / 2);
                if (grid[near.X, near.Y] == 0 && !distances.ContainsKey(near))
                {
                    distances[near] = distances[current] + 1;
                    queue.Enqueue(near);
                }
            }
        }

        return distances;
    }

    public int[,] GetGrid()
    {
        return grid;
    }

    public Point GetStart()
    {
        return start;
    }

    public Point GetExit()
    {
        return exit;
    }

    public List<Point> GetMonsterSpawns()
    {
        return monsterSpawns;
    }
}
