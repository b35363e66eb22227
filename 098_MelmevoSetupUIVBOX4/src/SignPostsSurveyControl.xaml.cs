/*
 * Keeps the sign post list box scrolled to each newly announced point: survey-type and geodetic
 * tuples arrive from the default messenger, and only the SignPosts type scrolls its item into
 * view. The subscription is removed once, by Dispose or the finalizer.
 */
using GalaSoft.MvvmLight.Messaging;
using Melmevo.VBox.Setup;
using System;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    public partial class SignPostsSurveyControl : UserControl, IDisposable
    {
        protected internal bool disposed { get; private set; } = false;

        public SignPostsSurveyControl()
        {
            InitializeComponent();
            Messenger.Default.Register<(SurveyModeType, VBoxGeodeticWithHeading)>(this, OnNewSignPost);
        }

        ~SignPostsSurveyControl()
        {
            Dispose();
        }

        private void OnNewSignPost((SurveyModeType SurveyModeType, VBoxGeodeticWithHeading VBoxGeodeticWithHeading) obj)
        {
            // The same tuple type also announces static targets, so other survey types are ignored
            // here.
            if (obj.SurveyModeType == SurveyModeType.SignPosts)
            {
                SignPostListBox.ScrollIntoView(obj.VBoxGeodeticWithHeading);
            }
        }

        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }
        protected virtual void DisposeOfThis()
        {
            if (!this.disposed)
            {
                Messenger.Default.Unregister<(SurveyModeType, VBoxGeodeticWithHeading)>(this, OnNewSignPost);
                this.disposed = true;
            }
        }
    }
}
