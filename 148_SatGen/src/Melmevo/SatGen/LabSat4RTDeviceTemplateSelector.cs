/*
 * Chooses the data template for LabSat4RTOutputDevice items. Devices without an IP address get
 * ManuallyEnteredTemplate and all other devices get ValidDeviceTemplate. Both templates are plain
 * settable properties that must be assigned before items are shown.
 */
using System.Windows;
using System.Windows.Controls;
using Melmevo.SatGen.Core;

namespace Melmevo.SatGen
{
    public class LabSat4RTDeviceTemplateSelector : DataTemplateSelector
    {
        private DataTemplate validDeviceTemplate;
        private DataTemplate manuallyEnteredTemplate;

        public DataTemplate ValidDeviceTemplate
        {
            get
            {
                return this.validDeviceTemplate;
            }

            set
            {
                this.validDeviceTemplate = value;
            }
        }

        public DataTemplate ManuallyEnteredTemplate
        {
            get
            {
                return this.manuallyEnteredTemplate;
            }

            set
            {
                this.manuallyEnteredTemplate = value;
            }
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            LabSat4RTOutputDevice device = item as LabSat4RTOutputDevice;
            if (device != null)
            {
                // An empty string counts as a missing address, the same as null.
                if (string.IsNullOrEmpty(device.IPAddress))
                {
                    // No IP Address means this is a manually entered device
                    return this.ManuallyEnteredTemplate;
                }
                return this.ValidDeviceTemplate;
            }

            // Items that are not LabSat4RTOutputDevice fall back to the base selector's default
            // choice.
            return base.SelectTemplate(item, container);
        }
    }
}
