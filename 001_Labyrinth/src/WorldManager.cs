/*
 * Holds the world as a flat array of chunks plus dictionaries of entities and characters, and
 * answers block, chunk and bounds queries in world or chunk coordinates. GenerateChunks creates
 * and fills every chunk and spawns monsters, and Initialize lights every chunk and then builds all
 * meshes. StartLoading launches a background thread that keeps relighting and remeshing dirty
 * chunks in rings around the camera. Queued entity additions and removals are applied at the start
 * of Update, before every entity updates. Raycast and CanSeeThisPosition march along a line in 0.2
 * steps to find blocks, then compare that distance with a box test against characters.
 */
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
    private Dictionary<int, Entity> entities;
    private Dictionary<int, PlayerCharacter> characters;
    private IBlockMeshBuilder renderer;
    /// <summary>
    /// False from construction until Initialize has lit and meshed every chunk.
    /// </summary>
    private bool chunkLoaderState;

    private ContentManager contentManager;

    public Thread loadThread;
    public Object queueLock = new object();

    /// <summary>
    /// Ids from NextId start here; the first call returns 1000.
    /// </summary>
    private int actorIdCounter = 1000;
    /// <summary>
    /// Pending removals and additions. Update applies removals first, then additions, and only then
    /// updates the entities.
    /// </summary>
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

        entities = new Dictionary<int, Entity>();
        characters = new Dictionary<int, PlayerCharacter>();

        // The loader thread is created here but is started only by StartLoading.
        loadThread = new Thread(ChunkLoaderLoop);
        SetChunkLoaderState(false);
    }

    public bool GetChunkLoaderState()
    {
        return chunkLoaderState;
    }

    private void SetChunkLoaderState(bool state)
    {
        chunkLoaderState = state;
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
        return entities;
    }

    public Dictionary<int, PlayerCharacter> GetActors()
    {
        return characters;
    }

    public void StartLoading()
    {
        // A Thread can be started only once, so a second call while the state is enabled throws.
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
        // Each pass visits chunks in square rings of radius 0 to RenderDistance - 1 around the
        // camera's chunk, nearest first. It lights and meshes only dirty chunks, then sleeps 20
        // ms.
        while (GameSettings.EnableLighting && runState.Enabled)
        {
            sw.Reset();
            sw.Start();
            // The camera position is truncated to whole blocks and converted to chunk coordinates;
            // the Vector2's Y holds the chunk z.
            Vector2 playerChunk = ChunkCoordinates((int)camera.GetPosition().X, (int)camera.GetPosition().Z);

            int total = 0, created = 0, empty = 0;

            for (int r = 0; r < GameSettings.RenderDistance; r++)
            {
                // This loop covers the rows z = centre ± r for x from centre - r to centre + r.
                // For r = 1 that is three chunks per row, and the column loop below adds the two
                // side chunks between the rows, eight in all.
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

                    // At r = 0, xplus and xmin are the same centre chunk, so the loop stops after
                    // handling it once.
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

                // The side columns leave out the corners, which the rows already covered.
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

            Thread.Sleep(20);
        }
    }

    public void Initialize()
    {
        // The loader loop calls renderer.BuildMesh, so renderer has to be set before that thread
        // runs.
        renderer = new ChunkMeshBuilder2(graphics);

        Stopwatch sw = new Stopwatch();
        Console.WriteLine("LOADING IN CHUNKDATA.");
        sw.Start();
        // LightAll lights every chunk, and this must happen before RenderAll builds the meshes.
        LightAll();
        sw.Stop();
        Console.WriteLine("LOADED {0} CHUNKS IN {1}ms.", GetChunks().Length, sw.ElapsedMilliseconds);

        Console.WriteLine("LOADING IN MESH DATA.");
        sw.Restart();
        RenderAll();
        sw.Stop();
        Console.WriteLine("LOADED {0} CHUNK MEHSES IN {1}ms.", GetChunks().Length, sw.ElapsedMilliseconds);

        // This is set only after both passes, so GetChunkLoaderState reports true once every chunk
        // has light and a mesh.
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
                // Chunk (i, j) has its block origin at i * ChunkWidth, 0, j * ChunkDepth and is
                // stored at the index GetChunkIndexByXZ gives for it.
                GetChunks()[BlockBounds.GetChunkIndexByXZ(i, j)] = new Chunk(this, i * GameSettings.ChunkWidth, 0, j * GameSettings.ChunkDepth);
                gen.Generate(noise, GetChunks()[BlockBounds.GetChunkIndexByXZ(i, j)]);
            }
        }

        Random random = new Random();

        foreach (Point spawn in Fonts.Maze.GetMonsterSpawns())
        {
            // Maze cell (X, Y) spans blocks 2X to 2X + 2, so 2X + 1 puts the monster at the middle
            // of the cell; y 5 is the first level above the maze floor.
            Vector3 position = new Vector3(spawn.X * 2 + 1, 5f, spawn.Y * 2 + 1);
            AnimatedMonster monster = new AnimatedMonster(screen, contentManager);
            monster.Spawn(this, position);
            // Random yaw between 0 and 2π. The Random is created without the seed, so yaws differ
            // between runs with the same maze.
            monster.SetYaw((float)random.NextDouble() * MathHelper.ToRadians(360f));
            AddEntity(monster, NextId());
        }
    }

    public void LightAll()
    {
        // Every slot is passed on; slots hold null until GenerateChunks fills them.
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

    public void RenderChunk(int x, int z)
    {
        Stopwatch sw = new Stopwatch();
        sw.Start();
        // Takes world block coordinates and meshes the chunk that contains them.
        GetRenderer().BuildMesh(GetChunkAt(x, z));
        sw.Stop();
        Console.WriteLine(StringDecoder.DecodeString(388777005), sw.ElapsedMilliseconds);
    }

    public void Update(GameTime gt, IAudioListenerProvider listener)
    {
        // Removals run before additions, so an id that is both removed and re-added before this
        // Update ends up present with the new entity.
        int removals = idDeletionQ.Count;

        for (int i = 0; i < removals; i++)
        {
            int removedId = idDeletionQ.Dequeue();

            if (entities.ContainsKey(removedId))
            {
                entities.Remove(removedId);

                // A character is removed from characters only when its id is also in entities.
                if (characters.ContainsKey(removedId))
                    characters.Remove(removedId);
            }
        }

        int additions = actAdditionQ.Count;

        for (int i = 0; i < additions; i++)
        {
            Tuple<Entity, int> entry = actAdditionQ.Dequeue();
            Entity entity = entry.Item1;

            int id = entry.Item2;

            // A negative id means the entity keeps its own id.
            if (id < 0)
                id = entity.GetId();

            entity.SetId(id);

            // An existing id is replaced, not rejected, so of two entities queued with the same id
            // only the later one remains.
            if (entities.ContainsKey(id))
                entities[id] = entity;
            else
                entities.Add(id, entity);

            // PlayerCharacter entities are also tracked in characters, which Raycast tests
            // against.
            if (entity is PlayerCharacter)
            {
                if (characters.ContainsKey(id))
                    characters[id] = (PlayerCharacter)entity;
                else
                    characters.Add(id, (PlayerCharacter)entity);
            }
        }

        // entities is changed only through the queues while this loop runs; calling AddEntity from
        // inside an Update would break the enumeration.
        foreach (Entity entity in entities.Values)
        {
            entity.Update(gt, listener);
        }
    }

    public void QueueEntity(Entity entity, int id)
    {
        // The entry is applied at the start of the next Update.
        actAdditionQ.Enqueue(new Tuple<Entity,int>(entity, id));
    }

    public void AddEntity(Entity entity, int id)
    {
        if (id < 0)
            id = entity.GetId();

        entity.SetId(id);

        if (entities.ContainsKey(id))
            entities[id] = entity;
        else
            entities.Add(id, entity);

        if (entity is PlayerCharacter)
        {
            if (characters.ContainsKey(id))
                characters[id] = (PlayerCharacter)entity;
            else
                characters.Add(id, (PlayerCharacter)entity);
            
        }
    }

    public int NextId()
    {
        return actorIdCounter++;
    }

    /// <summary>
    /// Removal waits until the next Update and uses the entity's id at the time of this call.
    /// </summary>
    public void QueueRemove(Entity entity)
    {
        QueueRemoveId(entity.GetId());
    }

    public void QueueRemoveId(int id)
    {
        idDeletionQ.Enqueue(id);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <param name="b">Block to set</param>
    public void SetBlock(int x, int y, int z, Block b)
    {
        if (IsOutOfBounds(x, y, z, false))
            return;

        // Negative coordinates were rejected above, so / and % give the chunk and the local
        // position; with a ChunkWidth of 16, x = 37 is chunk 2, local 5.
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
        // Positions outside the world read as Block.NoneFullLight, so callers get a block instead
        // of an exception.
        if (IsOutOfBounds(x, y, z, false))
            return Block.NoneFullLight;

        Chunk chunk = GetChunkOrNull(x / GameSettings.ChunkWidth, z / GameSettings.ChunkDepth);

        // y is already below 128 here, so y % 128 leaves it unchanged.
        return chunk.GetBlocks()[BlockBounds.EncodeBlockIndex(x % GameSettings.ChunkWidth, y % 128, z % GameSettings.ChunkDepth)];
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Converted world space to chunk space</returns>
    public Vector2 ChunkCoordinates(int x, int z)
    {
        // Integer division truncates toward zero, so small negative coordinates also map to chunk
        // 0; with a ChunkWidth of 16, x = -5 and x = 5 both give 0.
        int cX = x / GameSettings.ChunkWidth;
        int cZ = z / GameSettings.ChunkDepth;

        return new Vector2(cX, cZ);
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Chunk at world space</returns>
    public Chunk GetChunkAt(int x, int z)
    {
        // Bounds are checked in block coordinates first, with y fixed at 0 so that only x and z
        // matter.
        if (IsOutOfBounds(x, 0, z, false))
            return null;

        int cX = x / GameSettings.ChunkWidth;
        int cZ = z / GameSettings.ChunkDepth;

        return GetChunkOrNull(cX, cZ);
    }

    public Chunk GetChunkOrNull(int x, int z)
    {
        // Takes chunk coordinates, unlike GetChunkAt.
        if (IsOutOfBounds(x, 0, z, true))
            return null;

        return GetChunks()[BlockBounds.GetChunkIndexByXZ(x, z)];
    }

    public void Collide(Vector3 position)
    {
    }

    /// <summary>
    /// Tests whether the other position can be seen from origin without a solid voxel in between.
    /// </summary>
    public bool CanSeeThisPosition(Vector3 origin, Vector3 direction, Vector3 other, float maxDistance)
    {
        // maxDistance + 1 stands for no block found, so a box hit up to that distance still counts
        // as visible.
        float blockDistance = maxDistance + 1;
        direction.Normalize();
        Vector3 toOther = other - origin;
        toOther.Normalize();

        // Only targets in the half-space in front of direction count; anything at 90 degrees or
        // behind returns false.
        if (Vector3.Dot(direction, toOther) > 0)
        {
            // Marches in steps of 0.2 along the unit vector toward other and stops at the world
            // edge or at the first solid block, whose distance becomes the limit.
            for (float i = 0; i < maxDistance; i += 0.2f)
            {
                Vector3 ray = origin + (toOther * i);

                int xx = (int)ray.X;
                int yy = (int)ray.Y;
                int zz = (int)ray.Z;

                if (IsOutOfBounds(xx, yy, zz, false))
                    break;

                if (GetBlock(xx, yy, zz).Solid)
                {
                    blockDistance = Vector3.Distance(origin, ray);
                    break;
                }
            }

            Ray sight = new Ray(origin, toOther);
            // The target box is 0.6 wide and deep and 1.6 tall and stands on other; the target is
            // visible if the ray reaches the box before the blocking block.
            BoundingBox box = new BoundingBox(new Vector3(other.X - 0.3f, other.Y, other.Z - 0.3f), new Vector3(other.X + 0.3f, other.Y + 1.6f, other.Z + 0.3f));

            float? hit = sight.Intersects(box);

            if (hit.HasValue)
                return hit.Value < blockDistance;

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

        Entity entityHit = null;

        int xHit = 0, yHit = 0, zHit = 0;
        int xLast = 0, yLast = 0, zLast = 0;

        // maxDistance + 1 marks no hit for both blocks and entities.
        float blockDistance = maxDistance + 1;
        
        float entityDistance = blockDistance;

        // Samples origin + direction * i every 0.2; direction is used as given, so with a unit
        // vector the samples are 0.2 units apart.
        for (float i = 0; i < maxDistance; i += 0.2f)
        {
            Vector3 point = origin + (direction*i);

            int xx = (int)point.X;
            int yy = (int)point.Y;
            int zz = (int)point.Z;

            if (IsOutOfBounds(xx, yy, zz, false))
                break;

            if (GetBlock(xx, yy, zz).Solid)
            {
                blockDistance = Vector3.Distance(origin, point);

                xHit = xx;
                yHit = yy;
                zHit = zz;

                break;
            }
            else if (i + 0.2f >= maxDistance)
            {
                xLast = xx;
                yLast = yy;
                zLast = zz;
            }
        }

        if (collideActors)
        {
            foreach (PlayerCharacter character in characters.Values)
            {
                // This is the same 0.6 by 0.6 by 1.6 box as in CanSeeThisPosition, standing on the
                // character's position; the nearest hit within maxDistance wins.
                BoundingBox box = new BoundingBox(new Vector3(character.GetPosition().X - 0.3f, character.GetPosition().Y, character.GetPosition().Z - 0.3f), new Vector3(character.GetPosition().X + 0.3f, character.GetPosition().Y + 1.6f, character.GetPosition().Z + 0.3f));

                float? distance = ray.Intersects(box);

                if (!distance.HasValue)
                    continue;

                if (distance.Value <= maxDistance && distance.HasValue)
                {
                    if (distance.Value < entityDistance && distance.HasValue )
                    {
                        entityDistance = distance.Value;
                        entityHit = character;
                    }
                }
            }
        }

        // we didn't hit anything
        if (blockDistance > maxDistance && entityDistance > maxDistance)
        {
            // With neither hit in range this reports the last sampled cell, or 0, 0, 0 if the
            // march left the world first. Below, an entity at the same distance as a block takes
            // precedence over the block.
            return new RayHit(RayHitType.None, xLast, yLast, zLast);
        }
        else if (entityDistance < maxDistance && entityDistance <= blockDistance)
        {
            // we hit a actor
            return new RayHit(RayHitType.Entity, (int)entityHit.GetPosition().X, (int)entityHit.GetPosition().Y, (int)entityHit.GetPosition().Z, (ushort)entityHit.GetId());
        }
        else
        {
            // we hit a voxel!
            return new RayHit(RayHitType.Block, xHit, yHit, zHit);
        }
    }

    public void QueueChunkLoad(int x, int y, int z)
    {
        // Only x and z pick the chunk; y is not used.
        QueueChunkById(BlockBounds.GetChunkIndexByXZ(x, z));
    }

    public void QueueChunkById(int id)
    {
        lock (queueLock)
        {
            // The Contains check keeps each chunk id in the queue at most once.
            if (!chunkQ.Contains(id))
                chunkQ.Enqueue(id);
        }
    }

    /// <param name="x">x axis of world space</param>
    /// <param name="y">y axis of world space</param>
    /// <param name="z">z axis of world space</param>
    /// <returns>Whether or not the requested location is "out of bounds" in world terms</returns>
    public bool IsOutOfBounds(int x, int y, int z, bool chunkSpace)
    {
        // In chunk space only x and z are checked, against the chunk counts. In block space y must
        // also lie in 0 to 127.
        if (chunkSpace)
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
    public bool IsInBounds(int x, int y, int z, bool chunkSpace)
    {
        return !IsOutOfBounds(x, y, z, chunkSpace);
    }
}
