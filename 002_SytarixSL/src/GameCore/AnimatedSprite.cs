/*
 * Shows an animated sprite. Named sequences are registered through AnimationSequences and one is
 * picked by CurrentAnimation; each Update advances that sequence and puts its current frame into
 * the template's Image.
 */
using System.Collections.Generic;

namespace Sytarix.SL.GameCore
{
    public class AnimatedSprite : Sprite, IGameObject
    {
        private TextureAnimationManager _animations = new TextureAnimationManager();

        public Dictionary<string, TextureAnimationSequence> AnimationSequences
        {
            get
            {
                return _animations.AnimationSequences;
            }
        }

        public string CurrentAnimation
        {
            get
            {
                return _animations.CurrentAnimation;
            }
            set
            {
                _animations.CurrentAnimation = value;
            }
        }

        public TextureAnimationSequence AnimationSequence
        {
            get
            {
                // Looks up the selected name, so this throws before any animation is chosen or if
                // that entry has been removed from the dictionary.
                return _animations.AnimationSequences[CurrentAnimation];
            }
        }



        public override void Update(double elapsedTime)
        {
            if (SpriteImage != null)
            {
                _animations.Update(elapsedTime);
                // Texture converts to BitmapSource through its implicit operator, so the frame's
                // bitmap is shown directly.
                SpriteImage.Source = _animations.CurrentTexture;
            }
        }
    }
}
