public sealed partial class GameSettings
{
    public enum ShadowMode
    {
        /// <summary>
        /// The only value, so a default ShadowMode is Noisy.
        /// </summary>
        Noisy
    }
}
