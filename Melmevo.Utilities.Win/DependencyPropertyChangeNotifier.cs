using System;
using System.ComponentModel;
using System.Windows;

namespace Melmevo.Utilities
{
    /// <summary>
    /// Watches one dependency property of one object and raises <see cref="PropertyValueChanged"/>
    /// (with the watched object as sender) each time its value changes, until disposed.
    /// </summary>
    public sealed class DependencyPropertyChangeNotifier : IDisposable
    {
        private readonly DependencyPropertyDescriptor descriptor;
        private DependencyObject propertySource;

        public DependencyPropertyChangeNotifier(DependencyObject propertySource, DependencyProperty property, EventHandler handler = null)
        {
            this.propertySource = propertySource ?? throw new ArgumentNullException(nameof(propertySource));
            descriptor = DependencyPropertyDescriptor.FromProperty(property, propertySource.GetType());
            if (handler != null)
            {
                PropertyValueChanged += handler;
            }
            descriptor.AddValueChanged(propertySource, OnValueChanged);
        }

        public event EventHandler PropertyValueChanged;

        /// <summary>The watched object; null once disposed.</summary>
        public DependencyObject PropertySource => propertySource;

        private void OnValueChanged(object sender, EventArgs e)
        {
            PropertyValueChanged?.Invoke(sender, e);
        }

        public void Dispose()
        {
            if (propertySource != null)
            {
                descriptor.RemoveValueChanged(propertySource, OnValueChanged);
                propertySource = null;
            }
        }
    }
}
