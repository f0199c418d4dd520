/*
 * Turns a chunk's solid blocks into a vertex and index buffer of quads with per-corner sunlight
 * shading. BuildChunk clears the chunk's opaqueVertices and the builder's own index list. It then
 * walks every column over the chunk's height range and adds a four-vertex face for each side whose
 * neighbour is not solid. Last, it copies both lists into new GPU buffers under the chunk's
 * uploadLock and clears the dirty flag. Index values come from the current vertex count, and the
 * index list belongs to the builder, so one chunk's build must finish before another starts on the
 * same builder.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using Labyrinth.BloxEngine.Core;
using Labyrinth.BloxEngine.Graphics;

public sealed class ChunkMeshBuilder : IBlockMeshBuilder
{
    /// <summary>
    /// Device that CopyBuffers creates each chunk's new buffers on.
    /// </summary>
    GraphicsDevice device;

    /// <summary>
    /// All indices
    /// </summary>
    List<Int16> indices;

    /// <summary>
    /// Builds a chunk
    /// </summary>
    /// <param name="device">The device to initialize resources on</param>
    public ChunkMeshBuilder(GraphicsDevice device)
    {
        this.device = device;

        this.indices = new List<Int16>();
    }

    public VertexPositionBlockColor GetSingleBlock(Chunk c, int x, int y, int z, int type, int face)
    {
        return new VertexPositionBlockColor();
    }

    /// <summary>
    /// ClearBuffers must come first; otherwise the new faces are appended after the last build's
    /// vertices and indices.
    /// </summary>
    public void BuildChunk(Chunk c)
    {
        ClearBuffers(c);
        BuildVerticesAndIndices(c);
        CopyBuffers(c);
    }

    /// <summary>
    /// Writes vertices to the chunk's vertex list
    /// </summary>
    void BuildVerticesAndIndices(Chunk c)
    {
        for (int x = 0; x < GameSettings.ChunkWidth; x++)
        {
            for (int z = 0; z < GameSettings.ChunkDepth; z++)
            {
                // The range is GetMinHeight()-1 to GetMaxHeight(), clamped to 0..127. Example: min
                // 10 and max 40 scan y 9 to 40. With no blocks recorded, Chunk returns 0 and 128,
                // so all 128 layers are scanned.
                for (int y = Math.Max(0, c.GetMinHeight() - 1); y < Math.Min(128, c.GetMaxHeight() + 1); y++)
                {
                    // GetBlock adds the chunk origin and asks the world, so neighbours at x = -1
                    // or x = ChunkWidth come from adjacent chunks with no special case.
                    var cube = c.GetBlock(x, y, z);

                    // Only solid blocks emit faces, one for each side whose neighbour is not
                    // solid, so faces between two solid blocks are never built.
                    if (cube.Solid)
                    {
                        // Front face
                        var front = c.GetBlock(x + 1, y, z);
                        // Back face
                        var back = c.GetBlock(x - 1, y, z);
                        // Top face
                        var top = c.GetBlock(x, y, z + 1);
                        // Bottom face
                        var bottom = c.GetBlock(x, y, z - 1);
                        // Right face
                        var right = c.GetBlock(x, y + 1, z);
                        // Left face
                        var left = c.GetBlock(x, y - 1, z);

                        // Vertices are stored in world coordinates, offset by the chunk origin.
                        var pos = c.GetOrigin();

                        int blockX = pos.X + x;
                        int blockY = pos.Y + y;
                        int blockZ = pos.Z + z;

                        // Each face branch below overwrites all four shades before calling
                        // BuildFace, so nothing carries over from an earlier face.
                        float o11 = 0f;
                        float o10 = 0f;
                        float o01 = 0f;
                        float o00 = 0f;

                        // This branch is the +X neighbour. Each corner shade averages the sunlight
                        // of the face neighbour and the three cells touching that corner in the
                        // layer one step out, divided by 16. Example: four values of 8 give 32 / 4
                        // / 16 = 0.5.
                        if (front.Solid == false)
                        {
                            Block f00 = c.GetBlock(x + 1, y, z - 1);
                            Block f01 = c.GetBlock(x + 1, y + 1, z);
                            Block f02 = c.GetBlock(x + 1, y + 1, z - 1);
                            Block f10 = c.GetBlock(x + 1, y, z + 1);
                            Block f11 = c.GetBlock(x + 1, y + 1, z + 1);
                            Block f20 = c.GetBlock(x + 1, y - 1, z);
                            Block f21 = c.GetBlock(x + 1, y - 1, z - 1);
                            Block f22 = c.GetBlock(x + 1, y - 1, z + 1);

                            // Here o11 is the +Y/-Z corner, o10 +Y/+Z, o01 -Y/-Z and o00 -Y/+Z of
                            // the +X layer.
                            o11 = (front.SunLight + f00.SunLight + f01.SunLight + f02.SunLight) / 4 / 16f;
                            o10 = (front.SunLight + f10.SunLight + f01.SunLight + f11.SunLight) / 4 / 16f;
                            o01 = (front.SunLight + f00.SunLight + f20.SunLight + f21.SunLight) / 4 / 16f;
                            o00 = (front.SunLight + f10.SunLight + f20.SunLight + f22.SunLight) / 4 / 16f;
                            // BuildFace reads its parameters by position as o11, o10, o01, o00, so
                            // what a shade means inside BuildFace depends on the order passed
                            // here.
                            BuildFace(c, 0, cube, blockX, blockY, blockZ, o11, o10, o01, o00);
                        }

                        if (back.Solid == false)
                        {
                            Block b00 = c.GetBlock(x - 1, y, z - 1);
                            Block b01 = c.GetBlock(x - 1, y + 1, z);
                            Block b02 = c.GetBlock(x - 1, y + 1, z - 1);
                            Block b10 = c.GetBlock(x - 1, y, z + 1);
                            Block b11 = c.GetBlock(x - 1, y + 1, z + 1);
                            Block b20 = c.GetBlock(x - 1, y - 1, z);
                            Block b21 = c.GetBlock(x - 1, y - 1, z - 1);
                            Block b22 = c.GetBlock(x - 1, y - 1, z + 1);

                            o01 = (back.SunLight + b10.SunLight + b01.SunLight + b11.SunLight) / 4 / 16f;
                            o00 = (back.SunLight + b00.SunLight + b01.SunLight + b02.SunLight) / 4 / 16f;
                            o11 = (back.SunLight + b10.SunLight + b20.SunLight + b22.SunLight) / 4 / 16f;
                            o10 = (back.SunLight + b00.SunLight + b20.SunLight + b21.SunLight) / 4 / 16f;
                            // The back branch passes the shades in a different order from the
                            // front one, which lines up its corners with the vertex order in
                            // BuildFace case 1.
                            BuildFace(c, 1, cube, blockX, blockY, blockZ, o01, o00, o11, o10);
                        }

                        // This branch tests the +Z neighbour (the one named top); bottom is -Z,
                        // and right and left below are +Y and -Y.
                        if (top.Solid == false)
                        {
                            Block t00 = c.GetBlock(x + 1, y, z + 1);
                            Block t01 = c.GetBlock(x, y + 1, z + 1);
                            Block t02 = c.GetBlock(x + 1, y + 1, z + 1);
                            Block t10 = c.GetBlock(x - 1, y, z + 1);
                            Block t11 = c.GetBlock(x - 1, y + 1, z + 1);
                            Block t20 = c.GetBlock(x, y - 1, z + 1);
                            Block t21 = c.GetBlock(x + 1, y - 1, z + 1);
                            Block t22 = c.GetBlock(x - 1, y - 1, z + 1);

                            o01 = (top.SunLight + t00.SunLight + t01.SunLight + t02.SunLight) / 4 / 16f;
                            o00 = (top.SunLight + t10.SunLight + t01.SunLight + t11.SunLight) / 4 / 16f;
                            o11 = (top.SunLight + t00.SunLight + t20.SunLight + t21.SunLight) / 4 / 16f;
                            o10 = (top.SunLight + t10.SunLight + t20.SunLight + t22.SunLight) / 4 / 16f;
                            BuildFace(c, 2, cube, blockX, blockY, blockZ, o01, o00, o11, o10);
                        }

                        if (bottom.Solid == false)
                        {
                            Block d00 = c.GetBlock(x - 1, y, z - 1);
                            Block d01 = c.GetBlock(x, y + 1, z - 1);
                            Block d02 = c.GetBlock(x - 1, y + 1, z - 1);
                            Block d10 = c.GetBlock(x + 1, y, z - 1);
                            Block d11 = c.GetBlock(x + 1, y + 1, z - 1);
                            Block d20 = c.GetBlock(x, y - 1, z - 1);
                            Block d21 = c.GetBlock(x - 1, y - 1, z - 1);
                            Block d22 = c.GetBlock(x + 1, y - 1, z - 1);

                            o01 = (bottom.SunLight + d00.SunLight + d01.SunLight + d02.SunLight) / 4 / 16f;
                            o00 = (bottom.SunLight + d10.SunLight + d01.SunLight + d11.SunLight) / 4 / 16f;
                            o11 = (bottom.SunLight + d00.SunLight + d20.SunLight + d21.SunLight) / 4 / 16f;
                            o10 = (bottom.SunLight + d10.SunLight + d20.SunLight + d22.SunLight) / 4 / 16f;
                            BuildFace(c, 3, cube, blockX, blockY, blockZ, o01, o00, o11, o10);
                        }

                        if (right.Solid == false)
                        {
                            Block e00 = c.GetBlock(x - 1, y + 1, z);
                            Block e01 = c.GetBlock(x, y + 1, z + 1);
                            Block e02 = c.GetBlock(x - 1, y + 1, z + 1);
                            Block e10 = c.GetBlock(x + 1, y + 1, z);
                            Block e11 = c.GetBlock(x + 1, y + 1, z + 1);
                            Block e20 = c.GetBlock(x, y + 1, z - 1);
                            Block e21 = c.GetBlock(x - 1, y + 1, z - 1);
                            Block e22 = c.GetBlock(x + 1, y + 1, z - 1);

                            o11 = (right.SunLight + e00.SunLight + e01.SunLight + e02.SunLight) / 4 / 16f;
                            o10 = (right.SunLight + e10.SunLight + e01.SunLight + e11.SunLight) / 4 / 16f;
                            o01 = (right.SunLight + e00.SunLight + e20.SunLight + e21.SunLight) / 4 / 16f;
                            o00 = (right.SunLight + e10.SunLight + e20.SunLight + e22.SunLight) / 4 / 16f;
                            BuildFace(c, 4, cube, blockX, blockY, blockZ, o11, o10, o01, o00);
                        }

                        if (left.Solid == false)
                        {
                            Block f00 = c.GetBlock(x - 1, y - 1, z);
                            Block f01 = c.GetBlock(x, y - 1, z + 1);
                            Block f02 = c.GetBlock(x - 1, y - 1, z + 1);
                            Block f10 = c.GetBlock(x + 1, y - 1, z);
                            Block f11 = c.GetBlock(x + 1, y - 1, z + 1);
                            Block f20 = c.GetBlock(x, y - 1, z - 1);
                            Block f21 = c.GetBlock(x - 1, y - 1, z - 1);
                            Block f22 = c.GetBlock(x + 1, y - 1, z - 1);

                            o11 = (left.SunLight + f00.SunLight + f01.SunLight + f02.SunLight) / 4 / 16f;
                            o10 = (left.SunLight + f10.SunLight + f01.SunLight + f11.SunLight) / 4 / 16f;
                            o01 = (left.SunLight + f00.SunLight + f20.SunLight + f21.SunLight) / 4 / 16f;
                            o00 = (left.SunLight + f10.SunLight + f20.SunLight + f22.SunLight) / 4 / 16f;
                            BuildFace(c, 5, cube, blockX, blockY, blockZ, o11, o10, o01, o00);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each case adds four corner vertices in the block's type color, each with one of the passed
    /// shades, then two triangles through AddCubeIndices. The index pattern sets the triangles'
    /// winding, so changing a case's vertex order means changing its pattern too.
    /// </summary>
    void BuildFace(Chunk c, int faceIndex, Block cube, int blockX, int blockY, int blockZ, float o11, float o10, float o01, float o00)
    {
        Color col = BlockBounds.GetColor(cube.Type);
        Vector3 vec = new Vector3(blockX, blockY, blockZ);

        switch (faceIndex)
        {
            case 0:
                {
                    // Front face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner111.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner110.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner101.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner100.ToVector3(), col, o01));

                    // Triangles (0,1,2) and (2,1,3) over the four vertices just added.
                    AddCubeIndices(c, 0, 1, 2, 2, 1, 3);
                }
                break;

            case 1:
                {
                    // Back face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner010.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner011.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner000.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner001.ToVector3(), col, o01));

                    AddCubeIndices(c, 0, 1, 3, 0, 3, 2);
                }
                break;

            case 2:
                {
                    // Top face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner011.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner111.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner001.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner101.ToVector3(), col, o01));

                    AddCubeIndices(c, 0, 1, 3, 0, 3, 2);
                }
                break;

            case 3:
                {
                    // Bottom face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner110.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner010.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner100.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner000.ToVector3(), col, o01));

                    AddCubeIndices(c, 0, 1, 2, 2, 1, 3);
                }
                break;

            case 4:
                {
                    // Right face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner111.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner011.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner110.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner010.ToVector3(), col, o01));

                    AddCubeIndices(c, 3, 2, 0, 3, 0, 1);
                }
                break;

            case 5:
                {
                    // Left face
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner101.ToVector3(), col, o10));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner001.ToVector3(), col, o11));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner100.ToVector3(), col, o00));
                    c.opaqueVertices.Add(new VertexPositionBlockColor(vec + BlockBounds.Corner000.ToVector3(), col, o01));

                    AddCubeIndices(c, 0, 2, 1, 1, 2, 3);
                }
                break;
        }
    }

    /// <summary>
    /// Offsets are relative to the last four vertices, so this must run right after a face's four
    /// Adds. Example: with 8 vertices before the face the count is 12, vertIndex is 8, and offsets
    /// 0,1,2,2,1,3 give 8,9,10,10,9,11.
    /// </summary>
    private void AddCubeIndices(Chunk c, Int16 firstTop, Int16 secondTop, Int16 firstBottom, Int16 secondBottom, Int16 thirdTop, Int16 thirdBottom)
    {
        int vertIndex = c.opaqueVertices.Count - 4;

        indices.Add((Int16)(vertIndex + firstTop));
        indices.Add((Int16)(vertIndex + secondTop));
        indices.Add((Int16)(vertIndex + firstBottom));
        indices.Add((Int16)(vertIndex + secondBottom));
        indices.Add((Int16)(vertIndex + thirdTop));
        indices.Add((Int16)(vertIndex + thirdBottom));
    }

    /// <summary>
    /// Copies both lists into arrays of exactly their length, which sizes the new buffers.
    /// </summary>
    void CopyBuffers(Chunk c)
    {
        VertexPositionBlockColor[] ch_verts = new VertexPositionBlockColor[c.opaqueVertices.Count];

        c.opaqueVertices.CopyTo(ch_verts, 0);

        Int16[] ch_indices = new Int16[indices.Count];

        indices.CopyTo(ch_indices);

        // With no faces nothing is uploaded: the previous buffers are dropped and the chunk is
        // marked clean, as after an upload.
        if (ch_verts.Length > 0 && ch_indices.Length > 0)
        {
            // Both buffers and the dirty flag change inside one uploadLock section, so code that
            // takes the same lock never sees a new vertex buffer paired with the old index buffer.
            lock (c.uploadLock)
            {
                // A fresh pair of buffers is created on every build and replaces the chunk's
                // previous ones.
                c.SetOpaqueVertexBuffer(new DynamicVertexBuffer(device, typeof(VertexPositionBlockColor), ch_verts.Length, BufferUsage.WriteOnly));
                c.SetOpaqueIndexBuffer(new DynamicIndexBuffer(device, IndexElementSize.SixteenBits, ch_indices.Length, BufferUsage.WriteOnly));

                c.GetOpaqueVertexBuffer().SetData(ch_verts);
                c.GetOpaqueIndexBuffer().SetData(ch_indices);

                // The chunk is marked clean once its buffers hold its faces.
                c.ClearDirty();
            }
        }
        else
        {
            lock (c.uploadLock)
            {
                c.SetOpaqueVertexBuffer(null);
                c.SetOpaqueIndexBuffer(null);
                c.ClearDirty();
            }
        }
    }

    /// <summary>
    /// Empties the chunk's vertex list and the builder's index list so the next build starts at
    /// vertex 0.
    /// </summary>
    void ClearBuffers(Chunk c)
    {
        c.opaqueVertices.Clear();
        indices.Clear();
    }
}
