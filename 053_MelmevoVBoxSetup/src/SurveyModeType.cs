using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Which Mode the COM is being used in
    /// </summary>
    public enum SurveyModeType
    {
        /// <summary>
        /// No Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_None", typeof(BaseModulesResources))]
        None = 0,

        /// <summary>
        /// Subject Vehicle Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_SubjectVehicle", typeof(BaseModulesResources))]
        SubjectVehicle = 1,

        /// <summary>
        /// Remote VBox Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_RemoteVBox", typeof(BaseModulesResources))]
        RemoteVBox = 2,

        /// <summary>
        /// Static Target Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_StaticPoint", typeof(BaseModulesResources))]
        StaticTarget = 3,

        /// <summary>
        /// SignPost Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_SignPost", typeof(BaseModulesResources))]
        SignPost = 4,

        /// <summary>
        /// Line Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_Line", typeof(BaseModulesResources))]
        Line = 5,

        /// <summary>
        /// Circuit Mode
        /// </summary>
        [LocalizableDescription("SurveyMode_Circuit", typeof(BaseModulesResources))]
        Circuit = 6,

        /// <summary>
        /// Remote VBox Heading
        /// </summary>
        [LocalizableDescription("SurveyMode_RemoteVBoxHeadingReference", typeof(BaseModulesResources))]
        RemoteVBoxHeadingReference = 7,

        // the VBOX 3i v2 setup UI's (052) name: a new value (README)
        SiteSurvey = 8,
        // the VBOX 4 setup UI's (098) names: the same values
        Subject = SubjectVehicle,
        StaticTargets = StaticTarget,
        SignPosts = SignPost,
    }
}
