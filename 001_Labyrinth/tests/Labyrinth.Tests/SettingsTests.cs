using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// Settings.txt in the working folder, read when MainGame is made.
/// </summary>
public sealed class SettingsTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "labyrinth-settings-" + Guid.NewGuid().ToString("N"));
    private readonly string previous = Environment.CurrentDirectory;
    private readonly GameHost host = new GameHost(false);

    public SettingsTests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    [Fact]
    public void FirstRunWritesTheCommentTemplateThenTheValuesAreApplied()
    {
        host.Run(() =>
        {
            host.Game = new MainGame();
            host.Game.Dispose();
        });
        Assert.All(File.ReadAllLines("Settings.txt"), line => Assert.StartsWith("#", line));

        File.WriteAllLines("Settings.txt", new[] { "Fullscreen=false", "Width=640", "Height=400", "Seed=abc" });
        host.Run(() =>
        {
            host.Game = new MainGame();
            host.Game.RunOneFrame();
        });

        Assert.Equal(640, host.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
        Assert.Equal(400, host.Game.GraphicsDevice.PresentationParameters.BackBufferHeight);
        // The same seed text gives the same maze seed in every run; another text another seed.
        Assert.Equal(96354, GameSettings.Seed);

        // A file may set only some of the keys.
        File.WriteAllLines("Settings.txt", new[] { "Seed=abd" });
        host.Run(() =>
        {
            host.Game.Dispose();
            host.Game = new MainGame();
        });
        Assert.Equal(96355, GameSettings.Seed);
    }

    [Fact]
    public void MalformedFileShowsTheErrorAndTheGameExits()
    {
        File.WriteAllLines("Settings.txt", new[] { "Width=wide" });

        // The game is started as a player starts it, in this working folder.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + typeof(MainGame).Assembly.Location + "\"");
        start.WorkingDirectory = folder;
        start.RedirectStandardError = true;
        start.RedirectStandardOutput = true;

        using (Process game = Process.Start(start))
        {
            string error = game.StandardError.ReadToEnd();
            Assert.True(game.WaitForExit(60000));
            Assert.Equal(0, game.ExitCode);
            Assert.NotEqual(string.Empty, error.Trim());
        }
    }

    public void Dispose()
    {
        host.Dispose();
        Environment.CurrentDirectory = previous;
        Directory.Delete(folder, true);
    }
}
