using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Settings;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Contract a test plugin implements so the shared multiple-runs machinery can push run
    /// lifecycle events into result grids and ask for accuracy values, setups and channels.
    /// </summary>
    internal interface ITestService
    {
        /// <summary>
        /// Reset the grid areas associated with the Test
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="CurrentSessionOnly"></param>
        void ResetGridAreas(PluginViewModelBase plugin, bool CurrentSessionOnly = false);

        /// <summary>
        /// The test has just been initialised
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="testSetupID"></param>
        /// <param name="testRun"></param>
        /// <param name="startLine"></param>
        void TestRunInitiated(MultipleRunsTestViewModel plugin, string testSetupID, TestRunResultBase testRun, LineResult? startLine);

        /// <summary>
        /// A test has been reset
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="testRun"></param>
        void TestRunWasReset(MultipleRunsTestViewModel plugin, TestRunResultBase testRun);

        /// <summary>
        /// A test run has just been completed, so take a copy of the result in the 'All Completed' list and insert into the
        /// relevant grids
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="testSetupId"></param>
        /// <param name="testRun"></param>
        void TestRunCompleted(MultipleRunsTestViewModel plugin, string testSetupId, TestRunResultBase testRun);
        /// <summary>
        /// Called after a completed run has been validated, separate from TestRunCompleted, so
        /// grids can update once validity is known.
        /// </summary>
        void TestRunValidated(MultipleRunsTestViewModel plugin, String testSetupId, TestRunResultBase testRun);
        /// <summary>
        /// Gets the overall test summary text whcih is dispalyed in the statusbar of the test setup control.
        /// </summary>
        /// <returns></returns>
        String OverallTestSummary(MultipleRunsTestViewModel plugin, string sessionKey, SessionDataBase sessionData, List<TestRunResultBase> allCompletedTests);
        /// <summary>
        /// A test has new line results. If the test has been completed, so the result in the 'All Completed' list and insert into the
        /// relevant grids
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="parentTest"></param>
        /// <param name="lineResult"></param>
        /// <param name="LineConditionSourceDescription">
        /// A string which details where a line condition originated from.
        /// In many cases this will be empty. Incase of custom conditions, this will define
        /// the columns that display line conditions results.
        /// </param>
        void LineResultReceived(MultipleRunsTestViewModel plugin, TestRunResultBase parentTest, TestRunLineResultBase lineResult,
            string LineConditionSourceDescription);
        /// <summary>
        /// Caption of the grid row that shows the accuracy value returned by GetAccuracyValue.
        /// </summary>
        String GetAccuracyRowCaption();
        /// <summary>
        /// Returns null when no accuracy can be computed for this column and category, which leaves
        /// the accuracy cell empty.
        /// </summary>
        Double? GetAccuracyValue(MultipleRunsTestViewModel plugin, GridColumnInfo col, IEnumerable<TestRunResultBase> results, string resultCategory);
        IMelmevoData GetAccuracy(MultipleRunsTestViewModel plugin, GridColumnInfo col, IEnumerable<TestRunResultBase> results, string resultCategory);
        /// <summary>
        /// Null means no limit on how many rows of this result category can be selected.
        /// </summary>
        int? GetMaxRowsSelectable(MultipleRunsTestViewModel plugin, string resultCategory);
        /// <summary>
        /// oldCategory is the category being left, so its grid state can be cleared before the new
        /// one is shown.
        /// </summary>
        void TestResultCategoryChanged(MultipleRunsTestViewModel plugin, string oldCategory);
        void AdditionalConditionTestResultReceived(MultipleRunsTestViewModel plugin, String ConditionID,   TestRunResultBase testResult);
        /// <summary>
        /// The condition is identified by a Guid here but by a string in the other
        /// additional-condition callbacks.
        /// </summary>
        void AdditionalConditionTestResultStarted(MultipleRunsTestViewModel plugin, Guid ConditionID, TestRunResultBase testResult);
        void AdditionalConditionTestResultReset(MultipleRunsTestViewModel plugin, String ConditionID, TestRunResultBase testResult);
        void AdditionalConditionLineResultReceived(MultipleRunsTestViewModel plugin, String ConditionID, TestRunResultBase parentTest, TestRunLineResultBase lineResult);
        /// <summary>
        /// Each test should return all the test setups it contains
        /// subclass have an opotunity to remove certain testsetups
        /// </summary>
        /// <param name="plugin"></param>
        /// <param name="session"></param>
        /// <param name="sessionData"></param>
        /// <returns></returns>
        List<ITestSetup> AllTestSetups(MultipleRunsTestViewModel plugin,SessionBase session, SessionDataBase sessionData, List<TestConditionBase> conditionsUsed);

        /// <summary>
        /// Lets the service skip events for a setup that is not active in the current
        /// configuration.
        /// </summary>
        Boolean IsTestSetupActive(MultipleRunsTestViewModel plugin, string testsetupID);

        /// <summary>
        /// Checks whether a Line result and the corresponding test conditions are all OK and could be considered for being a part of accuracy calculations.
        /// In many tests there may not be a need to apply further conditions than whether the start and the end states are all OK,
        /// but di-based braking and stationary delta tests would need to apply additional filters.
        /// 
        /// Return False of the line result is not to be considered when performing grid/test accuracy calculations.
        /// This may include situations where the test was an Aborted one halfway, the test direction, and so on.
        ///
        /// Basically this property will be used by custom tests to check
        /// 0. The execution time(if there are more than 1 executions for a test): lastexecution only, any execution, any valid execution)
        /// 1. For multiple execution tests, whether test was completed or not(stationary delta)
        /// 2. GPS Validity
        /// 3. Driving direction(valid, reverse etc). 
        /// 4. Data Checker errors :
        /// 5. Receiver Dynamics Restriction Mode setting.
        /// </summary>
        /// <returns>
        /// True if this result is complete, and valid enough to be considered for a grid average/test accuracy calculation
        /// </returns>
        bool IsTestRunResultFitToBeIncluded(MultipleRunsTestViewModel plugin, ITestSetup setup, ITestResult result);

        /// <summary>
        /// Reports how far the runs of a category have progressed, used alongside the connector
        /// colour, key and title below.
        /// </summary>
        ResultCategoryMode GetResultCategoryMode(MultipleRunsTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid);
        (Brush col, string key, string title) GetResultCategoryConnectorInfo(MultipleRunsTestViewModel plugin, string categoryId, ResultGridAreaViewModel sessionGrid);

        /// <summary>
        /// Create a list of grid columns that would be used in test session grid areas, given a test session( sessiondata object) 
        /// </summary>
        /// <returns></returns>
        ResultGridAreaViewModel CreateGridVMSession(MultipleRunsTestViewModel plugin, PluginLevelSessionInfo session);

        /// <summary>
        /// Return a list of Melmevo Channels which will be used by Test and
        /// any Test Conditions and any grid column.
        ///  
        /// </summary>
        /// <returns></returns>
        List<MelmevoChannel> GetRequiredChannelsForTest(MultipleRunsTestViewModel plugin, SessionBase session);
    }
}
