/*
 * Describes the per-vertex layout for textured block faces, so the graphics device can read
 * position, texture coordinate, light level and normal from one packed struct. The fields are
 * declared in the same order as the byte offsets in vertexElements, and the device relies on that
 * order to find each value.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth.BloxEngine.Graphics
{
    public struct VertexPositionBlock : IVertexType
    {
        Vector3 position;
        Vector2 uv;
        float light;
        Vector3 normal;

        /// <summary>
        /// The arguments take normal before light, unlike the field order.
        /// </summary>
        public VertexPositionBlock(Vector3 pos, Vector2 uv, Vector3 normal, float light) {
            this.position = pos;
            this.uv = uv;
            this.light = light;
            this.normal = normal;
        }

        /// <summary>
        /// The offsets 0, 12, 20 and 24 give a 36-byte vertex. The normal is declared as a second
        /// texture coordinate (index 1), so the shader must read it under that usage.
        /// </summary>
        public static readonly VertexElement[] vertexElements = new VertexElement[] {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float)*3, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float)*5, VertexElementFormat.Single, VertexElementUsage.Color, 0),
            new VertexElement(sizeof(float)*6, VertexElementFormat.Vector3, VertexElementUsage.TextureCoordinate, 1)
        };
        private static readonly VertexDeclaration d = new VertexDeclaration(vertexElements);
        public VertexDeclaration VertexDeclaration { get { return d; } }
        public Vector3 Position { get { return position; } set { position = value; } }
        public Vector3 Normal { get { return normal; } set { normal = value; } }
        public Vector2 UV { get { return uv; } set { uv = value; } }
        public float Light { get { return light; } set { light = value; } }
    }
}
