using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// Holds the game's assets and the maze once LoadContent has made them.
/// </summary>
public static class Fonts
{
    public static Texture2D TfadeIn;
    public static Texture2D TfadeOut;
    public static Texture2D TerrainTexture;
    public static SpriteFont ms;
    public static BasicEffect BasicEffect;
    public static TerrainFX TerrainFX;
    public static Maze Maze;

    public static void Make(ContentManager content, GraphicsDevice device)
    {
        TfadeIn = content.Load<Texture2D>("TfadeIn");
        TfadeOut = content.Load<Texture2D>("TfadeOut");
        TerrainTexture = content.Load<Texture2D>("TerrainTexture");
        ms = content.Load<SpriteFont>("ms");
        BasicEffect = new BasicEffect(device);
        TerrainFX = new TerrainFX(device);

        // Two blocks make one maze cell across the whole world.
        int cells = GameSettings.WorldSizeInChunks * GameSettings.ChunkWidth / 2;
        Maze = new Maze(cells, cells, GameSettings.Seed, 3);
    }
}
