/*
 * Checks the engine's core pieces one behaviour at a time: animation frame order, sprite
 * placement, texture region copies and their bounds, PNG decoding, keyboard state, muted audio,
 * pausing, and small helpers. The application, keyboard handler and GameManager are shared by the
 * process, so the pause test undoes its changes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Sytarix.SL.GameCore;
using Sytarix.SL.GameCore.Input;
using Sytarix.SL.GameCore.RayCaster;
using Xunit;

namespace Sytarix.SL.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// Exposes the protected image's source so a test can see which bitmap the sprite shows.
        /// </summary>
        private class ShownSprite : AnimatedSprite
        {
            public ImageSource Shown
            {
                get { return SpriteImage.Source; }
            }
        }

        [Theory]
        [InlineData(false, "1230123", 4)]
        [InlineData(true, "1232101", 4)]
        [InlineData(true, "000", 1)]
        public void AnimationSequenceLoopsOrBounces(bool autoReverse, string expected, int count)
        {
            TextureFrameSet frames = Host.Strip(count);
            frames.AutoReverse = autoReverse;
            TextureAnimationSequence sequence = new TextureAnimationSequence(frames);

            string played = "";
            for (int i = 0; i < expected.Length; i++)
            {
                // Two 0.05 updates make 0.1, one frame at the strip's FrameRate of 10. Looping 4
                // frames reads 1 2 3 0, bouncing turns at 3 and at 0, and a single frame stays at
                // 0.
                sequence.Update(0.05);
                sequence.Update(0.05);
                played += sequence.CurrentFrame;
                // Strip fills frame i with i + 1, so the texture's last pixel names the frame it
                // came from.
                Assert.Equal(sequence.CurrentFrame + 1, sequence.CurrentTexture.Pixels[3]);
            }

            Assert.Equal(expected, played);
        }

        [Fact]
        public void AnimatedSpriteShowsTheCurrentFrameAtItsPosition()
        {
            ShownSprite sprite = new ShownSprite { Width = 2, Height = 2 };
            sprite.AnimationSequences["walk"] = new TextureAnimationSequence(Host.Strip(3));
            sprite.CurrentAnimation = "walk";
            sprite.Origin = new Point(1, 2);
            sprite.Position = new Point(10, 20);

            // After 0.1 at rate 10 the sprite shows frame 1, valued 2. The origin (1, 2) of a 2 by
            // 2 sprite is (0.5, 1) as a fraction of its size, and the sprite is placed at position
            // minus origin, (9, 18).
            sprite.Update(0.1);
            Assert.Same(sprite.AnimationSequence.CurrentTexture.Bitmap, sprite.Shown);
            Assert.Equal(2, sprite.AnimationSequence.CurrentTexture.Pixels[0]);
            Assert.Equal(new Point(0.5, 1), sprite.RenderTransformOrigin);
            Assert.Equal(9, Canvas.GetLeft(sprite));
            Assert.Equal(18, Canvas.GetTop(sprite));
        }

        [Fact]
        public void GetTextureCopiesARegionAndRefusesOutOfBoundsOnes()
        {
            Texture source = new Texture(4, 3);
            for (int i = 0; i < source.Pixels.Length; i++)
                source.Pixels[i] = i;

            // Each pixel holds its own index in the 4 by 3 texture, so the 2 by 2 region at (1, 1)
            // is 5, 6, 9, 10.
            Assert.Equal(new[] { 5, 6, 9, 10 }, source.GetTexture(1, 1, 2, 2).Pixels);

            Texture target = new Texture(3, 3);
            // As the expected pixels show, source (2, 0) and (3, 0), values 2 and 3, land in
            // target row 2, columns 1 and 2, which are indices 7 and 8.
            source.GetTexture(target, 1, 2, 2, 0, 2, 1);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 0, 2, 3 }, target.Pixels);

            // Refused: a region past the right edge, a start row equal to the height, a target
            // write past its width, and a target row out of range even with zero size.
            Assert.Throws<ArgumentOutOfRangeException>(() => source.GetTexture(3, 0, 2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => source.GetTexture(0, 3, 1, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => source.GetTexture(target, 2, 0, 0, 0, 2, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => source.GetTexture(target, 0, 3, 0, 0, 0, 0));
        }

        [Fact]
        public void LoadFromResourceDecodesThePng()
        {
            Texture texture = Texture.LoadFromResource(typeof(CoreTests).Assembly, "creature.png");

            Assert.Equal(128, texture.Width);
            Assert.Equal(32, texture.Height);
            Assert.Equal(0, texture.Pixels[0] >> 24);
            Assert.Equal(unchecked((int)0xFF28AA3C), texture.Pixels[20 * 128 + 16]);
        }

        [Fact]
        public void KeyboardFollowsKeysAndClearsOnFocusLoss()
        {
            // the root visual is set up first, as the handler attaches to it on first use
            Canvas root = Host.Root;
            KeyboardHandler keys = KeyboardHandler.Instance;

            root.RaiseKeyDown(Key.Left);
            root.RaiseKeyDown(Key.Up);
            root.RaiseKeyUp(Key.Left);
            Assert.False(keys.IsKeyPressed(Key.Left));
            Assert.True(keys.IsKeyPressed(Key.Up));

            root.RaiseLostFocus();
            Assert.False(keys.IsKeyPressed(Key.Up));
        }

        [Fact]
        public void AudioDoesNotPlayWhileMuted()
        {
            Audio audio = new Audio(2);
            MediaElement[] channels = Host.Layout.Children.OfType<MediaElement>().TakeLast(2).ToArray();
            audio.SetChannelAudio(0, "step.mp3");
            audio.SetChannelAudio(1, "bell.mp3");

            audio.Mute = true;
            audio.PlayChannel(0);
            Assert.Equal(MediaElementState.Stopped, channels[0].CurrentState);

            audio.Mute = false;
            audio.PlayChannel(0);
            audio.PlayChannel(1);
            Assert.All(channels, c => Assert.Equal(MediaElementState.Playing, c.CurrentState));

            audio.StopAll();
            Assert.All(channels, c => Assert.Equal(MediaElementState.Stopped, c.CurrentState));
        }

        [Fact]
        public void GameManagerDoesNotUpdateWhilePaused()
        {
            int updates = 0;
            GameManager.UpdateHandler count = elapsed => updates++;
            GameManager.Instance.Update += count;
            try
            {
                CompositionTarget.RaiseRendering();
                GameManager.Paused = true;
                CompositionTarget.RaiseRendering();
                Assert.Equal(1, updates);

                GameManager.Paused = false;
                CompositionTarget.RaiseRendering();
                Assert.Equal(2, updates);
            }
            finally
            {
                // Unpauses and detaches the handler so the shared GameManager is left as found.
                GameManager.Paused = false;
                GameManager.Instance.Update -= count;
            }
        }

        [Fact]
        public void HelpersDoWhatTheirCommentsSay()
        {
            // Above the maximum gives the maximum and below the minimum gives the minimum, for
            // each overload. A 3-4 offset has squared distance 25, and a missing resource throws
            // ArgumentNullException.
            Assert.Equal(5, MathUtil.Clamp(9, 0, 5));
            Assert.Equal(0.0, MathUtil.Clamp(-1.5, 0.0, 5.0));
            Assert.Equal((short)5, MathUtil.Clamp((short)1000, (short)0, (short)5));
            Assert.Equal((byte)10, MathUtil.Clamp((byte)0, (byte)10, (byte)20));
            Assert.Equal(25, MathUtil.DistanceSquared(new Point(0, 0), new Point(3, 4)));
            Assert.False(new IntegerRect(3, 0, 0, 0).IsEmpty());
            Assert.Contains("ViewerImage", ResourceHelper.GetResourceString(typeof(RayCastViewer), "RayCastViewer.xml"));
            Assert.Throws<ArgumentNullException>(() => ResourceHelper.GetResourceString(typeof(RayCastViewer), "Missing.xml"));
        }
    }
}
