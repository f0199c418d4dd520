using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

/// <summary>
/// Holds the world, its components, the player and the render target for the in-game screen. The
/// flag passed in says whether the game was entered from the main menu.
/// </summary>
public sealed class WorldScreen : IGameScreen
{
    private MainGame game;
    private SpriteBatch spriteBatch;
    private WorldManager world;
    private IComponentHost components;
    private Player player;
    private IDrawable selection;
    private bool initialized = false;
    private RenderTarget2D renderTarget;
    private bool mainMenu;
    private bool paused;
    /// <summary>
    /// Paired with lastTick, which is seeded from Environment.TickCount when the screen is built,
    /// so the first interval is measured from construction.
    /// </summary>
    private int frameDelay = 25;
    private int lastTick = Environment.TickCount;
    private ToggleState loading;
    private GraphicsDevice device;
    private VisibilityGate gate = new VisibilityGate();

    public WorldScreen(bool mainMenu = true)
    {
        this.mainMenu = mainMenu;
    }

    /// <summary>
    /// Builds the world of the maze, lights and meshes it, starts the loader thread and places
    /// the player in the maze's start cell.
    /// </summary>
    public void LoadContent(MainGame game, GraphicsDevice device)
    {
        this.game = game;
        this.device = device;

        loading = new ToggleState();
        loading.Enabled = true;

        world = new WorldManager(this, game.Content, loading, device, GameSettings.WorldSizeInChunks, GameSettings.WorldSizeInChunks);
        world.GenerateChunks(GameSettings.Seed);

        // Maze cells are two blocks wide; the player stands in the middle of the start cell, on
        // the floor.
        Point start = Fonts.Maze.GetStart();
        Vector3 startPosition = new Vector3(start.X * 2 + 1, 5f, start.Y * 2 + 1);

        FirstPersonCamera camera = new FirstPersonCamera();
        camera.Initialize(startPosition, MathHelper.PiOver4, device.Viewport.AspectRatio, 0.05f, 1000f, startPosition, startPosition + Vector3.Forward);
        SharedHandles.primaryHandle = camera;

        world.Initialize();
        world.StartLoading();

        player = new Player();
        player.Spawn(world, startPosition);
        world.AddEntity(player, world.NextId());

        components = new RenderPipeline(device, camera, world);
        components.Add(new ScrollingTexturedPass(world));

        Mouse.SetPosition(device.Viewport.Width / 2, device.Viewport.Height / 2);
        initialized = true;
    }

    /// <summary>
    /// Stops the loader thread; called when the screen is left and when the game ends.
    /// </summary>
    public void Unload()
    {
        loading.Enabled = false;
    }

    public void Update(GameTime gameTime)
    {
        InputState input = InputState.GetInstance();
        input.UpdateState();

        if (input.IsKeyPressed(Keys.Escape, true))
        {
            Open(new MenuScreen());
            return;
        }

        // The mouse is brought back to the centre each frame, so its offset is this frame's turn.
        Camera camera = SharedHandles.primaryHandle;
        int centreX = device.Viewport.Width / 2;
        int centreY = device.Viewport.Height / 2;
        camera.SetYaw(camera.GetYaw() - (input.GetMouseX() - centreX) * 0.003f);
        camera.SetPitch(camera.GetPitch() - (input.GetMouseY() - centreY) * 0.003f);
        Mouse.SetPosition(centreX, centreY);

        player.ForwardInput((input.IsKeyPressed(Keys.W, false) ? 1 : 0) - (input.IsKeyPressed(Keys.S, false) ? 1 : 0));
        player.SidewaysInput((input.IsKeyPressed(Keys.D, false) ? 1 : 0) - (input.IsKeyPressed(Keys.A, false) ? 1 : 0));

        if (input.IsKeyPressed(Keys.Space, true))
            player.SetJumpRequested(true);

        world.Update(gameTime, player);
        components.Update(gameTime);

        // The round ends once a dead player's view has sunk to the floor, or in the exit cell.
        bool sunk = player.GetHealth() < 0 && camera.GetPosition().Y - player.GetPosition().Y < 0.2f;
        Point cell = new Point((int)player.GetPosition().X / 2, (int)player.GetPosition().Z / 2);

        if (sunk || cell == Fonts.Maze.GetExit())
            Open(new SplashScreen2());
    }

    private void Open(IGameScreen screen)
    {
        Unload();
        game.SetCurrentScreen(screen);
        screen.LoadContent(game, device);
    }

    public void Draw(GameTime gameTime)
    {
        ((RenderPipeline)components).Render(gameTime);

        foreach (PlayerCharacter actor in world.GetActors().Values)
        {
            if (actor is AnimatedMonster)
                gate.TryRender(device, (AnimatedMonster)actor);
        }
    }

    /// <summary>
    /// A monster's bite: the player loses that much health.
    /// </summary>
    public void LowerSanity(int amount)
    {
        player.SetHealth(player.GetHealth() - amount);
    }
}
