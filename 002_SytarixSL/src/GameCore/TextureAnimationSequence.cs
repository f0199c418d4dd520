/*
 * Steps through a TextureFrameSet at FrameSet.FrameRate times FrameRateMultiplier frames per
 * second. It either wraps to frame 0 or, when AutoReverse is set, runs back and forth, and it
 * raises NewFrame on each step.
 */
using System;
using System.Collections.Generic;

namespace Sytarix.SL.GameCore
{
    public class TextureAnimationSequence : IGameObject
    {
        private List<TextureFrameSet> _frameSets = new List<TextureFrameSet>();
        private double _frameTimer;
        private int _currentFrame;
        private int _frameIncrement = 1;
        private Texture _currentTexture;

        public TextureAnimationSequence(TextureFrameSet frameSet)
        {
            FrameSet = frameSet;
            // Shows the first frame before any Update, and throws at once if frameSet is null.
            _currentTexture = frameSet.GetFrame(0);
            FrameRateMultiplier = 1;
        }

        public TextureFrameSet FrameSet
        {
            get;
            set;
        }

        public double FrameRateMultiplier
        {
            get;
            set;
        }

        public int CurrentFrame
        {
            get
            {
                return _currentFrame;
            }
        }

        public Texture CurrentTexture
        {
            get
            {
                return _currentTexture;
            }
        }

        public virtual void Update(double elapsedTime)
        {
            if (FrameSet != null)
            {
                _frameTimer += elapsedTime;

                // Advances at most one frame per call; for example, FrameRate 10 with multiplier 2
                // steps every 0.05 s. A rate or multiplier of 0 gives an infinite interval, so the
                // frame never changes.
                if (_frameTimer >= 1d / (FrameSet.FrameRate * FrameRateMultiplier))
                {
                    if (!FrameSet.AutoReverse)
                    {
                        _currentFrame = (_currentFrame + 1) % FrameSet.FrameCount;
                    }
                    else
                    {
                        // With 4 frames the order runs 0,1,2,3,2,1,0,1: reaching 4 or -1 flips the
                        // direction before the step.
                        int nextFrame = _currentFrame + _frameIncrement;
                        if (nextFrame == FrameSet.FrameCount || nextFrame < 0)
                        {
                            _frameIncrement *= -1;
                        }

                        // A single frame is both ends, so the modulo keeps it at frame 0.
                        _currentFrame = (_currentFrame + _frameIncrement) % FrameSet.FrameCount;
                    }

                    // Handlers run before CurrentTexture changes, so they see the new CurrentFrame
                    // but the previous texture.
                    OnNewFrame(EventArgs.Empty);

                    _frameTimer -= 1d / FrameSet.FrameRate;
                    _currentTexture = FrameSet.GetFrame(_currentFrame);

                    _frameTimer = 0;
                }
            }
        }

        public event EventHandler<EventArgs> NewFrame;

        protected virtual void OnNewFrame(EventArgs e)
        {
            if (NewFrame != null)
                NewFrame(this, e);
        }
    }
}
