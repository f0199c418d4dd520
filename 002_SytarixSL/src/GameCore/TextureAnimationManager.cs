/*
 * Keeps named animation sequences and the name of the selected one. Each Update advances only that
 * sequence and caches its frame as CurrentTexture.
 */
using System;
using System.Collections.Generic;

namespace Sytarix.SL.GameCore
{
    public class TextureAnimationManager : IGameObject
    {
        private Dictionary<string, TextureAnimationSequence> _animationSequences = new Dictionary<string, TextureAnimationSequence>();
        private string _currentAnimation;
        /// <summary>
        /// Stays null until Update runs with an animation selected.
        /// </summary>
        private Texture _currentTexture;

        public Dictionary<string, TextureAnimationSequence> AnimationSequences
        {
            get
            {
                return _animationSequences;
            }
        }

        public Texture CurrentTexture
        {
            get
            {
                return _currentTexture;
            }
        }

        public string CurrentAnimation
        {
            get
            {
                return _currentAnimation;
            }
            set
            {
                // Rejects unknown names with ArgumentException, so sequences must be registered
                // before they are selected; a null name makes ContainsKey throw.
                if (!_animationSequences.ContainsKey(value))
                    throw new ArgumentException("Invalid animation");

                _currentAnimation = value;
            }
        }

        public virtual void Update(double elapsedTime)
        {
            // Nothing advances until a name has been selected.
            if ((!string.IsNullOrEmpty(_currentAnimation)) && (_animationSequences.Count > 0))
            {
                _animationSequences[_currentAnimation].Update(elapsedTime);
                _currentTexture = _animationSequences[_currentAnimation].CurrentTexture;
            }
        }
    }
}
