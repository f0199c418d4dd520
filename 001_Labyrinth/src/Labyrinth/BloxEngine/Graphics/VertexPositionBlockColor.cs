/*
 * Defines an untextured vertex that carries a position, an RGB colour and a light level for
 * coloured block geometry, laid out as vertexElements describes. The Color overload converts its
 * argument and passes it to the Vector3 constructor.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Labyrinth.BloxEngine.Graphics
{
    public struct VertexPositionBlockColor : IVertexType
    {
        Vector3 position;
        Vector3 color;
        float light;

        /// <summary>
        /// Color.ToVector3 gives red, green and blue components between 0 and 1.
        /// </summary>
        public VertexPositionBlockColor(Vector3 pos, Microsoft.Xna.Framework.Color color, float light) :
            this(pos, color.ToVector3(), light) { }

        public VertexPositionBlockColor(Vector3 pos, Vector3 color, float light)
        {
            this.position = pos;
            this.color = color;
            this.light = light;

        }

        /// <summary>
        /// Position sits at byte 0, colour at byte 12 and light at byte 24, giving a 28-byte
        /// vertex. The light value is declared as a second colour channel (index 1), so the shader
        /// reads it under that usage.
        /// </summary>
        public static readonly VertexElement[] vertexElements = new VertexElement[] {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float)*3, VertexElementFormat.Vector3, VertexElementUsage.Color, 0),

            new VertexElement(sizeof(float)*6, VertexElementFormat.Single, VertexElementUsage.Color, 1)
        };
        private static readonly VertexDeclaration d = new VertexDeclaration(vertexElements);
        public VertexDeclaration VertexDeclaration { get { return d; } }
        public Vector3 Position { get { return position; } set { position = value; } }
        public Vector3 Color { get { return color; } set { color = value; } }
        public float Light { get { return light; } set { light = value; } }
    }
}
