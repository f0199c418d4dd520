/*
 * Shows a full-screen image that fades in and out, then a second image that does the same, and
 * then replaces itself with the menu screen. Update moves m_alpha by m_fadeStep each frame, and
 * Draw uses it, capped at 255, as the image's opacity.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

public sealed class SplashScreen : IGameScreen
{
    private MainGame m_game;
    private GraphicsDevice m_device;

    private SpriteBatch m_spriteBatch;
    private Texture2D m_backdrop;

    private bool m_fadingOut;
    private int m_alpha = 1;
    private int m_fadeStep = 2;

    public SplashScreen() { }

    public void LoadContent(MainGame game, GraphicsDevice device)
    {
        m_game = game;
        m_device = device;

        m_spriteBatch = new SpriteBatch(device);
        m_backdrop = Fonts.TfadeIn;
    }

    public void Unload() { }

    public void Update(GameTime gameTime)
    {
        m_alpha += m_fadeStep;

        // Alpha rises by 2 per update past the 255 cap to 375, so the image stays fully opaque for
        // about 120 updates: 60 going up to 375 and 60 coming back to 255.
        if (m_alpha >= 375) m_fadeStep = -2; // Fade out

        // At zero, the first pass swaps to the second image and fades again; the second pass loads
        // the menu.
        if (m_alpha <= 0)
        {
            if (m_fadingOut == true)
            {
                m_game.SetCurrentScreen(new MenuScreen());
                m_game.GetCurrentScreen().LoadContent(m_game, m_device);
            }
            else
            {
                m_backdrop = Fonts.TfadeOut;

                m_fadeStep = 2; // Fade in
                m_fadingOut = true;
            }
        }
    }

    public void Draw(GameTime gameTime)
    {
        m_spriteBatch.Begin();
        m_spriteBatch.Draw(
            m_backdrop,
            new Rectangle(
                0,
                0,
                m_device.Viewport.Width,
                m_device.Viewport.Height),
            Color.White * (Math.Min(255, m_alpha) / 255.0f));
        m_spriteBatch.End();
    }
}
