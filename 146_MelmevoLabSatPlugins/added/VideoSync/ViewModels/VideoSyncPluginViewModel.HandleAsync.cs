using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Melmevo.LabSat.Plugins.Messages;

namespace Melmevo.LabSat.Plugins.VideoSync.ViewModels
{
    public partial class VideoSyncPluginViewModel
    {
        /// <summary>The served Caliburn.Micro's IHandle is asynchronous: it hands the sample to Handle.</summary>
        Task IHandle<GpsSample>.HandleAsync(GpsSample message, CancellationToken cancellationToken)
        {
            Handle(message);
            return Task.CompletedTask;
        }
    }
}
