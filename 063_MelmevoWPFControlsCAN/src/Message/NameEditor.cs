/*
 * Editor for a data frame's name, exposed as the bindable DataFrameName string; its validity is
 * that of its single MessageNameHost element.
 */
using System.Windows;

namespace Melmevo.WPF.Controls.CAN.Message
{
    public partial class NameEditor : ComponentControlBase
    {
        public NameEditor()
            : base()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty DataFrameNameProperty =
            DependencyProperty.Register("DataFrameName", typeof(string), typeof(NameEditor));
        public string DataFrameName
        {
            // The as cast returns null instead of throwing when the stored value is not a string.
            get => GetValue(DataFrameNameProperty) as string;
            set => SetValue(DataFrameNameProperty, value);
        }

        protected override bool AreAllLogicalChildrenValid()
        {
            return MessageNameHost.IsValid;
        }
    }
}
