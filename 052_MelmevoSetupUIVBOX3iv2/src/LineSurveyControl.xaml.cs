/*
 * User control that hosts a survey data child control and owns its cleanup. Disposing it, whether
 * through an explicit call or the finalizer, passes disposal on to surveyDataControl at most once.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.SetupUI.VBOX3iv2.Properties;

    /// <summary>
    /// Interaction logic for LineSurveyControl.xaml
    /// </summary>
    public partial class LineSurveyControl : UserControl, IDisposable
    {
        private bool disposed = false;

        public LineSurveyControl()
        {
            this.InitializeComponent();
        }

        ~LineSurveyControl()
        {
            this.Dispose();
        }

        public void Dispose()
        {
            this.DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        private void DisposeOfThis()
        {
            // The flag is set before the child is disposed, so a second Dispose call or a later
            // finalizer run does nothing.
            if (!this.disposed)
            {
                // Free other state (managed objects).
                this.disposed = true;
                this.surveyDataControl.Dispose();
            }
        }
    }
}
