using Melmevo.VBox.Setup;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WpfAnimatedGif;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class TestTrackHeadingSurveyControl : UserControl
    {
        #region Fields(Private)
        /// <summary>
        /// This stays null until the help GIF raises AnimationLoaded.
        /// </summary>
        private ImageAnimationController GifController;
        private const int GifRepeatTimeMs = 5000;
        private Timer GifRepeatTimer;
        #endregion

        #region Properties (Protected Internal)

        protected internal bool disposed { get; private set; } = false;

        #endregion
        #region Constructor(s)
        public TestTrackHeadingSurveyControl()
        {
            InitializeComponent();
            // The timer is one-shot and starts when the GIF finishes. It holds the last frame for
            // 5000 ms, then replays.
            GifRepeatTimer = new Timer(GifRepeatTimeMs)
            {
                AutoReset = false,
                Enabled = false
            };
            GifRepeatTimer.Elapsed += GifRepeatTimer_Elapsed;
        }
        ~TestTrackHeadingSurveyControl()
        {
            this.Dispose();
        }

        #endregion
        #region Events (Private)

        /// <summary>
        /// Elapsed runs on a pool thread; RestartGif marshals to the UI thread.
        /// </summary>
        private void GifRepeatTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            RestartGif();
        }

        /// <summary>
        /// Gets an instance of the animation controller so we can control the playback
        /// programmatically.
        /// </summary>
        private void HelpGif_AnimationLoaded(object sender, RoutedEventArgs e)
        {
            GifController = ImageBehavior.GetAnimationController(helpGif);
        }

        /// <summary>
        /// Pauses on the last frame for some time before playing from the beginning again
        /// to create an illusion of playing looping.
        /// </summary>
        private void HelpGif_AnimationCompleted(object sender, RoutedEventArgs e)
        {
            GifRepeatTimer.Start();
        }    

        #endregion

        #region Methods (Private)
        #region Methods
        /// <summary>
        /// A bit of a hack, but works quite well. Basically, restart playing the animation from the beginning.
        /// </summary>
        private void RestartGif()
        {
            // Stopping first means a pending pause cannot trigger a second restart.
            GifRepeatTimer.Stop();
            Dispatcher.Invoke(() =>
            {
                GifController.GotoFrame(0);
                GifController.Play();
            });
        }
        #endregion
        #endregion

        #region Methods (Public)
        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeOfThis()
        {
            if (!this.disposed)
            {
                // Stops the timer and detaches the handler, so it no longer calls back into this
                // control.
                GifRepeatTimer.Stop();
                GifRepeatTimer.Elapsed -= GifRepeatTimer_Elapsed;
                this.disposed = true;
            }
        }
        #endregion
    }
}
