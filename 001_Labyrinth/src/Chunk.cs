using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Labyrinth.BloxEngine.Core;
using Labyrinth.BloxEngine.Graphics;
using Labyrinth.BloxEngine.Utils;

public sealed class Chunk
{
    /// <summary>
    /// The world
    /// </summary>
    WorldManager world;
    /// <summary>
    /// All blocks contained in this chunk
    /// </summary>
    Block[] blocks;
    /// <summary>
    /// Cells waiting to be processed for this chunk
    /// </summary>
    List<Vector3I> chunkUpdates;
    /// <summary>
    /// The lowest block in the chunk
    /// </summary>
    int minHeight;
    /// <summary>
    /// The highest block in the chunk
    /// </summary>
    int maxHeight;
    /// <summary>
    /// The position of the chunk
    /// </summary>
    Vector3I position;
    /// <summary>
    /// The axis-aligned bounding box for this chunk
    /// </summary>
    BoundingBox boundingBox;
    /// <summary>
    /// Has the chunk been built?
    /// </summary>
    bool built;
    /// <summary>
    /// Does the chunk need to be rebuilt?
    /// </summary>
    bool needsRebuild;

    public List<VertexPositionBlockColor> opaqueVertices;
    public List<VertexPositionBlock> opaqueBlockVertices;

    public List<VertexPositionBlockColor> opaqueVertexColors;
    public List<VertexPositionBlock> transparentBlockVertices;

    private VertexBuffer vertexBuffer;
    private IndexBuffer indexBuffer;

    private VertexBuffer transparentVertexBuffer;
    private IndexBuffer transparentIndexBuffer;

    public object lightLock = new object();
    public object uploadLock = new object();
    public object cellLock = new object();

    /// <summary>
    /// Constructor for the Chunk class
    /// </summary>
    /// <param name="world">The world that contains the chunk</param>
    /// <param name="x">The position of the chunk (X axis)</param>
    /// <param name="y">The position of the chunk (Y axis)</param>
    /// <param name="z">The position of the chunk (Z axis)</param>
    public Chunk(WorldManager world, int x, int y, int z)
    {
        this.world = world;
        // One Block per cell of a ChunkWidth x ChunkDepth x 128 column; indices come from
        // BlockBounds.EncodeBlockIndex.
        this.blocks = new Block[GameSettings.ChunkDepth * GameSettings.ChunkWidth * 128];
        this.chunkUpdates = new List<Vector3I>();

        // 255 and 0 are sentinels meaning "no block recorded yet"; the getters replace them with
        // the full 0..128 range.
        this.minHeight = 255;
        this.maxHeight = 0;

        this.position = new Vector3I(x, y, z);
        this.boundingBox = new BoundingBox(this.position.ToVector3(),
                                           new Vector3(x + GameSettings.ChunkWidth, y + 128, z + GameSettings.ChunkDepth));

        this.opaqueVertices = new List<VertexPositionBlockColor>();
        this.opaqueBlockVertices = new List<VertexPositionBlock>();

        this.transparentBlockVertices = new List<VertexPositionBlock>();
        this.opaqueVertexColors = new List<VertexPositionBlockColor>();

        SetOpaqueVertexBuffer(null);
        SetTransparentVertexBuffer(null);
    }

    /// <summary>
    /// Blocks contained within the chunk
    /// </summary>
    public Block[] GetBlocks()
    {
        return blocks;
    }

    /// <summary>
    /// The cells waiting to be processed for this chunk
    /// </summary>
    public List<Vector3I> GetPendingCells()
    {
        return chunkUpdates;
    }

    /// <summary>
    /// The lowest block in this chunk
    /// </summary>
    public int GetMinHeight()
    {
        // An unset minimum reads as 0, so the mesher scans from the bottom.
        if (minHeight != 255) return minHeight;

        return 0;
    }

    /// <summary>
    /// The highest block in this chunk
    /// </summary>
    public int GetMaxHeight()
    {
        // An unset maximum reads as 128, so the mesher scans the whole column.
        if (maxHeight != 0) return maxHeight;

        return 128;
    }

    public bool IsBuilt()
    {
        return built;
    }

    public bool IsDirty()
    {
        return needsRebuild;
    }

    /// <summary>
    /// The vertex buffer for this chunk
    /// </summary>
    public VertexBuffer GetOpaqueVertexBuffer()
    {
        return vertexBuffer;
    }

    public void SetOpaqueVertexBuffer(VertexBuffer value)
    {
        vertexBuffer = value;
    }

    /// <summary>
    /// The index buffer for this chunk
    /// </summary>
    public IndexBuffer GetOpaqueIndexBuffer()
    {
        return indexBuffer;
    }

    public void SetOpaqueIndexBuffer(IndexBuffer value)
    {
        indexBuffer = value;
    }

    public VertexBuffer GetTransparentVertexBuffer()
    {
        return transparentVertexBuffer;
    }

    public void SetTransparentVertexBuffer(VertexBuffer vertexBuffer)
    {
        transparentVertexBuffer = vertexBuffer;
    }

    public IndexBuffer GetTransparentIndexBuffer()
    {
        return transparentIndexBuffer;
    }

