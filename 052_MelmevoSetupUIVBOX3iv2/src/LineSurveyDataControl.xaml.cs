/*
 * User control that exposes a bindable SetEntryPoint flag driven by MVVM Light messages. The
 * constructor subscribes to tuple messages sent with the AdasLines token. Each Enabled message
 * copies its flag into SetEntryPoint and raises PropertyChanged. Dispose or the finalizer
 * unsubscribes and then disposes previewControl.
 */
#pragma warning disable CS1591

namespace Melmevo.SetupUI.VBOX3iv2
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using GalaSoft.MvvmLight.Messaging;
    using Melmevo.FileRoutines;
    using Melmevo.SetupUI.VBOX3iv2.Properties;
    using Melmevo.VBox.Setup;

    /// <summary>
    /// Interaction logic for LineSurveyDataControl.xaml
    /// </summary>
    public partial class LineSurveyDataControl : UserControl, INotifyPropertyChanged, IDisposable
    {
        private bool setEntryPoint = false;
        private bool disposed = false;

        public LineSurveyDataControl()
        {
            // Only messages sent with the AdasLines token reach this handler; untokened messages
            // of the same tuple type are not delivered here.
            Messenger.Default.Register<ValueTuple<Messages, bool>>(this, "AdasLines", this.OnSetEntryPointChanged);

            this.InitializeComponent();
        }

        ~LineSurveyDataControl()
        {
            this.Dispose();
        }

        public bool SetEntryPoint
        {
            get => this.setEntryPoint;
            // Private, so the value changes only through received messages.
            private set
            {
                this.setEntryPoint = value;
                this.RaisePropertyChanged("SetEntryPoint");
            }
        }

        private void OnSetEntryPointChanged(ValueTuple<Messages, bool> obj)
        {
            // Messages whose first value is not Enabled are ignored and leave the flag unchanged;
            // for example, (Enabled, true) sets SetEntryPoint to true.
            if (obj.Item1 == Messages.Enabled)
            {
                this.SetEntryPoint = obj.Item2;
            }
        }

        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            this.DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        private void DisposeOfThis()
        {
            if (!this.disposed)
            {
                this.disposed = true;
                // Uses the same type, token and handler as the constructor's registration, so this
                // instance stops receiving AdasLines messages.
                Messenger.Default.Unregister<ValueTuple<Messages, bool>>(this, "AdasLines", this.OnSetEntryPointChanged);
                this.previewControl.Dispose();
            }
        }
    }
}
