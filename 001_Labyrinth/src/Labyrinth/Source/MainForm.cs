/*
 * Reads a grid of 0 and 1 cells from the text file named by the first argument, then shows it in a
 * fixed-size window that paints a prepared bitmap. The constructor reads the data before preparing
 * the output, and only then sizes the window from imageSize.
 */
using System;
using System.Drawing;
using System.IO;
using System.Drawing.Drawing2D;
using System.Windows.Forms;


namespace Labyrinth.Source
{
    public partial class MainForm : Form
    {
        private const int MaxSize = 600;
        private SIZE fieldSize, imageSize;
        private int[,] field0, field1, field2;
        private Bitmap image;

        private struct SIZE
        {
            public int x, y;
        }

        private void ReadData(string fileName)
        {
            using StreamReader sr = new StreamReader(fileName);
            string data = sr.ReadLine();  //Read first line - data, contains field size
            // The header is split into at most two parts: the first number is the row count (y),
            // the second the column count (x), so "3 4" gives x=4, y=3.
            string[] size = data.Split(" ".ToCharArray(),2);
            fieldSize.x = int.Parse(size[1]);
            fieldSize.y = int.Parse(size[0]);
            field0 = new int[fieldSize.x, fieldSize.y];

            //read second part of the file
            data = sr.ReadToEnd();
            int n = 0;
            // Every character other than '0' or '1' is skipped, so spaces and line breaks are
            // ignored. Cells fill row by row: with x=4, the sixth digit (n=5) goes to [1,1].
            for (int i = 0; i < data.Length; i++ )
            {
                int value = -1;
                if (data[i] == '0') { value = 0; }
                if (data[i] == '1') { value = 1; }
                if (value >=0 )
                {                    
                    field0[n % fieldSize.x, n / fieldSize.x] = value;
                    n++;
                }
            }            
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawImage(image, 10,10);
        }

        public MainForm(string fileName)
        {
            ReadData(fileName);
            PrepareOutput();
            
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedSingle;
            // The extra 20 pixels give a 10-pixel margin on each side, matching the drawing offset
            // in OnPaint.
            ClientSize = new Size(imageSize.x+20, imageSize.y+20);
            MaximizeBox = false;


        }

        private static void Main(string[] args)
        {
            try
            {
            // With no argument, args[0] throws, and the handler below reports it in a message box.
            Application.Run(new MainForm(args[0]));
            }
            catch (Exception e)
            {
                MessageBox.Show("Exception had been thrown [" + e.Message + "]");
            }
        }
    }
}
