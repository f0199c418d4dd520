using System;
using Microsoft.Xna.Framework;
using Labyrinth.BloxEngine.Utils;

namespace Labyrinth.BloxEngine.Core
{
    /// <summary>
    /// Block and chunk indexing, solidity, collision boxes and the face geometry the mesh builder
    /// uses.
    /// </summary>
    public static class BlockBounds
    {
        /// <summary>
        /// Columns are 128 cells tall: x*ChunkWidth*128 + z*128 + y, as LightingEngine spells it.
        /// </summary>
        public static int EncodeBlockIndex(int x, int y, int z)
        {
            return x * GameSettings.ChunkWidth * 128 + z * 128 + y;
        }

        /// <summary>
        /// Index into the world's flat array of ChunkCountX x ChunkCountZ chunks.
        /// </summary>
        public static int GetChunkIndexByXZ(int x, int z)
        {
            return x * GameSettings.ChunkCountZ + z;
        }

        /// <summary>
        /// Empty space, water and the exit's body can be walked and seen through; their faces go
        /// to the translucent mesh.
        /// </summary>
        public static bool IsSolid(BlockType type)
        {
            return type != BlockType.None && type != BlockType.Water && type != BlockType.ExitBody;
        }

        public static BoundingBox GetBoundingBox(int x, int y, int z)
        {
            return new BoundingBox(new Vector3(x, y, z), new Vector3(x + 1, y + 1, z + 1));
        }

        /// <summary>
        /// Every side of a block shows the block's own tile; Black has none and shows the gray one.
        /// </summary>
        public static BlockTexture GetBlockSides(BlockType type, int side)
        {
            switch (type)
            {
                case BlockType.Grass: return BlockTexture.Grass;
                case BlockType.Dirt: return BlockTexture.Dirt;
                case BlockType.ExitTop: return BlockTexture.ExitTop;
                case BlockType.ExitBody: return BlockTexture.ExitBody;
                case BlockType.Water: return BlockTexture.Water;
                default: return BlockTexture.Gray;
            }
        }

        /// <summary>
        /// Per tile: top-left, top-right, bottom-left, bottom-right, kept half a texel inside the
        /// tile so that neighbouring tiles do not bleed in.
        /// </summary>
        public static readonly Vector2[][] BlockTextureCoordsMapping = BuildTextureCoords(16);

        private static Vector2[][] BuildTextureCoords(int tileSize)
        {
            int count = Enum.GetValues(typeof(BlockTexture)).Length;
            float width = count * tileSize;
            Vector2[][] mapping = new Vector2[count][];

            for (int i = 0; i < count; i++)
            {
                float left = (i * tileSize + 0.5f) / width;
                float right = ((i + 1) * tileSize - 0.5f) / width;
                float top = 0.5f / tileSize;
                float bottom = 1f - top;

                mapping[i] = new[] { new Vector2(left, top), new Vector2(right, top), new Vector2(left, bottom), new Vector2(right, bottom) };
            }

            return mapping;
        }

        // Face corners relative to the block: Left = x+1, Right = x, Back = z+1, Front = z,
        // Top = y+1, Bottom = y.
        public static readonly Vector3I LeftFaceBackTopVertex = new Vector3I(1, 1, 1);
        public static readonly Vector3I LeftFaceFrontTopVertex = new Vector3I(1, 1, 0);
        public static readonly Vector3I LeftFaceBackBottomVertex = new Vector3I(1, 0, 1);
        public static readonly Vector3I LeftFaceFrontBottomVertex = new Vector3I(1, 0, 0);
        public static readonly Vector3I RightFaceBackTopVertex = new Vector3I(0, 1, 1);
        public static readonly Vector3I RightFaceFrontTopVertex = new Vector3I(0, 1, 0);
        public static readonly Vector3I RightFaceBackBottomVertex = new Vector3I(0, 0, 1);
        public static readonly Vector3I RightFaceFrontBottomVertex = new Vector3I(0, 0, 0);
    }
}
