/*
 * Lets the user pick a source channel for each entry of a ChannelInfo_t array, with a parallel
 * array of display strings. Setting the Inputs dependency property rebuilds InputsAsStrings.
 * Checking a radio button whose Tag is an index and whose DataContext is an available channel
 * overwrites one element of both arrays and raises change notifications by hand.
 * StringToChannelInfo_t and the two match helpers turn a "group->module->channel" caption back
 * into a module id and channel index by searching Modules.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using Melmevo.VBox.Setup;
using Melmevo.FileRoutines;
using Melmevo.FileRoutines.MelmevoDataFile;
using Melmevo.VBox.Setup.Views;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.SetupUI.VBOX3iv2
{
    /// <summary>
    /// Interaction logic for WheelSpeedLoggedChannelsInputSelectionControl.xaml
    /// </summary>
    public partial class WheelSpeedLoggedChannelsInputSelectionControl : UserControl, INotifyPropertyChanged
    {
        public WheelSpeedLoggedChannelsInputSelectionControl()
        {
            InitializeComponent();
        }

        // Using a DependencyProperty as the backing store for Inputs.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputsProperty =
            DependencyProperty.Register("Inputs", typeof(ChannelInfo_t[]), typeof(WheelSpeedLoggedChannelsInputSelectionControl),
                new PropertyMetadata(OnInputsChanged));


        public ChannelInfo_t[] Inputs
        {
            get { return (ChannelInfo_t[])GetValue(InputsProperty); }
            set { SetValue(InputsProperty, value); }
        }

        public string[] InputsAsStrings { get; set; }

        public static readonly DependencyProperty ModulesProperty = DependencyProperty.Register("Modules",
            typeof(ObservableCollection<IVBoxApiModule>), typeof(WheelSpeedLoggedChannelsInputSelectionControl));

        public ObservableCollection<IVBoxApiModule> Modules
        {
            get { return (ObservableCollection<IVBoxApiModule>)GetValue(ModulesProperty); }
            set { SetValue(ModulesProperty, value); }
        }
        /// <summary>
        /// Each element becomes the NotSet resource when its ModuleId is None, and otherwise the
        /// enum name of ModuleId. A new value that is not an array leaves the previous strings in
        /// place but still raises the notification.
        /// </summary>
        private static void OnInputsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is WheelSpeedLoggedChannelsInputSelectionControl control)
            {
                if (e.NewValue is ChannelInfo_t[] array)
                {
                    control.InputsAsStrings = new string[array.Length];
                    for (int i = 0; i < control.InputsAsStrings.Length; i++)
                    {
                        control.InputsAsStrings[i] = ChannelInfo_tToStringConverter.GetChannelInfoAsString(array[i]);
                    }
                }
                control.RaisePropertyChanged(nameof(control.InputsAsStrings));
            }
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton control)
            {
                if (control.Tag is int index) //Which channel are we changing?
                {
                    if (control.DataContext is AvailableChannel_IChannelOrganiserItem channel) // What channel has been selected?
                    {
                        // The caption uses the "master->group->first search text" form that
                        // StringToChannelInfo_t splits on "->"; the Tag index must lie within both
                        // arrays.
                        InputsAsStrings[index] = channel.MasterGroupCaption + "->" + channel.GroupCaption + "->" + channel.SearchTexts[0];
                        // Overwriting an element keeps the same array reference in the dependency
                        // property, so OnInputsChanged does not run, and the two notifications
                        // below report the change instead.
                        Inputs[index] = new ChannelInfo_t() { ModuleId = channel.ApiChannel.ModuleId, Index = channel.ApiChannel.Index};
                        RaisePropertyChanged(nameof(InputsAsStrings));
                        RaisePropertyChanged(nameof(Inputs));
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private ChannelInfo_t StringToChannelInfo_t(string str)
        {
            // The string needs at least three "->" parts: group caption, module caption and
            // channel name.
            string[] sArray = str.Split(new string[] { "->" }, StringSplitOptions.None);
            RecordId moduleId = RecordId.None;
            byte index = 0;
            if (Modules.Count>0)
            {
                // A module matches on its first group's localised name and on either its plain
                // description or its serial-number caption. Break exits only the inner loop, so
                // when several modules match, the last one with a channel of that name wins. With
                // no match, the result is RecordId.None and index 0.
                foreach (var module in Modules.Where(m => ModuleIdMatchesRequiredGroup(sArray[0], m.VbbId) && ModuleMatchesRequiredModule(sArray[1], m.VbbId.GetDescription(m.UnitType), m.SerialNumber)))
                {
                    foreach (var channel in module.Channels.Where(c => string.Equals(sArray[2], c.Name)))
                    {
                        moduleId = module.VbbId;
                        index = channel.Index;
                        break;
                    }
                }
            }
            return new Melmevo.VBox.Setup.Eeprom.ChannelInfo_t() { ModuleId = moduleId, Index = index };
        }

        internal static bool ModuleIdMatchesRequiredGroup(string requiredGroup, RecordId vbbId)
        {
            // First throws if the id has no groups.
            return string.Equals(requiredGroup, RecordIdExtensionMethods.GetGroups(vbbId).First().LocalisedString(false));
        }

        internal static bool ModuleMatchesRequiredModule(string requiredModule, string module, int serialNumber)
        {
            // Either the bare module description or its serial-number form from
            // ApiChannelWithSerialNumber counts as a match.
            return string.Equals(requiredModule, module) || string.Equals(requiredModule, AvailableChannel.ApiChannelWithSerialNumber(module, serialNumber));
        }
    }
    internal class ChannelInfo_tToStringConverter : IValueConverter
    {
        public static string GetChannelInfoAsString(ChannelInfo_t channel)
        {
            // Only ModuleId appears, as its enum name; the channel index is not shown.
            return channel.ModuleId == RecordId.None ? Properties.Resources.NotSet : $"{channel.ModuleId}";
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value is ChannelInfo_t channel ? GetChannelInfoAsString(channel) : Properties.Resources.NotSet;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
