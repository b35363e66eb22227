using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.Comms.Serial.ComPort
{
    public partial class ApiPort
    {
        private ApiMedia media;

        /// <summary>The unit's media (its SD card): the working directory, its listing and new directories.</summary>
        public ApiMedia Media => media ?? (media = new ApiMedia(this));

        /// <summary>
        /// The media requests of the unit's API (the VBOX 4 module's file view, 091); the replies
        /// are read by <see cref="ApiMediaExtensions"/>.
        /// </summary>
        public class ApiMedia
        {
            private readonly ApiPort api;

            internal ApiMedia(ApiPort api)
            {
                this.api = api;
            }

            /// <summary>The unit's working directory, without its enclosing backslashes.</summary>
            public (bool, ResponseCode, string) GetCurrentWorkingDirectory() =>
                api.Send(ApiFrames.GetWorkingDirectory, RecordId.None, new byte[0], DefaultTimeout).WorkingDirectory();

            public (bool Success, ResponseCode Response) ChangeDirectory(string directory) =>
                api.Send(ApiFrames.ChangeDirectory, RecordId.None, Name(directory), DefaultTimeout).CheckMedia();

            public Task<(bool Success, ResponseCode Response)> ChangeDirectoryAsync(string directory) =>
                Task.Run(() => ChangeDirectory(directory));

            /// <summary>Makes the directory in the working directory.</summary>
            public Task<(bool Success, ResponseCode Response)> CreateDirectoryAsync(string directory) =>
                Task.Run(() => api.Send(ApiFrames.CreateDirectory, RecordId.None, Name(directory), DefaultTimeout).CheckMedia());

            /// <summary>The entries of the working directory that match the filter.</summary>
            public (bool getStatus, ResponseCode responseCode, List<MediaEntry> mediaEntries) ListEntries(string filter) =>
                api.Send(ApiFrames.ListDirectory, RecordId.None, Name(filter), DefaultTimeout).MediaEntries();

            // the unit's file names are in code page 1252, as the replies
            private static byte[] Name(string name) => Encoding.GetEncoding(1252).GetBytes(name ?? string.Empty);
        }
    }
}
