/*
 * A WPF control that lists circuits in the CircuitPicker combo box and reports the user's choice.
 * The list arrives through the NewCircuits dependency property, SetListItems or
 * GetCircuitsNearLocation, and it is exposed as Circuits with a PropertyChanged notice. When
 * AutoFitWidestContent is on, SetListItems widens the picker to fit the longest name. SetCircuit
 * selects an entry from code and sets selectionChangedInternally first, so the selection handler
 * does not raise CircuitSelectionEvent for it. Clicking an item also raises that event.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Melmevo.WPF.Controls;

namespace Melmevo.TrackDatabaseControls
{
    public partial class TrackDatabaseControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds null after SetListItems(null) and before any list is given.
        /// </summary>
        private System.Collections.ObjectModel.ReadOnlyCollection<Circuit> circuitsCollection;
        /// <summary>
        /// This is a public delegate field, not an event, so any caller can replace or invoke it.
        /// Both item handlers at the end of the class raise it.
        /// </summary>
        public EventHandler<CircuitSelectionEventArgs> CircuitSelectionEvent;

        /// <summary>
        /// Defaults to true. SetListItems checks it, but the NewCircuits path does not.
        /// </summary>
        public static readonly DependencyProperty AutoFitWidestContentProperty = DependencyProperty.Register(
            nameof(AutoFitWidestContent), typeof(bool), typeof(TrackDatabaseControl), new PropertyMetadata(true));

        public static readonly DependencyProperty CircuitNameWrappingProperty = DependencyProperty.Register(
            nameof(CircuitNameWrapping), typeof(TextWrapping), typeof(TrackDatabaseControl),
            new PropertyMetadata(TextWrapping.NoWrap, OnCircuitNameWrappingChanged));

        /// <summary>
        /// The change callback wraps the new list into Circuits, so a null value is ignored.
        /// </summary>
        public static readonly DependencyProperty NewCircuitsProperty = DependencyProperty.Register(
            nameof(NewCircuits), typeof(List<Circuit>), typeof(TrackDatabaseControl),
            new PropertyMetadata(OnNewCircuitsChanged));

        /// <summary>
        /// Set to true only around SetCircuit's assignment, so the change it causes is not reported
        /// as a user choice.
        /// </summary>
        private bool selectionChangedInternally;

        public TrackDatabaseControl()
        {
            this.LoadViewFromUri("/Melmevo.TrackDatabaseControls;component/trackDatabaseControl.xaml");
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<Circuit> Circuits
        {
            get { return circuitsCollection; }
            // Raises PropertyChanged for Circuits on every assignment, including null.
            private set
            {
                circuitsCollection = value;
                OnNotify(nameof(Circuits));
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is selected.
        /// </summary>
        public string SelectedCircuitName => (CircuitPicker.SelectedItem is Circuit circuit)
            ? circuit.Name
            : string.Empty;

        public bool AutoFitWidestContent
        {
            get => (bool)GetValue(AutoFitWidestContentProperty);
            set => SetValue(AutoFitWidestContentProperty, value);
        }

        public TextWrapping CircuitNameWrapping
        {
            get => (TextWrapping)GetValue(CircuitNameWrappingProperty);
            set => SetValue(CircuitNameWrappingProperty, value);
        }

        public List<Circuit> NewCircuits
        {
            get => (List<Circuit>)GetValue(NewCircuitsProperty);
            set => SetValue(NewCircuitsProperty, value);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private static void OnNewCircuitsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is TrackDatabaseControl control)) return;
            if (!(e.NewValue is List<Circuit> circuits)) return;
            // A ReadOnlyCollection wraps the given list rather than copying it. Later edits to
            // that list show through it, but they raise no notice.
            control.Circuits = new System.Collections.ObjectModel.ReadOnlyCollection<Circuit>(circuits);
        }

        private static void OnCircuitNameWrappingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var oldValue = (TextWrapping)e.OldValue;
            var newValue = (TextWrapping)e.NewValue;
        }

        public void GetCircuitsNearLocation(double latitude, double longitude)
        {
            var circuits = TrackUtilities.GetCircuitsNear(latitude, longitude, true);
            // GetPreview is called on every circuit before the list is handed to SetListItems.
            circuits.ForEach(x => TrackUtilities.GetPreview(x));
            SetListItems(circuits);
        }

        public void SetCircuit(string country, string circuit)
        {
            // Nothing happens if either string is null or empty, or if no list is loaded yet.
            if (string.IsNullOrEmpty(circuit) || string.IsNullOrEmpty(country) || Circuits == null)
            {
                return;
            }

            selectionChangedInternally = true;
            // Name and country are both matched without regard to case. If nothing matches,
            // SelectedItem becomes null, which clears the current selection.
            CircuitPicker.SelectedItem = Circuits.FirstOrDefault(c =>
                string.Equals(c.Name, circuit, StringComparison.InvariantCultureIgnoreCase) &&
                string.Equals(c.Country, country, StringComparison.InvariantCultureIgnoreCase));
            selectionChangedInternally = false;
        }

        public void SetListItems(ICollection<Circuit> circuits)
        {
            // Copies the input into a new list, so later changes to the caller's collection are
            // not shown.
            Circuits = circuits == null ? null : new System.Collections.ObjectModel.ReadOnlyCollection<Circuit>(circuits.ToList());

            if (!AutoFitWidestContent)
            {
                return;
            }

            // Invoke runs the resize on the UI thread and waits for it to finish. It is skipped if
            // the dispatcher is null.
            Application.Current.Dispatcher?.Invoke(() =>
            {
                CircuitPicker.Width = NewControlWidth();
                CircuitPicker.UpdateLayout();
            });
        }

        private double NewControlWidth()
        {
            // With no items, the current width is kept.
            if (CircuitPicker.Items.Count < 1) return CircuitPicker.Width;

            var allCorrections = CircuitPicker.ItemContainerGenerator.Items.OfType<Circuit>().ToList();
            // Each name is measured in a throwaway TextBlock with the control's font and no size
            // limit. For example, a widest name of 123.4 gives Ceiling 124, plus 40, for a width
            // of 164.
            var maxWidth = Math.Ceiling(allCorrections.Select(x =>
            {
                var fake = new TextBlock { Text = x.Name, FontFamily = FontFamily, FontSize = FontSize };
                fake.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return fake.DesiredSize.Width;
            }).Max()) + 40;
            return maxWidth;
        }

        private void OnNotify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void CircuitPicker_PreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Fires on every click of an item, even the one already selected, which
            // SelectionChanged would not report.
            if (!(sender is ComboBoxItem item)) return;
            if (!(item.Content is Circuit circuit)) return;
            var eventArgs = new CircuitSelectionEventArgs(circuit);
            CircuitSelectionEvent?.Invoke(this, eventArgs);
        }

        private void CircuitPicker_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(sender is ComboBox comboBox)) return;
            if (!(comboBox.SelectedItem is Circuit circuit)) return;
            // Only a user change away from an earlier selection raises the event. The first
            // selection, where RemovedItems is empty, does not.
            if (!selectionChangedInternally && e.RemovedItems.Count > 0)
            {
                var eventArgs = new CircuitSelectionEventArgs(circuit);
                CircuitSelectionEvent?.Invoke(this, eventArgs);
            }

            // Clears the flag only when the new selection is a Circuit, because the earlier
            // returns skip this line.
            selectionChangedInternally = false;
        }
    }
}
