/*
 * Attaches help bubbles to WPF elements through three attached properties: UseHelp, ShowHelp and
 * HelpText. A change to any of them recomputes whether a bubble should be visible and, if so,
 * replaces the element's HelpAdorner in its adorner layer. The adorner being shown is remembered
 * in a private property on the element so it can be removed later. When no adorner layer can be
 * found yet, showing is retried from the element's Loaded event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Melmevo.SetupUI.VBOX3i
{
    class HelpInteractor
    {
        internal class AdornerInfo
        {
            public HelpAdorner Adorner;
            public FrameworkElement Element;
        }

        /// <summary>
        /// Private, non-attached property used as per-element storage for the adorner currently
        /// shown, so RemoveAdorner can find it again.
        /// </summary>
        private static readonly DependencyProperty AttachedAdornerProperty =
            DependencyProperty.Register(
                "AttachedAdorner",
                typeof(AdornerInfo),
                typeof(HelpInteractor));

        public static readonly DependencyProperty UseHelpProperty =
            DependencyProperty.RegisterAttached(
                "UseHelp",
                typeof(bool),
                typeof(HelpInteractor), 
                new PropertyMetadata(false, OnPropertyChanged));

        public static readonly DependencyProperty ShowHelpProperty =
            DependencyProperty.RegisterAttached(
                "ShowHelp",
                typeof(bool),
                typeof(HelpInteractor), 
                new PropertyMetadata(false, OnPropertyChanged));

        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.RegisterAttached(
                "HelpText",
                typeof(string),
                typeof(HelpInteractor), 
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
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
            {
                return;
            }

            // A bubble is shown only when both flags are true and the text has a non-whitespace
            // character; turning either flag off or blanking the text removes the bubble.
            ShowHelp(element, (bool)element.GetValue(UseHelpProperty) &&
                              (bool)element.GetValue(ShowHelpProperty) &&
                              !string.IsNullOrWhiteSpace((string)element.GetValue(HelpTextProperty)));
        }

        private static void ShowHelp(FrameworkElement element, bool showHelp)
        {
            if (!showHelp)
            {
                RemoveAdorner(element);
                return;
            }

            // Removing first keeps at most one adorner per element, so a text change replaces the
            // old bubble instead of stacking a second one.
            RemoveAdorner(element);
            // AddAdorner fails when no adorner layer is found above the element, so the attempt is
            // deferred until the element raises Loaded.
            if (!AddAdorner(element))
            {
                element.Loaded -= Element_Loaded; //ensure event handler is only added once
                element.Loaded += Element_Loaded;
            }
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element == null)
            {
                return;
            }

            element.Loaded -= Element_Loaded;
            // The retry checks only the two flags, not the text; if the layer is still missing,
            // ShowHelp subscribes to Loaded again.
            ShowHelp(element, (bool)element.GetValue(UseHelpProperty) &&
                                (bool)element.GetValue(ShowHelpProperty));
        }

        private static void RemoveAdorner(FrameworkElement element)
        {
            // Without an adorner layer nothing can have been added, so there is nothing to remove.
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
            if (adornerLayer == null)
            {
                return;
            }

            AdornerInfo info = element.GetValue(AttachedAdornerProperty) as AdornerInfo;
            if (info != null)
            {
                adornerLayer.Remove(info.Adorner);
                element.ClearValue(AttachedAdornerProperty);
            }
        }

        private static bool AddAdorner(FrameworkElement element)
        {
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(element);
            if (adornerLayer == null)
            {
                return false;
            }

            HelpAdorner helpAdorner = new HelpAdorner(element);
            helpAdorner.Container.Content = element.GetValue(HelpTextProperty);
            // The template is looked up through the element's resource scope; a resource of
            // another type becomes null through the cast.
            helpAdorner.Container.ContentTemplate = element.FindResource("HelpAdornerTemplate") as DataTemplate;
            adornerLayer.Add(helpAdorner);
            element.SetValue(AttachedAdornerProperty, new AdornerInfo() { Adorner = helpAdorner, Element = element });
            return true;
        }
    }
}
