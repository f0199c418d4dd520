/*
 * Holds one voxel cell's kind and four light levels (sun, red, green, blue) as a small value type
 * that is compared and hashed by value. The static fields give ready-made cells of each kind. All
 * of them have zero light except NoneFullLight, whose sun level is 16. Solidity is not stored; it
 * is looked up from the kind through BlockBounds.
 */
using System;
using Microsoft.Xna.Framework;
namespace Labyrinth.BloxEngine.Core
{
    public struct Block
    {
        BlockType type;
        byte sunLight;
        byte lR;
        byte lG;
        byte lB;
        /// <summary>
        /// Starts all four light levels at zero.
        /// </summary>
        public Block(BlockType type)
            : this(type, 0, 0, 0, 0)
        {
        }
        public Block(BlockType type, byte sun, byte lR, byte lG, byte lB)
        {
            this.type = type;
            this.sunLight = sun;
            this.lR = lR;
            this.lG = lG;
            this.lB = lB; 
        }
        public static Block None = new Block(BlockType.None);
        public static Block NoneFullLight = new Block(BlockType.None, 16, 0, 0, 0);
        public static Block Grass = new Block(BlockType.Grass);
        public static Block Dirt = new Block(BlockType.Dirt);
        public static Block ExitTop = new Block(BlockType.ExitTop);
        public static Block ExitBody = new Block(BlockType.ExitBody);
        public static Block Gray = new Block(BlockType.Gray);
        public static Block Black = new Block(BlockType.Black);
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (obj.GetType() != typeof(Block))
                return false;
            Block other = (Block)obj;
            return other.Type == this.Type && other.SunLight == this.SunLight && other.RedLight == this.RedLight && other.BlueLight == this.BlueLight && other.GreenLight == this.GreenLight;
        }
        public override int GetHashCode()
        {
            int hash = 41;
            // Sun light is left out of the hash, which stays consistent with Equals because blocks
            // that are equal still hash alike. For a kind value of 1 with no light, the result is
            // (41*53+1)*53^3 = 323658598, which fits in an int.
            hash = hash * 53 + (byte)this.type;
            hash = hash * 53 + this.lR;
            hash = hash * 53 + this.lG;
            hash = hash * 53 + this.lB;
            return hash;
        }
        /// <summary>
        /// Sets the three colour channels together and leaves sun light alone. Because Block is a
        /// value type, calling this on a copy, such as a value returned by a property, changes only
        /// that copy.
        /// </summary>
        public void UnifiedLightSet(byte light) {
            lR = lG = lB = light;
        }

        public byte SunLight {
            get { return sunLight; }
            set { sunLight = value; }
        }
        public BlockType Type { get { return type; } }
        public byte RedLight { get { return lR; } }
        public byte GreenLight { get { return lG; } }
        public byte BlueLight { get { return lB; } }
        public bool Solid { get { return BlockBounds.IsSolid(type); } }
    }
}
