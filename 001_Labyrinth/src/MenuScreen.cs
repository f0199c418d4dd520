using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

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

	/// <summary>
	/// The title is the game's name; the options name their keys.
	/// </summary>
	public void LoadContent(MainGame game, GraphicsDevice graphics)
	{
		this.game = game;
		this.graphics = graphics;
		spriteBatch = new SpriteBatch(graphics);
		title = typeof(MainGame).Assembly.GetName().Name;
		titleSize = Fonts.ms.MeasureString(title);
		playOption = Keys.Enter.ToString();
		quitOption = Keys.Escape.ToString();
		optionSize = Vector2.Max(Fonts.ms.MeasureString(playOption), Fonts.ms.MeasureString(quitOption));
		// A key still held from the previous screen must be let go before it counts here.
		keyPressed = true;
	}

	public void Unload()
	{
	}

	/// <summary>
	/// Acts once when Enter or Escape goes down; holding it does nothing more.
	/// </summary>
	public void Update(GameTime gameTime)
	{
		KeyboardState state = Keyboard.GetState();
		bool down = state.IsKeyDown(Keys.Enter) || state.IsKeyDown(Keys.Escape);

		if (down && !keyPressed)
		{
			if (state.IsKeyDown(Keys.Enter))
			{
				game.SetCurrentScreen(new WorldScreen());
				game.GetCurrentScreen().LoadContent(game, graphics);
			}
			else
			{
				game.Exit();
			}
		}

		keyPressed = down;
	}

	public void Draw(GameTime gameTime)
	{
		float centreX = graphics.Viewport.Width / 2f;
		float centreY = graphics.Viewport.Height / 2f;

		spriteBatch.Begin();
		spriteBatch.DrawString(Fonts.ms, title, new Vector2(centreX - titleSize.X / 2f, centreY - titleSize.Y * 2f), Color.White * alpha);
		spriteBatch.DrawString(Fonts.ms, playOption, new Vector2(centreX - optionSize.X / 2f, centreY), Color.White * alpha);
		spriteBatch.DrawString(Fonts.ms, quitOption, new Vector2(centreX - optionSize.X / 2f, centreY + optionSize.Y), Color.White * alpha);
		spriteBatch.End();
	}
}
