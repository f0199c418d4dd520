using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

/// <summary>
/// Menu state: the title and option strings with their measured sizes, a fade alpha starting at
/// full, and key tracking.
/// </summary>
public sealed class MenuScreen : IGameScreen
{
	private MainGame game;
	private GraphicsDevice graphics;
	private SpriteBatch spriteBatch;
	private string title;
	private Vector2 titleSize;
	private string playOption;
	private string quitOption;
	private Vector2 optionSize;
	private float elapsed;
	private bool keyPressed;
	private float alpha = 1f;

	public MenuScreen()
	{
	}
}
