/*
 * Four string constants, each equal to its own identifier, so that every caller uses one shared
 * spelling for each token.
 */
namespace Melmevo.VBox.Setup
{
    public class MessageTokens
    {
        public const string MediaApi = "MediaApi";
        public const string AdasLines = "AdasLines";
        public const string ModuleChannelsUpdated = "ModuleChannelsUpdated";
        public const string IsImuIntegrationEnabled = "IsImuIntegrationEnabled";
    }
}
