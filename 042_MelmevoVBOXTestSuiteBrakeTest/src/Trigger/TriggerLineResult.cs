/*
 * Holds the trigger test's per-line results, adding nothing to the shared line result base; it is
 * the line result type for the trigger brake test service and view model.
 */
using Melmevo.DataSource;
using Melmevo.DataSource.VehicleChannels;
using Melmevo.FileRoutines;
using Melmevo.Geographic;
using Melmevo.Maths;
using Melmevo.Core;
using Melmevo.TestConditions;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;

using Melmevo.VBOXTestSuite.BrakeTest.Properties;
using System.Xml.Serialization;

namespace Melmevo.VBOXTestSuite.BrakeTest.Trigger
{
    public class TriggerLineResult : LineResultBase
    {
        #region Constructor
        public TriggerLineResult() : base()
        { 
        }
        #endregion
    }
}
