using System;
using System.Drawing;


namespace Labyrinth.Source
{
    public partial class MainForm
    {
        private void PrepareOutput()
        {
            // A whole number of pixels per cell, so that the larger side of the field fits MaxSize.
            int cell = MaxSize / Math.Max(size0.x, size0.y);
            size1.x = size0.x * cell;
            size1.y = size0.y * cell;

            image = new Bitmap(size1.x, size1.y);
            using (Graphics g = Graphics.FromImage(image))
            {
                for (int x = 0; x < size0.x; x++)
                {
                    for (int y = 0; y < size0.y; y++)
                    {
                        // 1 is a wall (dark), 0 a passage (light).
                        Brush brush = field0[x, y] == 1 ? Brushes.Black : Brushes.White;
                        g.FillRectangle(brush, x * cell, y * cell, cell, cell);
                    }
                }
            }
        }
    }
}
