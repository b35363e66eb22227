using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melmevo.VBox.Setup;

namespace Melmevo.MVVM
{
    /// <summary>
    /// The dialog that picks channels of the edited module (plainest form: the view is not in the
    /// tree): the module's channels listed, several chosen, OK gives them as the result.
    /// </summary>
    public class MultipleChannelsSelectorDialog : Window, IDisposable
    {
        private readonly ListBox channels = new ListBox { SelectionMode = SelectionMode.Multiple, DisplayMemberPath = nameof(VBoxApiChannelBase.Name), Height = 300 };

        public MultipleChannelsSelectorDialog()
        {
            Title = "Channels";
            SizeToContent = SizeToContent.WidthAndHeight;
            var ok = new Button { Content = "OK", MinWidth = 75, Margin = new Thickness(0, 8, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            ok.Click += (s, e) =>
            {
                Result = channels.SelectedItems.Cast<IVBoxApiChannel>().ToList();
                DialogResult = true;
            };
            var panel = new StackPanel { Margin = new Thickness(8), MinWidth = 250 };
            panel.Children.Add(channels);
            panel.Children.Add(ok);
            Content = panel;
            Loaded += (s, e) => channels.ItemsSource = EditedModule?.Channels;
        }

        /// <summary>The vehicle database the channels may be taken from.</summary>
        public VehicleEcuDataBase VehicleDataBase { get; set; }

        /// <summary>The module whose channels are picked.</summary>
        public VBoxApiModuleBase EditedModule { get; set; }

        /// <summary>The channels picked (empty until OK).</summary>
        public IEnumerable<IVBoxApiChannel> Result { get; private set; } = new List<IVBoxApiChannel>();

        public void Dispose()
        {
            channels.ItemsSource = null;
        }
    }
}
