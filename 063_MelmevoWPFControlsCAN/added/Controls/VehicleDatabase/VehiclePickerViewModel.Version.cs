using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.WPF.Controls.CAN.Messages;

namespace Melmevo.WPF.Controls.CAN.Controls.VehicleDatabase;

public partial class VehiclePickerViewModel
{
    /// <summary>
    /// Replies with the loaded database's version, its number of models and the version text;
    /// the database is loaded first when it can be. Without a database no reply is given.
    /// </summary>
    public void Receive(QueryVehicleDbVersionMessage message)
    {
        if (packageData == null && LoadDatabaseCommandCanExecute())
        {
            LoadDatabaseCommand.Execute(null);
        }

        if (packageData == null)
        {
            return;
        }

        message.Reply((packageData.Version, packageData.Manufacturers.Sum(m => m.Models.Count), VehicleDatabaseVersion));
    }
}
