using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
	using Melmevo.Core;
	using Melmevo.DataSource;
	using Melmevo.Utilities;
	using System.Reflection;

	/// <summary>
	/// Report row for one run, one run line or one statistic footer row of a multiple-runs test.
	/// The report viewer binds to its public string properties.
	/// </summary>
	public abstract class MultipleRunsReportDataBase : ReportDataBase
	{
		protected static DistanceUnitConverter distanceConverter = new DistanceUnitConverter();

		protected static AccelerationUnitConverter accelConverter = new AccelerationUnitConverter();

		protected static SpeedUnitConverter speedConverter = new SpeedUnitConverter();

		/// <summary>
		/// Test result entity.
		/// </summary>
		private TestRunResultBase testResult = null;
		/// <summary>
		/// Interim Result entity.
		/// </summary>
		private TestRunLineResultBase lineResult = null;
		/// <summary>
		/// Test time result.
		/// </summary>
		protected double? testTime;
		/// <summary>
		/// Distance travelled result.
		/// </summary>
		protected double? distance;
		/// <summary>
		/// Start speed result.
		/// </summary>
		private double? startSpeed;
		/// <summary>
		/// End speed result.
		/// </summary>
		private double? endSpeed;
		/// <summary>
		/// Averge acceleration result.
		/// </summary>
		private double? avgAccel;
		/// <summary>
		/// Run image.
		/// </summary>
		private string runImage;
		/// <summary>
		/// List of Test Dynamic Column Captions.
		/// </summary>
		private List<string> dynamicTestResultColumnCaptions = new List<string>();
		/// <summary>
		/// List of Test Dynamic Column Values.
		/// </summary>
		private List<object> dynamicTestResultColumnValues = new List<object>();
		/// <summary>
		/// List of Line Dynamic Column Captions.
		/// </summary>
		private List<string> dynamicLineResultColumnCaptions = new List<string>();
		/// <summary>
		/// List of Line Dynamic Column Values.
		/// </summary>
		private List<object> dynamicLineResultColumnValues = new List<object>();

		/// <summary>
		/// Initializes a new instance of the <see cref="MultipleRunsReportDataBase"/> class.
		/// </summary>
		/// <param name="header">The header.</param>
		/// <param name="test">The test.</param>
		/// <param name="line">The line.</param>
		public MultipleRunsReportDataBase(ReportHeaderBase header, TestRunResultBase test, TestRunLineResultBase line)
			: base(header)
		{
			testResult = test;
			lineResult = line;

			if (test != null)
			{
				IsAggregate = test.IsAggregateRow;
				IsAccuracyFooterRow = test.IsAccuracyFooterRow;
				// Run rows show their run number. Footer rows show a localized label chosen in
				// this order, so a row flagged as more than one kind takes the first matching
				// label.
				if (!test.IsAggregateRow)
				{
					Run = test.Run.ToString();
				}
				else if (test.IsAverageFooterRow)
				{
					Run = Properties.Resources.Avg;
				}
				else if (test.IsMaxFooterRow)
				{
					Run = Properties.Resources.Max;
				}
				else if (test.IsMinFooterRow)
				{
					Run = Properties.Resources.Min;
				}
				else if (test.IsStdDevFooterRow)
				{
					Run = Properties.Resources.StdDev;
				}
				else if (test.IsAccuracyFooterRow)
				{
					Run = Properties.Resources.Accuracy;
				}

				foreach (PropertyInfo test_prop in test.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					ResultColumnAttribute column_attr = test_prop.GetCustomAttribute(typeof(ResultColumnAttribute)) as ResultColumnAttribute;
					if (column_attr != null && column_attr.TestResultContent != null)
					{
						if (column_attr.TestResultContent != TestResultColumnContent.Notes)
						{
							// The invariant culture keeps the parse independent of the machine's
							// regional settings when the value arrives as text.
							double val = Convert.ToDouble(test_prop.GetValue(test), CultureInfo.InvariantCulture);
							switch (column_attr.TestResultContent)
							{
								case TestResultColumnContent.TestTime:
									testTime = val;
									break;
								case TestResultColumnContent.DistanceTravelled:
									distance = val;
									break;
								case TestResultColumnContent.StartSpeed:
									startSpeed = val;
									break;
								case TestResultColumnContent.EndSpeed:
									endSpeed = val;
									break;
								case TestResultColumnContent.AverageAcceleration:
									avgAccel = val;
									break;
							}
						}
					}
				}

				// Only user-added channel aggregate, test-config and maths columns become extra
				// columns. Caption and value are added in pairs at the same index, so the two
				// lists always stay the same length.
				var dynamicTestResultColumns = test.Parent.GridColumns;
				if (dynamicTestResultColumns != null)
				{
					foreach (GridColumnInfo dynamicTestResultColumn in dynamicTestResultColumns.Where(c => c.UserAddedChannelBasedAggregateColumn || c.TestConfigBasedColumn || c.IsMathsColumn))
					{
						var val = test.GetPropertyValue(dynamicTestResultColumn);
						if (val != null)
						{
							// Convert to string to avoid normalization of units by the report viewer.
							if (val is LatitudeMinutes || val is Melmevo.DataSource.LongitudeMinutes || val is Melmevo.DataSource.TimeSeconds)
							{
								val = val.ToString();
							}

							dynamicTestResultColumnValues.Add(val);
						}
						else
						{
							// An empty string keeps the column slot filled, so later columns do
							// not shift left. It also makes the value getter return it as-is, with
							// no unit conversion.
							dynamicTestResultColumnValues.Add(string.Empty);
						}
						dynamicTestResultColumnCaptions.Add(dynamicTestResultColumn.Caption);
					}
				}
			}
			// Line values are formatted once here, unlike the test values, which are computed
			// lazily.
			if (line != null)
			{
				Line = line.DescriptionInternal;
				LineTime = line.TimeAtLine.ToString();
				LineSpeed = line.SpeedAtLine.ToString();
				LineDistance = line.DistanceAtLine.ToString();
				LineSpeedDelta = line.SpeedDelta.ToString();
				LineDistanceDelta = line.DistanceDelta.ToString();
				LineTimeDelta = line.TimeDelta.ToString();

				// Line columns come from the grandparent of the line result, whereas test columns
				// come from the parent of the test result.
				var dynamicLineResultColumns = line.Parent.Parent.LineResultGridColumns;
				if (dynamicLineResultColumns != null)
				{
					foreach (GridColumnInfo dynamicLineResultColumn in dynamicLineResultColumns.Where(c => c.UserAddedChannelBasedAggregateColumn || c.TestConfigBasedColumn || c.IsMathsColumn))
					{
						var val = line.GetPropertyValue(dynamicLineResultColumn);
						if (val != null)
						{
							// Convert to string to avoid normalization of units by the report viewer.
							if (val is LatitudeMinutes || val is Melmevo.DataSource.LongitudeMinutes || val is Melmevo.DataSource.TimeSeconds)
							{
								val = val.ToString();
							}

							dynamicLineResultColumnValues.Add(val);
						}
						else
						{
							dynamicLineResultColumnValues.Add(string.Empty);
						}
						dynamicLineResultColumnCaptions.Add(dynamicLineResultColumn.Caption);
					}
				}
			}
		}

		/// <summary>
		/// These caption getters read testResult with no null check, so they need a row built with
		/// a test result. The interim-result captions below tolerate a missing line result and
		/// return null.
		/// </summary>
		public string Caption_TestTimeColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.TestTime); } }
		public string Caption_DistanceColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.DistanceTravelled); } }
		public string Caption_StartSpeedColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.StartSpeed); } }
		public string Caption_EndSpeedColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.EndSpeed); } }
		public string Caption_AverageAccelerationColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.AverageAcceleration); } }
		public string Caption_NotesColumn { get { return this.testResult.GetColumnCaptionForColumnType(TestResultColumnContent.Notes); } }

		public string Caption_InterimResult_NotesColumn { get { return this.testResult.GetColumnCaptionForColumnType(LineResultColumnContent.Notes); } }
		public string Caption_InterimResult_TimeColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("Time"); } }
		public string Caption_InterimResult_SpeedColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("Speed"); } }
		public string Caption_InterimResult_DistanceColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("Distance"); } }
		public string Caption_InterimResult_TimeBetweenLinesColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("TimeBetweenLines"); } }
		public string Caption_InterimResult_SpeedBetweenLinesColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("SpeedBetweenLines"); } }
		public string Caption_InterimResult_DistanceBetweenLinesColumn { get { return this.lineResult?.GetColumnCaptionWithUnit("DistanceBetweenLines"); } }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is aggregate.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is aggregate; otherwise, <c>false</c>.
		/// </value>
		public bool IsAggregate { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether this instance is an accuracy footer row.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance is an accuracy footer row; otherwise, <c>false</c>.
		/// </value>
		public bool IsAccuracyFooterRow { get; set; }

		/// <summary>
		/// Gets or sets the run.
		/// </summary>
		/// <value>
		/// The run.
		/// </value>
		public string Run { get; set; }

		/// <summary>
		/// Gets the test time.
		/// </summary>
		/// <value>
		/// The test time.
		/// </value>
		public string TestTime
		{
			get
			{
				// The value is worked out on the first read and cached in the field. The
				// constructor may already have filled it from a ResultColumn attribute, in which
				// case that value wins and no recalculation happens.
				if (!this.testTime.HasValue)
				{
					if (testResult != null && testResult.IsAggregateRow)
					{
						// Takes the non-aggregate rows of the same session that have a condition
						// result, and groups them by run label. Each run can span several rows,
						// one per line result, so each run's time is averaged first, so that a run
						// with more lines carries no extra weight in the footer statistic. For
						// example, run 1 with three rows of 5.0 s and run 2 with one row of 6.0 s
						// gives the list [5.0, 6.0] and an average footer of 5.5, not 5.25.
						List<double> allTestTimes = new List<double>(Header.ChildrenReportDataRowList.Cast<MultipleRunsReportDataBase>()
							.Where(c => c.SessionKey == this.SessionKey && !c.IsAggregate && c.TestResult != null && c.testResult.TestConditionResult != null)
							.GroupBy(d => d.Run)
							.Select(f => f.Average(g => (double)g.testResult.TestTime.Value)));

						this.testTime = GetAggregateValue(allTestTimes);
					}
					else if (testResult != null && testResult.TestConditionResult != null)
					{
						this.testTime = (double)testResult.TestTime.Value;
					}
				}

				// A missing value shows as 0 in the report rather than as blank.
				return ((TimeAlwaysInSeconds)(this.testTime ?? 0)).ToString();
			}
		}

		/// <summary>
		/// Gets the distance.
		/// </summary>
		/// <value>
		/// The distance.
		/// </value>
		public string Distance
		{
			get
			{
				if (!this.distance.HasValue)
				{
					if (testResult != null && testResult.IsAggregateRow)
					{
						// Same grouping as TestTime: one averaged distance per run, from the same
						// session only, before the footer statistic is applied.
						List<double> allDistances = new List<double>(Header.ChildrenReportDataRowList.Cast<MultipleRunsReportDataBase>()
							.Where(c => c.SessionKey == this.SessionKey && !c.IsAggregate && c.TestResult != null && c.testResult.TestConditionResult != null)
							.GroupBy(d => d.Run)
							.Select(f => f.Average(g => (double)g.testResult.TestConditionResult.DistanceTravelled)));

						this.distance = GetAggregateValue(allDistances);
					}
					else if (testResult != null && testResult.TestConditionResult != null)
					{
						this.distance = Convert.ToDouble(testResult.TestConditionResult.DistanceTravelled, CultureInfo.InvariantCulture);
					}
				}

				return ((DistanceMetres)(this.distance ?? 0)).ToString();
			}
		}

		/// <summary>
		/// Gets the start speed.
		/// </summary>
		/// <value>
		/// The start speed.
		/// </value>
		public string StartSpeed
		{
			get
			{
				if (!this.startSpeed.HasValue)
				{
					if (testResult != null && testResult.IsAggregateRow)
					{
						// Same per-run grouping as TestTime, applied to the start speed in km/h.
						List<double> allStartSpeeds = new List<double>(Header.ChildrenReportDataRowList.Cast<MultipleRunsReportDataBase>()
							.Where(c => c.SessionKey == this.SessionKey && !c.IsAggregate && c.TestResult != null && c.testResult.TestConditionResult != null)
							.GroupBy(d => d.Run)
							.Select(f => f.Average(g => (double)g.testResult.TestConditionResult.StartOfTest.SpeedKmh)));

						this.startSpeed = GetAggregateValue(allStartSpeeds);
					}
					else if (testResult != null && testResult.TestConditionResult != null)
					{
						this.startSpeed = Convert.ToDouble(testResult.TestConditionResult.StartOfTest.SpeedKmh, CultureInfo.InvariantCulture);
					}
				}

				return ((SpeedKilometresPerHour)(this.startSpeed ?? 0)).ToString();
			}
		}

		/// <summary>
		/// Gets the end speed.
		/// </summary>
		/// <value>
		/// The end speed.
		/// </value>
		public string EndSpeed
		{
			get
			{
				if (!this.endSpeed.HasValue)
				{
					if (testResult != null && testResult.IsAggregateRow)
					{
						// Same per-run grouping as TestTime, applied to the end speed in km/h.
						List<double> allEndSpeeds = new List<double>(Header.ChildrenReportDataRowList.Cast<MultipleRunsReportDataBase>()
							.Where(c => c.SessionKey == this.SessionKey && !c.IsAggregate && c.TestResult != null && c.testResult.TestConditionResult != null)
							.GroupBy(d => d.Run)
							.Select(f => f.Average(g => (double)g.testResult.TestConditionResult.EndOfTest.SpeedKmh)));

						this.endSpeed = GetAggregateValue(allEndSpeeds);
					}
					else if (testResult != null && testResult.TestConditionResult != null)
					{
						this.endSpeed = Convert.ToDouble(testResult.TestConditionResult.EndOfTest.SpeedKmh, CultureInfo.InvariantCulture);
					}
				}

				return ((SpeedKilometresPerHour)(this.endSpeed ?? 0)).ToString();
			}
		}

		/// <summary>
		/// Gets the average acceleration.
		/// </summary>
		/// <value>
		/// The average acceleration.
		/// </value>
		public string AverageAcceleration
		{
			get
			{
				if (!this.avgAccel.HasValue)
				{
					if (testResult != null && testResult.IsAggregateRow)
					{
						// A run with no longitudinal acceleration average counts as 0 here, so it
						// still pulls the footer average and minimum down. The non-aggregate
						// branch below leaves such a row unset instead.
						List<double> allAvgAccels = new List<double>(Header.ChildrenReportDataRowList.Cast<MultipleRunsReportDataBase>()
							.Where(c => c.SessionKey == this.SessionKey && !c.IsAggregate && c.TestResult != null && c.testResult.TestConditionResult != null)
							.GroupBy(d => d.Run)
							.Select(f => f.Average(g => g.testResult.GetAvgValueFromStartOfTest("Longitudinal acceleration") ?? 0)));

						this.avgAccel = GetAggregateValue(allAvgAccels);
					}
					else if (testResult != null && testResult.TestConditionResult != null)
					{
						// The average is only looked up when the end of test has required
						// channels. Otherwise the field stays null, and the row shows 0 and
						// retries on the next read.
						if (testResult.TestConditionResult.EndOfTest.RequiredChannels != null)
						{
							var avgValue = testResult.GetAvgValueFromStartOfTest("Longitudinal acceleration");
							if (avgValue != null)
							{
								this.avgAccel = Convert.ToDouble(avgValue.Value, CultureInfo.InvariantCulture);
							}
						}
					}
				}
				return ((AccelerationG)(this.avgAccel ?? 0)).ToString();
			}
		}
		
		/// <summary>
		/// Gets the line.
		/// </summary>
		/// <value>
		/// The line.
		/// </value>
		public string Line { get; set; }
		
		/// <summary>
		/// Gets the line time.
		/// </summary>
		/// <value>
		/// The line time.
		/// </value>
		public string LineTime { get; set; }

		/// <summary>
		/// Gets the line speed.
		/// </summary>
		/// <value>
		/// The line speed.
		/// </value>
		public string LineSpeed { get; set; }

		/// <summary>
		/// Gets the line distance.
		/// </summary>
		/// <value>
		/// The line distance.
		/// </value>
		public string LineDistance { get; set; }

		/// <summary>
		/// Gets the line time delta.
		/// </summary>
		/// <value>
		/// The line time delta.
		/// </value>
		public string LineTimeDelta { get; set; }

		/// <summary>
		/// Gets the line speed delta.
		/// </summary>
		/// <value>
		/// The line speed delta.
		/// </value>
		public string LineSpeedDelta { get; set; }

		/// <summary>
		/// Gets the line distance delta.
		/// </summary>
		/// <value>
		/// The line distance delta.
		/// </value>
		public string LineDistanceDelta { get; set; }

		/// <summary>
		/// Gets the name of the session.
		/// </summary>
		/// <value>
		/// The name of the session.
		/// </value>
		public string SessionName { get { return testResult != null ? testResult.SessionName : null; } }

		/// <summary>
		/// Rows are matched to their session's footer statistics by this key. A row without a test
		/// result has a null key.
		/// </summary>
		protected internal string SessionKey
		{
			get { return testResult != null ? testResult.SessionKey : null; }
		}

		public string Caption_SessionDetails
		{
			get { return string.Format(Properties.Resources.SessionDetails_Report, SessionName); }
		}

		public int RowNo { get; internal set; }

		public TestRunResultBase TestResult
		{
			get
			{
				return this.testResult;
			}
		}

		public TestRunLineResultBase LineResult
		{
			get
			{
				return this.lineResult;
			}
		}

		/// <summary>
		/// Gets the first dyanmic test result column value.
		/// </summary>
		/// <value>
		/// The first dyanmic test result column value.
		/// </value>
		public string DynamicTestResultColumn1Value
		{
			// Strings, including the coordinate and time values converted in the constructor, pass
			// through untouched. Other values are converted to the user's unit for their data type
			// and shown to two decimals, so 12.345 shows as "12.35". Only the first three extra
			// columns reach the report. Any beyond index 2 are collected but never shown.
			get
			{
				if (this.dynamicTestResultColumnValues.Count > 0)
				{
					if (this.dynamicTestResultColumnValues[0] is string)
					{
						return (string)this.dynamicTestResultColumnValues[0];
					}
					else
					{
						// The unit type is picked from the runtime type of the stored value, so
						// the value must keep its unit-bearing type and not be stored as a plain
						// double.
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicTestResultColumnValues[0].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicTestResultColumnValues[0], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the first dynamic test result column caption.
		/// </summary>
		/// <value>
		/// The first dynamic test result column caption.
		/// </value>
		public string DynamicTestResultColumn1Caption
		{
			get
			{
				if (this.dynamicTestResultColumnCaptions.Count > 0)
				{
					return this.dynamicTestResultColumnCaptions[0];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the second dyanmic test result column value.
		/// </summary>
		/// <value>
		/// The second dyanmic test result column value.
		/// </value>
		public string DynamicTestResultColumn2Value
		{
			get
			{
				if (this.dynamicTestResultColumnValues.Count > 1)
				{
					if (this.dynamicTestResultColumnValues[1] is string)
					{
						return (string)this.dynamicTestResultColumnValues[1];
					}
					else
					{
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicTestResultColumnValues[1].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicTestResultColumnValues[1], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the second dynamic test result column caption.
		/// </summary>
		/// <value>
		/// The second dynamic test result column caption.
		/// </value>
		public string DynamicTestResultColumn2Caption
		{
			get
			{
				if (this.dynamicTestResultColumnCaptions.Count > 1)
				{
					return this.dynamicTestResultColumnCaptions[1];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the third dyanmic test result column value.
		/// </summary>
		/// <value>
		/// The third dyanmic test result column value.
		/// </value>
		public string DynamicTestResultColumn3Value
		{
			get
			{
				if (this.dynamicTestResultColumnValues.Count > 2)
				{
					if (this.dynamicTestResultColumnValues[2] is string)
					{
						return (string)this.dynamicTestResultColumnValues[2];
					}
					else
					{
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicTestResultColumnValues[2].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicTestResultColumnValues[2], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the third dynamic test result column caption.
		/// </summary>
		/// <value>
		/// The third dynamic test result column caption.
		/// </value>
		public string DynamicTestResultColumn3Caption
		{
			get
			{
				if (this.dynamicTestResultColumnCaptions.Count > 2)
				{
					return this.dynamicTestResultColumnCaptions[2];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// The base class has no run image detail. Derived reports override this to supply one.
		/// </summary>
		protected internal virtual RunDrawDetail RunImageDetail
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the run image.
		/// </summary>
		/// <value>
		/// The run image.
		/// </value>
		public string RunImage
		{
			// The image is built once through the header and then cached. A null or empty result
			// is requested again on the next read.
			get
			{
				if (string.IsNullOrEmpty(this.runImage) && RunImageDetail != null)
				{
					this.runImage = Header.GetRunImage(this.RunImageDetail);
				}
				return this.runImage;
			}
		}

		/// <summary>
		/// Gets the first dyanmic line result column value.
		/// </summary>
		/// <value>
		/// The first dyanmic line result column value.
		/// </value>
		public string DynamicLineResultColumn1Value
		{
			// Same formatting rules as the test result columns, applied to the line result list.
			get
			{
				if (this.dynamicLineResultColumnValues.Count > 0)
				{
					if (this.dynamicLineResultColumnValues[0] is string)
					{
						return (string)this.dynamicLineResultColumnValues[0];
					}
					else
					{
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicLineResultColumnValues[0].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicLineResultColumnValues[0], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the first dynamic line result column caption.
		/// </summary>
		/// <value>
		/// The first dynamic line result column caption.
		/// </value>
		public string DynamicLineResultColumn1Caption
		{
			get
			{
				if (this.dynamicLineResultColumnCaptions.Count > 0)
				{
					return this.dynamicLineResultColumnCaptions[0];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the second dyanmic line result column value.
		/// </summary>
		/// <value>
		/// The second dyanmic line result column value.
		/// </value>
		public string DynamicLineResultColumn2Value
		{
			get
			{
				if (this.dynamicLineResultColumnValues.Count > 1)
				{
					if (this.dynamicLineResultColumnValues[1] is string)
					{
						return (string)this.dynamicLineResultColumnValues[1];
					}
					else
					{
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicLineResultColumnValues[1].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicLineResultColumnValues[1], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the second dynamic line result column caption.
		/// </summary>
		/// <value>
		/// The second dynamic line result column caption.
		/// </value>
		public string DynamicLineResultColumn2Caption
		{
			get
			{
				if (this.dynamicLineResultColumnCaptions.Count > 1)
				{
					return this.dynamicLineResultColumnCaptions[1];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the third dyanmic line result column value.
		/// </summary>
		/// <value>
		/// The third dyanmic line result column value.
		/// </value>
		public string DynamicLineResultColumn3Value
		{
			get
			{
				if (this.dynamicLineResultColumnValues.Count > 2)
				{
					if (this.dynamicLineResultColumnValues[2] is string)
					{
						return (string)this.dynamicLineResultColumnValues[2];
					}
					else
					{
						ParameterUnitType unitType = CommonFunctions.Instance.GetUnitTypeByDataType(this.dynamicLineResultColumnValues[2].GetType());
						return CommonFunctions.Instance.ConvertToUserUnit(Convert.ToDouble(this.dynamicLineResultColumnValues[2], CultureInfo.InvariantCulture), unitType, false).ToString("0.00");
					}
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the third dynamic line result column caption.
		/// </summary>
		/// <value>
		/// The third dynamic line result column caption.
		/// </value>
		public string DynamicLineResultColumn3Caption
		{
			get
			{
				if (this.dynamicLineResultColumnCaptions.Count > 2)
				{
					return this.dynamicLineResultColumnCaptions[2];
				}
				else
				{
					return null;
				}
			}
		}

		/// <summary>
		/// Collapses one statistic across runs into a single value for the footer row's kind. Empty
		/// input gives 0. The standard deviation needs at least two values and otherwise also stays
		/// 0, so a session with one run shows 0 rather than failing. A footer row that matches none
		/// of the four kinds also gets 0.
		/// </summary>
		private double GetAggregateValue(List<double> allValues)
		{
			double value = 0.0;

			if (allValues.Count > 0)
			{
				if (this.testResult.IsAverageFooterRow)
				{
					value = allValues.Average();
				}
				else if (this.testResult.IsMaxFooterRow)
				{
					value = allValues.Max();
				}
				else if (this.testResult.IsMinFooterRow)
				{
					value = allValues.Min();
				}
				else if (this.testResult.IsStdDevFooterRow)
				{
					if (allValues.Count > 1)
					{
						value = allValues.StdDev();
					}
				}
			}

			return value;
		}
	}
}
