/*
 * Turns a chunk's blocks into two indexed triangle meshes, one for solid blocks and one for the
 * rest, and puts them into new GPU buffers. BuildMesh first empties the chunk's vertex lists and
 * this builder's index lists. It then walks the chunk's occupied height range. For each non-empty
 * block it adds a quad for every side whose neighbor is non-solid and of another type. Each quad
 * corner gets a sunlight value averaged from the blocks around that corner, and its indices are
 * computed from the current vertex count, so vertices and indices must be appended together. Last,
 * the lists are copied to arrays and swapped into the chunk under its upload lock.
 */
using System;
using System.Collections.Generic;
using Labyrinth.BloxEngine.Core;
using Labyrinth.BloxEngine.Graphics;
using Labyrinth.BloxEngine.Utils;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Builds a chunk's meshes on the CPU and uploads them. Faces of solid blocks go to the
/// opaqueBlockVertices list with opaqueIndices and end in the opaque buffers; faces of non-solid
/// blocks go to transparentBlockVertices with transparentIndices and end in the transparent
/// buffers.
/// </summary>
public sealed class ChunkMeshBuilder2 : IBlockMeshBuilder
{
    /// <summary>
    /// Device on which UploadMesh creates every new vertex and index buffer.
    /// </summary>
    private GraphicsDevice m_GraphicsDevice;
    /// <summary>
    /// Index lists live on the builder while the vertex lists live on the chunk, so the two only
    /// match within one BuildMesh call; ClearMesh resets both at its start.
    /// </summary>
    private List<short> opaqueIndices;
    private List<short> transparentIndices;

    public ChunkMeshBuilder2(GraphicsDevice graphicsDevice)
    {
        m_GraphicsDevice = graphicsDevice;
        opaqueIndices = new List<short>();
        transparentIndices = new List<short>();
    }

    public VertexPositionBlockColor BuildVertex(Chunk chunk, int x, int y, int z, int face, int corner)
    {
        return new VertexPositionBlockColor();
    }

    /// <summary>
    /// Order matters: clearing first keeps faces from an earlier build out of the new mesh, and the
    /// upload reads the lists that BuildFaces has just filled.
    /// </summary>
    public void BuildMesh(Chunk chunk)
    {
        ClearMesh(chunk);
        BuildFaces(chunk);
        UploadMesh(chunk);
    }

    /// <summary>
    /// Vertex and index lists are cleared together so that the Count - 4 base in BuildQuadIndices
    /// lines up with indices that start again from zero.
    /// </summary>
    private void ClearMesh(Chunk chunk)
    {
        chunk.opaqueBlockVertices.Clear();
        opaqueIndices.Clear();
        chunk.transparentBlockVertices.Clear();
        transparentIndices.Clear();
    }

