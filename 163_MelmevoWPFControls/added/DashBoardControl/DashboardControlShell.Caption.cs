using System.Windows;
using Melmevo.DataSource;

namespace Melmevo.WPF.Controls.DashBoardControl
{
    public partial class DashboardControlShell
    {
        /// <summary>Whether the gauge is shown without its caption (e.g. where the caption is given beside it).</summary>
        public bool HideCaption
        {
            get => Caption.Visibility != Visibility.Visible;
            set => Caption.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>Passes one value to the gauge.</summary>
        public void SetValue(bool isOnline, DashBoardDataEventArgs args, (TimeSeconds time, SpeedKilometresPerHour speed, object value, DashBoardDataEventArgs.ValueCategory category) value)
        {
            SetValue(isOnline, args, new[] { value });
        }
    }
}
