/*
 * Chooses the main editor's WPF data template from an EditorMode value, returning the map builder,
 * dynamic script or file import template assigned through the matching property.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    public class MainEditorTemplateSelector : DataTemplateSelector
    {
        private DataTemplate mapTemplate;
        private DataTemplate scriptTemplate;
        private DataTemplate importTemplate;

        public DataTemplate MapTemplate
        {
            get => this.mapTemplate;
            set => this.mapTemplate = value;
        }
        public DataTemplate ScriptTemplate
        {
            get => this.scriptTemplate;
            set => this.scriptTemplate = value;
        }
        public DataTemplate ImportTemplate
        {
            get => this.importTemplate;
            set => this.importTemplate = value;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Items that are not an EditorMode, and modes other than MapBuilder, DynamicScript and
            // ImportFile, fall back to the base selector's result; a template property left unset
            // makes its mode return null.
            if (item is EditorMode mode)
            {
                return mode switch
                {
                    EditorMode.MapBuilder => MapTemplate,
                    EditorMode.DynamicScript => ScriptTemplate,
                    EditorMode.ImportFile => ImportTemplate,
                    _ => base.SelectTemplate(item, container),
                };
            }
            return base.SelectTemplate(item, container);
        }
    }
}
