/*
 * Runs the game loop around one current screen, which starts as a splash screen and is replaced
 * through SetCurrentScreen. The constructor reads Settings.txt into a key-to-object map, applies
 * fullscreen and back-buffer size and derives GameSettings.Seed. Input is set up before the base
 * Initialize, shared content loads before the screen's own, and Update, Draw and UnloadContent go
 * to whichever screen is current at that moment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

public sealed class MainGame : Game
{
    public static MainGame Instance;
    private GraphicsDeviceManager graphics;
    private SpriteBatch m_spriteBatch;
    private IGameScreen currentScreen;

    public MainGame()
    {
        graphics = new GraphicsDeviceManager(this);

        Content.RootDirectory = "Content";
        currentScreen = new SplashScreen();

        var parameters = ReadGameParameters();

        // This is set before the early return below, so Instance refers to this game even when no
        // settings were read.
        Instance = this;

        // Null means reading failed, and empty means the file held only comment lines; in both
        // cases the graphics defaults stand and GameSettings.Seed is not assigned.
        if (parameters == null || parameters.Count == 0)
            return;

        // A key the file leaves out keeps the graphics manager's default.
        if (parameters.TryGetValue("Fullscreen", out var fullscreen)) graphics.IsFullScreen = (bool) fullscreen;
        if (parameters.TryGetValue("Width", out var width)) graphics.PreferredBackBufferWidth = (int) width;
        if (parameters.TryGetValue("Height", out var height)) graphics.PreferredBackBufferHeight = (int) height;
        // A seed string is turned into an int by its hash; an empty or missing seed uses the tick
        // count. The hash is made here, as string.GetHashCode differs from run to run.
        var seed = parameters.ContainsKey("Seed") ? parameters["Seed"].ToString() : string.Empty;
        var seedHash = 0;
        // Example: seed "ab" gives 0*31+97 = 97, then 97*31+98 = 3105; unchecked lets long seeds
        // wrap instead of throwing.
        foreach (var c in seed)
            seedHash = unchecked(seedHash * 31 + c);
        GameSettings.Seed = (seed != string.Empty
            ? seedHash
            : Environment.TickCount);
    }

    public IGameScreen GetCurrentScreen()
    {
        return currentScreen;
    }

    public void SetCurrentScreen(IGameScreen value)
    {
        currentScreen = value;
    }

    /// <summary>
    /// Parses Key=Value lines, first writing a file of comment lines only when Settings.txt is
    /// missing, so a first run yields an empty map. Keys must match exactly with no trimming, so
    /// "Width = 800" is ignored, as are blank lines and unknown keys. A bad number or bool, a
    /// missing value or a repeated key throws into the catch, which ends in null.
    /// </summary>
    private Dictionary<string, object> ReadGameParameters()
    {
        try
        {
            var parameters = new Dictionary<string, object>();

            if (!File.Exists("Settings.txt"))
            {
                var lines = new[]
                {
                    "##################################",
                    "# Fullscreen: true - false",
                    "# Width: integer",
                    "# Height: integer",
                    "# Seed: integer",
                    "##################################"
                };

                File.WriteAllLines("Settings.txt", lines);
            }

            using var stream = new StreamReader("Settings.txt");

            while (!stream.EndOfStream)
            {
                var line = stream.ReadLine();

                if (line.StartsWith("#"))
                    continue;

                var parameter = line.Split('=');

                switch (parameter[0])
                {
                    case "Fullscreen":
                    {
                        parameters.Add("Fullscreen", bool.Parse(parameter[1]));
                    }
                        break;
                    case "Width":
                    {
                        parameters.Add("Width", int.Parse(parameter[1]));
                    }
                        break;
                    case "Height":
                    {
                        parameters.Add("Height", int.Parse(parameter[1]));
                    }
                        break;
                    case "Seed":
                    {
                        // A bare Seed line with no '=' stores the current tick count as text,
                        // which the constructor then hashes.
                        parameters.Add("Seed", parameter.Length > 1 ? parameter[1] : Environment.TickCount.ToString());
                    }
                        break;
                }
            }

            return parameters;
        }
        catch
        {
            MessageBox.Show("Something went wrong !", "Error !", MessageBoxButtons.OK);
            Exit();
        }

        return null;
    }

    protected override void Initialize()
    {
        InputState.Initialize(this);
        base.Initialize();
    }

    protected override void LoadContent()
    {
        m_spriteBatch = new SpriteBatch(GraphicsDevice);

        ContentLoader.Make(Content);
        Fonts.Make(Content, GraphicsDevice);

        // Only the screen that is current at this point is loaded here; a screen installed later
        // through SetCurrentScreen gets no call from this method.
        currentScreen.LoadContent(this, GraphicsDevice);
    }

    protected override void UnloadContent()
    {
        currentScreen.Unload();
    }

    protected override void Update(GameTime gameTime)
    {
        currentScreen.Update(gameTime);
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        GraphicsDevice.Clear(Color.Black);
        currentScreen.Draw(gameTime);
        base.Draw(gameTime);
    }

    public void ResetState()
    {
    }
}
