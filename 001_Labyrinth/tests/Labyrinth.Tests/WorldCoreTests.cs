/*
 * Tests the world core without a graphics device: WorldManager, MazeChunkGenerator,
 * LightingEngine, raycasts, visibility, moving bodies and PerlinNoise. Most tests build a
 * two-chunk world from a hand-written maze layout, so corridors, walls, floor and ceiling sit at
 * known block coordinates. WorldManager keeps the chunk counts in static settings, and the
 * generator reads Fonts.Maze. For that reason, each test instance saves those values when it is
 * made and restores them in Dispose.
 */
using System;
using Microsoft.Xna.Framework;
using Labyrinth.BloxEngine.Core;
using Xunit;

/// <summary>
/// The world core without a graphics device, on a 2 x 1 chunk world (32 x 16 blocks, 16 x 8 maze
/// cells) that MazeChunkGenerator builds from a made-up layout.
/// </summary>
public sealed class WorldCoreTests : IDisposable
{
    /// <summary>
    /// One update step of a sixtieth of a second, the same step GameHost.Frames uses.
    /// </summary>
    private static readonly GameTime Tick = new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1.0 / 60));
    private readonly int chunkCountX = GameSettings.ChunkCountX;
    private readonly int chunkCountZ = GameSettings.ChunkCountZ;
    private readonly Maze maze = Fonts.Maze;

    public void Dispose()
    {
        // WorldManager keeps the world's size in these two settings.
        GameSettings.ChunkCountX = chunkCountX;
        GameSettings.ChunkCountZ = chunkCountZ;
        Fonts.Maze = maze;
    }

    // All wall but two corridors along x: cell rows z 2 and 4 (blocks z 4-5 and 8-9), cells x 1-14
    // (blocks 2-29), with the wall row z 3 (blocks 6-7) between. The exit is a room on odd cells,
    // so it is a wall here.
    private static WorldManager BuildWorld()
    {
        // The maze is made only for a grid of the right size and an exit. Its carving is
        // overwritten below, but GetExit still returns the room the carving chose.
        Fonts.Maze = new Maze(16, 8, 5, 0);
        int[,] grid = Fonts.Maze.GetGrid();
        for (int x = 0; x < 16; x++)
            for (int z = 0; z < 8; z++)
                grid[x, z] = x >= 1 && x <= 14 && (z == 2 || z == 4) ? 0 : 1;

        WorldManager world = new WorldManager(null, null, new ToggleState(), null, 2, 1);
        world.GenerateChunks(5);
        return world;
    }

    /// <summary>
    /// Checks one block column against the generator's layout: gray floor from y 0 to 4, the three
    /// given blocks at y 5 to 7, a dirt ceiling at y 8 and nothing above.
    /// </summary>
    private static void AssertColumn(WorldManager world, int x, int z, params BlockType[] fromY5)
    {
        for (int y = 0; y < 5; y++)
            Assert.Equal(BlockType.Gray, world.GetBlock(x, y, z).Type);
        for (int i = 0; i < 3; i++)
            Assert.Equal(fromY5[i], world.GetBlock(x, 5 + i, z).Type);
        Assert.Equal(BlockType.Dirt, world.GetBlock(x, 8, z).Type);
        Assert.Equal(BlockType.None, world.GetBlock(x, 9, z).Type);
    }

    [Fact]
    public void GeneratorBuildsFloorWallsExitAndCeilingAndAWallBeatsTheExit()
    {
        WorldManager world = BuildWorld();
        // Block (3, 4) lies in cell (1, 2), a corridor, so it is open; block (3, 6) lies in cell
        // (1, 3), the wall row, so it is black.
        AssertColumn(world, 3, 4, BlockType.None, BlockType.None, BlockType.None);
        AssertColumn(world, 3, 6, BlockType.Black, BlockType.Black, BlockType.Black);

        Point exit = Fonts.Maze.GetExit();
        // The exit is on an odd cell row, and this layout opens only rows 2 and 4, so the exit
        // column is wall.
        AssertColumn(world, exit.X * 2, exit.Y * 2, BlockType.Black, BlockType.Black, BlockType.Black);

        // Opened, both blocks of the exit cell get the exit, the next cell does not.
        Fonts.Maze.GetGrid()[exit.X, exit.Y] = 0;
        // Block x divided by 16 gives the chunk on x; with one chunk on z, that is also the
        // chunk's array index.
        int chunkX = exit.X * 2 / GameSettings.ChunkWidth;
        Chunk chunk = new Chunk(world, chunkX * GameSettings.ChunkWidth, 0, 0);
        new MazeChunkGenerator().Generate(null, chunk);
        world.GetChunks()[chunkX] = chunk;

        AssertColumn(world, exit.X * 2, exit.Y * 2, BlockType.ExitBody, BlockType.ExitBody, BlockType.ExitTop);
        AssertColumn(world, exit.X * 2 + 1, exit.Y * 2 + 1, BlockType.ExitBody, BlockType.ExitBody, BlockType.ExitTop);
        // Block z exit.Y * 2 + 2 is the first block of the next cell on z, which is still wall.
        Assert.Equal(BlockType.Black, world.GetBlock(exit.X * 2 + 1, 5, exit.Y * 2 + 2).Type);
        // The player walks into the exit's body; its top is solid.
        Assert.False(world.GetBlock(exit.X * 2, 5, exit.Y * 2).Solid);
        Assert.True(world.GetBlock(exit.X * 2, 7, exit.Y * 2).Solid);
    }

    [Fact]
    public void LightingLightsOpenCellsButNotSolidOnes()
    {
        WorldManager world = BuildWorld();
        LightingEngine.CalculateLighting(world.GetChunkOrNull(0, 0));

        // Corridor air at y 6 and the air above the ceiling at y 9 get sunlight 2; the wall at z
        // 6, the floor at y 4 and the dirt ceiling at y 8 get none.
        Assert.Equal(2, world.GetBlock(3, 6, 4).SunLight);
        Assert.Equal(2, world.GetBlock(3, 9, 4).SunLight);
        Assert.Equal(0, world.GetBlock(3, 6, 6).SunLight);
        Assert.Equal(0, world.GetBlock(3, 4, 4).SunLight);
        Assert.Equal(0, world.GetBlock(3, 8, 4).SunLight);
    }

    [Fact]
    public void LightSpreadsAcrossChunkBordersButNotThroughWalls()
    {
        WorldManager world = BuildWorld();
        // A bright cell on the east chunk's west edge, in the corridor.
        world.GetChunkOrNull(1, 0).SetSunLight(0, 6, 5, 16);
        LightingEngine.CalculateLighting(world.GetChunkOrNull(0, 0));

        // Pulled in unweakened, then 9/10 per step: 16, 14, 12.
        Assert.Equal(16, world.GetBlock(15, 6, 5).SunLight);
        // The fractions are dropped, so 14.4 gives 14 and 12.6 gives 12.
        Assert.Equal(14, world.GetBlock(14, 6, 5).SunLight);
        Assert.Equal(12, world.GetBlock(13, 6, 5).SunLight);
        // ...and pushed back into the east chunk from (15, 7, 5).
        Assert.Equal(12, world.GetBlock(16, 7, 5).SunLight);
        // The wall takes none and the corridor behind it keeps the plain sunlight.
        Assert.Equal(0, world.GetBlock(15, 6, 6).SunLight);
        Assert.Equal(2, world.GetBlock(15, 6, 8).SunLight);
    }

    [Fact]
    public void BlocksAreReadAndWrittenByWorldCoordinatesAndOutOfBoundsIsIgnored()
    {
        WorldManager world = BuildWorld();
        // World x 19 is local x 3 in the east chunk. EncodeBlockIndex(3, 6, 5) is 3 * 16 * 128 + 5
        // * 128 + 6 = 6790, and that same index in the west chunk stays empty.
        world.SetBlock(19, 6, 5, Block.Dirt);
        Assert.Equal(BlockType.Dirt, world.GetBlock(19, 6, 5).Type);
        Assert.Equal(BlockType.Dirt, world.GetChunkOrNull(1, 0).GetBlocks()[BlockBounds.EncodeBlockIndex(3, 6, 5)].Type);
        Assert.Equal(BlockType.None, world.GetChunkOrNull(0, 0).GetBlocks()[BlockBounds.EncodeBlockIndex(3, 6, 5)].Type);

        // Each point lies just outside the 32 x 128 x 16 block world on one axis; reading there
        // returns NoneFullLight.
        Assert.Equal(Block.NoneFullLight, world.GetBlock(-1, 6, 5));
        Assert.Equal(Block.NoneFullLight, world.GetBlock(32, 6, 5));
        Assert.Equal(Block.NoneFullLight, world.GetBlock(5, 128, 5));
        Assert.Equal(Block.NoneFullLight, world.GetBlock(5, 6, 16));

        world.SetBlock(32, 6, 5, Block.Dirt);
        world.SetBlock(5, 6, 16, Block.Dirt);
        // Unchecked, y 128 of column (5, 4) would be y 0 of column (5, 5).
        world.SetBlock(5, 128, 4, Block.Dirt);
        Assert.Equal(BlockType.Gray, world.GetBlock(5, 0, 5).Type);
    }

    [Fact]
    public void ACornerBlockMarksBothNeighbourChunksForRebuild()
    {
        WorldManager world = new WorldManager(null, null, new ToggleState(), null, 2, 2);
        // Chunk i sits at chunk x i / 2 and chunk z i % 2, the order GetChunkIndexByXZ uses with
        // ChunkCountZ 2.
        for (int i = 0; i < 4; i++)
            world.GetChunks()[i] = new Chunk(world, i / 2 * GameSettings.ChunkWidth, 0, i % 2 * GameSettings.ChunkDepth);

        // Block (16, 6, 16) is the corner of chunk (1, 1). It touches chunk (0, 1) across x and
        // chunk (1, 0) across z, while chunk (0, 0) shares no face with it and stays clean.
        world.SetBlock(GameSettings.ChunkWidth, 6, GameSettings.ChunkDepth, Block.Dirt);

        Assert.True(world.GetChunkOrNull(0, 1).IsDirty());
        Assert.True(world.GetChunkOrNull(1, 0).IsDirty());
        Assert.False(world.GetChunkOrNull(0, 0).IsDirty());
    }

    [Fact]
    public void CanSeeThisPositionAlongTheCorridorButNotThroughWallsOrBehind()
    {
        WorldManager world = BuildWorld();
        Vector3 eye = new Vector3(3f, 6f, 5f);
        Vector3 far = new Vector3(20f, 5.5f, 5f);
        // Water across the corridor is seen through.
        for (int y = 5; y < 8; y++)
            for (int z = 4; z < 6; z++)
                world.SetBlock(10, y, z, new Block(BlockType.Water));

        // The target lies ahead along +x in the same corridor, beyond the water.
        Assert.True(world.CanSeeThisPosition(eye, Vector3.UnitX, far, 30f));
        Assert.False(world.CanSeeThisPosition(eye, -Vector3.UnitX, far, 30f));
        // (3, 5.5, 9) is in the other corridor, behind the wall at z 6-7.
        Assert.False(world.CanSeeThisPosition(eye, Vector3.UnitZ, new Vector3(3f, 5.5f, 9f), 30f));
    }

    [Fact]
    public void RaycastHitsTheEndWallOrNothingInRange()
    {
        WorldManager world = BuildWorld();
        Vector3 eye = new Vector3(3.5f, 6.5f, 4.5f);

        // Along +x the corridor's open blocks end at x 29, so block x 30, at the eye's y 6 and z
        // 4, is the first solid one.
        RayHit hit = world.Raycast(eye, Vector3.UnitX, 40f, false);
        Assert.Equal(RayHitType.Block, hit.GetKind());
        Assert.Equal(new[] { 30, 6, 4 }, new[] { hit.GetX(), hit.GetY(), hit.GetZ() });
        // With a reach of 5 the ray stops at x 8.5, short of any wall.
        Assert.Equal(RayHitType.None, world.Raycast(eye, Vector3.UnitX, 5f, false).GetKind());
    }

    [Fact]
    public void AddedEntityKeepsItsIdAndRaycastFindsItByThatId()
    {
        WorldManager world = BuildWorld();
        PlayerCharacter body = new PlayerCharacter();
        body.Spawn(world, new Vector3(10f, 5f, 5f));
        world.AddEntity(body, 1234);

        Assert.Same(body, world.GetEntities()[1234]);
        Assert.Equal(1234, body.GetId());
        // The final true lets the ray stop at entities; the body at x 10 is met before the end
        // wall.
        RayHit hit = world.Raycast(new Vector3(3f, 6f, 5f), Vector3.UnitX, 20f, true);
        Assert.Equal(RayHitType.Entity, hit.GetKind());
        Assert.Equal(1234, hit.GetEntityId());
    }

    [Fact]
    public void FallingBodyLandsOnTheFloorTop()
    {
        WorldManager world = BuildWorld();
        PlayerCharacter body = new PlayerCharacter();
        // Spawned at y 7.5 in the open corridor, the body must fall and settle exactly on the
        // floor top within two seconds of ticks.
        body.Spawn(world, new Vector3(5f, 7.5f, 5f));
        Player listener = new Player();

        for (int i = 0; i < 120; i++)
            body.Update(Tick, listener);

        Assert.Equal(5f, body.GetPosition().Y);
        Assert.True(body.IsGrounded());

        // Landed, it walks again, its legs swinging opposite ways.
        body.SetYaw(-MathHelper.PiOver2);
        body.ForwardInput(1);
        for (int i = 0; i < 5; i++)
            body.Update(Tick, listener);

        Assert.True(body.IsWalking());
        Vector3 left = Vector3.TransformNormal(Vector3.Up, body.GetLeftLegTransform());
        Vector3 right = Vector3.TransformNormal(Vector3.Up, body.GetRightLegTransform());
        Assert.True(left.Y < 0.999f);
        // The left leg's up vector, mirrored in x and z, equals the right one, so the legs swing
        // by equal angles in opposite directions.
        Assert.True(Vector3.Distance(left * new Vector3(-1f, 1f, -1f), right) < 0.001f);
    }

    [Fact]
    public void WalkingIntoAWallStopsAtItsFace()
    {
        WorldManager world = BuildWorld();
        PlayerCharacter body = new PlayerCharacter();
        body.Spawn(world, new Vector3(27.5f, 5f, 5f));
        body.SetYaw(-MathHelper.PiOver2); // facing +x, the corridor's end wall is at x 30
        body.ForwardInput(1);
        Player listener = new Player();

        for (int i = 0; i < 200; i++)
        {
            body.Update(Tick, listener);
            // Checked on every tick: the body's front, 0.3 ahead of its centre, never passes the
            // wall face at x 30, and at the end it is less than 0.1 short of it.
            Assert.True(body.GetPosition().X + 0.3f <= 30f);
        }

        Assert.True(body.GetPosition().X > 29.6f);
        Assert.Equal(5f, body.GetPosition().Y);
    }

    [Fact]
    public void PerlinNoiseFollowsItsSeed()
    {
        PerlinNoise a = new PerlinNoise(7), b = new PerlinNoise(7), c = new PerlinNoise(8);
        bool differs = false;

        for (int i = 0; i < 50; i++)
        {
            Assert.Equal(a.Sample(i * 0.37f, i * 0.21f), b.Sample(i * 0.37f, i * 0.21f));
            // Equal seeds must agree at all 50 points; seed 8 need differ at only one of them.
            differs |= a.Sample(i * 0.37f, i * 0.21f) != c.Sample(i * 0.37f, i * 0.21f);
        }

        Assert.True(differs);
    }

    [Fact]
    public void PerlinNoiseStaysWithinOneAndVaries()
    {
        PerlinNoise noise = new PerlinNoise(3);
        float min = float.MaxValue, max = float.MinValue;

        for (int i = 0; i < 5000; i++)
        {
            float v = noise.Sample(i * 0.173f, i * 0.091f, i * 0.057f);
            min = Math.Min(min, v);
            max = Math.Max(max, v);
        }

        // Across 5000 samples the extremes must reach beyond 0.3 either way, but stay within 1.05.
        Assert.InRange(min, -1.05f, -0.3f);
        Assert.InRange(max, 0.3f, 1.05f);
    }
}
