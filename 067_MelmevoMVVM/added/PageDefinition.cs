using System;
using System.Windows;
using System.Windows.Markup;

namespace Melmevo.MVVM
{
    /// <summary>
    /// One page of a <see cref="GenericEditControl"/>: the navigation button's title and the
    /// control shown when it is picked. The control is created from <see cref="ControlType"/> the
    /// first time the page is shown, unless one was given.
    /// </summary>
    [RuntimeNameProperty("Name")]
    public class PageDefinition : DependencyObject
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(PageDefinition), new PropertyMetadata(null));

        public static readonly DependencyProperty IsDisplayedProperty =
            DependencyProperty.Register("IsDisplayed", typeof(bool), typeof(PageDefinition), new PropertyMetadata(true));

        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.Register("IsEnabled", typeof(bool), typeof(PageDefinition), new PropertyMetadata(true));

        private object control;

        /// <summary>Identifier the views use to pick a page by name.</summary>
        public string Id { get; set; }

        public string Name { get; set; }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool IsDisplayed
        {
            get { return (bool)GetValue(IsDisplayedProperty); }
            set { SetValue(IsDisplayedProperty, value); }
        }

        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>Type of the page's control.</summary>
        public Type ControlType { get; set; }

        /// <summary>The page's control, created from ControlType when first asked for.</summary>
        public object Control
        {
            get
            {
                if (this.control == null && this.ControlType != null)
                {
                    this.control = Activator.CreateInstance(this.ControlType);
                }

                return this.control;
            }

            set
            {
                this.control = value;
                if (value != null)
                {
                    this.ControlType = value.GetType();
                }
            }
        }
    }
}
