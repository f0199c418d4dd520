/// <summary>
/// Entry point that builds MainGame and runs it; IsLoaded starts false.
/// </summary>
internal static class Program
{
	public static bool IsLoaded;
	static Program()
	{
		IsLoaded = false;
	}

	private static void Main(string[] args)
	{
		MainGame game = new MainGame();
		game.Run();
	}
}
