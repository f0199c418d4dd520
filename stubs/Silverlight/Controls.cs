// Stands in for Silverlight (System.Windows.Controls), the host that loads 002_SytarixSL and
// cannot be had here: templated controls, images, canvases and media elements as the Sytarix files
// use them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// The element tree that XamlReader built from a template's text, with its named parts.
    /// </summary>
    public class ControlTemplate : DependencyObject
    {
        internal UIElement Root { get; private set; }

        internal Dictionary<string, DependencyObject> Parts { get; } = new Dictionary<string, DependencyObject>();

        internal override void AddContent(object content)
        {
            if (Root != null)
                throw new InvalidOperationException("ControlTemplate holds one root element");

            Root = (UIElement)content;
        }
    }

    public class Control : FrameworkElement
    {
        private ControlTemplate _appliedTemplate;

        public ControlTemplate Template { get; set; }

        /// <summary>
        /// Makes the template's root this control's child and lets the control pick its parts;
        /// false when there is no new template to apply.
        /// </summary>
        public bool ApplyTemplate()
        {
            if (Template == null || Template == _appliedTemplate)
                return false;

            _appliedTemplate = Template;
            OnApplyTemplate();
            return true;
        }

        protected DependencyObject GetTemplateChild(string childName)
        {
            DependencyObject part = null;
            if (_appliedTemplate != null)
                _appliedTemplate.Parts.TryGetValue(childName, out part);

            return part;
        }

        internal override IList<UIElement> VisualChildren
        {
            get
            {
                if (_appliedTemplate == null || _appliedTemplate.Root == null)
                    return base.VisualChildren;

                // Every control that applies the same ControlTemplate gets this same Root instance
                // and, through GetTemplateChild, the same parts, whereas Silverlight builds a new
                // copy of the template's tree for each control.
                return new[] { _appliedTemplate.Root };
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
    }

    public class Panel : FrameworkElement
    {
        public UIElementCollection Children { get; } = new UIElementCollection();

        internal override void AddContent(object content)
        {
            Children.Add((UIElement)content);
        }

        internal override IList<UIElement> VisualChildren
        {
            get { return Children; }
        }
    }

    public class Canvas : Panel
    {
        public static void SetLeft(UIElement element, double length)
        {
            element.CanvasLeft = length;
        }

        public static void SetTop(UIElement element, double length)
        {
            element.CanvasTop = length;
        }

        public static double GetLeft(UIElement element)
        {
            return element.CanvasLeft;
        }

        public static double GetTop(UIElement element)
        {
            return element.CanvasTop;
        }
    }

    public enum MediaElementState
    {
        Closed,
        Stopped,
        Playing
    }

    /// <summary>
    /// Keeps its source and its play state; there is no sound device to play on.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        public MediaElement()
        {
            AutoPlay = true;
        }

        public bool AutoPlay { get; set; }
        public TimeSpan BufferingTime { get; set; }
        public MediaElementState CurrentState { get; private set; }

        private Uri _source;

        public Uri Source
        {
            get { return _source; }
            set
            {
                _source = value;
                // The state changes at once here: Stopped, then Playing when AutoPlay is on.
                // Silverlight instead opens the media in the background, passing through states
                // this enum lacks, and plays only once it has opened.
                CurrentState = value == null ? MediaElementState.Closed : MediaElementState.Stopped;
                if (value != null && AutoPlay)
                    Play();
            }
        }

        public event EventHandler<ExceptionRoutedEventArgs> MediaFailed;
#pragma warning disable CS0067 // no sound is played here, so none ever ends
        public event RoutedEventHandler MediaEnded;
#pragma warning restore CS0067

        public void Play()
        {
            if (_source == null)
            {
                MediaFailed?.Invoke(this, new ExceptionRoutedEventArgs(new InvalidOperationException("No source to play")));
                return;
            }

            CurrentState = MediaElementState.Playing;
        }

        public void Stop()
        {
            if (_source != null)
                CurrentState = MediaElementState.Stopped;
        }
    }
}
