using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

/// <summary>
/// Gives the game its sounds, found by name under the content folder's Sounds.
/// </summary>
public static class ContentLoader
{
    public static SoundEffectLibrary SoundEffectLibrary;

    public static void Make(ContentManager content)
    {
        SoundEffectLibrary = new SoundEffectLibrary(Path.Combine(content.RootDirectory, "Sounds"));
    }
}

/// <summary>
/// Loads each named sound once, on first use, and plays it placed between emitter and listener.
/// </summary>
public sealed class SoundEffectLibrary
{
    private readonly string folder;
    private readonly Dictionary<string, SoundEffect> sounds = new Dictionary<string, SoundEffect>();

    public SoundEffectLibrary(string folder)
    {
        this.folder = folder;
    }

    public void Play3DSound(string name, AudioEmitter emitter, AudioListener listener)
    {
        SoundEffect sound;
        if (!sounds.TryGetValue(name, out sound))
        {
            using (Stream stream = TitleContainer.OpenStream(Path.Combine(folder, name + ".wav")))
                sound = SoundEffect.FromStream(stream);
            sounds[name] = sound;
        }

        SoundEffectInstance instance = sound.CreateInstance();
        instance.Apply3D(listener, emitter);
        instance.Play();
    }
}