    public void SetTransparentIndexBuffer(IndexBuffer indexBuffer)
    {
        transparentIndexBuffer = indexBuffer;
    }

    public Vector3I GetOrigin()
    {
        return position;
    }

    public BoundingBox GetBounds()
    {
        return boundingBox;
    }

    /// <summary>
    /// Gets the chunk to the west of this one
    /// </summary>
    /// <returns>The chunk to the west, or null if none</returns>
    public Chunk GetWestChunk()
    {
        return world.GetChunkAt(position.X - GameSettings.ChunkWidth, position.Z);
    }

    /// <summary>
    /// Gets the chunk to the east of this one
    /// </summary>
    /// <returns>The chunk to the east, or null if none</returns>
    public Chunk GetEastChunk()
    {
        return world.GetChunkAt(position.X + GameSettings.ChunkWidth, position.Z);
    }

    /// <summary>
    /// Gets the chunk to the north of this one
    /// </summary>
    /// <returns>The chunk to the north, or null if none</returns>
    public Chunk GetNorthChunk()
    {
        return world.GetChunkAt(position.X, position.Z - GameSettings.ChunkDepth);
    }

    /// <summary>
    /// Gets the chunk to the south of this one
    /// </summary>
    /// <returns>The chunk to the south, or null if none</returns>
    public Chunk GetSouthChunk()
    {
        return world.GetChunkAt(position.X, position.Z + GameSettings.ChunkDepth);
    }

    /// <summary>
    /// Sets the sunlight of a block
    /// </summary>
    /// <param name="x">X position</param>
    /// <param name="y">Y position</param>
    /// <param name="z">Z position</param>
    /// <param name="light">The sunlight value</param>
    public void SetSunLight(int x, int y, int z, byte light)
    {
        blocks[BlockBounds.EncodeBlockIndex(x, y, z)].SunLight = light;

        MarkDirty();
    }

    /// <summary>
    /// Sets a block
    /// </summary>
    /// <param name="x">X position</param>
    /// <param name="y">Y position</param>
    /// <param name="z">Z position</param>
    /// <param name="block">The value to set the block to</param>
    public void SetBlock(int x, int y, int z, Block block)
    {
        // Air and water lower minHeight and any non-air block raises maxHeight, so the range only
        // ever widens and never shrinks on removal.
        if (block.Type == BlockType.Water && minHeight > y) minHeight = y;

        if (block.Type == BlockType.None) // We're removing the block
        {
            if (minHeight > y) minHeight = y;
        }
        else
        {
            if (maxHeight < y) maxHeight = y;
        }

        // Modify the array last in case something fails above
        ref Block blockAtPosition = ref blocks[BlockBounds.EncodeBlockIndex(x, y, z)];
        blockAtPosition = block;

        // A block on the chunk border changes what the neighbour's faces can see, so that
        // neighbour must be rebuilt too. A corner block marks both its x and its z neighbour.
        if (x == 0 && GetWestChunk() != null)                                  // Minimum X on the chunk, update west
        {
            GetWestChunk().MarkDirty();
        }
        else if (x == GameSettings.ChunkWidth - 1 && GetEastChunk() != null)   // Maximum X on the chunk, update east
        {
            GetEastChunk().MarkDirty();
        }

        if (z == 0 && GetNorthChunk() != null)                                 // Minimum Z on the chunk, update north
        {
            GetNorthChunk().MarkDirty();
        }
        else if (z == GameSettings.ChunkDepth - 1 && GetSouthChunk() != null)  // Maximum Z on the chunk, update south
        {
            GetSouthChunk().MarkDirty();
        }

        MarkDirty();
    }

    /// <summary>
    /// Gets a block given world coordinates
    /// </summary>
    /// <param name="x">X position in world space</param>
    /// <param name="y">Y position in world space</param>
    /// <param name="z">Z position in world space</param>
    /// <returns>The block at the specified position</returns>
    public Block GetWorldBlock(int x, int y, int z)
    {
        return world.GetBlock(x, y, z);
    }

    /// <summary>
    /// Gets a block relative to this chunk
    /// </summary>
    /// <param name="x">X position relative to chunk</param>
    /// <param name="y">Y position relative to chunk</param>
    /// <param name="z">Z position relative to chunk</param>
    /// <returns>The block at the specified position</returns>
    public Block GetBlock(int x, int y, int z)
    {
        return world.GetBlock(x + position.X, y + position.Y, z + position.Z);
    }

    public void MarkDirty()
    {
        needsRebuild = true;
    }

    public void ClearDirty()
    {
        needsRebuild = false;
    }

    public void MarkBuilt()
    {
        built = true;
    }

    /// <summary>
    /// The lock lets other threads queue cells. Duplicates are dropped with a linear Contains
    /// check, so each cell is queued at most once.
    /// </summary>
    public void AddPendingCell(int x, int y, int z)
    {
        lock (cellLock)
        {
            var vec = new Vector3I(x, y, z);

            if (chunkUpdates.Contains(vec) == false)
            {
                chunkUpdates.Add(vec);
            }
        }
    }
}
