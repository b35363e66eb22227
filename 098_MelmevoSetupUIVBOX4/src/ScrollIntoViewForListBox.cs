/*
 * Behaviour that keeps a ListBox's selected item visible. On each selection change with a non-null
 * selection, it queues a layout update and ScrollIntoView on the dispatcher.
 */
using System;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Melmevo.SetupUI.VBOX4;
public class ScrollIntoViewForListBox : Behavior<ListBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.SelectionChanged += AssociatedObject_SelectionChanged;
    }

    private void AssociatedObject_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (sender is ListBox)
        {
            var listBox = sender as ListBox;

            if (listBox.SelectedItem != null)
            {
                // Deferred with BeginInvoke so the scroll runs after the selection change and
                // layout include the item. The selection is checked again because it may have been
                // cleared by then.
                listBox.Dispatcher.BeginInvoke(new Action(() =>
                {
                    listBox.UpdateLayout();

                    if (listBox.SelectedItem != null)
                        listBox.ScrollIntoView(listBox.SelectedItem);
                }));
            }
        }
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();
        // Without this, the ListBox event would keep calling the detached behaviour.
        AssociatedObject.SelectionChanged -= AssociatedObject_SelectionChanged;
    }
}
