/*
 * Shows a fixed rectangle cut from a sprite-sheet texture. Changing the sheet or the rectangle
 * immediately crops a new texture with GetTexture and pushes it to SpriteImage. When the template
 * is applied, the crop is run again, so values set before the template existed still reach the
 * image. Update does nothing.
 */
using System.Windows.Controls;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    ///  Represents a 2D drawable and controllable object in a game.
    /// </summary>
    public class StaticSprite : Sprite, IGameObject
    {
        private Texture _spriteSheet;
        private IntegerRect _sourceRectange;
        /// <summary>
        /// The cropped region last produced. It is kept when the sheet is null or the rectangle is
        /// empty.
        /// </summary>
        private Texture _currentBitmap;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Runs after the base template step, so a sheet and rectangle set earlier, while
            // SpriteImage was still null, get displayed.
            UpdateCurrentBitmap();
        }

        /// <summary>
        /// Gets or sets the sprite sheet used to represent this sprite.
        /// </summary>
        public Texture SpriteSheet
        {
            get { return _spriteSheet; }
            set
            {
                _spriteSheet = value;
                UpdateCurrentBitmap();
            }
        }

        public IntegerRect SourceRectangle
        {
            get { return _sourceRectange; }
            set { _sourceRectange = value; UpdateCurrentBitmap(); }
        }

        private void UpdateCurrentBitmap()
        {
            // Both a sheet and a non-empty rectangle are required. Otherwise the previously shown
            // bitmap stays in place.
            if (SpriteSheet != null && !SourceRectangle.IsEmpty())
            {
                _currentBitmap = SpriteSheet.GetTexture(_sourceRectange.X, _sourceRectange.Y, _sourceRectange.Width, _sourceRectange.Height);

                if (SpriteImage != null)
                {
                    SpriteImage.Source = _currentBitmap;
                }
            }
        }

        #region IGameObject Members

        /// <summary>
        /// Left empty because the sprite's image changes only when its properties are set.
        /// </summary>
        void IGameObject.Update(double elapsedTime)
        {
        }

        #endregion
    }
}
