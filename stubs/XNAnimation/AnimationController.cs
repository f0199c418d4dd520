// Stand-in for the third-party XNAnimation library, which cannot be had here.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace XNAnimation.Controllers
{
    /// <summary>
    /// Plays one clip at a time: StartClip rewinds to its start, Update advances the time and wraps
    /// it by the clip's duration. The clips carry no keyframes, so every bone stays in its bind pose
    /// and its skinning transform is the parent transform given to Update.
    /// </summary>
    public class AnimationController
    {
        private AnimationClip clip;
        private TimeSpan time;

        public AnimationController(IList<string> skeletonBones)
        {
            SkinnedBoneTransforms = new Matrix[skeletonBones.Count];
            for (int i = 0; i < SkinnedBoneTransforms.Length; i++) SkinnedBoneTransforms[i] = Matrix.Identity;
        }

        public Matrix[] SkinnedBoneTransforms { get; }

        public void StartClip(AnimationClip animationClip)
        {
            clip = animationClip;
            time = TimeSpan.Zero;
        }

        public void Update(TimeSpan elapsedTime, Matrix parent)
        {
            if (clip == null) return;

            time += elapsedTime;
            if (clip.Duration > TimeSpan.Zero) time = TimeSpan.FromTicks(time.Ticks % clip.Duration.Ticks);
            else time = TimeSpan.Zero;

            for (int i = 0; i < SkinnedBoneTransforms.Length; i++) SkinnedBoneTransforms[i] = parent;
        }
    }
}
