using Melmevo.FileRoutines.MelmevoDataFile;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Provides SessionManager specific extensions methods for the <see cref="VbbFile.ChannelGroupDefinition"/>.
    /// </summary>
    public static class ChannelGroupDefinitionExtension
    {
        /// <summary>
        /// Gets a <see cref="ChannelGroupPositionPointer"/> for defining the current position in a channel group.
        /// </summary>
        /// <param name="definition">The channel group definition to get a <see cref="ChannelGroupPositionPointer"/> for.</param>
        /// <param name="session">The <see cref="VbbSession"/>the channel group is part of.</param>
        /// <returns>The <see cref="ChannelGroupPositionPointer"/> for the specified group definition.</returns>
        internal static ChannelGroupPositionPointer ToGroupPointer(this VbbFile.ChannelGroupDefinition definition, VbbSession session)
        {
            // Don't interpolate here, parent process may wish to interpolate etc.
            return new ChannelGroupPositionPointer(definition, session);
        }

        /// <summary>
        /// Determines whether a <see cref="VbbFile.ChannelGroupDefinition"/> represents the user's GPS or High speed data group.
        /// </summary>
        /// <param name="definition">The <see cref="VbbFile.ChannelGroupDefinition"/> that is the subject of the test.</param>
        /// <returns>True if the <see cref="VbbFile.ChannelGroupDefinition"/> represents the user's GPS data; false otherwise.</returns>
        public static bool IsGpsGroup(this VbbFile.ChannelGroupDefinition definition) => definition.Id == VbbFile.GpsGroupIdentifier;
    }
}
