using System;
using System.Drawing;


namespace Labyrinth.Source
{
    public partial class MainForm
    {
        private void PrepareOutput()
        {
            // A whole number of pixels per cell, so that the larger side of the field fits MaxSize.
            int cell = MaxSize / Math.Max(fieldSize.x, fieldSize.y);
            imageSize.x = fieldSize.x * cell;
            imageSize.y = fieldSize.y * cell;

            image = new Bitmap(imageSize.x, imageSize.y);
            using (Graphics g = Graphics.FromImage(image))
            {
                for (int x = 0; x < fieldSize.x; x++)
                {
                    for (int y = 0; y < fieldSize.y; y++)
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
