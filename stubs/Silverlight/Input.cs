// Stands in for Silverlight (System.Windows.Input), the host that loads 002_SytarixSL and cannot
// be had here: the key type and the key event that the Sytarix files use.
namespace System.Windows.Input
{
    /// <summary>
    /// The keys a host of the examples presses; every value is below 256.
    /// </summary>
    public enum Key
    {
        None,
        Space,
        Left,
        Up,
        Right,
        Down
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; private set; }
    }
}
