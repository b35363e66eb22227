using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// A base class for sensor controls.
    /// </summary>
    public abstract class ComponentControlBase : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Identifier for the <see cref="ValidationValueChanged"/> routed event
        /// </summary>
        public new static readonly RoutedEvent ValidationValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValidationValueChanged",
            RoutingStrategy.Bubble,
            typeof(EventHandler<ValidationStateChangedEventArgs>),
            typeof(ComponentControlBase));

        /// <summary>
        /// Identifier for the <see cref="IsValid"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(EditorHost));

        /// <summary>
        /// Occurs when the validation status has changed.
        /// </summary>
        public new event EventHandler<ValidationStateChangedEventArgs> ValidationValueChanged
        {
            add
            {
                // The event is a routed event backed by the handler store. Subscribers must use
                // this accessor or AddHandler with the same identifier to be reached while the
                // event bubbles.
                AddHandler(ValidationValueChangedEvent, value);
            }

            remove
            {
                RemoveHandler(ValidationValueChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs after a property has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets whether the value of this control is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return (bool)GetValue(IsValidProperty);
            }

            private set
            {
                SetValue(IsValidProperty, value);
            }
        }

        /// <summary>
        /// Returns whether all logical children are valid.
        /// </summary>
        /// <returns><b>True</b> if all logical children are valid, <b>false</b> otherwise.</returns>
        protected abstract bool AreAllLogicalChildrenValid();

        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentControlBase"/> class.
        /// </summary>
        public ComponentControlBase()
            : base()
        {
            // This handler is registered on the instance, so it runs for events raised by this
            // control and for events bubbling up from any descendant. It runs before the parent's
            // handler sees the event.
            AddHandler(ValidationValueChangedEvent, new EventHandler<ValidationStateChangedEventArgs>(OnValidationStateChanged));
        }

        /// <summary>
        /// This method is invoked when a child's validation state has changed.
        /// </summary>
        /// <param name="sender">The object that sent the event.</param>
        /// <param name="e">The event arguments associated with the event.</param>
        protected virtual void OnValidationStateChanged(object sender, ValidationStateChangedEventArgs e)
        {
            //If we have already handled the message, return early so we don't handle it again
            if (e?.Handled ?? true)
            {
                // A null argument counts as already handled, so it is ignored instead of
                // dereferenced below.
                return;
            }

            //Optimisation to allow us to early out if control is already invalid
            if (e.IsValid == IsValid)
            {
                //This is subpreferable to calling SetCurrentValue(IsValidProperty, e.IsValid) but SetCurrentValue calls CoerceValue
                //which in turn means that OnValidationStateChanged needs to be called which is an unnecessary overhead
                e.Handled = true;
                // The state already matches, so mark the event handled to stop it bubbling
                // further. Parents see no change in that case.
                return;
            }

            if (!e.IsValid)
            {
                // One invalid child is enough to make this control invalid, so no scan of the
                // other children is needed. The event is left unhandled so it keeps bubbling and
                // each parent goes invalid in turn.
                IsValid = false;
            }
            else
            {
                // A child turning valid says nothing about its siblings, so every logical child is
                // checked before this control can become valid.
                bool allChildrenValid = AreAllLogicalChildrenValid();

                //If changing our validation state to be valid, and all our children are actually valid, then no change is required because our child has already changed our validity
                if (allChildrenValid == IsValid)
                {
                    // Another child is still invalid and this control is already invalid, so the
                    // state does not change. Bubbling stops here.
                    e.Handled = true;
                }
                else
                {
                    // The event stays unhandled so parents get to run the same check against their
                    // own children.
                    IsValid = allChildrenValid;
                }
            }
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="isValid">Have the children controls passed validation.</param>
        protected void RaiseValidationValueChanged(bool isValid)
        {
            if (ValidationValueChangedEvent != null)
            {
                // The event starts at this control, so its own OnValidationStateChanged handler
                // sees it first, then its ancestors.
                RaiseEvent(new ValidationStateChangedEventArgs(isValid, ValidationValueChangedEvent));
            }
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">Name of the property that has changed.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The caller's member name fills in propertyName, so a property setter can call this
            // with no argument.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
