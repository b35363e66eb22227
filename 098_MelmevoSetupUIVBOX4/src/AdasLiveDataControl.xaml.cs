/*
 * Keeps a user control's ADAS preview in step with the selected visualiser tab and the bound view
 * model. The constructor subscribes to tab messages and attaches to the view model at once, or
 * later when the items control's data context becomes one. Both a change to the module list and a
 * return to the configuration tab look up an ADAS configuration module and broadcast its record
 * id, so the matching expander can open. Leaving the configuration tab sets the preview to no
 * module in continuous mode, and disposal undoes the subscriptions.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using Melmevo.VBox.Setup;
using Melmevo.WPF.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for AdasLiveDataControl.xaml
    /// </summary>
    public partial class AdasLiveDataControl : UserControl, IDisposable
    {
        /// <summary>
        /// The view model whose PropertyChanged is subscribed; null before attachment and after
        /// disposal.
        /// </summary>
        private ViewModel VBox { get; set; } = null;
        /// <summary>
        /// Determines whether the object in question has been disposed.
        /// </summary>
        protected internal bool disposed { get; private set; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="AdasLiveDataControl"/> class.
        /// </summary>
        public AdasLiveDataControl()
        {
            InitializeComponent();
            Messenger.Default.Register<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);

            // If the data context is already a ViewModel after InitializeComponent, attach now;
            // otherwise wait for the change event.
            if (adasItemsControl.DataContext is ViewModel vm)
            {
                OnViewModelChanged(vm);
            }
            else
                adasItemsControl.DataContextChanged += AdasItemsControl_DataContextChanged;
        }

        private void AdasItemsControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (adasItemsControl.DataContext is ViewModel vm)
            {
                // Unsubscribing before attaching means only the first ViewModel data context is
                // picked up here; later data context changes do not reach this handler.
                adasItemsControl.DataContextChanged -= AdasItemsControl_DataContextChanged;
                OnViewModelChanged(vm);
            }
        }

        private void OnViewModelChanged(ViewModel vm)
        {
            // Detaching from the previous view model stops its changes from still reaching this
            // control.
            if (VBox != null) VBox.PropertyChanged -= VBox_PropertyChanged;

            VBox = vm;
            VBox.PropertyChanged += VBox_PropertyChanged;
        }

        private void VBox_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change to Modules leads to a new expand request; other property changes are
            // ignored.
            if (string.Equals(e.PropertyName, nameof(VBox.Modules)))
            {
                CheckForModuleToExpand(VBox);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="AdasLiveDataControl"/> class.
        /// </summary>
        ~AdasLiveDataControl()
        {
            Dispose();
        }

        /// <summary>
        /// On ADAS visualiser tab changed triggered to reset the preview module.
        /// </summary>
        /// <param name="selectedTab">The selected tab.</param>
        private void OnAdasVisualiserTabChanged(AdasVisualiserTabItem selectedTab)
        {
            if (selectedTab == AdasVisualiserTabItem.Configuration)
            {
                // When a refresh is reported as needed, the expand request is skipped.
                View.CheckForAdasChanges(out bool needsRefresh, out bool isOrherTab);
                if (!needsRefresh)
                {
                    if (adasItemsControl.DataContext is ViewModel vm)
                    {
                        CheckForModuleToExpand(vm);
                    }
                }
            }
            else
                View.SetPreviewModule(RecordId.ProVideoNone, ApiPreviewMode.Continuous);
        }

        private void CheckForModuleToExpand(ViewModel vm)
        {
            if (vm is IVBoxApi api)
            {
                IVBoxApiModule config =
                    api.Modules.FirstOrDefault(m => m.VbbId == RecordId.AdasConfig);

                // AdasConfig is preferred, with AdasConfigLdw as the fallback; if neither is
                // present, no message is sent.
                if (config == null)
                    config = api.Modules.FirstOrDefault(m => m.VbbId == RecordId.AdasConfigLdw);

                if (config != null)
                {
                    // The tuple pairs the expander type with the record id, so listeners filtering
                    // on that type can choose which module to expand.
                    Messenger.Default.Send((typeof(AdasLiveDataExpander), config.VbbId));
                }
            }
        }

        /// <summary>
        /// Disposes of the current object. Please use the Dispose(bool disposing) method.
        /// </summary>
        public void Dispose()
        {
            DisposeOfThis();
            // Explicit disposal has already removed the subscriptions, so the finalizer is not
            // needed afterwards.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of the current object.
        /// </summary>
        protected virtual void DisposeOfThis()
        {
            // The flag makes any second call do nothing.
            if (!disposed)
            {
                adasItemsControl.DataContextChanged -= AdasItemsControl_DataContextChanged;
                if (VBox != null) VBox.PropertyChanged -= VBox_PropertyChanged;
                VBox = null;
                Messenger.Default.Unregister<AdasVisualiserTabItem>(this, OnAdasVisualiserTabChanged);
                disposed = true;
            }
        }
    }
}
