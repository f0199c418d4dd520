/*
 * Drives the game through its screens on the shared game thread: splash to menu, menu to world,
 * walking, death and reaching the exit. Each test makes a screen current, loads it against the
 * game and its graphics device, and sets held keys with GameHost.HoldKeys. It then steps time with
 * host.Frames and reads the outcome, partly through private fields. Tests that open a world unload
 * it at the end, and those that check expect the world's load thread to end within two seconds
 * after that.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Labyrinth.BloxEngine.Core;
using Xunit;

/// <summary>
/// The game's flow through its screens, on the game's own window and device.
/// </summary>
[Collection("Game")]
public sealed class ScreenTests
{
    private readonly GameHost host;

    public ScreenTests(GameHost host)
    {
        this.host = host;
    }

    /// <summary>
    /// Opens the world of a seeded maze with no key held.
    /// </summary>
    public static WorldScreen OpenWorld(GameHost host, int monsters = 3)
    {
        GameHost.HoldKeys();
        // Fonts.Maze is replaced before the screen is made and loaded, so every world opened here
        // is the seed 7 maze.
        Fonts.Maze = new Maze(32, 32, 7, monsters);
        WorldScreen screen = new WorldScreen();
        host.Game.SetCurrentScreen(screen);
        screen.LoadContent(host.Game, host.Game.GraphicsDevice);
        return screen;
    }

    [Fact]
    public void SplashFadesBothImagesThenOpensTheMenu()
    {
        host.Run(() =>
        {
            GameHost.HoldKeys();
            host.Game.SetCurrentScreen(new SplashScreen());
            host.Game.GetCurrentScreen().LoadContent(host.Game, host.Game.GraphicsDevice);

            // 700 frames are about 11.7 seconds, still within the splash; 100 more, about 13.3
            // seconds in all, reach the menu.
            host.Frames(700);
            Assert.IsType<SplashScreen>(host.Game.GetCurrentScreen());

            host.Frames(100);
            Assert.IsType<MenuScreen>(host.Game.GetCurrentScreen());
            // Drawing the menu once checks that it renders without throwing.
            host.Game.GetCurrentScreen().Draw(new GameTime());
        });
    }

    [Fact]
    public void MenuPlaysOnEnterOnceTheHeldKeyIsLetGo()
    {
        host.Run(() =>
        {
            Fonts.Maze = new Maze(32, 32, 7, 0);
            MenuScreen menu = new MenuScreen();
            host.Game.SetCurrentScreen(menu);
            menu.LoadContent(host.Game, host.Game.GraphicsDevice);

            // Enter still held from the screen before does nothing until it is let go.
            GameHost.HoldKeys(Keys.Enter);
            host.Frames(3);
            Assert.Same(menu, host.Game.GetCurrentScreen());

            GameHost.HoldKeys();
            // One frame with nothing held, then one with Enter, is the shortest press the menu
            // answers.
            host.Frames(1);
            GameHost.HoldKeys(Keys.Enter);
            host.Frames(1);
            Assert.IsType<WorldScreen>(host.Game.GetCurrentScreen());
            GameHost.HoldKeys();
            host.Game.GetCurrentScreen().Unload();
        });
    }

    [Fact]
    public void WorldIsBuiltMeshedAndThePlayerStandsInTheStartCell()
    {
        host.Run(() =>
        {
            WorldScreen screen = OpenWorld(host);
            WorldManager world = GameHost.Field<WorldManager>(screen, "world");
            Player player = GameHost.Field<Player>(screen, "player");

            Assert.All(world.GetChunks(), chunk => Assert.NotNull(chunk.GetOpaqueVertexBuffer()));
            // The start cell (1, 1) covers blocks 2 and 3 on x and z, so 3 is its centre; y 5 is
            // the top of the floor, which fills y 0 to 4.
            Assert.Equal(new Vector3(3, 5, 3), player.GetPosition());
            Assert.False(world.GetBlock(3, 5, 3).Solid);
            // OpenWorld's default of three monsters are all present as AnimatedMonster actors.
            Assert.Equal(3, world.GetActors().Values.OfType<AnimatedMonster>().Count());
            Assert.True(world.loadThread.IsAlive);

            host.Frames(30);
            screen.Draw(new GameTime());
            // After half a second of updates the player still rests on the floor top, to two
            // decimals.
            Assert.Equal(5f, player.GetPosition().Y, 2);

            screen.Unload();
            Assert.True(world.loadThread.Join(2000));

            // A chunk emptied of its blocks draws nothing once it is rebuilt.
            Chunk chunk = world.GetChunks()[0];
            System.Array.Clear(chunk.GetBlocks());
            world.GetRenderer().BuildMesh(chunk);
            Assert.Null(chunk.GetOpaqueVertexBuffer());

            // A box is drawn at its own width, height and depth.
            ColoredCube cube = new ColoredCube(1f, 2f, 3f);
            cube.SetWorldMatrix(Matrix.Identity);
            cube.Draw(host.Game.GraphicsDevice);
            Assert.Equal(Matrix.CreateScale(1f, 2f, 3f), Fonts.BasicEffect.World);
        });
    }

    [Fact]
    public void ForwardInputWalksTheCorridorUntilAWallStopsThePlayer()
    {
        host.Run(() =>
        {
            WorldScreen screen = OpenWorld(host);
            Player player = GameHost.Field<Player>(screen, "player");

            // Face the open side of the start cell: +x or +z.
            bool eastOpen = Fonts.Maze.GetGrid()[2, 1] == 0;
            // A yaw of minus a quarter turn faces +x, and a half turn faces +z.
            SharedHandles.primaryHandle.SetYaw(eastOpen ? -MathHelper.PiOver2 : MathHelper.Pi);

            GameHost.HoldKeys(Keys.W);
            host.Frames(1);
            Vector3 moved = player.GetPosition();
            Assert.True(eastOpen ? moved.X > 3f : moved.Z > 3f);

            // Ten seconds of walking reach the corridor's end; a further second must leave the
            // position unchanged, and the block there at floor level is open.
            host.Frames(600);
            Vector3 end = player.GetPosition();
            host.Frames(60);
            GameHost.HoldKeys();
            Assert.Equal(end, player.GetPosition());
            Assert.False(GameHost.Field<WorldManager>(screen, "world").GetBlock(end.X, 5, end.Z).Solid);
            screen.Unload();
        });
    }

    [Fact]
    public void DeathSinksTheViewThenEndsTheRoundAndStopsTheLoader()
    {
        host.Run(() =>
        {
            WorldScreen screen = OpenWorld(host);
            Player player = GameHost.Field<Player>(screen, "player");
            WorldManager world = GameHost.Field<WorldManager>(screen, "world");

            screen.LowerSanity(60);
            // Lowering sanity takes health: 100 less 60 leaves 40.
            Assert.Equal(40, player.GetHealth());

            // Another 50 takes health below zero, yet after one frame the world is still the
            // current screen while the view sinks.
            screen.LowerSanity(50);
            host.Frames(1);
            Assert.Same(screen, host.Game.GetCurrentScreen());

            host.Frames(20);
            // Twenty more frames, a third of a second, end the round on SplashScreen2 and stop the
            // loader.
            Assert.IsType<SplashScreen2>(host.Game.GetCurrentScreen());
            Assert.True(world.loadThread.Join(2000));
        });
    }

    [Fact]
    public void StandingInTheExitEndsTheRoundAndYPlaysAgain()
    {
        host.Run(() =>
        {
            WorldScreen screen = OpenWorld(host);
            Player player = GameHost.Field<Player>(screen, "player");
            Point exit = Fonts.Maze.GetExit();

            // A cell coordinate times two plus one is the centre of that cell's two-by-two blocks,
            // here set on the floor top.
            player.SetPosition(new Vector3(exit.X * 2 + 1, 5, exit.Y * 2 + 1));
            host.Frames(1);
            Assert.IsType<SplashScreen2>(host.Game.GetCurrentScreen());

            // Y acts once it has been seen let go.
            GameHost.HoldKeys(Keys.Y);
            host.Frames(1);
            GameHost.HoldKeys();
            host.Frames(1);
            // Once Y is released, SplashScreen2 still holds for that frame; the new round opens on
            // the next.
            Assert.IsType<SplashScreen2>(host.Game.GetCurrentScreen());
            host.Frames(1);
            Assert.IsType<WorldScreen>(host.Game.GetCurrentScreen());
            host.Game.GetCurrentScreen().Unload();
        });
    }
}
