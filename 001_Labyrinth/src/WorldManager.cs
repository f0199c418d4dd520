using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Diagnostics;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Labyrinth.BloxEngine.Core;

using System.Threading;

public sealed class WorldManager
{
    private ToggleState runState;
    private WorldScreen screen;
    private GraphicsDevice graphics;
    private Chunk[] chunks;
    private Queue<int> chunkQ;
    private Dictionary<int, Entity> actDict;
    private Dictionary<int, PlayerCharacter> renderableActDict;
    private IBlockMeshBuilder renderer;
    private bool chunkLoaderState;

    private ContentManager contentManager;

    public Thread loadThread;
    public Object queueLock = new object();

    private int actorIdCounter = 1000;
    private Queue<int> idDeletionQ = new Queue<int>();
    private Queue<Tuple<Entity, int>> actAdditionQ = new Queue<Tuple<Entity, int>>();

    /// <summary>
    /// Initialize chunks and chunk loading queue.
    /// </summary>
    public WorldManager(WorldScreen screen, ContentManager content, ToggleState state, GraphicsDevice gd, int dimX, int dimZ)
    {
        this.screen = screen;
        contentManager = content;

        this.runState = state;

        graphics = gd;
        // The world is a flat dimX by dimZ grid of chunks; the two sizes are kept in
        // GameSettings.ChunkCountX and ChunkCountZ, which every bounds check reads.
        chunks = new Chunk[dimX * dimZ];
        GameSettings.ChunkCountX = dimX;
        GameSettings.ChunkCountZ = dimZ;

        chunkQ = new Queue<int>();

        actDict = new Dictionary<int, Entity>();
        renderableActDict = new Dictionary<int, PlayerCharacter>();

        // The thread is only created here; StartLoading starts it, and only while runState is
        // enabled.
        loadThread = new Thread(ChunkLoaderLoop);
        SetChunkLoaderState(false);
    }

    public bool GetChunkLoaderState()
    {
        return chunkLoaderState;
    }

    private void SetChunkLoaderState(bool x)
    {
        chunkLoaderState = x;
    }

    public Chunk[] GetChunks()
    {
        return chunks;
    }

    public IBlockMeshBuilder GetRenderer()
    {
        return renderer;
    }

    public void SetRenderer(IBlockMeshBuilder r)
    {
        this.renderer = r;
    }

    public Dictionary<int, Entity> GetEntities()
    {
        return actDict;
    }

    public Dictionary<int, PlayerCharacter> GetActors()
    {
        return renderableActDict;
    }

    public void StartLoading()
    {
        if (!runState.Enabled)
            return;

        loadThread.Start();
    }

    /// <summary>
    /// This is the looping function for the loader thread. It asynchronously lights and meshes terrain. Terminates when program terminates.
    /// </summary>
    private void ChunkLoaderLoop()
    {
        Camera camera = SharedHandles.primaryHandle;
        Stopwatch sw = new Stopwatch();
        // Each pass walks square rings outward from the player's chunk, so nearby dirty chunks are
        // lit and meshed first.
        while (GameSettings.EnableLighting && runState.Enabled)
        {
            sw.Reset();
            sw.Start();
            Vector2 playerChunk = ChunkCoordinates((int)camera.GetPosition().X, (int)camera.GetPosition().Z);

            int total = 0, created = 0, empty = 0;

            for (int r = 0; r < GameSettings.RenderDistance; r++)
            {
                for (int cx = (int)playerChunk.X - r; cx <= (int)playerChunk.X + r; cx++)
                {
                    Chunk xplus = GetChunkOrNull(cx, (int)playerChunk.Y + r);
                    Chunk xmin = GetChunkOrNull(cx, (int)playerChunk.Y - r);

                    if (xplus != null)
                    {
                        total++;

                        if (xplus.IsDirty())
                        {
                            LightingEngine.CalculateLighting(xplus);
                            renderer.BuildMesh(xplus);
                            created++;
                        }
                    }
                    else
                    {
                        empty++;
                    }

                    // With ring 0 both rows are the same single chunk, so the second lookup is
                    // skipped.
                    if (r == 0)
                        break;

                    if (xmin != null)
                    {
                        total++;

                        if (xmin.IsDirty())
                        {
                            LightingEngine.CalculateLighting(xmin);
                            renderer.BuildMesh(xmin);
                            created++;
                        }
                    }
                    else
                    {
                        empty++;
                    }
                }

                // The side columns leave out the corners, which the row loop has already covered.
                for (int cz = (int)playerChunk.Y - r + 1; cz <= (int)playerChunk.Y + r - 1; cz++)
                {
                    Chunk zxmin = GetChunkOrNull((int)playerChunk.X - r, cz);
                    Chunk zxplus = GetChunkOrNull((int)playerChunk.X + r, cz);

                    if (zxmin != null)
                    {
                        total++;
                        if (zxmin.IsDirty())
                        {
                            LightingEngine.CalculateLighting(zxmin);
                            renderer.BuildMesh(zxmin);
                            created++;
                        }
                    }
                    else
                    {
                        empty++;
                    }

                    if (zxplus != null)
                    {
                        total++;
                        if (zxplus.IsDirty())
                        {
                            LightingEngine.CalculateLighting(zxplus);
                            renderer.BuildMesh(zxplus);
                            created++;

                        }
                    }
                    else
                    {
                        empty++;
                    }
                }
            }

            sw.Stop();

            // The pause between passes keeps this thread from spinning the CPU.
            Thread.Sleep(20);
        }
    }

