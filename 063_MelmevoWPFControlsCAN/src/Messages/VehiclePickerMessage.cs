/*
 * Carries a picked manufacturer, a model and a signal list as one tuple value; the constructor is
 * public, so new works as well as Create.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Melmevo.CanPackage;
using Melmevo.DataSource.CanFd;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class VehiclePickerMessage : 
        ValueChangedMessage<(Manufacturer, Model, List<CanFdFullSignal>)>
    {
        public VehiclePickerMessage(Manufacturer manufacturer, Model model,
            List<CanFdFullSignal> signals) : base((manufacturer, model, signals)) { }

        public static VehiclePickerMessage
            Create(Manufacturer manufacturer, Model model, List<CanFdFullSignal> signals)
            => new(manufacturer, model, signals);
    }
}
