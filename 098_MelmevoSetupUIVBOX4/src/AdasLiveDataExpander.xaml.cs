using QuaneniaSoftware.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.WPF.Controls;
using System;
using System.Windows;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for AdasLiveDataExpander.xaml
    /// </summary>
    public partial class AdasLiveDataExpander : AnimatedExpander, IDisposable
    {
        /// <summary>
        /// Determines whether the object in question has been disposed.
        /// </summary>
        protected internal bool disposed { get; private set; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdasLiveDataExpander"/> class.
        /// </summary>
        public AdasLiveDataExpander()
        {
            InitializeComponent();
            // Every expander listens for the same tuple message, so expanding one collapses the
            // others.
            Messenger.Default.Register<(Type, RecordId)>(this, OnAdasLiveDataExpanderExpanded);
            Messenger.Default.Register<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AdasLiveDataExpander"/> class.
        /// </summary>
        ~AdasLiveDataExpander()
        {
            Dispose();
        }

        private void AdasLiveDataExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // Shows this module once in the preview, then broadcasts its id so the sibling
            // expanders collapse.
            if (sender is AnimatedExpander animatedExpander
                && animatedExpander.DataContext is IVBoxApiModule module)
            {
                View.SetPreviewModule(module.VbbId, ApiPreviewMode.Single);
                // This expander also receives its own message. Because the id matches, it stays
                // expanded.
                Messenger.Default.Send((GetType(), module.VbbId));
            }
        }

        private void OnAdasLiveDataExpanderExpanded((Type, RecordId) obj)
        {
            // The type check ignores tuples meant for other receivers. An expander without a
            // module as its DataContext ignores the message.
            if (obj.Item1 == GetType() && DataContext is IVBoxApiModule module)
            {
                // A matching id expands and any other id collapses.
                IsExpanded = obj.Item2 == module.VbbId;
            }
        }

        /// <summary>
        /// On ADAS visualiser tab changed triggered to collapse the expander.
        /// </summary>
        /// <param name="selectedTab">The selected tab.</param>
        private void OnAdasVisualiserTabChanged(AdasVisualiserTabItem selectedTab)
        {
            // Only switching to the Visualiser tab collapses. Other tabs leave the state as it is.
            if (selectedTab == AdasVisualiserTabItem.Visualiser)
            {
                if (IsExpanded) IsExpanded = false;
            }
        }


        /// <summary>
        /// Disposes of the current object. Please use the Dispose(bool disposing) method.
        /// </summary>
        public void Dispose()
        {
            DisposeOfThis();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the current object.
        /// </summary>
        protected virtual void DisposeOfThis()
        {
            // Guarded so that the messenger unregistration runs only once, however often this is
            // called.
            if (!disposed)
            {
                Messenger.Default.Unregister<(Type, RecordId)>(this, OnAdasLiveDataExpanderExpanded);
                Messenger.Default.Unregister<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);
                disposed = true;
            }
        }

    }
}
