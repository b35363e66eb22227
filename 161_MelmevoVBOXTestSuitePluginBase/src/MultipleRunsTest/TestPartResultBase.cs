using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.TestConditions;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// One part of a multi-part run; holds the part's TestResult once it arrives and exposes the
    /// logged samples inside its time range.
    /// </summary>
    public class TestPartResultBase : DynamicObject, INotifyPropertyChanged, IGridResultRow
    {
        #region Declarations
        private Guid id;

        // int values used for identifying the unique part
        // these are more efficient than using the Guid as a key
        private int partNumber;

        private int partDirection;

        protected TestResult result;

        protected ResultGridAreaViewModel parent;

        private bool runComplete;

        private bool isvalid = true;

        #endregion

        #region Constructor
        public TestPartResultBase()
        {
            this.id = Guid.NewGuid();
        }
        #endregion

        #region Internal Methods
        /// <summary>
        /// Setting RunComplete here raises change notifications for every result column, so the
        /// result must be stored first.
        /// </summary>
        internal void GotResult(TestResult result)
        {
            this.result = result;
            this.RunComplete = true;
        }
        #endregion

        #region Properties
        public Guid Id
        {
            get
            {
                return this.id;
            }
        }

        internal ResultGridAreaViewModel Parent
        {
            get
            {
                return this.parent;
            }

            set
            {
                this.parent = value;
            }
        }

        /// <summary>
        /// Returns null when there is no parent, session or result yet; otherwise a new list of the
        /// samples between the part's start and end.
        /// </summary>
        public List<Sample> GetSamplesInTestRange()
        {
            List<Sample> samples = null;
            if (this.parent != null && this.parent.Parent != null && this.parent.Session != null && this.result != null)
            {
                SamplesInternalStorageOrganiser ss = this.parent.Parent.SessionSamples[this.parent.Session.SessionKey];
                LockToken lockToken = default(LockToken);

                // The online data lock is only taken while a session is still loading in online
                // mode; otherwise the default token is released in finally.
                if (this.parent.Parent != null && this.parent.Parent.IsInOnlineMode && this.parent.Parent.IsSessionLoading)
                {
                    lockToken = OnlineDataLocker.GainLock(5000);
                }

                try
                {
                    // Times are seconds within a day plus a Day channel offset, so 86400 seconds
                    // per day gives an absolute time: day offset 1 with time 30 becomes 86430.
                    // First throws if no Day channel is present.
                    double startDayOffset = this.result.StartOfTest.RequiredChannels.First(c => c.Name == "Day").Value;
                    double endDayOffset = this.result.EndOfTest.RequiredChannels.First(c => c.Name == "Day").Value;
                    samples = ss.GetSamplesInRange((this.result.StartTime + (startDayOffset * 86400)), (this.result.EndTime + (endDayOffset * 86400))).ToList();
                }
                finally
                {
                    OnlineDataLocker.ReleaseLock(lockToken);
                }
            }

            return samples;
        }

        public ITestResult TestConditionPartResult
        {
            get { return this.result; }
        }

        public int PartNumber
        {
            get { return this.partNumber; }
            set { this.partNumber = value; }
        }

        public int PartDirection
        {
            get { return this.partDirection; }
            set { this.partDirection = value; }
        }

        public bool RunComplete
        {
            get
            {
                return this.runComplete;
            }

            internal set
            {
                if (value != this.runComplete)
                {
                    this.runComplete = value;
                    this.PropertyChanged.Raise(this, "RunComplete");
                    // IsValid is announced with RunComplete so bound views recheck validity when a
                    // run finishes.
                    this.PropertyChanged.Raise(this, "IsValid");

                    if (this.runComplete)
                    {
                        this.RefreshAllProperties();
                    }
                }
            }
        }

        public bool IsValid
        {
            get
            {
                return this.isvalid;
            }
        }

        #endregion

        #region Internal Methods
        /// <summary>
        /// Does nothing when no one is listening; otherwise raises PropertyChanged for every public
        /// property marked ResultColumnAttribute, found by reflection on the runtime type so
        /// derived result columns are included.
        /// </summary>
        internal void RefreshAllProperties()
        {
            if (this.PropertyChanged == null)
            {
                return;
            }

            PropertyInfo[] properties = this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

            // if this is an aggregate row the other columns should not be updated
            if (!this.IsAggregateRow)
            {
                // only properties marked with the ResultColumnAttribute get updated
                foreach (PropertyInfo property in properties)
                {
                    if (property.GetCustomAttribute(typeof(ResultColumnAttribute)) != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(property.Name));
                    }
                }
            }
            else
            {
                // aggregate rows only refresh the results info
                this.PropertyChanged(this, new PropertyChangedEventArgs("ResultsInfo"));
            }
        }
        #endregion

        #region Event Declarations
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region IGridResultRow interface

        /// <summary>
        /// Will never get called because we never give this row to the data grid.
        /// </summary>
        /// <param name="column"> The column information.</param>
        /// <returns>Always null.</returns>
        public object GetPropertyValue(GridColumnInfo column)
        {
            return null;
        }

        /// <summary>
        /// Gets a value indicating whether this row has been selected.
        /// Since the row objects will be owned by the ViewModel.
        /// </summary>
        public bool IsSelected
        {
            get { return true; }
        }

        /// <summary>
        /// Gets a value indicating whether the test part is an aggregate instead of an actual test part.
        /// </summary>
        public bool IsAggregateRow
        {
            get { return false; }
        }
        #endregion
    }
}
