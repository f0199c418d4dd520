public sealed partial class GameSettings
{
	public GameSettings()
	{
	}
    public static bool EnableLighting = true;
    /// <summary>
    /// WorldScreen passes this value for both world dimensions.
    /// </summary>
    public static int WorldSizeInChunks = 4;
    /// <summary>
    /// Each chunk is ChunkWidth by ChunkDepth columns of 128 blocks; LightingEngine and
    /// TerrainGenerator2 loop over these sizes.
    /// </summary>
    public static int ChunkWidth = 16;
    public static int ChunkDepth = 16;
    public static int ChunkCountX = 0;
    public static int ChunkCountZ = 0;
    public static int RenderDistance = 3;
    public static float FogStart = 0f;
    public static float FogEnd = 100f;
    public static int Seed = 0;
    public static bool EnableShadows = true;
    public static GameSettings.ShadowMode Quality = GameSettings.ShadowMode.Noisy;
}
