/*
 * Wraps a fixed set of hidden MediaElement controls as numbered sound channels that a game loads,
 * plays and stops by index. The constructor builds every channel up front and attaches each one to
 * the page's visual tree, so it has to run after the application's root visual exists and has a
 * Panel as its first child. Later calls only switch sources and restart playback on those shared
 * elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    /// Provides methods and properties for playing sound in a game.
    /// </summary>
    public class Audio
    {
        /// <summary>
        /// One element per channel; any index outside 0 to channels − 1 throws
        /// IndexOutOfRangeException in the methods below.
        /// </summary>
        private MediaElement[] _channels;

        /// <summary>
        /// Checked only when a channel starts playing, so setting it does not silence sounds that
        /// are already playing.
        /// </summary>
        public bool Mute { get; set; }

        public Audio(int channels)
        {
            Mute = false;

            _channels = new MediaElement[channels];

            for (int i = 0; i != channels; i++)
            {
                _channels[i] = new MediaElement();
                _channels[i].AutoPlay = false;
                // Zero opacity and no auto-play keep the element invisible and silent until
                // PlayChannel is called.
                _channels[i].Opacity = 0;
                _channels[i].BufferingTime = TimeSpan.Zero;

                // The cast throws InvalidCastException if the root's first child is not a Panel.
                Panel p = (Panel)VisualTreeHelper.GetChild(Application.Current.RootVisual, 0);
                p.Children.Add(_channels[i]);

                _channels[i].MediaFailed += new EventHandler<ExceptionRoutedEventArgs>(Audio_MediaFailed);
                _channels[i].MediaEnded += new RoutedEventHandler(Audio_MediaEnded);
            }
        }

        private void Audio_MediaEnded(object sender, RoutedEventArgs e)
        {
        }

        private void Audio_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
        }

        public void SetChannelAudio(int channel, string name)
        {
            // RelativeOrAbsolute accepts both package-relative paths and full URIs. Setting the
            // source does not start playback.
            _channels[channel].Source = new Uri(name, UriKind.RelativeOrAbsolute);
        }

        public void PlayChannel(int channel)
        {
            if (!Mute)
            {
                // Stopping first rewinds the element, so a sound that is still playing restarts
                // from the beginning.
                _channels[channel].Stop();
                _channels[channel].Play();
            }
        }

        public void StopChannel(int channel)
        {
            _channels[channel].Stop();
        }

        public void StopAll()
        {
            foreach (MediaElement me in _channels)
            {
                me.Stop();
            }
        }
    }
}
