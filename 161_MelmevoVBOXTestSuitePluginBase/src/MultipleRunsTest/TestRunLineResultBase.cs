/*
 * Represents one line result of a multiple runs test as a row in a results grid. Fixed columns
 * come from public properties marked with ResultColumnAttribute. Extra columns are resolved
 * through DynamicObject member lookup, where the property name encodes an aggregate mode, a unit
 * type and a channel. GotResult must run before most members are read, because it sets the wrapped
 * LineResult, the owning grid view model and the owning test run that the description, session,
 * sibling and aggregate lookups all depend on. Change notifications go through PropertyChanged,
 * and the names of dynamic properties are recorded as they are read so they can be re-raised
 * later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.SessionManager;
using Melmevo.TestConditions;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.Utilities.CustomExtensions;
using System.Collections.ObjectModel;
using System.Reflection;


namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Inherits DynamicObject so that grid bindings to names with no matching CLR property are
    /// routed through TryGetMember into GetDynamicPropertyValue.
    /// </summary>
    public abstract class TestRunLineResultBase : DynamicObject, INotifyPropertyChanged, IDisposable, IGridResultRow
    {
        /// <summary>
        /// Created once in the constructor and never changed, so Id stays stable for the life of
        /// the row even when GotResult is called again.
        /// </summary>
        private readonly Guid id;

        /// <summary>
        /// The wrapped line result, assigned by GotResult. Almost every computed member reads it,
        /// so it must be set before those members are used.
        /// </summary>
        protected LineResult result;

        /// <summary>
        /// Always returns true, so any member name that the binder asks for resolves to a value.
        /// Names that match no colour column and no Dynamic_ pattern resolve to a zero value shaped
        /// by the unit switch.
        /// </summary>
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            var name = binder.Name;
            // This call also records the name in DynamicPropertyNamesAdded, so
            // RefreshDynamicProperties can notify it later.
            result = GetDynamicPropertyValue(name);
            return true;

        }

        /// <summary>
        /// Exposed through LineConditionBindingNames. Callers receive this same list instance
        /// rather than a copy.
        /// </summary>
        List<string> lineConditionBindingNames = new List<string>();

        /// <summary>
        /// Tests the normalised DescriptionInternal text. A source matches when it directly follows
        /// the ": " separator or a comma. For "Run : A,B", both "A" and "B" match, but "Run" does
        /// not.
        /// </summary>
        public bool IsBelongingToLineCondition(string sourceDescription)
        {
            return DescriptionInternal.Contains(": " + sourceDescription) || DescriptionInternal.Contains("," + sourceDescription);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TestRunLineResultBase"/> class.
        /// </summary>
        protected TestRunLineResultBase()
        {
            id = Guid.NewGuid();
            DynamicPropertyNamesAdded = new List<string>();
        }

        /// <summary>
        /// Gets a unique identifier for the resul line.
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// When set, dynamic aggregates and deltas span the records from this line up to the
        /// current one, instead of using the previous displayed row.
        /// </summary>
        internal Melmevo.TestConditions.LineResult? BetweenLineConditionPreviousLine { get; set; }

        internal List<LineCondition> lineConditions;

        /// <summary>
        /// Assigning a new list clears the cached display text and raises DescriptionForDisplay, so
        /// the grid rebuilds the label from the new conditions. An override set through the
        /// protected setter still takes precedence.
        /// </summary>
        internal List<LineCondition> LineConditions
        {
            get
            {
                return lineConditions;
            }
            set
            {
                lineConditions = value;
                descriptionForDisplay = null;

                PropertyChanged.Raise(this, "DescriptionForDisplay");
            }

        }

        public List<string> LineConditionBindingNames
        {
            get { return lineConditionBindingNames; }
        }

        /// <summary>
        /// The owning grid view model, set by GotResult. Session, SessionData, Plugin and the
        /// dynamic column lookups all go through it.
        /// </summary>
        private ResultGridAreaViewModel parent;
        public ResultGridAreaViewModel Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        /// <summary>
        /// The test run that owns this row. IsRowActive uses it to reach sibling rows, and the
        /// aggregate helpers use it for the session records.
        /// </summary>
        private TestRunResultBase parentTestResult;
        public TestRunResultBase ParentTestResult
        {
            get { return parentTestResult; }
        }

        public LineResult TestConditionLineResult
        {
            get { return result; }
        }

        /// <summary>
        /// Uses null propagation, so this returns null until a parent with a session is attached,
        /// and again after Dispose.
        /// </summary>
        public Melmevo.SessionManager.SessionBase Session
        {
            get { return parent?.Session?.Session; }
        }

        public SessionDataBase SessionData
        {
            get { return parent?.SessionData; }
        }

        public MultipleRunsTestViewModel Plugin
        {
            get { return parent?.Parent; }
        }


        /// <summary>
        /// Caches the normalised description. GotResult resets it to null so the getter rebuilds it
        /// from the new result.
        /// </summary>
        string description = null;

        /// <summary>
        /// Rebuilds only when the cache is null or empty. It keeps the text before the first colon,
        /// then appends " : " and the comma-separated items after that colon with duplicates
        /// removed. For "Run: a,b,a" the result is "Run : a,b". Any text after a second colon is
        /// dropped.
        /// </summary>
        public string DescriptionInternal
        {
            get
            {
                if (string.IsNullOrEmpty(description))
                {
                    string[] broken = result.Description.Split(':');
                    string main = broken[0].Trim();

                    if (broken.Length > 1)
                    {
                        main += " : ";
                        // Distinct compares the items exactly, including surrounding spaces. So
                        // "a, a" keeps both "a" and " a".
                        foreach (string s in broken[1].Trim().Split(',').Distinct().ToList())
                        {
                            main += s + ",";
                        }

                        // Removes the trailing comma that the loop adds after the last item.
                        if (main.EndsWith(","))
                        {
                            main = main.Substring(0, main.Length - 1);
                        }

                    }

                    description = main;
                }

                return description;
            }

        }

        /// <summary>
        /// Lazily built label cache. Setting LineConditions clears it, and MarkAsStartLine fills it
        /// with the start text.
        /// </summary>
        string descriptionForDisplay = null;
        [LocalizableDescriptionAttribute("LineDescription_ColumnName", typeof(Properties.Resources))]
        [ResultColumn(0, null, false)]
        public string DescriptionForDisplay
        {
            get
            {
                // A value set through the protected setter wins over anything derived from the
                // line conditions.
                if (!string.IsNullOrEmpty(overrideddescriptionForDisplay))
                {
                    return overrideddescriptionForDisplay;
                }

                // An empty result is never effectively cached, so a row with no conditions
                // rebuilds the label on every read.
                if (string.IsNullOrEmpty(descriptionForDisplay))
                {
                    string linedesc = string.Empty;
                    if (LineConditions != null)
                    {
                        foreach (var item in LineConditions)
                        {
                            string modifierName;
                            // Between conditions show the channel caption together with the
                            // formatted threshold value, using the BetweenLineDescription resource
                            // format. Other modes show only the channel caption, or the
                            // condition's own description when it has no channel.
                            if (item.ConditionMode == TestConditionMode.Between)
                            {
                                modifierName = string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.BetweenLineDescription, item.ConditionChannel.Channel.CaptionWithoutUnits, CommonFunctions.Instance.GetFormattedValueWithUnits(item.ValueInBaseUnit, item.ConditionChannel.Channel));
                            }
                            else
                            {
                                modifierName = item.ConditionChannel.Channel != null ? item.ConditionChannel.Channel.CaptionWithoutUnits : item.ConditionChannel.Description;
                            }


                            // This is a substring test on the text built so far. Both an exact
                            // repeat and a name already contained within an earlier name are
                            // skipped.
                            if (!linedesc.Contains(modifierName))
                            {

                                linedesc += modifierName + ",";
                            }
                        }
                    }


                    if (linedesc.EndsWith(","))
                    {
                        linedesc = linedesc.Substring(0, linedesc.Length - 1);
                    }
                    descriptionForDisplay = linedesc;

                }

                return descriptionForDisplay;
            }
            // Writes the override field, not the cache. Setting null or empty makes the getter
            // fall back to the condition-based label.
            protected set
            {
                overrideddescriptionForDisplay = value;
                PropertyChanged.Raise(this, "DescriptionForDisplay");
            }
        }

        /// <summary>
        /// Constant values satisfy the grid row contract. A row is always reported as selected and
        /// never as an aggregate row.
        /// </summary>
        public bool IsSelected
        {
            get { return true; }
        }

        private string overrideddescriptionForDisplay;

        /// <summary>
        /// Speed, distance and time at this line, plus their deltas from the previous line. All of
        /// them are filled by GotResult, and MarkAsStartLine nulls the deltas.
        /// </summary>
        SpeedKilometresPerHour speed;

        protected internal SpeedKilometresPerHour SpeedAtLine
        {
            get { return speed; }
        }

        DistanceMetres distanceTravelled;

        protected internal DistanceMetres DistanceAtLine
        {
            get { return distanceTravelled; }
        }


        TimeAlwaysInSeconds time;

        protected internal TimeAlwaysInSeconds TimeAtLine
        {
            get { return time; }
        }

        SpeedKilometresPerHour? speedDelta;

        protected internal SpeedKilometresPerHour? SpeedDelta
        {
            get { return speedDelta; }
        }

        DistanceMetres? distanceDelta;

        protected internal DistanceMetres? DistanceDelta
        {
            get { return distanceDelta; }
        }

        TimeAlwaysInSeconds? timeDelta;

        protected internal TimeAlwaysInSeconds? TimeDelta
        {
            get { return timeDelta; }
        }


        /// <summary>
        /// Only one row per test run is meant to be active. The setter clears the flag on every
        /// sibling when this row becomes active.
        /// </summary>
        private bool isRowActive;

        public bool IsRowActive
        {
            get
            {
                return isRowActive;
            }
            set
            {
                // Skipping unchanged values also prevents recursion. The siblings are set to
                // false, so their setters never loop back into this one.
                if (isRowActive != value)
                {
                    isRowActive = value;
                    PropertyChanged.Raise(this, "IsRowActive");

                    if (isRowActive)
                    {
                        if (parentTestResult != null)
                        {
                            for (int i = 0; i < parentTestResult.LineResults.Count; i++)
                            {
                                if (parentTestResult.LineResults[i] != this)
                                {
                                    // Each sibling that actually changes raises its own
                                    // notifications and refreshes its own properties.
                                    parentTestResult.LineResults[i].IsRowActive = false;
                                }
                            }
                        }
                    }

                    // Dynamic colour properties depend on IsRowActive, so every ResultColumn
                    // property and every recorded dynamic name is re-raised to repaint the row.
                    RefreshAllProperties();

                }
            }
        }

        public bool IsAggregateRow
        {
            get { return false; }
        }

        /// <summary>
        /// Finds the nearest earlier row in the same test run by UTC time. For row times 10, 20 and
        /// 30 with this row at 30, it returns the row at 20. It returns null for the earliest row.
        /// It requires parentTestResult, which GotResult sets.
        /// </summary>
        TestRunLineResultBase GetPreviousDisplayedLineResult()
        {
            var testtime = this.GetUtcTimeIncludingDay();
            // The strict less-than comparison excludes this row and any row with the same
            // timestamp.
            var envelope = parentTestResult.LineResults.Where(d => d.GetUtcTimeIncludingDay() < testtime).OrderBy(c => c.GetUtcTimeIncludingDay()).ToList();
            if (envelope.Count == 0)
            {
                return null;
            }
            return envelope[envelope.Count - 1];
        }

        /// <summary>
        /// Takes the maximum of a channel over the session records between the two lines, in either
        /// order. The values of the earlier and later lines themselves bracket the list. With
        /// records 10 and 12, an earlier line at 8 and a later line at 14, the list is [8,10,12,14]
        /// and the maximum is 14.
        /// </summary>
        public double? MaximumBetweenLine(TestRunLineResultBase lineToCompare, MelmevoChannel channel)
        {
            var first = this.GetUtcTimeIncludingDay();
            var second = lineToCompare.GetUtcTimeIncludingDay();

            // Orders the pair by time. Item3 becomes the earlier line and Item4 the later line, so
            // the bracketing values land at the correct ends.
            var timings = first < second ? (first, second, this, lineToCompare) : (second, first, lineToCompare, this);

            var range = this.Session.GetRecordsInRange(timings.Item1, timings.Item2);

            List<double> ret;

            // Standard channels are read by enum, and all others are read by channel name. Both
            // paths pass the plugin view model from the parent.
            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret = range.Select(c => c.GetChannelValue(channel.StandardChannel, this.parent.Parent).Value).ToList();
            }
            else
            {
                ret = range.Select(c => c.GetChannelValue(channel.Name, this.parent.Parent).Value).ToList();

            }





            // The line values are added unconditionally, so the list always has at least two
            // entries even when the session range is empty.
            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);

            }
            else
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
            }

            return ret.Max();
        }


        /// <summary>
        /// Follows the same steps as MaximumBetweenLine, including the bracketing with both lines'
        /// values, but returns the mean. For [8,10,12,14] the mean is 11.
        /// </summary>
        public double? AverageBetweenLine(TestRunLineResultBase lineToCompare, MelmevoChannel channel)
        {
            var first = this.GetUtcTimeIncludingDay();
            var second = lineToCompare.GetUtcTimeIncludingDay();

            var timings = first < second ? (first, second, this, lineToCompare) : (second, first, lineToCompare, this);

            var range = this.Session.GetRecordsInRange(timings.Item1, timings.Item2);

            List<double> ret;

            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret = range.Select(c => c.GetChannelValue(channel.StandardChannel, this.parent.Parent).Value).ToList();
            }
            else
            {
                ret = range.Select(c => c.GetChannelValue(channel.Name, this.parent.Parent).Value).ToList();

            }





            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);

            }
            else
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
            }

            return ret.Average();
        }


        /// <summary>
        /// Follows the same steps as MaximumBetweenLine but returns the StdDev extension over the
        /// bracketed list.
        /// </summary>
        public double? StdDevBetweenLine(TestRunLineResultBase lineToCompare, MelmevoChannel channel)
        {
            var first = this.GetUtcTimeIncludingDay();
            var second = lineToCompare.GetUtcTimeIncludingDay();

            var timings = first < second ? (first, second, this, lineToCompare) : (second, first, lineToCompare, this);

            var range = this.Session.GetRecordsInRange(timings.Item1, timings.Item2);

            List<double> ret;

            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret = range.Select(c => c.GetChannelValue(channel.StandardChannel, this.parent.Parent).Value).ToList();
            }
            else
            {
                ret = range.Select(c => c.GetChannelValue(channel.Name, this.parent.Parent).Value).ToList();

            }





            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);

            }
            else
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
            }

            return ret.StdDev();
        }

        /// <summary>
        /// Follows the same steps as MaximumBetweenLine but returns the smallest bracketed value.
        /// For [8,10,12,14] that is 8.
        /// </summary>
        public double? MinimumBetweenLine(TestRunLineResultBase lineToCompare, MelmevoChannel channel)
        {
            var first = this.GetUtcTimeIncludingDay();
            var second = lineToCompare.GetUtcTimeIncludingDay();

            var timings = first < second ? (first, second, this, lineToCompare) : (second, first, lineToCompare, this);

            var range = this.Session.GetRecordsInRange(timings.Item1, timings.Item2);

            List<double> ret = default;

            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret = range.Select(c => c.GetChannelValue(channel.StandardChannel, this.parent.Parent).Value).ToList();
            }
            else
            {
                ret = range.Select(c => c.GetChannelValue(channel.Name, this.parent.Parent).Value).ToList();

            }





            if (channel.StandardChannel != VBoxChannel.None)
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.StandardChannel).Value);

            }
            else
            {
                ret.Add(timings.Item4.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
                ret.Insert(0, timings.Item3.result.GetChannelValue(parent.Session.Session, parent.Parent, channel.Name).Value);
            }

            return ret.Min();
        }

        /// <summary>
        /// Lets the grid read a column value without knowing whether the column is a real CLR
        /// property or a dynamic one.
        /// </summary>
        public object GetPropertyValue(GridColumnInfo column)
        {
            if (column.UserAddedChannelBasedAggregateColumn)
            {
                return GetDynamicPropertyValue(column.BindingPropertyName);
            }
            else
            {
                var prop = this.GetType().GetProperty(column.BindingPropertyName);
                // A Dynamic_ name with no matching CLR property goes to the dynamic resolver. Any
                // other name is read by reflection, so that property must exist on the runtime
                // type.
                if (prop == null && column.BindingPropertyName.StartsWith("Dynamic_"))
                {
                    return GetDynamicPropertyValue(column.BindingPropertyName);
                }
                else
                {
                    return prop.GetValue(this);
                }
            }
        }




        /// <summary>
        /// Refreshes all fields and property bindings in the view.
        /// </summary>
        internal void RefreshAllProperties()
        {
            // With no subscribers there is nothing to notify, and RefreshDynamicProperties is
            // skipped as well.
            if (PropertyChanged != null)
            {
                // Only properties marked with ResultColumnAttribute are treated as grid columns
                // and re-raised. Unmarked public properties are left alone.
                foreach (var loopInfo in this.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (loopInfo.GetCustomAttribute(typeof(Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.ResultColumnAttribute)) != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(loopInfo.Name));
                    }
                }
                RefreshDynamicProperties();
            }
        }

        /// <summary>
        /// Re-raises every name that GetDynamicPropertyValue has served so far. It is called only
        /// after RefreshAllProperties has confirmed that PropertyChanged has subscribers.
        /// </summary>
        void RefreshDynamicProperties()
        {
            foreach (var loopProperty in DynamicPropertyNamesAdded)
            {

                PropertyChanged(this, new PropertyChangedEventArgs(loopProperty));
            }
        }

        /// <summary>
        /// Marks the first row of a run. The deltas become null, and the display cache is filled
        /// with the Start resource. A later LineConditions assignment clears that cache, so this
        /// must be called after the conditions are set for the start label to remain.
        /// </summary>
        internal void MarkAsStartLine()
        {
            speedDelta = null;
            distanceDelta = null;
            timeDelta = null;
            descriptionForDisplay = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Start;
        }

        /// <summary>
        /// Grows as dynamic names are first read. A name is never removed, and duplicates are not
        /// added.
        /// </summary>
        internal List<string> DynamicPropertyNamesAdded { get; private set; }

        /// <summary>
        /// Binds the row to its data. It stores the result, the parent and the test run, clears the
        /// description cache, and derives the absolute and delta values against previousLine, which
        /// may be null for the first line.
        /// </summary>
        internal void GotResult(LineResult result, ObservableCollection<GridColumnInfo> existingLineColumnInfos, ResultGridAreaViewModel parent, LineResult? previousLine, TestRunResultBase testRun)
        {
            this.result = result;
            this.parent = parent;
            this.parentTestResult = testRun;
            description = null;
            // Speed is forced to 0 when, after rounding to the configured speed decimal places, it
            // does not exceed the minimum speed constant. The exception is results from an
            // extrapolated region, which keep their raw speed.
            speed = result.LineResultFromExtrapolatedRegion || Math.Round(result.SpeedKmh, FormatOptions.Instance.Speed.DecimalPlaces) > SpeedConstants.MinimumSpeedKilometresPerHour ? result.SpeedKmh : 0.0;
            time = (TimeAlwaysInSeconds)result.TestTime;
            distanceTravelled = result.DistanceTravelled;

            SpeedKilometresPerHour previousSpeed = previousLine.HasValue ? previousLine.Value.SpeedKmh : (SpeedKilometresPerHour)0.0;
            // The previous speed is clamped the same way, but the exception uses this result's
            // extrapolated flag, not the previous line's flag.
            previousSpeed = result.LineResultFromExtrapolatedRegion || Math.Round(previousSpeed, FormatOptions.Instance.Speed.DecimalPlaces) > SpeedConstants.MinimumSpeedKilometresPerHour ? previousSpeed : (SpeedKilometresPerHour)0.0;
            // Rounded to the speed display precision. For example, a speed of 55.0 after a
            // previous 40.0 gives a speed delta of 15.0.
            speedDelta = Math.Round(speed - previousSpeed, FormatOptions.Instance.Speed.DecimalPlaces);
            // With a previous line, this is the rounded difference of test times. A previous time
            // of 2.0 and a current time of 5.25 give 3.25 at two or more decimal places. Without a
            // previous line, it uses the result's own TimeBetweenTestLines.
            timeDelta = previousLine.HasValue ? Math.Round((TimeAlwaysInSeconds)(result.TestTime - previousLine.Value.TestTime), FormatOptions.Instance.TimeAlwaysInSeconds.DecimalPlaces) : result.TimeBetweenTestLines;
            // Works like the time delta. It uses the rounded difference of travelled distance when
            // a previous line exists, and otherwise the result's DistanceBetweenLines.
            distanceDelta = previousLine.HasValue ? Math.Round(result.DistanceTravelled - previousLine.Value.DistanceTravelled, FormatOptions.Instance.Distance.DecimalPlaces) : result.DistanceBetweenLines;

            // Runs last, so subclasses see all fields already populated.
            OnResultRecieved(result);
        }

        protected virtual void OnResultRecieved(LineResult result)
        {
        }

        /// <summary>
        /// CallerMemberName lets derived property setters call OnPropertyChanged() without naming
        /// themselves.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null, bool beginInvoke = false)
        {
            PropertyChanged.Raise(this, propertyName, beginInvoke);
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region DynamicProperty HandleStuff
        /// <summary>
        /// Resolves a dynamic column. Colour property names return brushes based on IsRowActive.
        /// Otherwise the name is parsed as
        /// "Dynamic_&lt;aggregate&gt;_&lt;segment&gt;_&lt;unit&gt;_&lt;channel&gt;": the second
        /// segment is skipped, and the channel is everything after the unit, so it may contain
        /// underscores. The value is looked up and aggregated, then returned typed by unit. Null is
        /// returned when no value can be produced.
        /// </summary>
        internal object GetDynamicPropertyValue(string property_name)
        {
            // Recording the name here is what makes the property appear in later refreshes.
            if (!DynamicPropertyNamesAdded.Contains(property_name))
            {
                DynamicPropertyNamesAdded.Add(property_name);
            }

            // A column whose background colour binding uses this name receives the highlight brush
            // while the row is active, and the normal window brush otherwise.
            if (parent.Parent.LineResultGridColumns.FirstOrDefault(c => c.BackgroundColourPropertyName == property_name) != null)
            {
                if (IsRowActive)
                {
                    return SystemColors.HighlightBrush;
                }
                else
                {
                    return SystemColors.WindowBrush;
                }
            }

            if (parent.Parent.LineResultGridColumns.FirstOrDefault(c => c.ForegroundColourPropertyName == property_name) != null)
            {
                if (IsRowActive)
                {
                    return SystemColors.HighlightTextBrush;
                }
                else
                {
                    return SystemColors.WindowTextBrush;
                }
            }


            // These defaults are returned, through the unit switch, when the name does not fully
            // match the Dynamic_ pattern.
            double value = 0.0;
            ParameterUnitType unittype = default(ParameterUnitType);
            MelmevoChannel finalChannel = null;
            string actualChannelName;
            VBoxChannel standardChannel = VBoxChannel.None;
            if (property_name.StartsWith("Dynamic_") && property_name.Length > "Dynamic_".Length)
            {
                var cutstring = property_name.Substring("Dynamic_".Length);

                // For "Dynamic_Maximum_0_Speed_Speed", cutstring is "Maximum_0_Speed_Speed", the
                // aggregate is "Maximum", remString is "Speed_Speed", the unit is "Speed" and the
                // channel is "Speed".
                int separation = cutstring.IndexOf("_");
                if (separation != -1 && cutstring.Length > (separation + 1))
                {


                    var aggregateMode = cutstring.Substring(0, separation);

                    int secondseperation = cutstring.IndexOf("_", separation + 1);
                    if (secondseperation != -1 && cutstring.Length > (secondseperation + 1))
                    {

                        var remString = cutstring.Substring(secondseperation + 1);

                        // Enum.Parse throws for an aggregate name that is not an eAggregateMode
                        // member, and the same happens for an unknown unit name below.
                        var aggregateModeval = (eAggregateMode)Enum.Parse(typeof(eAggregateMode), aggregateMode);


                        int thirdseperation = remString.IndexOf("_");
                        if (thirdseperation != -1 && remString.Length > (thirdseperation + 1))
                        {
                            var parunitType = remString.Substring(0, thirdseperation);
                            actualChannelName = remString.Substring(thirdseperation + 1);



                            unittype = (ParameterUnitType)Enum.Parse(typeof(ParameterUnitType), parunitType);
                            // A channel name that is not a VBoxChannel member leaves
                            // standardChannel at the enum default, because the TryParse result is
                            // ignored.
                            Enum.TryParse<VBoxChannel>(actualChannelName, out standardChannel);
                            // UserSpeed is forced onto the name-based path even when it also
                            // parses as a standard channel.
                            if (actualChannelName == nameof(VBoxChannel2.UserSpeed))
                            {
                                standardChannel = VBoxChannel.None;
                            }



                            MelmevoChannelResult theResult;
                            bool cansnake = false;
                            if (standardChannel != VBoxChannel.None)
                            {


                                // Time, Speed, Distance and Timer are built from the line result's
                                // own fields. Any other standard channel is looked up among the
                                // result's required channels.
                                switch (standardChannel)
                                {
                                    case VBoxChannel.Time:
                                        theResult = new MelmevoChannelResult(string.Empty, this.GetUtcTimeIncludingDay(), standardChannel);
                                        break;
                                    case VBoxChannel.Speed:
                                        theResult = new MelmevoChannelResult(string.Empty, result.SpeedKmh, standardChannel);
                                        break;
                                    case VBoxChannel.Distance:
                                        theResult = new MelmevoChannelResult(string.Empty, result.DistanceTravelled, standardChannel);
                                        break;
                                    case VBoxChannel.Timer:
                                        theResult = new MelmevoChannelResult(string.Empty, result.TestTime, standardChannel);
                                        break;
                                    default:
                                        theResult = result.RequiredChannels.FirstOrDefault(c => c.StandardChannel == standardChannel);
                                        break;

                                }





                                // This channel object is used only for the IsIntegerChannel check
                                // at the end.
                                finalChannel = new MelmevoChannel(string.Empty, 0, standardChannel);
                            }
                            else
                            {
                                // Name-based lookup tries a chain of fallbacks in order: the exact
                                // name, then a name with ### parts removed, then a replaced
                                // channel from the session, and finally a context-based channel
                                // from the plugin.
                                theResult = result.RequiredChannels.FirstOrDefault(c => c.Name == actualChannelName);
                                if (theResult == null)
                                {
                                    if (actualChannelName.IndexOf("###") != -1)
                                    {
                                        var data = actualChannelName.Split(new string[] { "###" }, StringSplitOptions.None);
                                        // "A###B###C" becomes "AC", while "A###B" and "A###B###"
                                        // become "A".
                                        if (data.Length > 2)
                                        {
                                            actualChannelName = data[0] + data[2];
                                        }
                                        else
                                        {
                                            actualChannelName = data[0];
                                        }
                                        theResult = result.RequiredChannels.FirstOrDefault(c => c.Name == actualChannelName);
                                        if (theResult == null)
                                        {
                                            // When the trimmed name is still not among the
                                            // required channels, the value is read directly
                                            // through the extension method, defaulting to 0.
                                            // cansnake then skips all aggregation. It stays set
                                            // even if the replaced-channel lookup below later
                                            // finds a result.
                                            value = Extensions.GetChannelValue(this, actualChannelName) ?? 0;

                                            cansnake = true;
                                        }
                                    }
                                    if (theResult == null)
                                    {
                                        var smoothedChannel = Session?.GetReplacedChannel(Plugin?.ContentID, new MelmevoChannel(actualChannelName, 0));
                                        if (smoothedChannel != null)
                                        {
                                            theResult = result.RequiredChannels.FirstOrDefault(c => c.Name == smoothedChannel.ChannelKey);
                                        }
                                    }
                                }

                                finalChannel = new MelmevoChannel(actualChannelName, 0, parunitType);
                                // The context-based channel is the last resort. If it also fails,
                                // theResult stays null and the method returns null below.
                                if (theResult == null)
                                {
                                    var contextChannel = finalChannel.GetContextBasedChannel(Plugin);
                                    actualChannelName = contextChannel.Name;
                                    theResult = result.RequiredChannels.FirstOrDefault(c => c.Name == actualChannelName);
                                }
                            }




                            if (!cansnake)
                            {
                                if (theResult != null)
                                {
                                    double otherResult = 0.0;
                                    // When this row closes a between-line condition, otherResult
                                    // is the start line's value for the same channel. First throws
                                    // if the start line lacks that channel.
                                    if (BetweenLineConditionPreviousLine.HasValue)
                                    {
                                        if (standardChannel != VBoxChannel.None)
                                        {
                                            otherResult = BetweenLineConditionPreviousLine.Value.RequiredChannels.Where(d => d.StandardChannel == standardChannel).First().Value;

                                        }
                                        else
                                        {
                                            otherResult = BetweenLineConditionPreviousLine.Value.RequiredChannels.Where(d => d.Name == actualChannelName).First().Value;

                                        }
                                    }


                                    List<double> envelopedValues = null;
                                    // An envelope of recorded values between the start line and
                                    // this line is built only for the four statistical modes.
                                    // Value and Delta do not need it.
                                    if (BetweenLineConditionPreviousLine.HasValue && (aggregateModeval == eAggregateMode.Average || aggregateModeval == eAggregateMode.StandardDeviation || aggregateModeval == eAggregateMode.Maximum || aggregateModeval == eAggregateMode.Minimum))
                                    {
                                        if (standardChannel != VBoxChannel.None)
                                        {
                                            envelopedValues = parentTestResult.Session.GetRecordsInRange(this.BetweenLineConditionPreviousLine.Value.GetUtcTimeIncludingDay(Session), TestConditionLineResult.GetUtcTimeIncludingDay(Session)).Select(c => c.GetChannelValue(standardChannel, this.parent.Parent).Value).ToList();
                                            if (envelopedValues.Count > 0)
                                            {
                                                // For standard channels, the start and end values
                                                // are added only when they differ from the first and
                                                // last records. This avoids double-counting a
                                                // boundary that the range already contains.
                                                if (envelopedValues[0] != otherResult)
                                                {
                                                    envelopedValues.Insert(0, otherResult);
                                                }

                                                if (envelopedValues[envelopedValues.Count - 1] != theResult.Value)
                                                {
                                                    envelopedValues.Add(theResult.Value);
                                                }

                                                // Speed samples at or below the minimum speed after
                                                // rounding count as 0, matching how GotResult treats
                                                // displayed speed.
                                                if (standardChannel == VBoxChannel.Speed)
                                                {
                                                    for (int loop = 0; loop < envelopedValues.Count; loop++)
                                                    {
                                                        if (Math.Round(envelopedValues[loop], FormatOptions.Instance.Speed.DecimalPlaces) <= SpeedConstants.MinimumSpeedKilometresPerHour)
                                                        {
                                                            envelopedValues[loop] = 0.0;
                                                        }
                                                    }

                                                }

                                            }

                                        }
                                        else
                                        {
                                            // Name-based channels use the raw range without adding
                                            // start or end values and without speed clamping.
                                            envelopedValues = parentTestResult.Session.GetRecordsInRange(this.BetweenLineConditionPreviousLine.Value.GetUtcTimeIncludingDay(Session), TestConditionLineResult.GetUtcTimeIncludingDay(Session)).Select(c => c.GetChannelValue(actualChannelName, this.parent.Parent).Value).ToList();
                                        }
                                    }





                                    // Applies the same low-speed clamping to the start value, so
                                    // Delta matches the displayed speeds.
                                    if (standardChannel == VBoxChannel.Speed && Math.Round(otherResult, FormatOptions.Instance.Speed.DecimalPlaces) <= SpeedConstants.MinimumSpeedKilometresPerHour)
                                    {
                                        otherResult = 0.0;
                                    }

                                    

                                    switch (aggregateModeval)
                                    {
                                        case eAggregateMode.Value:
                                            value = theResult.Value;
                                            break;
                                        case eAggregateMode.Average:
                                            // An envelope must hold more than two values to
                                            // produce an average; otherwise value stays 0. Without
                                            // a between-line start, the span runs from the
                                            // previous displayed row instead. The first row has
                                            // none and returns null, so its cell is blank.
                                            if (envelopedValues != null)
                                            {
                                                if (envelopedValues.Count > 2)
                                                {
                                                    value = envelopedValues.Average();
                                                }
                                            }
                                            else
                                            {

                                                TestRunLineResultBase previousLine = GetPreviousDisplayedLineResult();

                                                if (previousLine != null)
                                                {
                                                    var average = AverageBetweenLine(previousLine, new MelmevoChannel(theResult.Name, 0, theResult.StandardChannel));



                                                    if (average != null)
                                                    {
                                                        value = average.Value;
                                                    }
                                                    else
                                                    {
                                                        return null;
                                                    }


                                                }
                                                else
                                                {
                                                    return null;
                                                }
                                            }
                                            break;
                                        // With a between-line start, this is the current value
                                        // minus the start value, so 55 after a start of 40 gives
                                        // 15. Otherwise it uses the channel result's
                                        // DeltaBetweenLines.
                                        case eAggregateMode.Delta:

                                            if (BetweenLineConditionPreviousLine.HasValue)
                                            {
                                                value = theResult.Value - otherResult;
                                            }
                                            else
                                            {
                                                value = theResult.DeltaBetweenLines;
                                            }
                                            break;
                                        // Uses the same rules as Average: more than two envelope
                                        // values are required, or else the previous displayed row
                                        // is used, with null when there is none.
                                        case eAggregateMode.Maximum:
                                            if (envelopedValues != null)
                                            {
                                                if (envelopedValues.Count > 2)
                                                {
                                                    value = envelopedValues.Max();
                                                }
                                            }
                                            else
                                            {
                                                TestRunLineResultBase previousLine = GetPreviousDisplayedLineResult();

                                                if (previousLine != null)
                                                {
                                                    var maximum = MaximumBetweenLine(previousLine, new MelmevoChannel(theResult.Name, 0, theResult.StandardChannel));



                                                    if (maximum != null)
                                                    {
                                                        value = maximum.Value;
                                                    }
                                                    else
                                                    {
                                                        return null;
                                                    }


                                                }
                                                else
                                                {
                                                    return null;
                                                }
                                            }
                                            break;
                                        case eAggregateMode.Minimum:
                                            if (envelopedValues != null)
                                            {
                                                // Unlike the other envelope modes, Minimum accepts
                                                // any non-empty envelope.
                                                if (envelopedValues.Count > 0)
                                                {
                                                    value = envelopedValues.Min();
                                                }
                                            }
                                            else
                                            {
                                                TestRunLineResultBase previousLine = GetPreviousDisplayedLineResult();

                                                if (previousLine != null)
                                                {
                                                    var minimum = MinimumBetweenLine(previousLine, new MelmevoChannel(theResult.Name, 0, theResult.StandardChannel));



                                                    if (minimum != null)
                                                    {
                                                        value = minimum.Value;
                                                    }
                                                    else
                                                    {
                                                        return null;
                                                    }
                                                }
                                                else
                                                {
                                                    return null;
                                                }
                                            }
                                            break;

                                        // Uses the same rules as Average, but applies the StdDev
                                        // extension.
                                        case eAggregateMode.StandardDeviation:
                                            if (envelopedValues != null)
                                            {
                                                if (envelopedValues.Count > 2)
                                                {
                                                    value = envelopedValues.StdDev();
                                                }
                                            }
                                            else
                                            {
                                                TestRunLineResultBase previousLine = GetPreviousDisplayedLineResult();

                                                if (previousLine != null)
                                                {
                                                    var stddev = StdDevBetweenLine(previousLine, new MelmevoChannel(theResult.Name, 0, theResult.StandardChannel));


                                                    if (stddev != null)
                                                    {
                                                        value = stddev.Value;
                                                    }
                                                    else
                                                    {
                                                        return null;
                                                    }


                                                }
                                                else
                                                {
                                                    return null;
                                                }
                                            }
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    return null;
                                }
                            }
                        }
                    }
                }
            }

            // Integer channels are returned as a plain double rounded to one decimal place,
            // bypassing the unit types.
            if (finalChannel != null && finalChannel.IsIntegerChannel())
            {
                return Math.Round(value, 1);
            }

            // Casting to the unit type lets the grid format the value with its units. For example,
            // a unit of Speed yields a SpeedKilometresPerHour.
            switch (unittype)
            {
                case ParameterUnitType.Speed:
                    return (SpeedKilometresPerHour)value;
                case ParameterUnitType.Distance:
                    return (DistanceMetres)value;
                case ParameterUnitType.Acceleration:
                    return (AccelerationG)value;
                case ParameterUnitType.Angle:
                    return (AngleDegrees)value;
                case ParameterUnitType.Latitude:
                    return (LatitudeMinutes)value;
                case ParameterUnitType.Longitude:
                    return (LongitudeMinutes)value;
                case ParameterUnitType.TimeSeconds:
                    return (TimeSeconds)value;
                case ParameterUnitType.Mass:
                    return (MassKilogram)value;
                case ParameterUnitType.Phone:
                    return (SoundDb)value;
                case ParameterUnitType.TemperatureC:
                    return (TemperatureDegreeC)value;
                case ParameterUnitType.Pressure:
                    return (PressurePsi)value;
                case ParameterUnitType.TimeAlwaysInSeconds:
                    return (TimeAlwaysInSeconds)value;
                case ParameterUnitType.TimeAlwaysInMinutes:
                    return (TimeAlwaysInMinutes)value;
                case ParameterUnitType.IntegerDataWithoutUnit:
                    return (IntegerDataWithoutUnit)value;
                // An unmatched unit yields a unitless DataWithoutUnit for name-based channels, and
                // a raw double for standard channels.
                default:
                    if (standardChannel == VBoxChannel.None)
                    {
                        return (DataWithoutUnit)value;
                    }
                    else
                    {
                        return value;
                    }
            }


        }

        /// <summary>
        /// Looks for a caption first among the visible line grid columns, then among the test-based
        /// columns the user can add. It returns null when neither list has a matching PropertyName
        /// or no parent is attached.
        /// </summary>
        public string GetColumnCaptionWithUnit(string ColumnPropertyName)
        {
            var column = parent?.Parent?.LineResultGridColumns?.FirstOrDefault(c => c.PropertyName == ColumnPropertyName);

            if (column == null)
            {
                column = parent?.Parent?.TestBasedLineGridColumnsAddableByUser.Find(c => c.PropertyName == ColumnPropertyName);
            }

            return column?.Caption;
        }
        #endregion


        /// <summary>
        /// Drops the references to the view models. Afterwards Session, SessionData and Plugin
        /// return null, and members that dereference parent or parentTestResult directly can no
        /// longer be used.
        /// </summary>
        public void Dispose()
        {
            parent = null;
            parentTestResult = null;
        }
    }
}
