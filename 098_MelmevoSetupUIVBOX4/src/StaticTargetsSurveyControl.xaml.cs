/*
 * User control for static target surveying that scrolls its list to each newly announced static
 * target and replays a help GIF. When the GIF finishes, a one-shot 5-second timer starts; when it
 * elapses, or a new static target arrives, the animation is rewound to frame 0 and played again on
 * the UI thread. Dispose removes the messenger subscription and the timer handler.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using WpfAnimatedGif;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class StaticTargetsSurveyControl : UserControl
    {
        #region Fields(Private)
        /// <summary>
        /// Null until the GIF's AnimationLoaded event fires, hence the null-conditional calls in
        /// RestartGif.
        /// </summary>
        private ImageAnimationController GifController;
        private const int GifRepeatTimeMs = 5000;
        /// <summary>
        /// One-shot because AutoReset is false, so it fires once per completed animation; its
        /// Elapsed runs on a thread-pool thread, which is why RestartGif goes through the
        /// dispatcher.
        /// </summary>
        private Timer GifRepeatTimer;
        #endregion

        #region Properties (Protected Internal)

        protected internal bool disposed { get; private set; } = false;

        #endregion
        #region Constructor(s)
        public StaticTargetsSurveyControl()
        {
            InitializeComponent();
            Messenger.Default.Register<(SurveyModeType, VBoxGeodeticWithHeading)>(this, OnNewStaticTarget);

            GifRepeatTimer = new Timer(GifRepeatTimeMs)
            {
                AutoReset = false,
                Enabled = false
            };
            GifRepeatTimer.Elapsed += GifRepeatTimer_Elapsed;
        }
        ~StaticTargetsSurveyControl()
        {
            this.Dispose();
        }

        #endregion
        #region Events (Private)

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
        #region Events
        private void OnNewStaticTarget((SurveyModeType surveyModeType, VBoxGeodeticWithHeading paper) obj)
        {
            if(obj.surveyModeType== SurveyModeType.StaticTargets)
            {
                StaticTargetListBox.ScrollIntoView(obj.paper);
                // A new target restarts the help animation at once, cancelling any pending timed
                // replay.
                RestartGif();
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// A bit of a hack, but works quite well. Basically, restart playing the animation from the beginning.
        /// </summary>
        private void RestartGif()
        {
            // Stopping first cancels a pending replay, so a restart caused by a new target is not
            // followed by a second one from the timer.
            GifRepeatTimer.Stop();
            Dispatcher.Invoke(() =>
            {
                GifController?.GotoFrame(0);
                GifController?.Play();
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
                Messenger.Default.Unregister<(SurveyModeType, VBoxGeodeticWithHeading)>(this, OnNewStaticTarget);
                // Stops any pending replay and detaches the handler so the timer no longer calls
                // RestartGif.
                GifRepeatTimer.Stop();
                GifRepeatTimer.Elapsed -= GifRepeatTimer_Elapsed;
                this.disposed = true;
            }
        }
        #endregion
    }
}
