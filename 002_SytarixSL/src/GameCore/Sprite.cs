using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    /// Base for drawable game objects: a control whose template is loaded from the embedded
    /// Sprite.xml and must expose an image and three named transforms.
    /// </summary>
    public abstract class Sprite : Control, IGameObject
    {
        private const string SpriteImageName = "spriteImage";
        private const string SpriteTranslationName = "spriteTranslation";
        private const string SpriteRotationName = "spriteRotation";
        private const string SpriteScaleName = "spriteScale";

        /// <summary>
        /// The position of the origin point
        /// </summary>
        private Point _position;

        /// <summary>
        /// The origin point
        /// </summary>
        private Point _origin;

        /// <summary>
        /// Initializes a new instance of the Sprite class.
        /// </summary>
        public Sprite()
        {
            // The template is applied right away so the template parts are resolved before any
            // derived constructor or caller uses them.
            this.Template = (ControlTemplate)XamlReader.Load(ResourceHelper.GetResourceString(typeof(Sprite), "Sprite.xml"));
            ApplyTemplate();
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"></see>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Each required part is checked by name; a template without any of them fails during
            // construction instead of failing later with a null reference.
            SpriteImage = GetTemplateChild(SpriteImageName) as Image;
            if (SpriteImage == null)
            {
                throw new Exception(string.Format("Template must contain an Image element named '{0}'", SpriteImageName));
            }

            SpriteTranslation = GetTemplateChild(SpriteTranslationName) as TranslateTransform;
            if (SpriteTranslation == null)
            {
                throw new Exception(string.Format("Template must contain an Transform element named '{0}'", SpriteTranslationName));
            }

            SpriteRotation = GetTemplateChild(SpriteRotationName) as RotateTransform;
            if (SpriteRotation == null)
            {
                throw new Exception(string.Format("Template must contain an Transform element named '{0}'", SpriteRotationName));
            }

            SpriteScale = GetTemplateChild(SpriteScaleName) as ScaleTransform;
            if (SpriteScale == null)
            {
                throw new Exception(string.Format("Template must contain an Transform element named '{0}'", SpriteScaleName));
            }
        }

        #region Public Properties

        /// <summary>
        /// Gets or sets the origin point
        /// </summary>
        public Point Origin
        {
            set
            {
                _origin = value;
                // RenderTransformOrigin is relative, so Width and Height must be set before
                // Origin. For example, an origin of (16, 32) on a 32x64 sprite gives (0.5, 0.5).
                // If the size is unset (NaN) or zero, the result is not a usable ratio.
                this.RenderTransformOrigin = new Point(_origin.X / Width, _origin.Y / Height);
            }

            get
            {
                return _origin;
            }
        }

        /// <summary>
        /// Gets or sets the position of the origin point
        /// </summary>
        public Point Position
        {
            set
            {
                _position = value;
                // Canvas coordinates are for the top-left corner, so the origin offset is
                // subtracted. Setting Origin after Position does not move the sprite until
                // Position is set again.
                Canvas.SetLeft(this, _position.X - _origin.X);
                Canvas.SetTop(this, _position.Y - _origin.Y);
            }

            get
            {
                return _position;
            }
        }

        #endregion Public Properties

        #region Template Properties

        /// <summary>
        /// Gets a reference to the image control in the template
        /// </summary>
        protected Image SpriteImage
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a reference to the TranslateTransform element in the control template.  
        /// If the element does not exist in the control template it will not be returned.
        /// </summary>
        protected TranslateTransform SpriteTranslation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a reference to the RotateTransform element in the control template.  
        /// If the element does not exist in the control template it will not be returned.
        /// </summary>
        protected RotateTransform SpriteRotation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a reference to the ScaleTransform element in the control template.  
        /// If the element does not exist in the control template it will not be returned.
        /// </summary>
        protected ScaleTransform SpriteScale
        {
            get;
            private set;
        }

        #endregion Template Properties

        #region IGameObject Members

        /// <summary>
        /// When overridden in a derived class, updates the game object during a frame
        /// </summary>
        /// <param name="elapsedTime">The elapsed time since the last frame</param>
        public virtual void Update(double elapsedTime)
        {
        }

        #endregion
    }
}
