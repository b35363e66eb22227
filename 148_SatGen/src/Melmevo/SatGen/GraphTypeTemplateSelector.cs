/*
 * Maps a GraphType value to a WPF data template, returning whichever speed-profile or
 * elevation-profile template has been assigned through the matching property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melmevo.SatGen
{
    public class GraphTypeTemplateSelector : DataTemplateSelector
    {
        private DataTemplate speedProfileTemplate;
        private DataTemplate elevationProfileTemplate;

        public DataTemplate SpeedProfileTemplate
        {
            get => this.speedProfileTemplate;
            set => this.speedProfileTemplate = value;
        }

        public DataTemplate ElevationProfileTemplate
        {
            get => this.elevationProfileTemplate;
            set => this.elevationProfileTemplate = value;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not a GraphType, and GraphType values other than Speed and Elevation,
            // fall back to the base selector's result; an unassigned template property makes its
            // case return null.
            if (item is GraphType type)
            {
                return type switch
                {
                    GraphType.Speed => SpeedProfileTemplate,
                    GraphType.Elevation => ElevationProfileTemplate,
                    _ => base.SelectTemplate(item, container),
                };
            }
            return base.SelectTemplate(item, container);
        }
    }
}
