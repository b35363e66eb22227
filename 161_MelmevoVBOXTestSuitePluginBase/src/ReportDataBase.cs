using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using System;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Represents the base class for report data models.
    /// </summary>
    public abstract class ReportDataBase
    {
        /// <summary>
        /// Snapshot of header.GraphImages taken in the constructor. A later assignment to
        /// GraphImages on the header does not reach this instance, so images must be set before the
        /// report data is built.
        /// </summary>
        private string[] graphImages;
        private ReportHeaderBase header;
        /// <summary>
        /// Initializes a new instance of the <see cref="ReportDataBase"/> class.
        /// </summary>
        /// <param name="header">The header.</param>
        public ReportDataBase(ReportHeaderBase header)
        {
            // The header may be null. Every member that reads it guards for that and falls back to
            // null or false.
            this.header = header;
            if (header != null)
            {
                // Left null when there is no header. GraphImage1 treats null and empty the same
                // way.
                graphImages = header.GraphImages;
            }
        }

        /// <summary>
        /// Gets the header data
        /// </summary>
        /// <value>
        /// The header data.
        /// </value>
        protected ReportHeaderBase Header
        {
            get
            {
                return header;
            }
        }



        /// <summary>
        /// Gets the title of the report.
        /// </summary>
        /// <value>
        /// The title of the report.
        /// </value>
        public string Title
        {
            get
            {
                // Null when there is no header. Otherwise the header invokes its title delegate on
                // every read, so the text is not cached here.
                return header?.Title;
            }
        }

        #region UnitStrings\Precisions

        /// <summary>
        /// Gets the distance unit text.
        /// </summary>
        /// <value>
        /// The distance unit text.
        /// </value>
        public string DistanceUnits
        {
            get
            {
                // All unit texts and precisions are read from UnitsCache on every access rather
                // than stored. A report reflects the unit settings in force when it is bound, not
                // when this object was created.
                return UnitsCache.DistanceUnitText;
            }
        }

        /// <summary>
        /// Gets the speed unit text.
        /// </summary>
        /// <value>
        /// The speed unit text.
        /// </value>
        public string SpeedUnits
        {
            get
            {
                return UnitsCache.SpeedUnitText;
            }
        }

        /// <summary>
        /// Gets the acceleration unit text.
        /// </summary>
        /// <value>
        /// The acceleration unit text.
        /// </value>
        public string AccelUnits
        {
            get
            {
                return UnitsCache.AccelUnitText;
            }
        }

        /// <summary>
        /// Gets the mass unit text.
        /// </summary>
        /// <value>
        /// The mass unit text.
        /// </value>
        public string MassUnits
        {
            get
            {
                return UnitsCache.MassUnitText;
            }
        }

        /// <summary>
        /// Gets the sound unit text.
        /// </summary>
        /// <value>
        /// The sound unit text.
        /// </value>
        public string SoundUnits
        {
            get
            {
                return UnitsCache.SoundUnitText;
            }
        }

        /// <summary>
        /// Gets the pressure unit text.
        /// </summary>
        /// <value>
        /// The pressure unit text.
        /// </value>
        public string PressureUnits
        {
            get
            {
                return UnitsCache.PressureUnitText;
            }
        }

        /// <summary>
        /// Gets the angle unit text.
        /// </summary>
        /// <value>
        /// The angle unit text.
        /// </value>
        public string AngleUnits
        {
            get
            {
                return UnitsCache.AngleUnitText;
            }
        }

        /// <summary>
        /// Gets the temperature unit text.
        /// </summary>
        /// <value>
        /// The temperature unit text.
        /// </value>
        public string TempUnits
        {
            get
            {
                return UnitsCache.TempUnitText;
            }
        }

        /// <summary>
        /// Gets the Time unit text.
        /// </summary>
        public string TimeUnits
        {
            get
            {
                // Time is always labelled with the seconds text. Unlike the other units, it does
                // not come from UnitsCache, so there is no time unit choice to honour.
                return Melmevo.DataSource.Resources.SecondsText;
            }
        }

        /// <summary>
        /// Gets the distance precision.
        /// </summary>
        /// <value>
        /// The distance precision.
        /// </value>
        public int DistancePrecision
        {
            get
            {
                // A precision is a count of decimal places taken from the current unit settings,
                // for example 2 gives values such as 12.35.
                return UnitsCache.DistancePrecision;
            }
        }

        /// <summary>
        /// Gets the speed precision.
        /// </summary>
        /// <value>
        /// The speed precision.
        /// </value>
        public int SpeedPrecision
        {
            get
            {
                return UnitsCache.SpeedPrecision;
            }
        }

        /// <summary>
        /// Gets the accel precision.
        /// </summary>
        /// <value>
        /// The accel precision.
        /// </value>
        public int AccelPrecision
        {
            get
            {
                return UnitsCache.AccelPrecision;
            }
        }

        /// <summary>
        /// Gets the mass precision.
        /// </summary>
        /// <value>
        /// The mass precision.
        /// </value>
        public int MassPrecision
        {
            get
            {
                return UnitsCache.MassPrecision;
            }
        }

        /// <summary>
        /// Gets the sound precision.
        /// </summary>
        /// <value>
        /// The sound precision.
        /// </value>
        public int SoundPrecision
        {
            get
            {
                return UnitsCache.SoundPrecision;
            }
        }

        /// <summary>
        /// Gets the pressure precision.
        /// </summary>
        /// <value>
        /// The pressure precision.
        /// </value>
        public int PressurePrecision
        {
            get
            {
                return UnitsCache.PressurePrecision;
            }
        }

        /// <summary>
        /// Gets the angle precision.
        /// </summary>
        /// <value>
        /// The angle precision.
        /// </value>
        public int AnglePrecision
        {
            get
            {
                return UnitsCache.AnglePrecision;
            }
        }

        /// <summary>
        /// Gets the temperature precision.
        /// </summary>
        /// <value>
        /// The temp precision.
        /// </value>
        public int TempPrecision
        {
            get
            {
                return UnitsCache.TempPrecision;
            }
        }

        /// <summary>
        /// Gets the no unit data precision.
        /// </summary>
        /// <value>
        /// The no unit data precision.
        /// </value>
        public int NoUnitDataPrecision
        {
            get
            {
                return UnitsCache.NoUnitDataPrecision;
            }
        }

        #endregion

        /// <summary>
        /// Gets the automatic report export to PDF timestamp image for converting to PDF.
        /// </summary>
        public string AutomatedExportTimeStampImage
        {
            get
            {
                // Null for both a null and an empty stamp path, so a template can test a single
                // value. Otherwise the path gets the same "file:" prefix plus three backslashes
                // used for map images: "C:\tmp\s.png" becomes "file:\\\C:\tmp\s.png".
                return string.IsNullOrEmpty(header?.AutomatedExportStampImage) ? null : "file:\\\\\\" + header.AutomatedExportStampImage;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance report going to export PDF in automatically.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is PDF auto export mode; otherwise, <c>false</c>.
        /// </value>
        public bool IsPdfAutoExportMode
        {
            get
            {
                // Defaults to false without a header, so a report built with no header is treated
                // as interactive.
                return header == null ? false : header.IsPdfAutoExportMode;
            }
        }

        #region Image Properties for white_box report

        /// <summary>
        /// Gets the graph image1.
        /// </summary>
        /// <value>
        /// The image.
        /// </value>
        public string GraphImage1
        {
            get
            {
                // Only the first graph image is exposed. A null or empty array yields null rather
                // than throwing.
                return graphImages?.Length > 0 ? graphImages[0] : null;
            }
        }

        #endregion


        #region Captions
        /// <summary>
        /// Gets the caption Test.
        /// </summary>
        public string Caption_Test
        {
            get
            {
                return Properties.Resources.Test;
            }
        }

        /// <summary>
        /// Gets the caption Vehicle.
        /// </summary>
        public string Caption_Vehicle
        {
            get
            {
                return Properties.Resources.Vehicle;
            }
        }

        /// <summary>
        /// Gets the caption Weather.
        /// </summary>
        public string Caption_Weather
        {
            get
            {
                return Properties.Resources.Weather;
            }
        }

        /// <summary>
        /// Gets the caption Comments.
        /// </summary>
        public string Caption_Comments
        {
            get
            {
                return Properties.Resources.Comments;
            }
        }

        /// <summary>
        /// Gets the caption Date.
        /// </summary>
        public string Caption_Date
        {
            get
            {
                return Properties.Resources.Date;
            }
        }

        /// <summary>
        /// Gets the caption Data.
        /// </summary>
        public string Caption_Data
        {
            get
            {
                return Properties.Resources.Data;
            }
        }

        /// <summary>
        /// Gets the caption IDNo.
        /// </summary>
        public string Caption_IDNo
        {
            get
            {
                return Properties.Resources.IDNo;
            }
        }

        /// <summary>
        /// Gets the caption Time.
        /// </summary>
        public string Caption_Time
        {
            get
            {
                return Properties.Resources.Time;
            }
        }

        /// <summary>
        /// Gets the caption caption TimeWithUnit.
        /// </summary>
        public string Caption_TimeWithUnit
        {
            get
            {
                // Built as the Time caption, then the seconds text in brackets. With captions
                // "Time" and "s" this gives "Time (s)".
                return Properties.Resources.Time + " (" + Melmevo.DataSource.Resources.SecondsText + ")";
            }
        }

        /// <summary>
        /// Gets the caption Time Zone.
        /// </summary>
        public string Caption_TimeZone
        {
            get
            {
                return Properties.Resources.TimeZone;
            }
        }

        /// <summary>
        /// Gets the caption Track.
        /// </summary>
        public string Caption_Track
        {
            get
            {
                return Properties.Resources.Track;
            }
        }

        /// <summary>
        /// Gets the caption Facility.
        /// </summary>
        public string Caption_Facility
        {
            get
            {
                return Properties.Resources.Facility;
            }
        }

        /// <summary>
        /// Gets the caption Model.
        /// </summary>
        public string Caption_Model
        {
            get
            {
                return Properties.Resources.Model;
            }
        }

        /// <summary>
        /// Gets the caption Number.
        /// </summary>
        public string Caption_Number
        {
            get
            {
                return Properties.Resources.Number;
            }
        }

        /// <summary>
        /// Gets the caption Driver Name.
        /// </summary>
        public string Caption_DriverName
        {
            get
            {
                return Properties.Resources.DriverName;
            }
        }

        /// <summary>
        /// Gets the caption Temperature.
        /// </summary>
        public string Caption_Temperature
        {
            get
            {
                return Properties.Resources.Temperature;
            }
        }

        /// <summary>
        /// Gets the caption Start Temperature.
        /// </summary>
        public string Caption_StartTemperature
        {
            get
            {
                return Properties.Resources.StartTemperature;
            }
        }

        /// <summary>
        /// Gets the caption Start Temperature.
        /// </summary>
        public string Caption_StartTemperatureWithUnit
        {
            get
            {
                // The unit suffix follows TempUnits, so it changes with the temperature unit
                // setting at the time of reading.
                return Properties.Resources.StartTemperature + " (" + TempUnits + ")";
            }
        }

        /// <summary>
        /// Gets the caption End Temperature.
        /// </summary>
        public string Caption_EndTemperature
        {
            get
            {
                return Properties.Resources.EndTemperature;
            }
        }

        /// <summary>
        /// Gets the caption End Temperature with unit.
        /// </summary>
        public string Caption_EndTemperatureWithUnit
        {
            get
            {
                return Properties.Resources.EndTemperature + " (" + TempUnits + ")";
            }
        }

        /// <summary>
        /// Gets the caption Temperature With Unit.
        /// </summary>
        public string Caption_TemperatureWithUnit
        {
            get
            {
                return Properties.Resources.Temperature + " (" + TempUnits + ")";
            }
        }

        /// <summary>
        /// Gets the caption Wind Speed.
        /// </summary>
        public string Caption_WindSpeed
        {
            get
            {
                return Properties.Resources.WindSpeed;
            }
        }

        /// <summary>
        /// Gets the caption Laden.
        /// </summary>
        public string Caption_Laden
        {
            get
            {
                return Properties.Resources.Laden;
            }
        }

        /// <summary>
        /// Gets the caption UnLaden.
        /// </summary>
        public string Caption_UnLaden
        {
            get
            {
                return Properties.Resources.UnLaden;
            }
        }

        /// <summary>
        /// Gets the caption Test Result.
        /// </summary>
        public string Caption_TestResult
        {
            get
            {
                return Properties.Resources.LayOutContext_TestResult;
            }
        }

        /// <summary>
        /// Gets the caption Run.
        /// </summary>
        public string Caption_Run
        {
            get
            {
                return Properties.Resources.Run;
            }
        }

        /// <summary>
        /// Gets the Caption Lateral Acceleration
        /// </summary>
        public string Caption_LateralAcceleration
        {
            get
            {
                return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.LateralAccelerationShortName;
            }
        }

        /// <summary>
        /// Uses the same resource as the plain average deceleration caption, without a unit suffix.
        /// </summary>
        public string Caption_AverageDeceleration
        {
            get
            {
                return Properties.Resources.AverageDeceleration;
            }
        }
        public string Caption_AverageAccelerationWithUnit
        {
            get
            {
                // Average acceleration and deceleration both take the accel unit. With "m/s²" this
                // gives "Average Acceleration (m/s²)".
                return Properties.Resources.AverageAcceleration + " (" + AccelUnits + ")";
            }
        }
        public string Caption_AverageDecelerationWithUnit
        {
            get
            {
                return Properties.Resources.AverageDeceleration + " (" + AccelUnits + ")";
            }
        }

        #region TurningCircleResultSheet

        public string Caption_CentreLineDeviation
        {
            get
            {
                return Properties.Resources.CentreLineDeviation_ColumnCaption;
            }
        }

        public string Caption_CentreLineDeviationWithUnit
        {
            get
            {
                // Deviation is a length, so it takes the distance unit rather than a dedicated
                // one.
                return Properties.Resources.CentreLineDeviation_ColumnCaption + " (" + DistanceUnits + ")";
            }
        }

        #endregion

        #region BrakingReportPage2

        public string Caption_Speed
        {
            get
            {
                return Properties.Resources.Speed;
            }
        }

        public string Caption_Weight
        {
            get
            {
                return Properties.Resources.Weight;
            }
        }

        public string Caption_WeightWithUnit
        {
            get
            {
                // Weight is labelled with the mass unit text, for example "Weight (kg)".
                return Properties.Resources.Weight + " (" + MassUnits + ")";
            }
        }

        public string Caption_SpeedWithUnit
        {
            get
            {
                return Properties.Resources.Speed + " (" + SpeedUnits + ")";
            }
        }


        #endregion

        #region MultipleRunsReports
        public string Caption_TimeDeltaWithUnit
        {
            get
            {
                // Two bracketed parts: the delta marker, then the unit. With captions "Time",
                // "Delta" and "s" this gives "Time (Delta) (s)". The speed and distance forms
                // below follow the same pattern.
                return Properties.Resources.Time + " (" + Properties.Resources.Delta + ") (" + TimeUnits + ")";
            }
        }

        public string Caption_SpeedDeltaWithUnit
        {
            get
            {
                return Properties.Resources.Speed + " (" + Properties.Resources.Delta + ") (" + SpeedUnits + ")";
            }
        }

        public string Caption_DistanceDeltaWithUnit
        {
            get
            {
                return Properties.Resources.Distance + " (" + Properties.Resources.Delta + ") (" + DistanceUnits + ")";
            }
        }

        #endregion

        #region LightSounding



        public string Caption_Session
        {
            get
            {
                // Reuses the session ribbon group caption, so renaming that caption also changes
                // the report column.
                return Properties.Resources.SessionRibbonGroup_Caption;
            }
        }

        public string Caption_Surface
        {
            get
            {
                return Properties.Resources.Surface;
            }
        }

        public string Caption_Humidity
        {
            get
            {
                return Properties.Resources.Humidity;
            }
        }

        public string Caption_TrackTemperature
        {
            get
            {
                return Properties.Resources.TrackTemperature;
            }
        }

        public string Caption_Front
        {
            get
            {
                return Properties.Resources.Front;
            }
        }

        public string Caption_Force
        {
            get
            {
                return Properties.Resources.Force;
            }
        }

        public string Caption_Rear
        {
            get
            {
                return Properties.Resources.Rear;
            }
        }

        public string Caption_HeadWindSpeed
        {
            get
            {
                return Properties.Resources.HeadWindSpeed;
            }
        }

        public string Caption_CrossWindSpeed
        {
            get
            {
                return Properties.Resources.CrossWindSpeed;
            }
        }

        public string Caption_Coefficients
        {
            get
            {
                return Properties.Resources.Coefficients;
            }
        }

        public string Caption_Wheels
        {
            get
            {
                return Properties.Resources.Wheels;
            }
        }

        public string Caption_Tyres
        {
            get
            {
                return Properties.Resources.Tyres;
            }
        }

        public string Caption_Axle
        {
            get
            {
                return Properties.Resources.Axle;
            }
        }

        public string Caption_MakeModel
        {
            get
            {
                // Two captions joined by a slash, for example "Make/Model". The slash is not
                // localised.
                return Properties.Resources.Make + "/" + Properties.Resources.Model;
            }
        }

        public string Caption_Size
        {
            get
            {
                return Properties.Resources.Size;
            }
        }

        public string Caption_Material
        {
            get
            {
                return Properties.Resources.Material;
            }
        }

        public string Caption_Conditions
        {
            get
            {
                return Properties.Resources.Conditions;
            }
        }

        public string Caption_AmbientTemperature
        {
            get
            {
                return Properties.Resources.AmbientTemperature;
            }
        }

        public string Caption_Heading
        {
            get
            {
                // Taken from the channel name in the data source resources, so it matches the
                // channel list wording.
                return Melmevo.DataSource.Resources.VBoxChannel_Heading;
            }
        }

        public string Caption_Pressure
        {
            get
            {
                return Properties.Resources.Pressure;
            }
        }

        public string Caption_PressureWithUnit
        {
            get
            {
                return Properties.Resources.Pressure + " (" + PressureUnits + ")";
            }
        }

        public string Caption_Manufacturer
        {
            get
            {
                return Properties.Resources.Manufacturer;
            }
        }

        public string Caption_EffectiveWeight
        {
            get
            {
                return Properties.Resources.EffectiveWeight;
            }
        }

        #endregion

        public string Caption_Name
        {
            get
            {
                return Properties.Resources.Name;
            }
        }

        public string Caption_StartTime
        {
            get
            {
                return Properties.Resources.StartTime;
            }
        }

        public string Caption_StartTimeWithUnit
        {
            get
            {
                return Properties.Resources.StartTime + " (" + TimeUnits + ")";
            }
        }

        public string Caption_EndTime
        {
            get
            {
                return Properties.Resources.EndTime;
            }
        }
        
        public string Caption_EndTimeWithUnit
        {
            get
            {
                return Properties.Resources.EndTime + " (" + TimeUnits + ")";
            }
        }

        public string Caption_Average
        {
            get
            {
                // Statistic captions reuse the column mode names, so report headings match the
                // column mode choices.
                return Properties.Resources.ColumnMode_Average;
            }
        }

        public string Caption_Max
        {
            get
            {
                return Properties.Resources.ColumnMode_Maximum;
            }
        }

        public string Caption_Min
        {
            get
            {
                return Properties.Resources.ColumnMode_Minimum;
            }
        }

        public string Caption_StdDev
        {
            get
            {
                return Properties.Resources.ColumnMode_StandardDeviation;
            }
        }

        #endregion
        /// <summary>
        /// Copies the values of the properties with the same name and type from the specified header data.
        /// </summary>
        /// <param name="header">The header.</param>
        protected void CopyValuesFromPropertyOfSameNameAndType(ReportHeaderBase header)
        {
            // A null header leaves every property unchanged and raises nothing.
            if (header != null)
            {
                var resultType = this.GetType();
                var headerType = header.GetType();
                // DeclaredOnly limits the copy to properties declared on the header's runtime type
                // itself. Anything inherited from ReportHeaderBase, such as Title, Settings or
                // GraphImages, is never copied.
                var propInfos = headerType.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                foreach (var propInfo in propInfos)
                {
                    // DeclaredOnly on this side too: only properties declared on the runtime type
                    // of this object are targets. A property inherited from an intermediate report
                    // data class is skipped even if its name and type match.
                    var resultProp = resultType.GetProperty(propInfo.Name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.DeclaredOnly);
                    // Types must be identical. There is no conversion, so an int on the header
                    // does not fill a double or an int? of the same name here. Properties with no
                    // setter are skipped.
                    if (resultProp != null && resultProp.CanWrite && resultProp.PropertyType == propInfo.PropertyType)
                    {
                        // Reference-type values are assigned as the same object reference, so both
                        // the header and this row then point at the same instance.
                        object header_value = propInfo.GetValue(header);
                        resultProp.SetValue(this, header_value);
                    }
                }
            }

        }

    }
}
