/*
 * Presents one line's result from a brake test run as seven ordered result columns. Six columns
 * pass through values the base class supplies: the time, speed and distance at the line, and the
 * nullable gaps to the previous line. The seventh column, centre line deviation, is the only value
 * this class stores. It is filled from the data channel each time a result is received, and bound
 * views are notified when it changes.
 */
namespace Melmevo.VBOXTestSuite.BrakeTest
{
    using Melmevo.Core;
    using Melmevo.DataSource;
    using Melmevo.TestConditions;
    using Melmevo.VBOXTestSuite.BrakeTest.Properties;
    using Melmevo.VBOXTestSuite.PluginBase;
    using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
    using PluginResources = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources;

    public class LineResultBase : TestRunLineResultBase
    {
        /// <summary>
        /// Null until a received result carries a centre line deviation value. It is only ever
        /// assigned, never cleared.
        /// </summary>
        private DistanceMetres? centreLineDeviation;

        // Gets the time for the line.
        [LocalizableDescription("Time", typeof(PluginResources))]
        [ResultColumn(1)]
        public TimeAlwaysInSeconds Time
        {
            get { return this.TimeAtLine; }
        }

        // Gets the speed at line.
        [LocalizableDescription("Speed", typeof(PluginResources))]
        [ResultColumn(2)]
        public SpeedKilometresPerHour Speed
        {
            get { return this.SpeedAtLine; }
        }

        // Gets the distance at line.
        [LocalizableDescription("Distance", typeof(PluginResources))]
        [ResultColumn(3)]
        public DistanceMetres Distance
        {
            get { return this.DistanceAtLine; }
        }

        // Gets the time between lines.
        [LocalizableDescription("TimeBetweenLines", typeof(PluginResources))]
        [ResultColumn(4)]
        public TimeAlwaysInSeconds? TimeBetweenLines
        {
            // The three "between lines" columns are nullable, so a line with no gap value shows an
            // empty cell.
            get { return this.TimeDelta; }
        }

        // Gets the speed between lines.
        [LocalizableDescription("SpeedBetweenLines", typeof(PluginResources))]
        [ResultColumn(5)]
        public SpeedKilometresPerHour? SpeedBetweenLines
        {
            get { return this.SpeedDelta; }
        }

        // Gets the distance between lines.
        [LocalizableDescription("DistanceBetweenLines", typeof(PluginResources))]
        [ResultColumn(6)]
        public DistanceMetres? DistanceBetweenLines
        {
            get { return this.DistanceDelta; }
        }

        // Gets the centre line deviation
        [LocalizableDescription("CentreLineDeviation", typeof(Properties.Resources))]
        [ResultColumn(7)]
        public DistanceMetres? CentreLineDeviation
        {
            get => this.centreLineDeviation;
        }

        // invoked when the result has been recieved
        protected override void OnResultRecieved(LineResult result)
        {
            base.OnResultRecieved(result);

            var clc = this.GetChannelValue(VBoxChannel2.CentreLineDeviation);
            // Without a value, the field and its notification are left alone, so the column keeps
            // the last stored deviation or stays null.
            if (clc.HasValue)
            {
                this.centreLineDeviation = (DistanceMetres)clc.Value;
                // The property has no setter, so the change notification has to be raised here by
                // hand.
                this.OnPropertyChanged("CentreLineDeviation");
            }
        }
    }
}
