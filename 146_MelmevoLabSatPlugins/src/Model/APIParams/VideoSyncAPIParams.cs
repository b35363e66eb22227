/*
 * Static file name setting, exported through MEF and shared by every reader.
 */
using System.ComponentModel.Composition;

namespace Melmevo.LabSat.Plugins.Model.APIParams {
    [Export]
    public class VideoSyncAPIParams : APIParamBase<VideoSyncAPIParams> {
        public static string FileName { get; set; }
    }
}
