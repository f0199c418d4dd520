// Stand-in for the third-party XNAnimation library, which cannot be had here.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using XNAnimation.Effects;

namespace XNAnimation
{
    /// <summary>
    /// A skinned model as loaded from content: its clips by name and its skeleton's bone names. It
    /// holds no mesh, so Draw has nothing to draw. The drawing settings are set at run time and are
    /// not part of the asset.
    /// </summary>
    public class SkinnedModel
    {
        public Dictionary<string, AnimationClip> AnimationClips { get; set; } = new Dictionary<string, AnimationClip>();
        public List<string> SkeletonBones { get; set; } = new List<string>();

        [ContentSerializerIgnore] public Matrix World { get; set; } = Matrix.Identity;
        [ContentSerializerIgnore] public Matrix View { get; set; } = Matrix.Identity;
        [ContentSerializerIgnore] public Matrix Projection { get; set; } = Matrix.Identity;
        [ContentSerializerIgnore] public Matrix[] BoneTransforms { get; set; }
        [ContentSerializerIgnore] public Vector3 DiffuseColor { get; set; }
        [ContentSerializerIgnore] public Vector3 SpecularColor { get; set; }
        [ContentSerializerIgnore] public float SpecularPower { get; set; }
        [ContentSerializerIgnore] public Vector3 AmbientLightColor { get; set; }
        [ContentSerializerIgnore] public bool LightEnabled { get; set; }
        [ContentSerializerIgnore] public EnabledLights EnabledLights { get; set; }
        [ContentSerializerIgnore] public PointLight[] PointLights { get; set; } = { new PointLight() };

        /// <summary>The model holds no mesh, so there is nothing to draw.</summary>
        public void Draw()
        {
        }
    }
}
