using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melmevo.LabSat.Plugins.Messages;

namespace Melmevo.LabSat.Plugins.SerialProxy
{
    public partial class SerialProxyPlugin
    {
        /// <summary>The served Caliburn.Micro's IHandle is asynchronous: it hands the data to Handle.</summary>
        Task IHandle<SerialDataReceived>.HandleAsync(SerialDataReceived message, CancellationToken cancellationToken)
        {
            Handle(message);
            return Task.CompletedTask;
        }
    }
}
