namespace Melmevo.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Template selector class used to apply different templates to data's view.
    /// </summary>
    public class LanguageTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Allows for the application of the appropriate template to data's view.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="container">The container.</param>
        /// <returns>Retrieves the approiate template</returns>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The container must be a ContentPresenter; anything else throws.
            ContentPresenter presenter = (ContentPresenter)container;
            // Only the selection box presenter has the ComboBox as templated parent; presenters
            // inside the drop-down items get the expanded template.
            if (presenter.TemplatedParent is ComboBox)
            {
                return (DataTemplate)presenter.FindResource("LanguageComboCollapsed");
            }

            return (DataTemplate)presenter.FindResource("LanguageComboExpanded");
        }
    }
}
