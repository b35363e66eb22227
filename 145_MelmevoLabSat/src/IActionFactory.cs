namespace Melmevo.LabSat
{
    using System;

    /// <summary>
    /// Interface for the action factory.
    /// </summary>
    internal interface IActionFactory : IDisposable
    {
        /// <summary>Gets a record operation.</summary>
        /// <param name="labSat">The LabSat.</param>
        /// <param name="scenario">The scenario.</param>
        /// <returns>The newly created record operation.</returns>
        ILabSatAction GetRecord(ILabSat labSat, IScenario scenario);

        /// <summary>Gets a replay operation.</summary>
        /// <param name="labSat">The LabSat.</param>
        /// <param name="scenario">The scenario.</param>
        /// <returns>The newly created replay operation.</returns>
        ILabSatAction GetReplay(ILabSat labSat, IScenario scenario);

        /// <summary>
        /// Releases the specified action.
        /// </summary>
        /// <param name="action">The action.</param>
        void Release(ILabSatAction action);
    }
}
