/*
 * A delete button control. On click it removes the clicked item's data context from a bound list,
 * raises its own OnClick event and, when its Tag holds a string, sends a "Delete" message through
 * the MVVM Light messenger with that string as the token.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SetupUI.VBOX4
{
    /// <summary>
    /// Interaction logic for DeleteButton.xaml
    /// </summary>
    public partial class DeleteButton : UserControl
    {
        public static readonly DependencyProperty ItemsListProperty = DependencyProperty.Register(
          "ItemsList",
          typeof(IList),
          typeof(DeleteButton));

        public DeleteButton()
        {
            InitializeComponent();
        }

        public IList ItemsList
        {
            get => (IList)this.GetValue(ItemsListProperty);
            set => this.SetValue(ItemsListProperty, value);
        }

        public event EventHandler<RoutedEventArgs> OnClick;

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button rb)
            {
                // When the list is null or does not contain the item, removal is skipped, but the
                // event and message below still follow.
                if (ItemsList?.Contains(rb.DataContext) ?? false)
                {
                    ItemsList.Remove(rb.DataContext);
                }

                // The upwards search is so that a custom base command button could be used
                // by client code instead (that still inherits from this class)
                var gby = sender as DependencyObject;
                // Climbs from the clicked button to the nearest DeleteButton ancestor; if none is
                // found, gby ends as null and nothing is raised or sent.
                while (gby != null && !(gby is DeleteButton))
                {
                    gby = TreeHelper.GetParentObject(gby);
                }

                if (gby is DeleteButton che)
                {
                    che.OnClick?.Invoke(che, e);

                    if (che.Tag is string callback)
                        Messenger.Default.Send("Delete", callback);
                }
            }
        }
    }
}
