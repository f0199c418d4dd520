/*
 * Keeps one shared pair of keyboard and mouse snapshots, previous and current, and answers whether
 * keys or buttons are held or have just been pressed. Initialize must run before GetInstance,
 * which throws otherwise, and calling it again replaces the instance. UpdateState should run once
 * per frame so the two snapshots are one update apart. Every query also returns false while the
 * game is not active.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

public sealed class InputState
{
    private static InputState singleton;
    private Game m_Game;
    private KeyboardState _keyboardPreviousState;
    private KeyboardState _keyboardCurrentState;
    private MouseState _mousePreviousState;
    private MouseState _mouseCurrentState;

    private InputState(Game game)
    {
        m_Game = game;
    }

    public static InputState GetInstance()
    {
        if (singleton == null)
        {
            throw new System.NullReferenceException("InputHelper is null!");
        }

        return singleton;
    }

    public static void Initialize(Game game)
    {
        singleton = new InputState(game);
    }

    public void UpdateState()
    {
        // Current moves to previous before the new read. On the first call, previous is the
        // default state with nothing held, so anything held counts as a fresh press.
        _keyboardPreviousState = _keyboardCurrentState;
        _keyboardCurrentState = Keyboard.GetState();

        _mousePreviousState = _mouseCurrentState;
        _mouseCurrentState = Mouse.GetState();
    }

    /// <summary>
    /// With down true, true only on the update where the key goes from up to down; with down false,
    /// true for as long as it is held.
    /// </summary>
    public bool IsKeyPressed(Keys key, bool down)
    {
        if (down)
        {
            return !_keyboardPreviousState.IsKeyDown(key) && _keyboardCurrentState.IsKeyDown(key) && m_Game.IsActive;
        }
        else
        {
            return _keyboardCurrentState.IsKeyDown(key) && m_Game.IsActive;
        }
    }

    /// <summary>
    /// Same rule as IsKeyPressed, using the left button.
    /// </summary>
    public bool IsLeftClicked(bool down)
    {
        if (down)
        {
            return _mousePreviousState.LeftButton == ButtonState.Released && _mouseCurrentState.LeftButton == ButtonState.Pressed && m_Game.IsActive;
        }
        else
        {
            return _mouseCurrentState.LeftButton == ButtonState.Pressed && m_Game.IsActive;
        }
    }

    public bool IsMiddleClicked(bool down)
    {
        if (down)
        {
            return _mousePreviousState.MiddleButton == ButtonState.Released && _mouseCurrentState.MiddleButton == ButtonState.Pressed && m_Game.IsActive;
        }
        else
        {
            return _mouseCurrentState.MiddleButton == ButtonState.Pressed && m_Game.IsActive;
        }
    }

    public bool IsRightClicked(bool down)
    {
        if (down)
        {
            return _mousePreviousState.RightButton == ButtonState.Released && _mouseCurrentState.RightButton == ButtonState.Pressed && m_Game.IsActive;
        }
        else
        {
            return _mouseCurrentState.RightButton == ButtonState.Pressed && m_Game.IsActive;
        }
    }

    /// <summary>
    /// Position comes from the last UpdateState, not from a live read.
    /// </summary>
    public int GetMouseX()
    {
        return _mouseCurrentState.X;
    }

    public int GetMouseY()
    {
        return _mouseCurrentState.Y;
    }
}
