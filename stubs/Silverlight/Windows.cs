// Stands in for Silverlight (System.Windows), the host that loads 002_SytarixSL and cannot be had
// here: only the members the Sytarix files call, plus hooks through which a host raises events.
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }

    public struct Size
    {
        public Size(double width, double height)
            : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }
        public double Height { get; set; }
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        internal ExceptionRoutedEventArgs(Exception errorException)
        {
            ErrorException = errorException;
        }

        public Exception ErrorException { get; private set; }
    }

    /// <summary>
    /// Base of everything a XAML text can hold.
    /// </summary>
    public class DependencyObject
    {
        /// <summary>
        /// Takes an element written inside this one in XAML (its content).
        /// </summary>
        internal virtual void AddContent(object content)
        {
            throw new InvalidOperationException(GetType().Name + " takes no content");
        }
    }

    public class UIElement : DependencyObject
    {
        public UIElement()
        {
            Opacity = 1;
        }

        public double Opacity { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public Media.Transform RenderTransform { get; set; }

        // Canvas.Left and Canvas.Top attached to this element.
        internal double CanvasLeft;
        internal double CanvasTop;

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event RoutedEventHandler LostFocus;

        internal virtual IList<UIElement> VisualChildren
        {
            get { return Array.Empty<UIElement>(); }
        }

        /// <summary>Host hook: a key goes down while this element has the focus.</summary>
        public void RaiseKeyDown(Key key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        /// <summary>Host hook: a key comes up while this element has the focus.</summary>
        public void RaiseKeyUp(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }

        /// <summary>Host hook: this element loses the focus.</summary>
        public void RaiseLostFocus()
        {
            LostFocus?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        public FrameworkElement()
        {
            Width = double.NaN;
            Height = double.NaN;
        }

        public double Width { get; set; }
        public double Height { get; set; }

        public event RoutedEventHandler Loaded;

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>Host hook: the element has been put into the shown tree.</summary>
        public void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }
    }
}