    public void Initialize()
    {
        renderer = new ChunkMeshBuilder2(graphics);

        Stopwatch sw = new Stopwatch();
        Console.WriteLine("LOADING IN CHUNKDATA.");
        sw.Start();
        // UnloadAll lights every chunk, and this must happen before RenderAll builds the meshes.
        UnloadAll();
        sw.Stop();
        Console.WriteLine("LOADED {0} CHUNKS IN {1}ms.", GetChunks().Length, sw.ElapsedMilliseconds);

        Console.WriteLine("LOADING IN MESH DATA.");
        sw.Restart();
        RenderAll();
        sw.Stop();
        Console.WriteLine("LOADED {0} CHUNK MEHSES IN {1}ms.", GetChunks().Length, sw.ElapsedMilliseconds);

        SetChunkLoaderState(true);
    }

    public void GenerateChunks(int seed)
    {
        IChunkRenderer gen = new MazeChunkGenerator();
        NoiseGenerator noise = new PerlinNoise(seed);

        for (int i = 0; i < GameSettings.ChunkCountX; i++)
        {
            for (int j = 0; j < GameSettings.ChunkCountZ; j++)
            {
                GetChunks()[BlockBounds.GetChunkIndexByXZ(i, j)] = new Chunk(this, i * GameSettings.ChunkWidth, 0, j * GameSettings.ChunkDepth);
                gen.Generate(noise, GetChunks()[BlockBounds.GetChunkIndexByXZ(i, j)]);
            }
        }

        Random random = new Random();

        foreach (Point spawn in Fonts.Maze.GetMonsterSpawns())
        {
            // Maze cells are two blocks wide, so cell (3, 4) maps to world (7, 5, 9), which is the
            // cell centre.
            Vector3 position = new Vector3(spawn.X * 2 + 1, 5f, spawn.Y * 2 + 1);
            AnimatedMonster monster = new AnimatedMonster(screen, contentManager);
            monster.Spawn(this, position);
            monster.SetYaw((float)random.NextDouble() * MathHelper.ToRadians(360f));
            AddEntity(monster, NextId());
        }
    }

    public void UnloadAll()
    {
        for (int i = 0; i < GetChunks().Length; i++)
        {
            LightingEngine.CalculateLighting(GetChunks()[i]);
        }
    }

    public void RenderAll()
    {
        for (int i = 0; i < GetChunks().Length; i++)
        {
            GetRenderer().BuildMesh(GetChunks()[i]);
        }
    }

