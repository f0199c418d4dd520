// Stand-in for the third-party XNAnimation library, which cannot be had here.
using System;

namespace XNAnimation
{
    /// <summary>An animation clip: the controller plays it for Duration, then loops.</summary>
    public class AnimationClip
    {
        public TimeSpan Duration { get; set; }
    }
}
