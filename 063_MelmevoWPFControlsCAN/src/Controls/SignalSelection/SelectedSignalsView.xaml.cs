/*
 * Hosts the selected-signals panel: the constructor resolves its view model from the default
 * CommunityToolkit IoC container and makes it the DataContext. It exposes three dependency
 * properties. ErrorColour and MaximumColumnCount do not bind anything themselves; their change
 * callbacks write the new value into a same-named entry in the control's own resource dictionary,
 * so XAML that looks up those keys dynamically picks up the change.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.DependencyInjection;

namespace Melmevo.WPF.Controls.CAN.Controls.SignalSelection
{
    public partial class SelectedSignalsView : UserControl
    {
        /// <summary>
        /// ErrorColour has no default in its metadata, so it starts as the default Color and the
        /// callback runs only once a value is assigned.
        /// </summary>
        public static readonly DependencyProperty ErrorColourProperty = DependencyProperty.Register(
            nameof(ErrorColour), typeof(Color), typeof(SelectedSignalsView),
            new PropertyMetadata(OnErrorColourChanged));

        /// <summary>
        /// Registered with RegisterAttached but also wrapped as an ordinary CLR property; each
        /// change is copied into the MaximumColumnCount resource.
        /// </summary>
        public static readonly DependencyProperty MaximumColumnCountProperty =
            DependencyProperty.RegisterAttached(nameof(MaximumColumnCount), typeof(int), typeof(SelectedSignalsView),
                new PropertyMetadata(OnMaximumColumnCountChanged));

        public static readonly DependencyProperty IsSendToMfdSupportedProperty =
            DependencyProperty.Register(nameof(IsSendToMfdSupported), typeof(bool), typeof(SelectedSignalsView),
                new PropertyMetadata(false));

        public SelectedSignalsView()
        {
            InitializeComponent();
            // GetRequiredService throws if ISelectedSignalsViewModel is not registered, so the
            // container must be configured before this control is created, including at XAML load
            // time.
            DataContext = Ioc.Default.GetRequiredService<ISelectedSignalsViewModel>();
        }

        public Color ErrorColour
        {
            get => (Color)GetValue(ErrorColourProperty);
            set => SetValue(ErrorColourProperty, value);
        }

        public int MaximumColumnCount
        {
            get => (int)GetValue(MaximumColumnCountProperty);
            set => SetValue(MaximumColumnCountProperty, value);
        }

        public bool IsSendToMfdSupported
        {
            get => (bool)GetValue(IsSendToMfdSupportedProperty);
            set => SetValue(IsSendToMfdSupportedProperty, value);
        }

        private static void OnErrorColourChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectedSignalsView selectedSignals && e.NewValue is Color newColour)
            {
                if (selectedSignals.Resources.Contains("RlErrorSecondary"))
                {
                    // A new brush is stored under the key rather than an existing brush being
                    // changed; DynamicResource lookups of RlErrorSecondary re-resolve to it, while
                    // StaticResource uses keep the old brush.
                    selectedSignals.Resources["RlErrorSecondary"] = new SolidColorBrush(newColour);
                }
                else
                {
                    // Both callbacks require the key to already exist in this control's Resources
                    // (declared in XAML); otherwise setting the property throws.
                    throw new Exception("Cannot locate resource RlErrorSecondary.");
                }
            }
        }

        private static void OnMaximumColumnCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is SelectedSignalsView selectedSignals && e.NewValue is int newColumnCount)
            {
                if (selectedSignals.Resources.Contains("MaximumColumnCount"))
                {
                    selectedSignals.Resources["MaximumColumnCount"] = newColumnCount;
                }
                else
                {
                    throw new Exception("Cannot locate resource MaximumColumnCount.");
                }
            }
        }
    }
}
