// Stands in for Silverlight (System.Windows.Media.Imaging), the host that loads 002_SytarixSL and
// cannot be had here: bitmaps as arrays of ARGB ints (alpha in the top byte), decoded from image
// files by the StbImageSharp package.
using System;
using System.IO;
using StbImageSharp;

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal int[] PixelData = Array.Empty<int>();

        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }
    }

    public enum BitmapCreateOptions
    {
        None
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapCreateOptions CreateOptions { get; set; }

        public void SetSource(Stream streamSource)
        {
            ImageResult image = ImageResult.FromStream(streamSource, ColorComponents.RedGreenBlueAlpha);
            byte[] rgba = image.Data;
            int[] pixels = new int[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
            {
                int o = i * 4;
                pixels[i] = (rgba[o + 3] << 24) | (rgba[o] << 16) | (rgba[o + 1] << 8) | rgba[o + 2];
            }

            PixelData = pixels;
            PixelWidth = image.Width;
            PixelHeight = image.Height;
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            PixelData = new int[pixelWidth * pixelHeight];
        }

        /// <summary>
        /// Copies the source's pixels; later changes to either do not reach the other.
        /// </summary>
        public WriteableBitmap(BitmapSource source)
            : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.PixelData, PixelData, PixelData.Length);
        }

        public int[] Pixels
        {
            get { return PixelData; }
        }

        /// <summary>
        /// Asks for a redraw of the images showing this bitmap; with no screen here, the next
        /// reader of Pixels sees the change anyway.
        /// </summary>
        public void Invalidate()
        {
        }
    }
}
