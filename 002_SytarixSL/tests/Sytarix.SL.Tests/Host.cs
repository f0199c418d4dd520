using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Sytarix.SL.GameCore;
using Xunit;

// The application, the keyboard and the frame loop are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sytarix.SL.Tests
{
    /// <summary>
    /// The host's part for the tests: one application whose root canvas holds a layout canvas,
    /// and small textures made in code.
    /// </summary>
    internal static class Host
    {
        public const int White = unchecked((int)0xFFFFFFFF);
        public const int Red = unchecked((int)0xFFFF0000);

        public static readonly Canvas Root = new Canvas();
        public static readonly Canvas Layout = new Canvas();

        static Host()
        {
            Root.Children.Add(Layout);
            new Application { RootVisual = Root };
        }

        public static Texture Solid(int width, int height, int color)
        {
            Texture texture = new Texture(width, height);
            for (int i = 0; i < texture.Pixels.Length; i++)
                texture.Pixels[i] = color;
            return texture;
        }

        /// <summary>
        /// A strip of frames of 2x2 pixels, frame i filled with the value i + 1.
        /// </summary>
        public static TextureFrameSet Strip(int frames)
        {
            Texture sheet = new Texture(frames * 2, 2);
            for (int i = 0; i < sheet.Pixels.Length; i++)
                sheet.Pixels[i] = (i % sheet.Width) / 2 + 1;
            return new TextureFrameSet(sheet.Bitmap, 2, 2, frames, 0, 0) { FrameRate = 10 };
        }

        /// <summary>
        /// The pixels shown by the image that is a templated control's part.
        /// </summary>
        public static int[] ImagePixels(DependencyObject image)
        {
            return ((WriteableBitmap)((Image)image).Source).Pixels;
        }

        public static DependencyObject TemplateRoot(Control control)
        {
            return VisualTreeHelper.GetChild(control, 0);
        }
    }
}