    private void UploadMesh(Chunk chunk)
    {
        // Copies to arrays are made before taking the lock, so the lock covers only the buffer
        // swap and SetData.
        VertexPositionBlock[] vertices = new VertexPositionBlock[chunk.opaqueBlockVertices.Count];
        chunk.opaqueBlockVertices.CopyTo(vertices, 0);

        short[] indices = new short[opaqueIndices.Count];
        opaqueIndices.CopyTo(indices);

        VertexPositionBlock[] vertices2 = new VertexPositionBlock[chunk.transparentBlockVertices.Count];
        chunk.transparentBlockVertices.CopyTo(vertices2, 0);

        short[] indices2 = new short[transparentIndices.Count];
        transparentIndices.CopyTo(indices2);

        lock (chunk.uploadLock)
        {
            // An empty mesh uploads nothing and drops the buffers the chunk had before, so the
            // removed faces are no longer drawn. The dirty flag is cleared below.
            if (vertices.Length > 0 && indices.Length > 0)
            {
                // Each build makes fresh buffers sized exactly to this mesh's arrays, with 16-bit
                // indices to match the short index lists, then fills them.
                chunk.SetOpaqueVertexBuffer(new DynamicVertexBuffer(m_GraphicsDevice, typeof(VertexPositionBlock), vertices.Length, BufferUsage.WriteOnly));
                chunk.SetOpaqueIndexBuffer(new DynamicIndexBuffer(m_GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly));

                chunk.GetOpaqueVertexBuffer().SetData(vertices);
                chunk.GetOpaqueIndexBuffer().SetData(indices);
            }
            else
            {
                chunk.SetOpaqueVertexBuffer(null);
                chunk.SetOpaqueIndexBuffer(null);
            }

            if (vertices2.Length > 0 && indices2.Length > 0)
            {
                chunk.SetTransparentVertexBuffer(new DynamicVertexBuffer(m_GraphicsDevice, typeof(VertexPositionBlock), vertices2.Length, BufferUsage.WriteOnly));
                chunk.SetTransparentIndexBuffer(new DynamicIndexBuffer(m_GraphicsDevice, IndexElementSize.SixteenBits, indices2.Length, BufferUsage.WriteOnly));

                chunk.GetTransparentVertexBuffer().SetData<VertexPositionBlock>(vertices2);
                chunk.GetTransparentIndexBuffer().SetData(indices2);
            }
            else
            {
                chunk.SetTransparentVertexBuffer(null);
                chunk.SetTransparentIndexBuffer(null);
            }

            // Runs whether or not either mesh was empty.
            chunk.ClearDirty();
        }
    }

    private void BuildFaces(Chunk chunk)
    {
        // Loop order x, then z, then y sets the order in which quads, and so vertices, are
        // appended.
        for (int x = 0; x < GameSettings.ChunkWidth; x++)
        {
            for (int z = 0; z < GameSettings.ChunkDepth; z++)
            {
                // Scans one layer below the lowest and one above the highest occupied height,
                // clamped to 0 and 128. Example: min 10, max 40 gives y = 9 through 40.
                for (int y = Math.Max(0, chunk.GetMinHeight() - 1); y < Math.Min(128, chunk.GetMaxHeight() + 1); y++)
                {
                    Block block = chunk.GetBlock(x, y, z);

                    // Empty blocks add nothing themselves; a side facing them is drawn by the
                    // non-empty block next to it.
                    if (block.Type == BlockType.None)
                    {
                        continue;
                    }

                    BuildBlockFaces(chunk, block, x, y, z);
                }
            }
        }
    }

