/*
 * An integer x/y pair with an Empty value at the origin; IsZero reports whether both coordinates
 * are 0.
 */
namespace Sytarix.SL
{
    public struct IntegerPoint
    {
        public static IntegerPoint Empty = new IntegerPoint(0, 0);

        public IntegerPoint(int x, int y)
            : this()
        {
            X = x;
            Y = y;
        }

        public bool IsZero()
        {
            return (X == 0 && Y == 0);
        }

        public int X
        {
            get;
            set;
        }

        public int Y
        {
            get;
            set;
        }
    }
}
