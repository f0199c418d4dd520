using Labyrinth.BloxEngine.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

/// <summary>
/// LoadContent receives the game and device; the order of the calls to these members is set by the
/// caller.
/// </summary>
public interface IGameScreen
{
    void LoadContent(MainGame game, GraphicsDevice device);
    void Unload();
    void Update(GameTime gameTime);
    void Draw(GameTime gameTime);
}

public interface IBlockMeshBuilder
{
    void BuildMesh(Chunk chunk);
    /// <summary>
    /// Builds a single vertex for one corner of one face of the block at (x, y, z) within the
    /// chunk.
    /// </summary>
    VertexPositionBlockColor BuildVertex(Chunk chunk, int x, int y, int z, int face, int corner);
}

public interface IChunkRenderer
{
    /// <summary>
    /// Fills the chunk's contents from the given noise source.
    /// </summary>
    void Generate(NoiseGenerator noise, Chunk chunk);
}

public interface IAudioListenerProvider
{
    AudioListener GetAudioListener();
}

public interface IComponentHost
{
    void Add(IDrawable drawable);
    void Remove(IDrawable drawable);
    void Refresh(IDrawable drawable);
    void Update(GameTime gameTime);
}

public interface IWorldTransform
{
    void LoadResources(GraphicsDevice device);
    void Draw(GraphicsDevice device);
    Matrix GetWorldMatrix();
    void SetWorldMatrix(Matrix world);
}

public interface IDrawable
{
    void Paint(GraphicsDevice device, Camera camera, GameTime gameTime);
}

/// <summary>
/// Looks up the game's hidden strings by id. The string table the ids point to is not part of
/// this source, so each id stands for itself: its digits are the text.
/// </summary>
public static class StringDecoder
{
    public static string DecodeString(int id)
    {
        return id.ToString();
    }
}