    private void BuildBlockFaces(Chunk chunk, Block block, int x, int y, int z)
    {
        // Neighbor names as used here: left is x+1, right x-1, up z+1, down z-1, front y+1, back
        // y-1. At the chunk's edges these reads fall one outside the local range, so what GetBlock
        // returns there decides whether border faces appear.
        Block left = chunk.GetBlock(x + 1, y, z);
        Block right = chunk.GetBlock(x - 1, y, z);
        Block up = chunk.GetBlock(x, y, z + 1);
        Block down = chunk.GetBlock(x, y, z - 1);
        Block front = chunk.GetBlock(x, y + 1, z);
        Block back = chunk.GetBlock(x, y - 1, z);

        // World position of the block: the chunk origin plus local coordinates. Every quad corner
        // is offset from it.
        int offsetX = chunk.GetOrigin().X + x;
        int offsetY = chunk.GetOrigin().Y + y;
        int offsetZ = chunk.GetOrigin().Z + z;

        float v00;
        float v01;
        float v10;
        float v11;

        // A side is drawn only when the neighbor is not solid and is of a different type. A solid
        // neighbor hides it, and two adjacent blocks of the same non-solid type share no face.
        if (!left.Solid && left.Type != block.Type)
        {
            // These eight blocks all lie in the x+1 layer and ring the neighbor. Each corner value
            // averages the neighbor with the two edge blocks and the one diagonal block touching
            // that corner.
            Block left_1 = chunk.GetBlock(x + 1, y, z - 1);
            Block left_2 = chunk.GetBlock(x + 1, y + 1, z);
            Block left_3 = chunk.GetBlock(x + 1, y + 1, z - 1);
            Block left_4 = chunk.GetBlock(x + 1, y, z + 1);
            Block left_5 = chunk.GetBlock(x + 1, y + 1, z + 1);
            Block left_6 = chunk.GetBlock(x + 1, y - 1, z);
            Block left_7 = chunk.GetBlock(x + 1, y - 1, z - 1);
            Block left_8 = chunk.GetBlock(x + 1, y - 1, z + 1);

            // v00 takes the z-1, y+1 corner and v11 the z+1, y-1 corner. Example: sunlight 16, 16,
            // 12, 16 gives 60 / 4 = 15, then 15 / 16f = 0.9375.
            v00 = (left.SunLight + left_1.SunLight + left_2.SunLight + left_3.SunLight) / 4 / 16f;
            v01 = (left.SunLight + left_4.SunLight + left_2.SunLight + left_5.SunLight) / 4 / 16f;
            v10 = (left.SunLight + left_1.SunLight + left_6.SunLight + left_7.SunLight) / 4 / 16f;
            v11 = (left.SunLight + left_4.SunLight + left_6.SunLight + left_8.SunLight) / 4 / 16f;

            // Side 0 here selects case 0 in BuildFace. The texture and Solid flag come from block,
            // not from the neighbor.
            BuildFace(chunk, 0, block, left, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }

        // Same scheme in the x-1 layer, but v00 now takes the z+1, y+1 corner so the values follow
        // this side's vertex order.
        if (!right.Solid && right.Type != block.Type)
        {
            Block right_1 = chunk.GetBlock(x - 1, y, z - 1);
            Block right_2 = chunk.GetBlock(x - 1, y + 1, z);
            Block right_3 = chunk.GetBlock(x - 1, y + 1, z - 1);
            Block right_4 = chunk.GetBlock(x - 1, y, z + 1);
            Block right_5 = chunk.GetBlock(x - 1, y + 1, z + 1);
            Block right_6 = chunk.GetBlock(x - 1, y - 1, z);
            Block right_7 = chunk.GetBlock(x - 1, y - 1, z - 1);
            Block right_8 = chunk.GetBlock(x - 1, y - 1, z + 1);

            v00 = (right.SunLight + right_4.SunLight + right_2.SunLight + right_5.SunLight) / 4 / 16f;
            v01 = (right.SunLight + right_1.SunLight + right_2.SunLight + right_3.SunLight) / 4 / 16f;
            v10 = (right.SunLight + right_4.SunLight + right_6.SunLight + right_8.SunLight) / 4 / 16f;
            v11 = (right.SunLight + right_1.SunLight + right_6.SunLight + right_7.SunLight) / 4 / 16f;

            BuildFace(chunk, 1, block, right, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }

        // Ring lies in the z+1 layer, with v00 at the x+1, y+1 corner.
        if (!up.Solid && up.Type != block.Type)
        {
            Block up_1 = chunk.GetBlock(x + 1, y, z + 1);
            Block up_2 = chunk.GetBlock(x, y + 1, z + 1);
            Block up_3 = chunk.GetBlock(x + 1, y + 1, z + 1);
            Block up_4 = chunk.GetBlock(x - 1, y, z + 1);
            Block up_5 = chunk.GetBlock(x - 1, y + 1, z + 1);
            Block up_6 = chunk.GetBlock(x, y - 1, z + 1);
            Block up_7 = chunk.GetBlock(x + 1, y - 1, z + 1);
            Block up_8 = chunk.GetBlock(x - 1, y - 1, z + 1);

            v00 = (up.SunLight + up_1.SunLight + up_2.SunLight + up_3.SunLight) / 4 / 16f;
            v01 = (up.SunLight + up_4.SunLight + up_2.SunLight + up_5.SunLight) / 4 / 16f;
            v10 = (up.SunLight + up_1.SunLight + up_6.SunLight + up_7.SunLight) / 4 / 16f;
            v11 = (up.SunLight + up_4.SunLight + up_6.SunLight + up_8.SunLight) / 4 / 16f;

            BuildFace(chunk, 2, block, up, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }

        // Ring lies in the z-1 layer, with v00 at the x-1, y+1 corner.
        if (!down.Solid && down.Type != block.Type)
        {
            Block down_1 = chunk.GetBlock(x - 1, y, z - 1);
            Block down_2 = chunk.GetBlock(x, y + 1, z - 1);
            Block down_3 = chunk.GetBlock(x - 1, y + 1, z - 1);
            Block down_4 = chunk.GetBlock(x + 1, y, z - 1);
            Block down_5 = chunk.GetBlock(x + 1, y + 1, z - 1);
            Block down_6 = chunk.GetBlock(x, y - 1, z - 1);
            Block down_7 = chunk.GetBlock(x - 1, y - 1, z - 1);
            Block down_8 = chunk.GetBlock(x + 1, y - 1, z - 1);

            v00 = (down.SunLight + down_1.SunLight + down_2.SunLight + down_3.SunLight) / 4 / 16f;
            v01 = (down.SunLight + down_4.SunLight + down_2.SunLight + down_5.SunLight) / 4 / 16f;
            v10 = (down.SunLight + down_1.SunLight + down_6.SunLight + down_7.SunLight) / 4 / 16f;
            v11 = (down.SunLight + down_4.SunLight + down_6.SunLight + down_8.SunLight) / 4 / 16f;

            BuildFace(chunk, 3, block, down, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }

        // Ring lies in the y+1 layer, with v00 at the x-1, z+1 corner.
        if (!front.Solid && front.Type != block.Type)
        {
            Block front_1 = chunk.GetBlock(x - 1, y + 1, z);
            Block front_2 = chunk.GetBlock(x, y + 1, z + 1);
            Block front_3 = chunk.GetBlock(x - 1, y + 1, z + 1);
            Block front_4 = chunk.GetBlock(x + 1, y + 1, z);
            Block front_5 = chunk.GetBlock(x + 1, y + 1, z + 1);
            Block front_6 = chunk.GetBlock(x, y + 1, z - 1);
            Block front_7 = chunk.GetBlock(x - 1, y + 1, z - 1);
            Block front_8 = chunk.GetBlock(x + 1, y + 1, z - 1);

            v00 = (front.SunLight + front_1.SunLight + front_2.SunLight + front_3.SunLight) / 4 / 16f;
            v01 = (front.SunLight + front_4.SunLight + front_2.SunLight + front_5.SunLight) / 4 / 16f;
            v10 = (front.SunLight + front_1.SunLight + front_6.SunLight + front_7.SunLight) / 4 / 16f;
            v11 = (front.SunLight + front_4.SunLight + front_6.SunLight + front_8.SunLight) / 4 / 16f;

            BuildFace(chunk, 4, block, front, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }

        // Ring lies in the y-1 layer, with v00 at the x-1, z+1 corner.
        if (!back.Solid && back.Type != block.Type)
        {
            Block back_1 = chunk.GetBlock(x - 1, y - 1, z);
            Block back_2 = chunk.GetBlock(x, y - 1, z + 1);
            Block back_3 = chunk.GetBlock(x - 1, y - 1, z + 1);
            Block back_4 = chunk.GetBlock(x + 1, y - 1, z);
            Block back_5 = chunk.GetBlock(x + 1, y - 1, z + 1);
            Block back_6 = chunk.GetBlock(x, y - 1, z - 1);
            Block back_7 = chunk.GetBlock(x - 1, y - 1, z - 1);
            Block back_8 = chunk.GetBlock(x + 1, y - 1, z - 1);

            v00 = (back.SunLight + back_1.SunLight + back_2.SunLight + back_3.SunLight) / 4 / 16f;
            v01 = (back.SunLight + back_4.SunLight + back_2.SunLight + back_5.SunLight) / 4 / 16f;
            v10 = (back.SunLight + back_1.SunLight + back_6.SunLight + back_7.SunLight) / 4 / 16f;
            v11 = (back.SunLight + back_4.SunLight + back_6.SunLight + back_8.SunLight) / 4 / 16f;

            BuildFace(chunk, 5, block, back, offsetX, offsetY, offsetZ, v00, v01, v10, v11);
        }
    }

    /// <summary>
    /// Handles all six sides. sideIndex picks the corner positions, the normal,
    /// and the triangle winding; the index order per case keeps the front faces facing outward.
    /// </summary>
    private void BuildFace(Chunk chunk, int sideIndex, Block block, Block anotherBlock, int offsetX, int offsetY, int offsetZ, float v00, float v01, float v10, float v11)
    {
        // World-space base to which each corner vector is added.
        Vector3 position = new Vector3(offsetX, offsetY, offsetZ);
        // The texture depends on block type and side. Every case gives its four vertices uvs[1],
        // uvs[0], uvs[3], uvs[2] and light v01, v00, v11, v10, in that order.
        BlockTexture type = BlockBounds.GetBlockSides(block.Type, sideIndex);
        Vector2[] uvs = BlockBounds.BlockTextureCoordsMapping[(byte)type];

        // Taken from the block itself, so all four vertices and the six indices of a face go to
        // the same list, which BuildQuadIndices relies on.
        var solid = block.Solid;

        switch (sideIndex)
        {
            case 0:
                // Example: with 8 opaque vertices already present, these four become 8 to 11, and
                // the index call below appends 8, 9, 10, 10, 9, 11.
                BuildVertexPositionForBlock(chunk, 0, 0, uvs[1], position, new Vector3(1f, 0f, 0f), BlockBounds.LeftFaceBackTopVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 0, 1, uvs[0], position, new Vector3(1f, 0f, 0f), BlockBounds.LeftFaceFrontTopVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 0, 2, uvs[3], position, new Vector3(1f, 0f, 0f), BlockBounds.LeftFaceBackBottomVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 0, 3, uvs[2], position, new Vector3(1f, 0f, 0f), BlockBounds.LeftFaceFrontBottomVertex, v10, solid);
                BuildQuadIndices(chunk, 0, 1, 2, 2, 1, 3, solid);
                break;
            case 1:
                BuildVertexPositionForBlock(chunk, 1, 0, uvs[1], position, new Vector3(-1f, 0f, 0f), BlockBounds.RightFaceFrontTopVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 1, 1, uvs[0], position, new Vector3(-1f, 0f, 0f), BlockBounds.RightFaceBackTopVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 1, 2, uvs[3], position, new Vector3(-1f, 0f, 0f), BlockBounds.RightFaceFrontBottomVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 1, 3, uvs[2], position, new Vector3(-1f, 0f, 0f), BlockBounds.RightFaceBackBottomVertex, v10, solid);
                BuildQuadIndices(chunk, 0, 1, 3, 0, 3, 2, solid);
                break;
            case 2:
                BuildVertexPositionForBlock(chunk, 2, 0, uvs[1], position, new Vector3(0f, 0f, 1f), BlockBounds.RightFaceBackTopVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 2, 1, uvs[0], position, new Vector3(0f, 0f, 1f), BlockBounds.LeftFaceBackTopVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 2, 2, uvs[3], position, new Vector3(0f, 0f, 1f), BlockBounds.RightFaceBackBottomVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 2, 3, uvs[2], position, new Vector3(0f, 0f, 1f), BlockBounds.LeftFaceBackBottomVertex, v10, solid);
                BuildQuadIndices(chunk, 0, 1, 3, 0, 3, 2, solid);
                break;
            case 3:
                BuildVertexPositionForBlock(chunk, 3, 0, uvs[1], position, new Vector3(0f, 0f, -1f), BlockBounds.LeftFaceFrontTopVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 3, 1, uvs[0], position, new Vector3(0f, 0f, -1f), BlockBounds.RightFaceFrontTopVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 3, 2, uvs[3], position, new Vector3(0f, 0f, -1f), BlockBounds.LeftFaceFrontBottomVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 3, 3, uvs[2], position, new Vector3(0f, 0f, -1f), BlockBounds.RightFaceFrontBottomVertex, v10, solid);
                BuildQuadIndices(chunk, 0, 1, 2, 2, 1, 3, solid);
                break;
            case 4:
                BuildVertexPositionForBlock(chunk, 4, 0, uvs[1], position, new Vector3(0f, 1f, 0f), BlockBounds.LeftFaceBackTopVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 4, 1, uvs[0], position, new Vector3(0f, 1f, 0f), BlockBounds.RightFaceBackTopVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 4, 2, uvs[3], position, new Vector3(0f, 1f, 0f), BlockBounds.LeftFaceFrontTopVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 4, 3, uvs[2], position, new Vector3(0f, 1f, 0f), BlockBounds.RightFaceFrontTopVertex, v10, solid);
                // Only this case starts from offset 3; the two triangles are 3, 2, 0 and 3, 0, 1.
                BuildQuadIndices(chunk, 3, 2, 0, 3, 0, 1, solid);
                break;
            case 5:
                BuildVertexPositionForBlock(chunk, 5, 0, uvs[1], position, new Vector3(0f, -1f, 0f), BlockBounds.LeftFaceBackBottomVertex, v01, solid);
                BuildVertexPositionForBlock(chunk, 5, 1, uvs[0], position, new Vector3(0f, -1f, 0f), BlockBounds.RightFaceBackBottomVertex, v00, solid);
                BuildVertexPositionForBlock(chunk, 5, 2, uvs[3], position, new Vector3(0f, -1f, 0f), BlockBounds.LeftFaceFrontBottomVertex, v11, solid);
                BuildVertexPositionForBlock(chunk, 5, 3, uvs[2], position, new Vector3(0f, -1f, 0f), BlockBounds.RightFaceFrontBottomVertex, v10, solid);
                // Here the second and third vertices swap order compared with cases 0 and 3,
                // giving triangles 0, 2, 1 and 1, 2, 3.
                BuildQuadIndices(chunk, 0, 2, 1, 1, 2, 3, solid);
                break;
            // A side index outside 0 to 5 adds no vertices or indices.
            default:
                break;
        }
    }

    /// <summary>
    /// Vertex position is the block's world base plus the corner vector. The corner's averaged
    /// sunlight is stored with it.
    /// </summary>
    private void BuildVertexPositionForBlock(Chunk chunk, int sideIndex, int vertexIndex, Vector2 uv, Vector3 offset, Vector3 normal, Vector3I corner, float sunlight, bool isSolid)
    {
        if (isSolid)
        {
            chunk.opaqueBlockVertices.Add(new VertexPositionBlock(offset + corner.ToVector3(), uv, normal, sunlight));
        }
        else
        {
            chunk.transparentBlockVertices.Add(new VertexPositionBlock(offset + corner.ToVector3(), uv, normal, sunlight));
        }
    }

    private void BuildQuadIndices(Chunk chunk, short a, short b, short c, short d, short e, short f, bool isSolid)
    {
        if (isSolid)
        {
            // The base is the position of the first of the four vertices just appended. It is only
            // right if this runs directly after those four, with the same isSolid value. The
            // offsets a to f are 0 to 3 within that quad.
            int index = chunk.opaqueBlockVertices.Count - 4;

            opaqueIndices.Add((short)(index + a));
            opaqueIndices.Add((short)(index + b));
            opaqueIndices.Add((short)(index + c));
            opaqueIndices.Add((short)(index + d));
            opaqueIndices.Add((short)(index + e));
            opaqueIndices.Add((short)(index + f));
        }
        else
        {
            // Same base rule for the transparent list.
            int index = chunk.transparentBlockVertices.Count - 4;

            transparentIndices.Add((short)(index + a));
            transparentIndices.Add((short)(index + b));
            transparentIndices.Add((short)(index + c));
            transparentIndices.Add((short)(index + d));
            transparentIndices.Add((short)(index + e));
            transparentIndices.Add((short)(index + f));
        }
    }
}
