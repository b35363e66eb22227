using System.Collections.Generic;

namespace Melmevo.SessionManager
{
	public interface IVideoSupportingSession
	{
		/// <summary>
		/// Its directory is used as the folder in which to look for video files.
		/// </summary>
		string SessionKey { get; }
		string AviFileBase { get; set; }
		string AviFileExtension { get; set; }
		/// <summary>
		/// These two additional fields are used for holding additional AVI file base name and file extensions.
		/// </summary>
		List<string> AdditionalAviFileBases { get; set; }
		/// <summary>
		/// Must stay the same length as AdditionalAviFileBases and be kept at matching positions,
		/// because both are read by the same index.
		/// </summary>
		List<string> AdditionalAviFileExtensions { get; set; }
		double VideoSyncTimeOffset { get; }
		/// <summary>
		/// This property sets only <see langword="true"/>
		/// </summary>
		bool IsModified { set; }
        /// <summary>
        /// Key is the name of the channel and the value is the AVI path name
        /// </summary>
        Dictionary<string, string> VideoFileNames { get; }
    }
}
