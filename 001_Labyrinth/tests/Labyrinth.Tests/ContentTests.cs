/*
 * Tests the game's content on the shared game thread that GameHost runs. The sound library is
 * built from the game's ContentManager and asked to play sounds by name. A monster is spawned in a
 * seeded world to check its model, its state clips, its bite and its light. Each test body runs
 * through host.Run, so its asserts run on that thread and any failure there is rethrown to the
 * test.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

/// <summary>
/// The game's content as it loads it: sounds by name, the monster's model and clips, and the
/// monster's bite.
/// </summary>
[Collection("Game")]
public sealed class ContentTests
{
    private readonly GameHost host;

    public ContentTests(GameHost host)
    {
        this.host = host;
    }

    [Fact]
    public void SoundLibraryPlaysANamedSoundAndRefusesAMissingOne()
    {
        host.Run(() =>
        {
            ContentLoader.Make(host.Game.Content);
            AudioEmitter emitter = new AudioEmitter();
            AudioListener listener = new AudioListener();

            ContentLoader.SoundEffectLibrary.Play3DSound(StringDecoder.DecodeString(388777972), emitter, listener);
            // The second call with the same name finds the sound already in the library's
            // dictionary and does not open the file again.
            ContentLoader.SoundEffectLibrary.Play3DSound(StringDecoder.DecodeString(388777972), emitter, listener);
            // For a name with no file, the stream fails to open before anything is cached;
            // ThrowsAny also accepts any subtype of IOException.
            Assert.ThrowsAny<IOException>(() => ContentLoader.SoundEffectLibrary.Play3DSound("missing", emitter, listener));
        });
    }

    [Fact]
    public void MonsterLoadsItsModelStartsEachStateClipAndBitesThePlayerInReach()
    {
        host.Run(() =>
        {
            WorldScreen screen = ScreenTests.OpenWorld(host, 0);
            WorldManager world = GameHost.Field<WorldManager>(screen, "world");
            Player player = GameHost.Field<Player>(screen, "player");

            // One cell along the open side of the start, facing the player.
            bool eastOpen = Fonts.Maze.GetGrid()[2, 1] == 0;
            AnimatedMonster monster = new AnimatedMonster(screen, host.Game.Content);
            monster.Spawn(world, eastOpen ? new Vector3(4.5f, 5, 3) : new Vector3(3, 5, 4.5f));
            monster.SetYaw(eastOpen ? MathHelper.PiOver2 : 0f);
            world.AddEntity(monster, world.NextId());

            Assert.Equal(6, monster.model.AnimationClips.Count);
            foreach (MonsterState state in Enum.GetValues(typeof(MonsterState)).Cast<MonsterState>().Reverse())
                monster.SetState(state);
            // Because the order is reversed, the loop sets Idle last, the enum's first member, so
            // index 3 is the clip Idle starts.
            Assert.Equal(3, monster.clipIndex);

            // 120 frames of a sixtieth of a second give the monster two seconds to reach and bite
            // the player.
            host.Frames(120);
            Assert.True(player.GetHealth() < 100);
            Assert.Equal(MonsterState.Human, monster.GetState());

            // Its light stands one unit in front of it.
            monster.Draw(host.Game.GraphicsDevice);
            Assert.Equal(1f, Vector3.Distance(monster.GetPosition(), monster.model.PointLights[0].Position), 3);
            screen.Unload();
        });
    }
}
