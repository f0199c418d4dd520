/*
 * Models an object in a ray-cast map that has a position, a facing angle, a vertical height and a
 * set of named animations. Each animation holds one texture sequence per view, and the full turn
 * of 2π is split evenly across those views. Choosing an animation or a view selects the active
 * sequence. Update advances that sequence, and Texture exposes its current frame. Movement is
 * handed off to the owning RayCastMap, so Map must be assigned before MoveForward or MoveBackward
 * is called.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Sytarix.SL.GameCore.RayCaster
{
    public class RayCastObject : IGameObject
    {
        string _currentAnimation;
        int _animationView;
        TextureAnimationSequence _currentSequence;
        double _angle;
        RayCastMap _map;
        RayCastCell _cell;
        Dictionary<string, TextureAnimationSequence[]> _animatedViews = new Dictionary<string, TextureAnimationSequence[]>();
        /// <summary>
        /// Starts at one full turn, which matches a single view, until an animation is chosen.
        /// </summary>
        double _angleFactor = Math.PI * 2;

        public event EventHandler PositionChanged;
        Point _position;

        /// <summary>
        /// The null check lets the event fire safely when there are no subscribers.
        /// </summary>
        protected virtual void OnPositionChanged(EventArgs e)
        {
            if (PositionChanged != null)
            {
                PositionChanged(this, e);
            }
        }

        public RayCastMap Map
        {
            get { return _map; }
            internal set { _map = value; }
        }

        public void MoveForward(double distance)
        {
            Move(distance);
        }

        public void MoveBackward(double distance)
        {
            Move(-distance);
        }

        void Move(double distance)
        {
            // Throws NullReferenceException if the object has not been placed on a map.
            this.Map.MoveObject(this, distance);
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name. The array's length becomes
        /// ViewCount for that animation.
        /// </summary>
        public void AddAnimation(string name, params TextureAnimationSequence[] animatedViews)
        {
            _animatedViews.Add(name, animatedViews);
        }

        public RayCastCell Cell
        {
            get { return _cell; }
            internal set { _cell = value; }
        }

        public string CurrentAnimation
        {
            get { return _currentAnimation; }
            set
            {
                // A null name throws ArgumentNullException from ContainsKey before this check
                // runs.
                if (!_animatedViews.ContainsKey(value))
                {
                    throw new ArgumentException("Invalid animation");
                }

                _currentAnimation = value;
                // Keeps the current view index, so switching to an animation with fewer views than
                // that index throws IndexOutOfRangeException.
                _currentSequence = _animatedViews[_currentAnimation][_animationView];

                // Angle covered by each view. For example, 8 views give 2π / 8 ≈ 0.785 rad.
                _angleFactor = Math.PI * 2 / ViewCount;
            }
        }

        public int AnimationView
        {
            get { return _animationView; }
            set
            {
                _animationView = value;
                // Requires CurrentAnimation to be set first, because a null key throws
                // ArgumentNullException.
                _currentSequence = _animatedViews[_currentAnimation][_animationView];
                _angleFactor = Math.PI * 2 / ViewCount;
            }
        }

        public double Angle
        {
            get { return _angle; }
            set
            {
                _angle = value;

                // Wraps by at most one turn, so inputs in [−2π, 4π) land in [0, 2π). For example,
                // −0.5 becomes 2π − 0.5 ≈ 5.78.
                if (_angle < 0)
                {
                    _angle += Math.PI * 2;
                }
                else if (_angle >= Math.PI * 2)
                {
                    _angle -= Math.PI * 2;
                }
            }
        }

        public Point Position
        {
            get { return _position; }
            set
            {
                // The event is raised only when a coordinate actually changes.
                if (_position.X != value.X || _position.Y != value.Y)
                {
                    _position = value;
                    OnPositionChanged(EventArgs.Empty);
                }
            }
        }

        public virtual Size MapScale
        {
            get { return new Size(1, 1); }
        }

        public int EyeLevel
        {
            // Height is truncated toward zero before the sum. For example, Height 2.7 and
            // CharacterHeight 32 give 34.
            get { return (int)Height + CharacterHeight; }
        }

        public double Height { get; set; }

        public int CharacterHeight { get; set; }

        public Texture Texture
        {
            get
            {
                // Null until an animation has been selected.
                if (_currentSequence == null) return null;

                return _currentSequence.CurrentTexture;
            }
        }

        public int ViewCount
        {
            get
            {
                // Throws if no animation is selected, because the key is null.
                return _animatedViews[_currentAnimation].Length;
            }
        }

        public double AngleFactor
        {
            get { return _angleFactor; }
        }

        public void Jump(double force)
        {
            // Only adds force to Height. Nothing in this class pulls it back down.
            Height += force;
        }

        public virtual void Update(double elapsedTime)
        {
            if (_currentSequence != null) _currentSequence.Update(elapsedTime);
        }
    }
}
