using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

/// <summary>
/// Runs the game's own MainGame on one thread, as its window and graphics device need (MonoGame
/// takes the first thread that makes a game as its only one): one frame starts it (Initialize,
/// LoadContent), then tests run their steps on that thread.
/// </summary>
public sealed class GameHost : IDisposable
{
    private static readonly BlockingCollection<Action> work = StartThread();

    public MainGame Game;

    public GameHost() : this(true)
    {
    }

    /// <summary>
    /// Without start, the thread waits for a test to make its own game.
    /// </summary>
    internal GameHost(bool start)
    {
        if (start)
            Run(() =>
            {
                Game = new MainGame();
                Game.RunOneFrame();
            });
    }

    private static BlockingCollection<Action> StartThread()
    {
        BlockingCollection<Action> queue = new BlockingCollection<Action>();
        Thread thread = new Thread(() =>
        {
            foreach (Action action in queue.GetConsumingEnumerable())
                action();
        });
        thread.IsBackground = true;
        thread.Start();
        return queue;
    }

    public void Run(Action action)
    {
        Exception error = null;
        ManualResetEventSlim done = new ManualResetEventSlim();

        work.Add(() =>
        {
            try { action(); }
            catch (Exception e) { error = e; }
            done.Set();
        });

        done.Wait();
        if (error != null)
            ExceptionDispatchInfo.Capture(error).Throw();
    }

    /// <summary>
    /// Updates the current screen as MainGame.Update does, a sixtieth of a second at a time.
    /// </summary>
    public void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Game.GetCurrentScreen().Update(new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
    }

    /// <summary>
    /// Holds keys down as the window's keyboard would report them.
    /// </summary>
    public static void HoldKeys(params Keys[] keys)
    {
        List<Keys> held = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        held.Clear();
        held.AddRange(keys);
    }

    public static T Field<T>(object owner, string name)
    {
        return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
    }

    public void Dispose()
    {
        Run(() => Game?.Dispose());
    }
}

[CollectionDefinition("Game")]
public sealed class GameCollection : ICollectionFixture<GameHost>
{
}
