using System.Drawing;
using System.IO;
using System.Reflection;
using Labyrinth.Source;
using Xunit;

namespace MazeViewer.Tests
{
    // The viewer is a WinForms form: run under a display (xvfb-run -a).
    public class MainFormTests
    {
        // Opens the form on a maze file holding `text`, as Main does; returns its drawn image.
        private static Bitmap Open(string text, out Size clientSize)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, text);
            try
            {
                using (MainForm form = new MainForm(file))
                {
                    clientSize = form.ClientSize;
                    Bitmap image = (Bitmap)typeof(MainForm)
                        .GetField("image", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    return new Bitmap(image);
                }
            }
            finally { File.Delete(file); }
        }

        private static bool IsDark(Bitmap image, int cell, int column, int row)
        {
            Color c = image.GetPixel(column * cell + cell / 2, row * cell + cell / 2);
            return c.GetBrightness() < 0.5f;
        }

        [Fact]
        public void FieldIsScaledByAWholeCellSizeSoTheLargerSideFits600()
        {
            // 9 wide, 7 high: 600 / 9 = 66 px a cell, drawn 594 x 462, shown with a 10 px margin.
            string maze = "7 9\n"
                + "1 1 1 1 1 1 1 1 1\n"
                + "0 0 0 0 0 0 0 0 1\n"
                + "1 1 1 1 1 1 1 0 1\n"
                + "1 0 0 0 0 0 0 0 1\n"
                + "1 0 1 1 1 1 1 1 1\n"
                + "1 0 0 0 0 0 0 0 0\n"
                + "1 1 1 1 1 1 1 1 0\n";
            Bitmap image = Open(maze, out Size client);

            Assert.Equal(new Size(594 + 20, 462 + 20), client);
            Assert.Equal(new Size(594, 462), image.Size);
            Assert.True(IsDark(image, 66, 2, 0));    // wall
            Assert.False(IsDark(image, 66, 0, 1));   // passage
            Assert.True(IsDark(image, 66, 8, 4));    // wall in the last column
            Assert.False(IsDark(image, 66, 8, 6));   // passage in the far corner
            Assert.False(IsDark(image, 66, 7, 2));   // passage inside a wall row
        }

        [Fact]
        public void HeaderIsHeightThenWidthAndCellsFillRowByRowSkippingSeparators()
        {
            // 2 high, 3 wide; the cells' line breaks don't follow the rows and other characters
            // separate them: rows are 1 0 0 / 1 1 0.
            Bitmap image = Open("2 3\n1,0\n0;1 x\t1\n0", out Size client);

            Assert.Equal(new Size(600 + 20, 400 + 20), client);
            bool[,] dark = { { true, false, false }, { true, true, false } };
            for (int row = 0; row < 2; row++)
                for (int column = 0; column < 3; column++)
                    Assert.Equal(dark[row, column], IsDark(image, 200, column, row));
        }
    }
}
