using System.Windows;
namespace Melmevo.WPF.Controls.CAN
{
    /// <summary>
    /// Represents the arguments that accompany a validation state change event.
    /// Contains a single <see cref="IsValid" /> property, denoting whether the current
    /// state is valid.
    /// </summary>
    /// <seealso cref="RoutedEventArgs" />
    public class ValidationStateChangedEventArgs : RoutedEventArgs
    {
        /// <summary>
        /// The field is mutable, so a handler can change IsValid while the event is being routed.
        /// </summary>
        private bool isValid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> if valid, <c>false</c> otherwise.</param>
        public ValidationStateChangedEventArgs(bool isValid) => IsValid = isValid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> if valid, <c>false</c> otherwise.</param>
        /// <param name="routedEvent">The routed event.</param>
        public ValidationStateChangedEventArgs(bool isValid, RoutedEvent routedEvent) : base(routedEvent) => IsValid = isValid;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationStateChangedEventArgs"/> class.
        /// </summary>
        /// <param name="isValid">if set to <c>true</c> if valid, <c>false</c> otherwise.</param>
        /// <param name="routedEvent">The routed event.</param>
        /// <param name="source">The source.</param>
        public ValidationStateChangedEventArgs(bool isValid, RoutedEvent routedEvent, object source) : base(routedEvent, source) => IsValid = isValid;

        /// <summary>
        /// Gets or sets a value indicating whether the state is valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </value>
        public bool IsValid
        {
            get => isValid;
            set => isValid = value;
        }
    } // End of class.
} // End of namespace.
