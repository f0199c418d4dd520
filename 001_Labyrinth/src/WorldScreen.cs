using System;
using Microsoft.Xna.Framework.Graphics;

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
    private ap panel;
    private ax inventory;
    private az sight;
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

    public WorldScreen(bool mainMenu = true)
    {
        this.mainMenu = mainMenu;
    }
}
