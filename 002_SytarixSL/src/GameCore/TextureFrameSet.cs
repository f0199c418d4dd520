using System;
using System.Windows.Media.Imaging;
using Sytarix.SL;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    /// Cuts a sprite sheet into per-frame textures once, up front, so playback only swaps images.
    /// </summary>
    public class TextureFrameSet
    {
        private Texture _spriteSheet;
        private Texture[] _frames;
        private int _sheetWidth;
        private int _sheetHeight;

        /// <summary>
        /// Initializes a new instance of the TextureFrameset class.
        /// </summary>
        /// <param name="spriteSheetSource">The sprite sheet source image</param>
        /// <param name="frameWidth">The width of a frame</param>
        /// <param name="frameHeight">The height of a frame</param>
        /// <param name="frameCount">The number of frames to extract from the sheet</param>
        /// <param name="offsetX">The X offset relative to the top left of the sheet</param>
        /// <param name="offsetY">The Y offset relative to the top left of the sheet</param>
        public TextureFrameSet(BitmapSource spriteSheetSource, int frameWidth, int frameHeight, int frameCount, int offsetX, int offsetY)
        {
            _spriteSheet = new Texture(spriteSheetSource);
            // Frames are copied out of the sheet here, so later changes to the sheet do not affect
            // them.
            BuildFrames(BuildRectangles(frameWidth, frameHeight, frameCount, offsetX, offsetY));
        }

        /// <summary>
        /// Initializes a new instance of the TextureFrameset class.
        /// </summary>
        /// <param name="spriteSheetSource">The sprite sheet source image</param>
        /// <param name="frameRectangles">An array of rectangles indicating the position on the sprite sheet to pull the textures</param>
        public TextureFrameSet(BitmapSource spriteSheetSource, params IntegerRect[] frameRectangles)
        {
            _spriteSheet = new Texture(spriteSheetSource);
            BuildFrames(frameRectangles);
        }

        private IntegerRect[] BuildRectangles(int frameWidth, int frameHeight, int frameCount, int offsetX, int offsetY)
        {
            // Frames lie in one horizontal strip. For example, width 32, offset 8 places frame 2
            // at x = 8 + 64 = 72. Frames that run past the sheet's edge make GetTexture throw.
            IntegerRect[] rects = new IntegerRect[frameCount];
            for (int frameIndex = 0; frameIndex < frameCount; frameIndex++)
                rects[frameIndex] = new IntegerRect(offsetX + (frameIndex * frameWidth), offsetY, frameWidth, frameHeight);

            return rects;
        }

        /// <summary>
        /// Initialize the texture array
        /// </summary>
        /// <param name="frameRectangles">Array of rectangles that represent the frames</param>
        private void BuildFrames(IntegerRect[] frameRectangles)
        {
            _sheetWidth = _spriteSheet.Width;
            _sheetHeight = _spriteSheet.Height;

            _frames = new Texture[frameRectangles.Length];
            for (int frameIndex = 0; frameIndex < frameRectangles.Length; frameIndex++)
            {
                _frames[frameIndex] = BuildFrame(frameRectangles[frameIndex]);
            }
        }

        /// <summary>
        /// Builds a frame texture from a frame rectangle
        /// </summary>
        /// <param name="frameRectangle">A frame rectangle</param>
        /// <returns>The built frame</returns>
        private Texture BuildFrame(IntegerRect frameRectangle)
        {
            // Each frame gets its own bitmap sized to its rectangle.
            Texture frame = new Texture(new WriteableBitmap(frameRectangle.Width, frameRectangle.Height));
            _spriteSheet.GetTexture(frame, frameRectangle.X, frameRectangle.Y, frameRectangle.Width, frameRectangle.Height);
            return frame;
        }

        public Texture GetFrame(int frameNumber)
        {
            // The modulo wraps out-of-range frame numbers. A set with no frames makes this divide
            // by zero, and a negative number still throws.
            return _frames[frameNumber % _frames.Length];
        }

        public int FrameCount
        {
            get
            {
                return _frames.Length;
            }
        }

        /// <summary>
        /// Gets the frame rate of the animation
        /// </summary>
        public int FrameRate
        {
            set;
            get;
        }

        /// <summary>
        /// Gets a value indicating whether the animation returns from the last frame to the first, or loops from the last frame to the first
        /// </summary>
        public bool AutoReverse
        {
            get;
            set;
        }

        /// <summary>
        /// Gets a value indicating whether the animation should be flipped horizontally
        /// </summary>
        public bool FlipHorizontal
        {
            get;
            set;
        }
    }
}