    public void RenderChunk(int x, int y)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        GetRenderer().BuildMesh(GetChunkAt(x, y));
        sw.Stop();
        Console.WriteLine(StringDecoder.DecodeString(388777005), sw.ElapsedMilliseconds);
    }

    public void Update(GameTime gt, IAudioListenerProvider listener)
    {
        // Only the entries queued before this point are processed, so anything queued during the
        // update waits for the next frame.
        int left = idDeletionQ.Count;

        // Removals run before additions, so a remove and a re-add of the same id in one frame
        // leaves the entity present.
        for (int i = 0; i < left; i++)
        {
            int idd = idDeletionQ.Dequeue();

            if (actDict.ContainsKey(idd))
            {
                actDict.Remove(idd);

                if (renderableActDict.ContainsKey(idd))
                    renderableActDict.Remove(idd);
            }
        }

        int left2 = actAdditionQ.Count;

        for (int i = 0; i < left2; i++)
        {
            Tuple<Entity, int> t = actAdditionQ.Dequeue();
            Entity a = t.Item1;

            int id = t.Item2;

            // A negative id means the entity's own id is used; an existing entry under that id is
            // replaced.
            if (id < 0)
                id = a.GetId();

            a.SetId(id);

            if (actDict.ContainsKey(id))
                actDict[id] = a;
            else
                actDict.Add(id, a);

            if (a is PlayerCharacter)
            {
                if (renderableActDict.ContainsKey(id))
                    renderableActDict[id] = (PlayerCharacter)a;
                else
                    renderableActDict.Add(id, (PlayerCharacter)a);
            }
        }

        // actDict is changed only through the queues while this loop runs; calling AddEntity from
        // inside an Update would break the enumeration.
        foreach (Entity act in actDict.Values)
        {
            act.Update(gt, listener);
        }
    }

    public void QueueEntity(Entity a, int id)
    {
        actAdditionQ.Enqueue(new Tuple<Entity,int>(a, id));
    }

    public void AddEntity(Entity a, int id)
    {
        if (id < 0)
            id = a.GetId();

        a.SetId(id);

        if (actDict.ContainsKey(id))
            actDict[id] = a;
        else
            actDict.Add(id, a);

        if (a is PlayerCharacter)
        {
            if (renderableActDict.ContainsKey(id))
                renderableActDict[id] = (PlayerCharacter)a;
            else
                renderableActDict.Add(id, (PlayerCharacter)a);
            
        }
    }

    public int NextId()
    {
        // Ids start at 1000; RayHit truncates entity ids to ushort, so values above 65535 wrap.
        return actorIdCounter++;
    }

    public void QueueRemove(Entity a)
    {
        QueueRemoveId(a.GetId());
    }

    public void QueueRemoveId(int x)
    {
        idDeletionQ.Enqueue(x);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <param name="b">Block to set</param>
    public void SetBlock(int x, int y, int z, Block b)
    {
        if (IsOutOfBounds(x, y, z, false))
            return;

        // Integer division and modulo split the world coordinate into a chunk and a local
        // position; the bounds check already ruled out negative values.
        var chunk = GetChunkOrNull(x / GameSettings.ChunkWidth, z / GameSettings.ChunkDepth);
        chunk.SetBlock(x % GameSettings.ChunkWidth, y, z % GameSettings.ChunkDepth, b);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Block at the requested location</returns>
    public Block GetBlock(float x, float y, float z)
    {
        return GetBlock((int)x, (int)y, (int)z);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Block at the requested location</returns>
    public Block GetBlock(int x, int y, int z)
    {
        if (IsOutOfBounds(x, y, z, false))
            return Block.NoneFullLight;

        Chunk chunk = GetChunkOrNull(x / GameSettings.ChunkWidth, z / GameSettings.ChunkDepth);

        Block b = chunk.GetBlocks()[BlockBounds.EncodeBlockIndex(x % GameSettings.ChunkWidth, y % 128, z % GameSettings.ChunkDepth)];

        return b;
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">z axis of world space</param>
    /// <returns>Converted world space to chunk space</returns>
    public Vector2 ChunkCoordinates(int x, int y)
    {
        int cX = x / GameSettings.ChunkWidth;
        int cZ = y / GameSettings.ChunkDepth;

        return new Vector2(cX, cZ);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">z axis of world space</param>
    /// <returns>Chunk at world space</returns>
    public Chunk GetChunkAt(int x, int y)
    {
        if (IsOutOfBounds(x, 0, y, false))
            return null;

        int cX = x / GameSettings.ChunkWidth;
        int cZ = y / GameSettings.ChunkDepth;

        return GetChunkOrNull(cX, cZ);
    }

    public Chunk GetChunkOrNull(int x, int y)
    {
        if (IsOutOfBounds(x, 0, y, true))
            return null;

        return GetChunks()[BlockBounds.GetChunkIndexByXZ(x, y)];
    }

    public void Collide(Vector3 position)
    {
    }

    /// <summary>
    /// Tests whether the other position can be seen from origin without a solid voxel in between.
    /// </summary>
    public bool TestCollide(Vector3 origin, Vector3 d, Vector3 other, float maxDistance)
    {
        // Starting just past the maximum distance means "no block hit" unless the march finds one.
        float temp = maxDistance + 1;
        d.Normalize();
        Vector3 n = other - origin;
        n.Normalize();

        // Targets behind the facing direction are never visible.
        if (Vector3.Dot(d, n) > 0)
        {
            // The ray is marched in 0.2-block steps, so walls thinner than a step can be missed on
            // a diagonal.
            for (float i = 0; i < maxDistance; i += 0.2f)
            {
                Vector3 ray = origin + (n * i);

                int xx = (int)ray.X;
                int yy = (int)ray.Y;
                int zz = (int)ray.Z;

                if (IsOutOfBounds(xx, yy, zz, false))
                    break;

                if (GetBlock(xx, yy, zz).Solid)
                {
                    temp = Vector3.Distance(origin, ray);
                    break;
                }
            }

            Ray sight = new Ray(origin, n);
            // The target is a 0.6 by 1.6 by 0.6 box standing on its position, the same shape
            // Raycast uses for actors.
            BoundingBox box = new BoundingBox(new Vector3(other.X - 0.3f, other.Y, other.Z - 0.3f), new Vector3(other.X + 0.3f, other.Y + 1.6f, other.Z + 0.3f));

            float? hit = sight.Intersects(box);

            if (hit.HasValue)
                return hit.Value < temp;

            return false;
        }

        return false;
    }

    /// <summary>
    /// Raycast through voxels and, optionally, actors.
    /// </summary>
    public RayHit Raycast(Vector3 origin, Vector3 direction, float maxDistance, bool collideActors)
    {
        // create a ray
        Ray ray = new Ray(origin, direction);

        Entity actHit = null;

        int xHit = 0, yHit = 0, zHit = 0;
        int xHit2 = 0, yHit2 = 0, zHit2 = 0;

        // The block and actor distances both start beyond the maximum, so a value still above it
        // means nothing was hit.
        float temp = maxDistance + 1;
        
        float actTemp = temp;

        for (float i = 0; i < maxDistance; i += 0.2f)
        {
            Vector3 ray2 = origin + (direction*i);

            int xx = (int)ray2.X;
            int yy = (int)ray2.Y;
            int zz = (int)ray2.Z;

            if (IsOutOfBounds(xx, yy, zz, false))
                break;

            if (GetBlock(xx, yy, zz).Solid)
            {
                temp = Vector3.Distance(origin, ray2);

                xHit = xx;
                yHit = yy;
                zHit = zz;

                break;
            }
            else if (i + 0.2f >= maxDistance)
            {
                xHit2 = xx;
                yHit2 = yy;
                zHit2 = zz;
            }
        }

        if (collideActors)
        {
            foreach (PlayerCharacter cent in renderableActDict.Values)
            {
                BoundingBox box = new BoundingBox(new Vector3(cent.GetPosition().X - 0.3f, cent.GetPosition().Y, cent.GetPosition().Z - 0.3f), new Vector3(cent.GetPosition().X + 0.3f, cent.GetPosition().Y + 1.6f, cent.GetPosition().Z + 0.3f));

                float? intersects3 = ray.Intersects(box);

                if (!intersects3.HasValue)
                    continue;

                if (intersects3.Value <= maxDistance && intersects3.HasValue)
                {
                    if (intersects3.Value < actTemp && intersects3.HasValue )
                    {
                        actTemp = intersects3.Value;
                        actHit = cent;
                    }
                }
            }
        }

        // we didn't hit anything
        if (temp > maxDistance && actTemp > maxDistance)
        {
            return new RayHit(RayHitType.None, xHit2, yHit2, zHit2);
        }
        else if (actTemp < maxDistance && actTemp <= temp)
        {
            // we hit a actor
            return new RayHit(RayHitType.Entity, (int)actHit.GetPosition().X, (int)actHit.GetPosition().Y, (int)actHit.GetPosition().Z, (ushort)actHit.GetId());
        }
        else
        {
            // we hit a voxel!
            return new RayHit(RayHitType.Block, xHit, yHit, zHit);
        }
    }

    public void QueueChunkLoad(int x, int y, int z)
    {
        QueueChunkById(BlockBounds.GetChunkIndexByXZ(x, z));
    }

    public void QueueChunkById(int id)
    {
        lock (queueLock)
        {
            // The lock and the Contains check keep each chunk id in the queue only once across
            // threads.
            if (!chunkQ.Contains(id))
                chunkQ.Enqueue(id);
        }
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Whether or not the requested location is "out of bounds" in world terms</returns>
    public bool IsOutOfBounds(int x, int y, int z, bool x2)
    {
        // When the flag is true the check works in chunk coordinates and ignores y; otherwise it
        // uses block coordinates with a height of 128.
        if (x2)
        {
            if (x < 0 || x >= GameSettings.ChunkCountX || z < 0 || z >= GameSettings.ChunkCountZ)
                return true;
            else
                return false;
        }

        if (x < 0 || x >= GameSettings.ChunkCountX * GameSettings.ChunkWidth || y < 0 || y >= 128 || z < 0 || z >= GameSettings.ChunkCountZ * GameSettings.ChunkDepth)
            return true;
        else
            return false;
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Whether or not the requested location is NOT "out of bounds" in world terms</returns>
    public bool IsInBounds(int x, int y, int z, bool x2)
    {
        return !IsOutOfBounds(x, y, z, x2);
    }
}
