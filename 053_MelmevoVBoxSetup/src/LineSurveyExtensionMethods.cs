namespace Melmevo.VBox.Setup
{
    using Melmevo.FileRoutines;
    using Melmevo.Geodetics;
    using Melmevo.Libraries.Adas;
    using Melmevo.VBox.Setup.Properties;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A collection of extension methods for storage in the <see cref="LineSurveyExtensionMethods"/> class.
    /// </summary>
    public static class LineSurveyExtensionMethods
    {
        #region Methods

        /// <summary>
        /// Down-samples the survey data if there are too many survey samples.
        /// </summary>
        /// <param name="this">The data from the line survey.</param>
        /// <param name="numberOfPointsDefined">The number of samples defined.</param>
        /// <param name="maximumNumberOfSamplesAllowed">The maximum number of samples allowed in the line.</param>
        /// <returns>A new instance of the line survey data.</returns>
        public static (Geodetic, IEnumerable<LocalTangentPlane>, string) DownSample(
            this (Geodetic reference, IEnumerable<LocalTangentPlane> lane, string filename) @this,
            int numberOfPointsDefined,
            int maximumNumberOfSamplesAllowed)
        {
            // The threshold tested is LineSettings.MaximumNumberOfPointsInLine, not
            // maximumNumberOfSamplesAllowed, so the two limits decide separately whether to reduce
            // and how far.
            if (numberOfPointsDefined <= LineSettings.MaximumNumberOfPointsInLine)
            {
                // Don't need to down-sample.
                return @this;
            }

            // The lane is materialised with ToList before reduction; the reference point and file
            // name pass through unchanged.
            return (@this.reference, HelperFunctions.DownSample(@this.lane.ToList(), maximumNumberOfSamplesAllowed), @this.filename);
        }

        /// <summary>
        /// Performs a save operation if applicable.
        /// </summary>
        /// <param name="this">The data from the line survey that may need saving.</param>
        /// <param name="isCircuit">A value indicating whether the line represents a circuit layout.</param>
        /// <param name="entryPoint">The entry point in the circuit where the survey data started.</param>
        /// <returns>A new instance of the line survey data.</returns>
        public static (Geodetic, IEnumerable<LocalTangentPlane>, string) Save(
            this (Geodetic reference, IEnumerable<LocalTangentPlane> lane, string filename) @this,
            bool isCircuit,
            int? entryPoint)
        {
            // The extension test ignores case through ToUpper, so "a.vbc" and "a.VBC" both count
            // as loaded from a configuration file and are returned without saving.
            if (!string.Equals(System.IO.Path.GetExtension(@this.filename).ToUpper(), ".VBC"))
            {
                // Save the line file, if it hasn't been loaded from a VBC file.
                return SaveDownSampledLane((@this.reference, @this.lane, SaveFile.GetSaveFileName(Melmevo.FileRoutines.Resources.VbcFilter)), isCircuit, entryPoint);
            }

            // Data that came from a VBC file is returned as it is, with no prompt and no write.
            return @this;
        }

        /// <summary>
        /// Writes the lane or circuit to the chosen file and returns the input only when the file
        /// exists afterwards, otherwise an empty tuple with a null lane.
        /// </summary>
        private static (Geodetic, IEnumerable<LocalTangentPlane>, string) SaveDownSampledLane(
            (Geodetic reference, IEnumerable<LocalTangentPlane> lane, string filename) data,
            bool isCircuit,
            int? entryPoint)
        {
            // Any existing file is deleted first so that the existence check after saving reflects
            // this write and not an older file.
            if (System.IO.File.Exists(data.filename))
            {
                DateTime startTime = DateTime.Now;
                System.IO.File.Delete(data.filename);

                // Deletion may finish late, so this polls every 200 ms and gives up after 10
                // seconds, then goes on to save whatever the state.
                while (System.IO.File.Exists(data.filename))
                {
                    System.Threading.Thread.Sleep(200);
                    if (DateTime.Now - startTime > TimeSpan.FromSeconds(10))
                    {
                        break;
                    }
                }
            }

            if (isCircuit)
            {
                // A null entry point becomes 0 through GetValueOrDefault.
                VBoxConfigurationFiles.SaveDownSampledCircuit(data.reference, data.lane.ToList(), entryPoint.GetValueOrDefault(), data.filename);
            }
            else
            {
                VBoxConfigurationFiles.SaveDownSampledLane(data.reference, data.lane.ToList(), data.filename);
            }

            // Success is judged only by the file existing; a cancelled save dialog or a failed
            // write yields the empty result.
            if (System.IO.File.Exists(data.filename))
            {
                return data;
            }

            // Callers get a default reference, a null lane and an empty file name as the failure
            // marker.
            return (default, null, string.Empty);
        }

        #endregion
    }
}
