using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Asks the user to pick one of a few choices (a CAN baud rate, a termination) when the RCF
    /// file's settings disagree: the text, the choices and OK/Cancel.
    /// </summary>
    public class RcfCanBaudRateSelection : Window
    {
        private readonly TextBlock information = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ListBox choices = new ListBox { MinHeight = 60 };

        public RcfCanBaudRateSelection()
        {
            Title = BaseModulesResources.Information;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = RcfSelectionLayout.Build(this, information, choices);
        }

        public List<string> AvailableChoices
        {
            get => choices.ItemsSource as List<string>;
            set => choices.ItemsSource = value;
        }

        public string Information
        {
            get => information.Text;
            set => information.Text = value;
        }

        public string SelectedChoice => choices.SelectedItem as string;
    }

    /// <summary>
    /// Asks the user which connected module takes the settings the RCF file holds for a module
    /// that is not connected: the module's name, serial number and channels, and the serial
    /// numbers to choose from.
    /// </summary>
    public class RcfUnitSelection : Window
    {
        private readonly TextBlock description = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ListBox units = new ListBox { MinHeight = 60 };
        private int unitNotFoundSerialNumber;
        private string unitNotFoundDescription;
        private List<string> unitNotFoundChannels;

        public RcfUnitSelection()
        {
            Title = BaseModulesResources.Information;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = RcfSelectionLayout.Build(this, description, units);
        }

        public string UnitNotFoundDescription
        {
            get => unitNotFoundDescription;
            set
            {
                unitNotFoundDescription = value;
                Describe();
            }
        }

        public int UnitNotFoundSerialNumber
        {
            get => unitNotFoundSerialNumber;
            set
            {
                unitNotFoundSerialNumber = value;
                Describe();
            }
        }

        public List<string> UnitNotFoundChannels
        {
            get => unitNotFoundChannels;
            set
            {
                unitNotFoundChannels = value;
                Describe();
            }
        }

        public List<string> UnitsAvailableForSelection
        {
            get => units.ItemsSource as List<string>;
            set => units.ItemsSource = value;
        }

        public string SelectedUnit => units.SelectedItem as string;

        /// <summary>
        /// True (the default) when the choices are connected units; false when they are the saved
        /// settings of the file for the one unit, each headed by its serial number.
        /// </summary>
        public bool IsUnitSelection { get; set; } = true;

        private void Describe()
        {
            description.Text = $"{unitNotFoundDescription} ({unitNotFoundSerialNumber})"
                + (unitNotFoundChannels == null ? string.Empty : System.Environment.NewLine + string.Join(System.Environment.NewLine, unitNotFoundChannels));
        }
    }

    internal static class RcfSelectionLayout
    {
        /// <summary>The text, the list and the OK and Cancel buttons, one under the other.</summary>
        internal static UIElement Build(Window window, TextBlock text, ListBox list)
        {
            var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 75, Margin = new Thickness(0, 0, 8, 0) };
            ok.Click += (s, e) => window.DialogResult = list.SelectedItem != null;
            var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 75 };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            var panel = new StackPanel { Margin = new Thickness(12), MinWidth = 300 };
            panel.Children.Add(text);
            panel.Children.Add(list);
            panel.Children.Add(buttons);
            return panel;
        }
    }
}
