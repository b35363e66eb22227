// Stand-in for the QuaneniaSoftware.Shared.Wpf library (QuaneniaSoftware.Windows.Media.Animation):
// a content control that slides new content in from DefaultDirection. The stand-in shows the new
// content at once and raises TransitionCompleted (old and new content) when it has changed.
using System.Windows;
using System.Windows.Controls;

namespace QuaneniaSoftware.Windows.Media.Animation
{
    public class TransitionPresenter : ContentControl
    {
        public static readonly RoutedEvent TransitionCompletedEvent =
            EventManager.RegisterRoutedEvent(nameof(TransitionCompleted), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(TransitionPresenter));

        public event RoutedPropertyChangedEventHandler<object> TransitionCompleted
        {
            add => AddHandler(TransitionCompletedEvent, value);
            remove => RemoveHandler(TransitionCompletedEvent, value);
        }

        public TransitionDirection DefaultDirection { get; set; }

        /// <summary>The transition played when the content changes.</summary>
        public Transition Transition { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldContent, newContent, TransitionCompletedEvent));
        }
    }
}
