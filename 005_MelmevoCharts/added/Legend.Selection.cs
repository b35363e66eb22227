using System.Windows;

namespace Melmevo.Charts
{
    public partial class Legend
    {
        /// <summary>The legend item picked (highlighted); null when none is.</summary>
        public static readonly DependencyProperty SelectedValueProperty =
            DependencyProperty.Register(nameof(SelectedValue), typeof(object), typeof(Legend), new PropertyMetadata(null));

        public object SelectedValue
        {
            get => this.GetValue(SelectedValueProperty);
            set => this.SetValue(SelectedValueProperty, value);
        }
    }
}
