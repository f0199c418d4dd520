/*
 * Builds a single-color unit cube centered on the origin, uploads it to a vertex buffer and an
 * index buffer on the first draw, and draws it through the shared BasicEffect with the primary
 * camera's view and projection. Each face gets its own four vertices, which gives 24 vertices and
 * 36 indices. The world matrix comes from SetWorldMatrix and is applied after the constructor's
 * per-axis sizes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

/// <summary>
/// Class representing a box-shaped object that shows its position and scale.
/// </summary>
public sealed class ColoredCube : IWorldTransform
{
    /// <summary>
    /// Starts as the all-zero default Matrix, not Identity, so Draw gives the cube no visible size
    /// until SetWorldMatrix is called.
    /// </summary>
    private Matrix world;

    private float sx;
    private float sy;
    private float sz;
    private Color color;

    /// <summary>
    /// Corners of the unit box: v1 to v4 lie on z = +0.5 and v5 to v8 on z = -0.5; the odd-numbered
    /// ones have x = -0.5, and v3, v4, v7 and v8 have y = +0.5.
    /// </summary>
    private Vector3 v1;
    private Vector3 v2;
    private Vector3 v3;
    private Vector3 v4;
    private Vector3 v5;
    private Vector3 v6;
    private Vector3 v7;
    private Vector3 v8;

    private VertexBuffer vb;
    private IndexBuffer ib;

    private List<VertexPositionColor> vertices;
    private List<short> indices;

    public ColoredCube(float x, float y, float z) : this(x, y, z, Color.Red){}

    public ColoredCube(float x, float y, float z, Color c)
    {
        sx = x;
        sy = y;
        sz = z;
        color = c;

        // build box
        v1 = new Vector3(-0.5f, -0.5f, 0.5f);
        v2 = new Vector3(0.5f, -0.5f, 0.5f);
        v3 = new Vector3(-0.5f, 0.5f, 0.5f);
        v4 = new Vector3(0.5f, 0.5f, 0.5f);
        v5 = new Vector3(-0.5f, -0.5f, -0.5f);
        v6 = new Vector3(0.5f, -0.5f, -0.5f);
        v7 = new Vector3(-0.5f, 0.5f, -0.5f);
        v8 = new Vector3(0.5f, 0.5f, -0.5f);

        vertices = new List<VertexPositionColor>();
        indices = new List<short>();
    }

    public Matrix GetWorldMatrix()
    {
        return world;
    }

    public void SetWorldMatrix(Matrix m)
    {
        world = m;
    }

    public void LoadResources(GraphicsDevice gd)
    {
        // build vertex buffer for the box
        vertices.Clear();
        indices.Clear();

        // Right face, x = +0.5. Each face pushes its four corners, then six indices that PushFaceI
        // offsets onto those corners.
        PushVertex(Vector3.Zero, v4);
        PushVertex(Vector3.Zero, v8);
        PushVertex(Vector3.Zero, v2);
        PushVertex(Vector3.Zero, v6);
        PushFaceI(0, 1, 2, 2, 1, 3);

        // Left face, x = -0.5.
        PushVertex(Vector3.Zero, v7);
        PushVertex(Vector3.Zero, v3);
        PushVertex(Vector3.Zero, v5);
        PushVertex(Vector3.Zero, v1);
        PushFaceI(0, 1, 3, 0, 3, 2);

        // Front face, z = +0.5.
        PushVertex(Vector3.Zero, v3);
        PushVertex(Vector3.Zero, v4);
        PushVertex(Vector3.Zero, v1);
        PushVertex(Vector3.Zero, v2);
        PushFaceI(0, 1, 3, 0, 3, 2);

        // Back face, z = -0.5.
        PushVertex(Vector3.Zero, v8);
        PushVertex(Vector3.Zero, v7);
        PushVertex(Vector3.Zero, v6);
        PushVertex(Vector3.Zero, v5);
        PushFaceI(0, 1, 2, 2, 1, 3);

        // Top face, y = +0.5.
        PushVertex(Vector3.Zero, v4);
        PushVertex(Vector3.Zero, v3);
        PushVertex(Vector3.Zero, v8);
        PushVertex(Vector3.Zero, v7);
        PushFaceI(3, 2, 0, 3, 0, 1);

        // Bottom face, y = -0.5.
        PushVertex(Vector3.Zero, v2);
        PushVertex(Vector3.Zero, v1);
        PushVertex(Vector3.Zero, v6);
        PushVertex(Vector3.Zero, v5);
        PushFaceI(0, 2, 1, 1, 2, 3);

        var vs = new VertexPositionColor[vertices.Count];
        vertices.CopyTo(vs);
        var inds = new short[indices.Count];
        indices.CopyTo(inds);

        vb = new VertexBuffer(gd, typeof(VertexPositionColor), vs.Length, BufferUsage.WriteOnly);
        ib = new IndexBuffer(gd, IndexElementSize.SixteenBits, inds.Length, BufferUsage.WriteOnly);

        vb.SetData(vs);
        ib.SetData(inds);
    }

    private void PushVertex(Vector3 pos, Vector3 offs)
    {
        vertices.Add(new VertexPositionColor(pos + offs, color));
    }

    private void PushFaceI(short a, short b, short c, short d, short e, short f)
    {
        // Indices are relative to the four vertices just pushed, and count is the index of the
        // first of them. For the second face the list holds 8 vertices, so count is 4 and 0, 1, 3,
        // 0, 3, 2 become 4, 5, 7, 4, 7, 6.
        int count = vertices.Count-4;

        indices.Add((short)(count + a));
        indices.Add((short)(count + b));
        indices.Add((short)(count + c));
        indices.Add((short)(count + d));
        indices.Add((short)(count + e));
        indices.Add((short)(count + f));
    }

    public void Move(Vector3 v)
    {
    }

    public void SetScale(float scale)
    {
    }

    public void SetRotation(float rotation)
    {
    }

    public void SetOpacity(float opacity)
    {
    }

    public void Draw(GraphicsDevice device)
    {
        // Buffers are built lazily on the first draw, so callers need not call LoadResources
        // first.
        if (vb == null || ib == null)
            LoadResources(device);

        // The constructor's x, y and z sizes scale the unit box along the same axes.
        Fonts.BasicEffect.World = Matrix.Identity * Matrix.CreateScale(new Vector3(sx, sy, sz)) * GetWorldMatrix();
        Fonts.BasicEffect.View = SharedHandles.primaryHandle.GetView();
        Fonts.BasicEffect.Projection = SharedHandles.primaryHandle.GetProjection();

        // The flags are set on every draw so the cube uses vertex colors and no texture, whatever
        // state the effect was left in.
        Fonts.BasicEffect.TextureEnabled = false;
        Fonts.BasicEffect.VertexColorEnabled = true;

        foreach (var pass in Fonts.BasicEffect.CurrentTechnique.Passes)
        {
            pass.Apply();
            device.SetVertexBuffer(vb);
            device.Indices = ib;
            // One draw per effect pass; the primitive count is 36 / 3 = 12 triangles.
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, vb.VertexCount, 0, ib.IndexCount / 3);
        }
    }
}
