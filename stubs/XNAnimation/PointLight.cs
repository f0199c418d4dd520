// Stand-in for the third-party XNAnimation library, which cannot be had here.
using Microsoft.Xna.Framework;

namespace XNAnimation.Effects
{
    public enum EnabledLights
    {
        One
    }

    public class PointLight
    {
        public Vector3 Color { get; set; }
        public Vector3 Position { get; set; }
    }
}
