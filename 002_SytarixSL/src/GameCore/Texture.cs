using System;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    /// Wraps a writeable bitmap together with its ARGB pixel array and size, for copying blocks of
    /// pixels.
    /// </summary>
    public class Texture
    {
        /// <summary>
        /// Gets or sets the underlying image bitmap
        /// </summary>
        public WriteableBitmap Bitmap
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the pixel array
        /// </summary>
        public int[] Pixels
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the width of the texture
        /// </summary>
        public int Width
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the height of the texture
        /// </summary>
        public int Height
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a new texture from a bitmap source
        /// </summary>
        /// <param name="source">The bitmap source</param>
        public Texture(BitmapSource source)
            : this(new WriteableBitmap(source))
        {
        }

        /// <summary>
        /// Creates a new texture
        /// </summary>
        /// <param name="width">The width of the texture</param>
        /// <param name="height">The height of the texture</param>
        public Texture(int width, int height)
            : this(new WriteableBitmap(width, height))
        {
        }

        /// <summary>
        /// Creates a new writeable bitmap from a bitmap
        /// </summary>
        /// <param name="bitmap"></param>
        public Texture(WriteableBitmap bitmap)
        {
            Bitmap = bitmap;
            // The pixel array is taken once. Replacing Bitmap later does not update Pixels, Width
            // or Height.
            Pixels = bitmap.Pixels;
            Width = bitmap.PixelWidth;
            Height = bitmap.PixelHeight;
        }

        /// <summary>
        /// Creates a texture from the specified resource
        /// </summary>
        /// <param name="resourceName">The name of the resource</param>
        /// <returns>The newly created texture</returns>
        public static Texture LoadFromResource(string resourceName)
        {
            BitmapImage image = new BitmapImage();
            // CreateOptions None makes the image decode immediately, so the pixel size is known
            // once SetSource returns.
            image.CreateOptions = BitmapCreateOptions.None;
            image.SetSource(ResourceHelper.GetResourceStream(resourceName));

            return new Texture(image);
        }

        public static Texture LoadFromResource(Type type, string resourceName)
        {
            BitmapImage image = new BitmapImage();
            image.CreateOptions = BitmapCreateOptions.None;
            image.SetSource(ResourceHelper.GetResourceStream(type, resourceName));

            return new Texture(image);
        }

        public static Texture LoadFromResource(Assembly assembly, string resourceName)
        {
            BitmapImage image = new BitmapImage();
            image.CreateOptions = BitmapCreateOptions.None;
            image.SetSource(ResourceHelper.GetResourceStream(assembly, resourceName));

            return new Texture(image);
        }

        /// <summary>
        /// Creates a texture from a portion of this texture
        /// </summary>
        /// <param name="x">The left position of the portion to pull</param>
        /// <param name="y">The top position of the portion to pull</param>
        /// <param name="width">The width of the portion to pull</param>
        /// <param name="height">The height of the portion to pull</param>
        /// <returns>The newly created texture</returns>
        public Texture GetTexture(int x, int y, int width, int height)
        {
            Texture texture = new Texture(width, height);
            GetTexture(texture, x, y, width, height);
            return texture;
        }

        /// <summary>
        /// Pulls a potion of this texture into a specified texture
        /// </summary>
        /// <param name="targetTexture">The texture that receives the portion of this texture</param>
        /// <param name="x">The left position of the portion to pull</param>
        /// <param name="y">The top position of the portion to pull</param>
        /// <param name="width">The width of the portion to pull</param>
        /// <param name="height">The height of the portion to pull</param>
        public void GetTexture(Texture targetTexture, int x, int y, int width, int height)
        {
            GetTexture(targetTexture, 0, 0, x, y, width, height);
        }

        /// <summary>
        /// Pulls a potion of this texture into a specified texture
        /// </summary>
        /// <param name="targetTexture">The texture that receives the portion of this texture</param>
        /// <param name="xoffset">The left offset of the target texture to put the portion at</param>
        /// <param name="yoffset">The top offset of the target texture to put the portion at</param>
        /// <param name="x">The left position of the portion to pull</param>
        /// <param name="y">The top position of the portion to pull</param>
        /// <param name="width">The width of the portion to pull</param>
        /// <param name="height">The height of the portion to pull</param>
        public void GetTexture(Texture targetTexture, int xoffset, int yoffset, int x, int y, int width, int height)
        {
            try
            {
                if (targetTexture == null)
                    throw new ArgumentNullException("targetTexture");

                // All bounds are checked before any pixels are copied, so a bad region throws
                // without writing anything to the target.
                if (x < 0 || x >= Width)
                    throw new ArgumentOutOfRangeException(string.Format("x:{0}", x));

                if (y < 0 || y >= Height)
                    throw new ArgumentOutOfRangeException(string.Format("y:{0}", y));

                // Width and height of zero pass the checks and copy nothing.
                if (width < 0 || x + width > Width)
                    throw new ArgumentOutOfRangeException(string.Format("width:{0}", width));

                if (height < 0 || y + height > Height)
                    throw new ArgumentOutOfRangeException(string.Format("height:{0}", height));

                // The offset must be inside the target even when the copied width is zero, so an
                // empty copy into an empty texture still throws.
                if (xoffset < 0 || xoffset >= targetTexture.Width)
                    throw new ArgumentOutOfRangeException(string.Format("xoffset:{0}", xoffset));

                if (yoffset < 0 || yoffset >= targetTexture.Height)
                    throw new ArgumentOutOfRangeException(string.Format("yoffset:{0}", yoffset));

                if (xoffset + width > targetTexture.Width)
                    throw new ArgumentOutOfRangeException(string.Format("width:{0}", width));

                if (yoffset + height > targetTexture.Height)
                    throw new ArgumentOutOfRangeException(string.Format("height:{0}", height));
            }
            catch (Exception)
            {
                throw;
            }

            int[] sourcePixels = Pixels;
            int[] destPixels = targetTexture.Pixels;

            // Offsets are in pixels, and the Skip and Jump values below are in bytes, because
            // BlockCopy counts bytes and each int pixel takes 4 bytes.
            int sourceOffset = x + (y * Width);
            int destOffset = xoffset + (yoffset * targetTexture.Width);

            int sourceSkip = sourceOffset * 4;
            int sourceYJump = Width * 4;
            int destSkip = destOffset * 4;
            int destYJump = targetTexture.Width * 4;

            int copySize = width * 4;

            // Copies one row at a time because the rows of the source and target have different
            // strides. For example, a 32-pixel-wide region moves 128 bytes per row.
            for (int lineIndex = 0; lineIndex < height; lineIndex++)
            {
                Buffer.BlockCopy(sourcePixels, sourceSkip, destPixels, destSkip, copySize);
                sourceSkip += sourceYJump;
                destSkip += destYJump;
            }

            // Only the target is invalidated; the source pixels are only read.
            targetTexture.Bitmap.Invalidate();
        }

        public void Invalidate()
        {
            Bitmap.Invalidate();
        }

        /// <summary>
        /// Lets a texture be assigned wherever a BitmapSource is expected; a null texture throws
        /// here.
        /// </summary>
        public static implicit operator BitmapSource(Texture texture)
        {
            return texture.Bitmap;
        }
    }
}
