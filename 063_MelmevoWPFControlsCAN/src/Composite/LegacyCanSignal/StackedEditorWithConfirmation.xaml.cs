/*
 * Gives a stacked signal editor commit and cancel commands and keeps its data-field view in step
 * with the pending multiplexor signal. Commit calls SaveEditableFieldValues and can run only while
 * IsPendingStateValid returns true. Cancel only raises CancelPressed. When the pending multiplexor
 * changes, three reserved-signal properties of DataFieldBoxControl are bound to it or, for null,
 * unbound.
 */
using System;
using System.Windows;
using Melmevo.DataSource;
using Binding = System.Windows.Data.Binding;

namespace Melmevo.WPF.Controls.CAN.Composite.LegacyCanSignal
{
    /// <summary>
    /// Interaction logic for StackedEditorWithConfirmation.xaml
    /// </summary>
    public partial class StackedEditorWithConfirmation
    {
        /// <summary>
        /// CancelCommand only raises this event, with this control as sender, so subscribers decide
        /// what cancelling does.
        /// </summary>
        public event EventHandler CancelPressed;

        private Melmevo.WPF.Utilities.RelayCommand commitChangesCommand;

        /// <summary>
        /// Gets or sets the command to commit changes.
        /// </summary>
        public Melmevo.WPF.Utilities.RelayCommand CommitChangesCommand
        {
            // Built on first read and cached, so every binding gets one instance; its can-execute
            // check calls IsPendingStateValid, so commit stays disabled while the pending values
            // are invalid.
            get => commitChangesCommand ?? (commitChangesCommand = new Melmevo.WPF.Utilities.RelayCommand(sender =>
            {
                SaveEditableFieldValues();
            },
            sender => IsPendingStateValid()
            ));

            private set => commitChangesCommand = value;
        }

        private Melmevo.WPF.Utilities.RelayCommand cancelCommand;

        /// <summary>
        /// Gets or sets the command which can be used to cancel changes.
        /// </summary>
        public Melmevo.WPF.Utilities.RelayCommand CancelCommand
        {
            // Also built lazily and cached, but assigned through the private setter.
            get => cancelCommand ??
                   (CancelCommand = new Melmevo.WPF.Utilities.RelayCommand(sender => { CancelPressed?.Invoke(this, null); }));
            private set => cancelCommand = value;
        }

        public StackedEditorWithConfirmation()
        {
            InitializeComponent();
        }

        protected override void PendingMultiplexorUpdated(ICanSignal multiplexor)
        {
            // With no multiplexor, clearing the bindings stops the reserved properties from
            // following a previously bound signal.
            if (multiplexor == null)
            {
                System.Windows.Data.BindingOperations.ClearBinding(DataFieldBoxControl, BinaryVisualisations.DataFieldVisualisation.ReservedSignalStartBitProperty);
                System.Windows.Data.BindingOperations.ClearBinding(DataFieldBoxControl, BinaryVisualisations.DataFieldVisualisation.ReservedSignalLengthProperty);
                System.Windows.Data.BindingOperations.ClearBinding(DataFieldBoxControl, BinaryVisualisations.DataFieldVisualisation.ReservedSignalByteOrderProperty);
            }
            else
            {
                // Each binding names this multiplexor as its source, so the reserved byte order,
                // length and start bit track its ByteOrder, Length and StartBit properties.
                DataFieldBoxControl.SetBinding(BinaryVisualisations.DataFieldVisualisation.ReservedSignalByteOrderProperty, new Binding("ByteOrder") { Source = multiplexor });
                DataFieldBoxControl.SetBinding(BinaryVisualisations.DataFieldVisualisation.ReservedSignalLengthProperty, new Binding("Length") { Source = multiplexor });
                DataFieldBoxControl.SetBinding(BinaryVisualisations.DataFieldVisualisation.ReservedSignalStartBitProperty, new Binding("StartBit") { Source = multiplexor });
            }
        }

    }
}
