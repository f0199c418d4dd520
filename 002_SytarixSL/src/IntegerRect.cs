/*
 * An integer rectangle given by its top-left corner and its size.
 */
namespace Sytarix.SL
{
    public struct IntegerRect
    {
        public static IntegerRect Empty = new IntegerRect(0, 0, 0, 0);

        public IntegerRect(int x, int y, int width, int height)
            : this()
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        /// <summary>
        /// True only when all four fields are zero, so a 0 by 0 rectangle at (5, 5) is not empty.
        /// </summary>
        public bool IsEmpty()
        {
            return X == 0 && Y == 0 && Width == 0 && Height == 0;
        }

        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
