using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls
{
    /// <summary>
    /// Chooses a channel for each of a set of groups: one row for each group of ChannelGroups (its
    /// title) with a choice among AvailableStandardChannels. The choices are kept in ChannelSetting
    /// when that is a dictionary (group to channel); a group it already holds shows its channel.
    /// </summary>
    public class MultiChannelSetting : ContentControl
    {
        public static readonly DependencyProperty ChannelGroupsProperty =
            DependencyProperty.Register(nameof(ChannelGroups), typeof(IEnumerable), typeof(MultiChannelSetting), new PropertyMetadata(null, OnLayoutChanged));

        public static readonly DependencyProperty ChannelSettingProperty =
            DependencyProperty.Register(nameof(ChannelSetting), typeof(object), typeof(MultiChannelSetting),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLayoutChanged));

        public MultiChannelSetting()
        {
            AvailableStandardChannels = new ObservableCollection<object>();
            AvailableStandardChannels.CollectionChanged += (s, e) => Build();
        }

        public IEnumerable ChannelGroups
        {
            get => (IEnumerable)GetValue(ChannelGroupsProperty);
            set => SetValue(ChannelGroupsProperty, value);
        }

        public object ChannelSetting
        {
            get => GetValue(ChannelSettingProperty);
            set => SetValue(ChannelSettingProperty, value);
        }

        /// <summary>The channels offered to every group.</summary>
        public ObservableCollection<object> AvailableStandardChannels { get; }

        private static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((MultiChannelSetting)d).Build();

        private void Build()
        {
            var rows = new StackPanel();
            if (ChannelGroups != null)
            {
                foreach (object group in ChannelGroups)
                {
                    var choice = new ComboBox { ItemsSource = AvailableStandardChannels, MinWidth = 135, Margin = new Thickness(0, 0, 0, 5) };
                    if (ChannelSetting is IDictionary chosen && chosen.Contains(group))
                    {
                        choice.SelectedItem = chosen[group];
                    }

                    choice.SelectionChanged += (s, e) =>
                    {
                        if (ChannelSetting is IDictionary choices)
                        {
                            choices[group] = choice.SelectedItem;
                        }
                    };
                    rows.Children.Add(new TextBlock { Text = group?.ToString() });
                    rows.Children.Add(choice);
                }
            }

            Content = rows;
        }
    }
}
