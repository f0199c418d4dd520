// Stands in for Silverlight (System.Windows.Media), the host that loads 002_SytarixSL and cannot
// be had here: image sources, the transforms a sprite template names, the visual tree and the
// per-frame Rendering event, which the host raises through RaiseRendering.
using System;
using System.Collections.Generic;

namespace System.Windows.Media
{
    public class ImageSource : DependencyObject
    {
    }

    public class Transform : DependencyObject
    {
    }

    public class TransformGroup : Transform
    {
        public List<Transform> Children { get; } = new List<Transform>();

        internal override void AddContent(object content)
        {
            Children.Add((Transform)content);
        }
    }

    public class TranslateTransform : Transform
    {
    }

    public class RotateTransform : Transform
    {
    }

    public class ScaleTransform : Transform
    {
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            IList<UIElement> children = ((UIElement)reference).VisualChildren;
            if (childIndex < 0 || childIndex >= children.Count)
                throw new ArgumentOutOfRangeException("childIndex");

            return children[childIndex];
        }
    }

    public static class CompositionTarget
    {
        public static event EventHandler Rendering;

        /// <summary>Host hook: one frame is about to be drawn.</summary>
        public static void RaiseRendering()
        {
            Rendering?.Invoke(null, EventArgs.Empty);
        }
    }
}
