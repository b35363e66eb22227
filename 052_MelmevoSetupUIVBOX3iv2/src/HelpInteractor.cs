/*
 * Shows a help bubble under a WPF element through three attached properties: UseHelp, ShowHelp and
 * HelpText. A change to any of them re-evaluates the element. The bubble is shown only when both
 * flags are true and the text is not blank. The bubble is a HelpAdorner placed on the element's
 * adorner layer and recorded in a private property so it can be removed later. If the element has
 * no adorner layer yet, adding is put off until its Loaded event, then tried again.
 */
using System.Windows;
using System.Windows.Documents;

namespace Melmevo.SetupUI.VBOX3iv2
{
    class HelpInteractor
    {
        /// <summary>
        /// Holds the adorner currently attached to an element. It is the only link RemoveAdorner
        /// uses to find what to take off the layer.
        /// </summary>
        private static readonly DependencyProperty AttachedAdornerProperty =
      DependencyProperty.Register("AttachedAdorner",
      typeof(AdornerInfo), typeof(HelpInteractor));
        public static readonly DependencyProperty UseHelpProperty =
             DependencyProperty.RegisterAttached(
             "UseHelp", typeof(bool), typeof(HelpInteractor),
             new PropertyMetadata(false, OnPropertyChanged));
        public static readonly DependencyProperty ShowHelpProperty =
          DependencyProperty.RegisterAttached(
          "ShowHelp", typeof(bool), typeof(HelpInteractor),
          new PropertyMetadata(false, OnPropertyChanged));
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.RegisterAttached(
            "HelpText", typeof(string), typeof(HelpInteractor),
            new PropertyMetadata("", OnPropertyChanged));
        public static void SetUseHelp(DependencyObject d, bool use)
        {
            d.SetValue(UseHelpProperty, use);
        }

        public static void SetShowHelp(DependencyObject d, bool show)
        {
            d.SetValue(ShowHelpProperty, show);
        }

        public static void SetHelpText(DependencyObject d, string text)
        {
            d.SetValue(HelpTextProperty, text);
        }

        private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only FrameworkElements can be adorned and receive Loaded, so other objects are
            // ignored.
            if (!(d is FrameworkElement element))
                return;

            bool showHelp = (bool)element.GetValue(UseHelpProperty) &&
                            (bool)element.GetValue(ShowHelpProperty) &&
                            !string.IsNullOrWhiteSpace((string)element.GetValue(HelpTextProperty));

            ShowHelp(element, showHelp);
        }

        private static void ShowHelp(FrameworkElement element, bool showHelp)
        {
            if (!showHelp)
            {
                RemoveAdorner(element);
                return;
            }

            // Clears any existing bubble first, so a new HelpText replaces the old adorner instead
            // of stacking a second one.
            RemoveAdorner(element);

            if (!AddAdorner(element))
            {
                // Removing before adding keeps at most one Loaded subscription, however many
                // property changes happen before load.
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement element))
                return;

            // One-shot handler: it unsubscribes at once, so later reloads do not re-add the bubble
            // by themselves.
            element.Loaded -= Element_Loaded;

            // Re-evaluates with UseHelp and ShowHelp. If the layer is still missing, ShowHelp
            // subscribes to Loaded again.
            ShowHelp(element, (bool)element.GetValue(UseHelpProperty) &&
                              (bool)element.GetValue(ShowHelpProperty));
        }

        private static void RemoveAdorner(FrameworkElement element)
        {
            // Returns null when no AdornerLayer exists above the element, for example before it is
            // in the visual tree. In that case there is nothing to remove.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
                return;

            if (element.GetValue(AttachedAdornerProperty) is AdornerInfo info)
            {
                layer.Remove(info.Adorner);
                element.ClearValue(AttachedAdornerProperty);
            }
        }

        private static bool AddAdorner(FrameworkElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            // A false result tells ShowHelp to wait for Loaded.
            if (layer == null)
                return false;

            HelpAdorner adorner = new HelpAdorner(element);

            adorner.Container.Content = element.GetValue(HelpTextProperty);
            // FindResource searches up the element's resource tree and throws if
            // "HelpAdornerTemplate" is not found. A resource of another type leaves the template
            // null.
            adorner.Container.ContentTemplate =
                element.FindResource("HelpAdornerTemplate") as DataTemplate;

            layer.Add(adorner);
            // Recorded only after the adorner is on the layer, so RemoveAdorner never sees a
            // record without a placed adorner.
            element.SetValue(AttachedAdornerProperty, new AdornerInfo { Adorner = adorner, Element = element });

            return true;
        }

        internal class AdornerInfo
        {
            public HelpAdorner Adorner;
            public FrameworkElement Element;
        }
    }
}
