/*
 * Shows a centred message that fades in and out and waits for Y or N. Releasing Y opens a
 * WorldScreen created with false; releasing N returns to MenuScreen. The message is one of two
 * strings picked with LightingEngine.Rng, and it is replaced by a third each time the fade reaches
 * zero.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public sealed class SplashScreen2 : IGameScreen
{
	private MainGame game;
	private GraphicsDevice graphics;
	private SpriteBatch spriteBatch;
	private string quitMessage;
	private Vector2 messageSize;
	private bool keyPressed;
	private bool previousKeyPressed;
	private bool confirmed;
	/// <summary>
	/// Draw caps alpha at 255, so values from 255 to 315 hold full opacity.
	/// </summary>
	private int alpha = 1;
	private int alphaStep = 1;

	public SplashScreen2()
	{
	}

	public void LoadContent(MainGame game, GraphicsDevice graphics)
	{
		this.game = game;
		this.graphics = graphics;
		spriteBatch = new SpriteBatch(graphics);
		// Next(0, 101) gives 0..100, and 51 of those values are even, so the first string is
		// slightly more likely.
		quitMessage = LightingEngine.Rng.Next(0, 101) % 2 == 0 ? StringDecoder.DecodeString(388777843) : StringDecoder.DecodeString(388777647);
		messageSize = Fonts.ms.MeasureString(quitMessage);
	}

	public void Unload()
	{
	}

	public void Update(GameTime gametime)
	{
		// The screen changes on the Update after a key's release is read, using the flags left by
		// earlier frames.
		if (!keyPressed && previousKeyPressed)
		{
			if (confirmed)
			{
				game.SetCurrentScreen(new WorldScreen(false));
				game.GetCurrentScreen().LoadContent(game, graphics);
			}
			else
			{
				game.SetCurrentScreen(new MenuScreen());
				game.GetCurrentScreen().LoadContent(game, graphics);
			}
			alpha -= 3;
		}
		else
		{
			alpha += alphaStep;
		}
		// Turning down at 315 means about 60 frames pass before the text starts to dim.
		if (alpha >= 315)
		{
			alphaStep = -1;
		}
		if (alpha == 0)
		{
			quitMessage = StringDecoder.DecodeString(388777818);
			messageSize = Fonts.ms.MeasureString(quitMessage);
			alphaStep = 1;
		}
		previousKeyPressed = this.keyPressed;
		KeyboardState state = Keyboard.GetState();
		if (state.IsKeyDown(Keys.Y))
		{
			keyPressed = true;
			confirmed = true;
		}
		else
		{
			if (Keyboard.GetState().IsKeyDown(Keys.N))
			{
				keyPressed = true;
				confirmed = false;
				return;
			}
			keyPressed = false;
		}
	}

	public void Draw(GameTime gametime)
	{
		spriteBatch.Begin();
		spriteBatch.DrawString(Fonts.ms, quitMessage, new Vector2(graphics.Viewport.Width / 2 - messageSize.X / 2f, graphics.Viewport.Height / 2 - messageSize.Y / 2f), Color.White * (Math.Min(255, alpha) / 255f));
		spriteBatch.End();
	}
}
