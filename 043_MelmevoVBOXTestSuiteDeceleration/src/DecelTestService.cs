using System.Runtime.Serialization;
using Melmevo.VBOXTestSuite.PluginBase;

namespace Melmevo.VBOXTestSuite.DecelerationTest
{
    public class DecelTestService : TestServiceBase<DecelerationTestViewModel, DecelTestResult, DecelLineTestResult>
    {
        #region Protected Methods

        /// <summary>
        /// On deserialized method is overriden to update the decel test with the
        /// settings from test details plugin.
        /// </summary>
        /// <param name="plugin">The De-acceleration test plugin view model.</param>
        protected override void OnDeserialized(DecelerationTestViewModel plugin, StreamingContext context)
        {
            // A null MySetting means the plugin was saved with its values in the view model's own
            // data members, so those values are copied into a fresh DecelSettings before the base
            // runs.
            if (plugin.MySetting == null)
            {
                DecelSettings testDetails = new DecelSettings();
                testDetails.StartSpeed = plugin.startSpeed;
                testDetails.EndDistance = plugin.endDistance;
                testDetails.EndSpeed = plugin.endSpeed;
                testDetails.EndConditionType = plugin.endConditionType;
                // This must come before the base call, so the base deserialization already sees
                // the settings built from the old fields.
                plugin.OverWriteSettings(testDetails);
            }

            base.OnDeserialized(plugin, context);
        }


        /// <summary>
        /// Each service passes with the inherited FetchReportHeader method a report
        /// header. This report header uses the session data simple object from the
        /// underlying plugin and from the standard session data parameters which are
        /// available from each plugin. A standard report header is created inside this
        /// method.
        /// </summary>
        /// <param name="plugin">
        /// The plugin view model which is refering to the de-acceleration test plugin.
        /// </param>
        /// <returns>
        /// Returns a report header with extraction of Start speed & de-acceleration
        /// distance. At last the report header is returned.
        /// </returns>
        protected override ReportHeaderBase FetchReportHeader(DecelerationTestViewModel plugin)
        {
            // The title is passed as a delegate, so the heading is read when the report asks for
            // it and follows later setting changes. The cast gives null if MySetting is not a
            // DecelSettings.
            return new ReportHeader(GetSessionDataList<DecelTestSessionData>(plugin), 
                plugin.MySetting as DecelSettings, () => plugin.HeadingWithParametersToDisplay);
        }
        #endregion Protected Methods
    }
}
