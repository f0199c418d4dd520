using Microsoft.Xna.Framework;

namespace Labyrinth.BloxEngine.Utils
{
    /// <summary>
    ///     Represents an integer based Vector3 struct.
    /// </summary>
    public struct Vector3I
    {
        private int _x;
        private int _y;
        private int _z;

        /// <summary>
        ///     Constructs an integer based Vector3 struct based on a single int.
        /// </summary>
        /// <param name="xyz"> The numeric value to set all x,y,z to. </param>
        public Vector3I(int xyz)
        {
            // All three axes take the same value, so Vector3I(5) equals Vector3I(5, 5, 5).
            _x = _y = _z = xyz;
        }

        /// <summary>
        ///     Constructs an integer based Vector3 from x,y,z.
        /// </summary>
        /// <param name="x"> Vector3I.X </param>
        /// <param name="y"> Vector3I.Y </param>
        /// <param name="z"> Vector3I.Z </param>
        public Vector3I(int x, int y, int z)
        {
            _x = x;
            _y = y;
            _z = z;
        }

        /// <summary>
        ///     The numeric value of the x-Axis.
        /// </summary>
        public int X
        {
            get { return _x; }
        }

        /// <summary>
        ///     The numeric value of the y-Axis.
        /// </summary>
        public int Y
        {
            get { return _y; }
        }

        /// <summary>
        ///     The numeric value of the z-Axis.
        /// </summary>
        public int Z
        {
            get { return _z; }
        }

        /// <summary>
        ///     Converts a Vector3I to Vector3.
        /// </summary>
        /// <returns> A new Vector3 instance. </returns>
        public Vector3 ToVector3()
        {
            // Every int converts implicitly to float; magnitudes above 2^24 may lose precision.
            return new Vector3(X, Y, Z);
        }

        /// <summary>
        ///     A overridden equals check.
        /// </summary>
        /// <param name="obj"> A Vector3 or Vector3I struct. </param>
        /// <returns> True if x,y,z are equal. False if not. </returns>
        public override bool Equals(object obj)
        {
            Vector3I vector3Int;
            // Only Vector3I and Vector3 can match; any other type, including a boxed null, is
            // unequal.
            if (obj == null || (obj.GetType() != typeof (Vector3I) && obj.GetType() != typeof (Vector3)))
            {
                return false;
            }

            if (obj.GetType() == typeof (Vector3))
            {
                Vector3 vector3 = (Vector3) obj;
                // Float components are compared against the ints exactly, so a Vector3 of (1.5, 2,
                // 3) never matches, and a Vector3I can equal a Vector3 while their hash codes
                // differ.
                return _x == vector3.X && _y == vector3.Y && _z == vector3.Z;
            }
            vector3Int = (Vector3I) obj;
            return (vector3Int.X == _x && vector3Int.Y == _y && vector3Int.Z == _z);
        }

        /// <summary>
        ///     Default hashcode function.
        /// </summary>
        /// <returns> A hash built from x,y,z. </returns>
        public override int GetHashCode()
        {
            // Each step multiplies by 53 and adds an axis, so (1, 2, 3) gives
            // ((41*53+1)*53+2)*53+3 = 6104542. Large values wrap silently in the default unchecked
            // context.
            int code = 41;
            code = code*53 + X;
            code = code*53 + Y;
            code = code*53 + Z;
            return code;
        }

        /// <summary>
        ///     Prints out a friendly version of the struct.
        /// </summary>
        /// <returns> A text form holding x,y,z. </returns>
        public override string ToString()
        {
            // The text is assembled from decoded pieces around X, Y and Z; the same piece is
            // reused between X and Y and between Y and Z.
            return StringDecoder.DecodeString(388776462) + X + StringDecoder.DecodeString(388776694) + Y + StringDecoder.DecodeString(388776694) + Z + StringDecoder.DecodeString(388776702);
        }
    }
}
