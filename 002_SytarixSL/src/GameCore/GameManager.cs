using System;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;

namespace Sytarix.SL.GameCore
{
    /// <summary>
    /// Singleton that turns the platform's per-frame Rendering callback into an Update event
    /// carrying seconds elapsed since the previous frame.
    /// </summary>
    public class GameManager
    {
        public delegate void UpdateHandler(double elapsedTime);
        public event UpdateHandler Update;

        /// <summary>
        /// Singleton implementation
        /// </summary>
        private static GameManager _gameLoop = new GameManager();

        /// <summary>
        /// Contains the time the last frame was rendered (or updated)
        /// </summary>
        private DateTime _lastFrameTime = DateTime.Now;

        /// <summary>
        /// Gets or sets a value indicating whether or not the game is paused
        /// </summary>
        /// <value><c>true</c> if paused; otherwise, <c>false</c>.</value>
        public static bool Paused { get; set; }

        /// <summary>
        /// Singleton implementation
        /// </summary>
        /// <example>
        /// GameManager.Instance.Update += new UpdateHandler(GameUpdate);
        /// </example>
        /// <value>The instance</value>
        public static GameManager Instance
        {
            get
            {
                return _gameLoop;
            }
        }

        /// <summary>
        /// Prevents a default instance of the <see cref="GameManager"/> class from being created.
        /// </summary>
        private GameManager()
        {
            // Subscribing here ties the loop to the first access of Instance; the handler stays
            // attached for the life of the application.
            CompositionTarget.Rendering += GameLoop_Rendering;
        }

        /// <summary>
        /// Fires the Update event
        /// </summary>
        /// <param name="elapsedTime">The elapsed time since the last frame</param>
        protected virtual void OnUpdate(double elapsedTime)
        {
            if (Update != null)
                Update(elapsedTime);
        }

        /// <summary>
        /// Called when the game loop is rendering
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GameLoop_Rendering(object sender, EventArgs e)
        {
            // Time keeps advancing while paused, so the first frame after unpausing still gets a
            // small elapsed value rather than the whole pause.
            TimeSpan frameTime = DateTime.Now - _lastFrameTime;
            // DateTime.Now is read twice, so the small gap between the two reads is dropped from
            // the next frame's elapsed time.
            _lastFrameTime = DateTime.Now;
            double elapsedTime = frameTime.TotalSeconds;

            if (Paused == false)
            {
                OnUpdate(elapsedTime);
            }
        }
    }
}
