/*
 * Turns parsed logger data into delimited text files, where every cell is joined with the current
 * UI culture's list separator. The header builders take a channel flag set or a file's CAN channel
 * list and fill two parallel rows, one of column names and one of units. The data builders fill
 * one row per sample index, taking values from each file's standard, CAN and calculated lists. A
 * column only lines up with its header when a data list is present exactly where its flag is set,
 * and the order of appends in the header and data methods must stay matched. SaveToCsv writes an
 * information block and then the data; SaveToCsvAsync runs the same save on a BackgroundWorker and
 * reports the resulting path.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Melmevo.Core;
using Melmevo.DataSource;

namespace Melmevo.FileRoutines.MelmevoDataFile;

/// <summary>
/// MELMEVO DataFile class - dealing with reading and writing Melmevo data files.
/// </summary>
public partial class MelmevoDataFile
{
    /// <summary>
    /// Fills the column-name row and the unit row for the standard channels chosen in the flag set.
    /// It tests the flags in a fixed order, and each set flag adds exactly one cell to each
    /// builder, so the two rows always have the same number of cells. The prefix goes only on the
    /// column name, never on the unit, which lets several files' columns share one header while
    /// keeping their names apart. When no flags are set, nothing is appended and both builders are
    /// left unchanged.
    /// </summary>
    private static void GetStandardChannelsHeader(VBoxChannel standardChannels, StringBuilder columnList, StringBuilder unitList, string prefix = "")
    {
        // The test is true only when every bit of the flag is present in the set. The unit cells
        // that follow are either fixed words ("num", "state", "deg") or the localised unit text
        // that FormatOptions is currently set to.
        if ((standardChannels & VBoxChannel.Satellites) == VBoxChannel.Satellites)
        {
            // With prefix "A_" this cell reads "A_Satellites". Its unit cell is "num", and the
            // unit takes no prefix.
            AppendString(columnList, prefix + "Satellites", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "num", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.BrakeTrigger) == VBoxChannel.BrakeTrigger)
        {
            AppendString(columnList, prefix + "BrakeTrigger", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "state", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Dgps) == VBoxChannel.Dgps)
        {
            AppendString(columnList, prefix + "DGPS", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "state", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Rtk) == VBoxChannel.Rtk)
        {
            AppendString(columnList, prefix + "Rtk", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "state", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.WavFileIndex) == VBoxChannel.WavFileIndex)
        {
            AppendString(columnList, prefix + "WavFile", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "state", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        // The time, position, speed, distance and acceleration unit labels are read from the
        // shared FormatOptions instance when this runs, so a change to those settings between
        // writing the header and writing the data would make the labels differ from the values.
        if ((standardChannels & VBoxChannel.Time) == VBoxChannel.Time)
        {
            AppendString(columnList, prefix + "Time", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Time.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Latitude) == VBoxChannel.Latitude)
        {
            AppendString(columnList, prefix + "Latitude", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.LatLong.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Longitude) == VBoxChannel.Longitude)
        {
            AppendString(columnList, prefix + "Longitude", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.LatLong.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Speed) == VBoxChannel.Speed)
        {
            AppendString(columnList, prefix + "Velocity", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Speed.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Heading) == VBoxChannel.Heading)
        {
            AppendString(columnList, prefix + "Heading", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "deg", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.Height) == VBoxChannel.Height)
        {
            AppendString(columnList, prefix + "Height", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Distance.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.VerticalVelocity) == VBoxChannel.VerticalVelocity)
        {
            AppendString(columnList, prefix + "Vertical_velocity", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Speed.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        // The unit cell is an empty string rather than being skipped, so the unit row still has
        // one cell for this column and stays aligned with the name row.
        if ((standardChannels & VBoxChannel.SolutionType) == VBoxChannel.SolutionType)
        {
            AppendString(columnList, prefix + "Solution_Type", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, string.Empty, Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.SpeedQuality) == VBoxChannel.SpeedQuality)
        {
            AppendString(columnList, prefix + "Velocity_Quality", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Speed.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        // This column is labelled with the time unit. The matching data cell is
        // TriggerEventTimeSeconds written with six decimals.
        if ((standardChannels & VBoxChannel.TriggerTimeSec) == VBoxChannel.TriggerTimeSec)
        {
            AppendString(columnList, prefix + "Event_1_Time", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Time.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.GpsSatellites) == VBoxChannel.GpsSatellites)
        {
            AppendString(columnList, prefix + "Gps_Satellites", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "num", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.GlonassSatellites) == VBoxChannel.GlonassSatellites)
        {
            AppendString(columnList, prefix + "Glonass_Satellites", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "num", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        // LongAccel comes before LatAccel here, and GetStandardChannelsData writes longitudinal
        // before lateral, so the two methods produce these columns in the same order.
        if ((standardChannels & VBoxChannel.LongAccelerationG) == VBoxChannel.LongAccelerationG)
        {
            AppendString(columnList, prefix + "LongAccel", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Acceleration.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.LatAccelerationG) == VBoxChannel.LatAccelerationG)
        {
            AppendString(columnList, prefix + "LatAccel", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Acceleration.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        // The two video columns come last, matching the AviFiles block at the end of
        // GetStandardChannelsData.
        if ((standardChannels & VBoxChannel.VideoFileName) == VBoxChannel.VideoFileName)
        {
            AppendString(columnList, prefix + "AviFileIndex", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, "num", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }

        if ((standardChannels & VBoxChannel.VideoSyncTime) == VBoxChannel.VideoSyncTime)
        {
            AppendString(columnList, prefix + "AviSyncTime", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            AppendString(unitList, FormatOptions.Instance.Time.Units.LocalisedString(false), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }
    }

    /// <summary>
    /// Adds one name cell and one unit cell for each CAN channel of the file, in list order, which
    /// is the order GetCanChannelsData uses for the values. Spaces in names and units become
    /// underscores, so "Engine Speed" with prefix "F1_" becomes "F1_Engine_Speed".
    /// </summary>
    private static void GetCanChannelsHeader(ParsedData file, StringBuilder columnList, StringBuilder unitList, string prefix = "")
    {
        // A file with no CAN list adds no columns at all, and GetCanChannelsData likewise adds no
        // cells for it.
        if (file.Data.Can is null) return;

        foreach (var channel in file.Data.Can)
        {
            // The channel's unit is converted by CanChannel.ConvertCanChannelUnit before it is
            // written, so the unit row shows the converted text rather than the raw unit value.
            var channelUnit = CanChannel.ConvertCanChannelUnit(channel.Units);

            var channelHeader = channel.Name.Replace(' ', '_');
            // The prefix is dropped when the name is empty or whitespace, so a blank channel name
            // gives a blank cell instead of a lone prefix such as "F1_".
            var tst = string.IsNullOrWhiteSpace(channelHeader) ? string.Empty : prefix;
            AppendString(columnList, tst + channelHeader, Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);

            var unitHeader = channelUnit.Replace(' ', '_');
            AppendString(unitList, unitHeader, Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
        }
    }

    /// <summary>
    /// Writes the data rows for several files side by side. Each output line holds, for one sample
    /// index, the cells of every file in list order. The number of lines is the smallest LineCount
    /// among the files, so every index written is valid for every file's full-length lists.
    /// </summary>
    private static void WriteCsvFileData(TextWriter writer, List<ParsedData> files, bool includeCalculatedChannels = false)
    {
        var dataList = new StringBuilder();
        // The search starts from long.MaxValue so that the first file's count always replaces it.
        // For example, with LineCounts 500 and 480 the loop writes 480 lines, and the last 20
        // samples of the first file are not written.
        var minimumDataLength = long.MaxValue;

        foreach (var file in files)
        {
            if (file.Details.LineCount < minimumDataLength)
            {
                minimumDataLength = file.Details.LineCount;
            }
        }

        for (var index = 0; index < minimumDataLength; index++)
        {
            // A single builder is reused for every line, so it is cleared first; otherwise each
            // line would also hold the cells of all the lines before it.
            dataList.Clear();

            // Files are visited in list order, so their column groups appear left to right in the
            // same order as the prefixed header groups need to be built.
            for (var fileCount = 0; fileCount < files.Count; fileCount++)
            {
                // For each file the order is standard channels, then CAN channels, then calculated
                // channels when they are requested. The headers must be built in this same order.
                GetStandardChannelsData(files[fileCount], index, includeCalculatedChannels, dataList);
                GetCanChannelsData(files[fileCount], index, dataList);

                if (includeCalculatedChannels)
                {
                    GetCalculatedChannelsData(files[fileCount], index, dataList);
                }
            }

            // The line is written exactly as the helpers built it, with no quoting or escaping of
            // the cells.
            writer.WriteLine(dataList.ToString());
        }
    }

    /// <summary>
    /// Appends the calculated channels for one sample index in a fixed order: distance, elapsed
    /// time, then combined, lateral and longitudinal acceleration. Only lists that are present add
    /// a cell. A list whose length differs from the file's LineCount still adds a cell, but that
    /// cell is "0", which keeps the column count the same on every line.
    /// </summary>
    private static void GetCalculatedChannelsData(ParsedData file, int index, StringBuilder dataList)
    {
        // When there are no calculated data at all, this file adds no calculated cells.
        if (file.CalculatedData is null) return;

        if (file.CalculatedData.DistanceMetres is not null)
        {
            if (file.CalculatedData.DistanceMetres.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.CalculatedData.DistanceMetres[index].ToString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.CalculatedData.ElapsedTimeSeconds is not null)
        {
            if (file.CalculatedData.ElapsedTimeSeconds.Count == file.Details.LineCount)
            {
                // Elapsed time is cast to double and written with six decimals, so 2.5 becomes
                // "2.500000". The decimal mark comes from the current culture, while the separator
                // comes from the UI culture.
                AppendString(dataList, ((double)file.CalculatedData.ElapsedTimeSeconds[index]).ToString("0.000000"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.CalculatedData.CombinedAcceleration is not null)
        {
            if (file.CalculatedData.CombinedAcceleration.Count == file.Details.LineCount)
            {
                // The acceleration cells are always written in gravities using the "00.00" format,
                // whatever acceleration unit FormatOptions is set to.
                AppendString(dataList, file.CalculatedData.CombinedAcceleration[index].ToString(CultureInfo.CurrentCulture, AccelerationUnit.Gravities, ToStringOptions.AsIs, "00.00"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.CalculatedData.LateralAcceleration is not null)
        {
            if (file.CalculatedData.LateralAcceleration.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.CalculatedData.LateralAcceleration[index].ToString(CultureInfo.CurrentCulture, AccelerationUnit.Gravities, ToStringOptions.AsIs, "00.00"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.CalculatedData.LongitudinalAcceleration is not null)
        {
            if (file.CalculatedData.LongitudinalAcceleration.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.CalculatedData.LongitudinalAcceleration[index].ToString(CultureInfo.CurrentCulture, AccelerationUnit.Gravities, ToStringOptions.AsIs, "00.00"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }
    }

    /// <summary>
    /// Appends one sample's standard-channel cells for a file. Every present list adds one cell.
    /// When the list's length equals LineCount the cell holds the value at the index; otherwise it
    /// holds a placeholder, "0" or "-1" for the video columns. Because a cell is added whenever the
    /// list exists, the column count depends on which lists are present, not on which header flags
    /// were set.
    /// </summary>
    private static void GetStandardChannelsData(ParsedData file, int index, bool includeCalculatedChannels, StringBuilder dataList)
    {
        // A file with no Data adds no standard cells, which shifts every later column on that
        // line.
        if (file.Data is null) return;

        // With calculated channels requested, five raw status columns are written; otherwise only
        // a single satellites column is written, and its value comes from GetSatellites.
        if (includeCalculatedChannels)
        {
            if (file.Data.Satellites is not null)
            {
                if (file.Data.Satellites.Count == file.Details.LineCount)
                {
                    AppendString(dataList, file.Data.Satellites[index].ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }

            if (file.Data.BrakeTrigger is not null)
            {
                if (file.Data.BrakeTrigger.Count == file.Details.LineCount)
                {
                    // The brake, DGPS, dual-antenna and wav values are cast to byte before
                    // ToVboString is called on them.
                    AppendString(dataList, ((byte)file.Data.BrakeTrigger[index]).ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }

            if (file.Data.Dgps is not null)
            {
                if (file.Data.Dgps.Count == file.Details.LineCount)
                {
                    AppendString(dataList, ((byte)file.Data.Dgps[index]).ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }

            // The DualAntenna cell sits where the header writes the "Rtk" column, between DGPS and
            // WavFile.
            if (file.Data.DualAntenna is not null)
            {
                if (file.Data.DualAntenna.Count == file.Details.LineCount)
                {
                    AppendString(dataList, ((byte)file.Data.DualAntenna[index]).ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }

            if (file.Data.WavFile is not null)
            {
                if (file.Data.WavFile.Count == file.Details.LineCount)
                {
                    AppendString(dataList, ((byte)file.Data.WavFile[index]).ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }
        }
        else if (file.Data.Satellites is not null)
        {
            if (file.Data.Satellites.Count == file.Details.LineCount)
            {
                // This path uses GetSatellites(file.Data, index) instead of reading
                // Satellites[index] directly. The length check is still made against the
                // Satellites list.
                AppendString(dataList, GetSatellites(file.Data, index).ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.UtcTime is not null)
        {
            if (file.Data.UtcTime.Count == file.Details.LineCount)
            {
                // UTC time is written using TimeUnit.Msarc rather than the time unit named in the
                // header's unit cell.
                AppendString(dataList, file.Data.UtcTime[index].ToString(TimeUnit.Msarc), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.LatitudeMinutes is not null)
        {
            if (file.Data.LatitudeMinutes.Count == file.Details.LineCount)
            {
                // Latitude and longitude are written with LatLongUnit.DegreesDp5, whatever LatLong
                // unit FormatOptions is set to.
                AppendString(dataList, file.Data.LatitudeMinutes[index].ToString(LatLongUnit.DegreesDp5), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.LongitudeMinutes is not null)
        {
            if (file.Data.LongitudeMinutes.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.LongitudeMinutes[index].ToString(LatLongUnit.DegreesDp5), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.SpeedKilometresPerHour is not null)
        {
            if (file.Data.SpeedKilometresPerHour.Count == file.Details.LineCount)
            {
                // Speed, heading and height use the values' default ToString, with no explicit
                // unit or format.
                AppendString(dataList, file.Data.SpeedKilometresPerHour[index].ToString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.Heading is not null)
        {
            if (file.Data.Heading.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.Heading[index].ToString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.HeightMetres is not null)
        {
            if (file.Data.HeightMetres.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.HeightMetres[index].ToString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.VerticalVelocityKilometresPerHour is not null)
        {
            if (file.Data.VerticalVelocityKilometresPerHour.Count == file.Details.LineCount)
            {
                // Vertical velocity and speed quality below are written in
                // FormatOptions.Instance.Speed's unit, the unit the unit row gives them.
                AppendString(dataList, file.Data.VerticalVelocityKilometresPerHour[index].ToString(FormatOptions.Instance.Speed.Units), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.SolutionType is not null)
        {
            if (file.Data.SolutionType.Count == file.Details.LineCount)
            {
                // The solution type is cast to int, so the number of the value is written rather
                // than its name.
                var value = (int)file.Data.SolutionType[index];
                AppendString(dataList, value.ToString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.SpeedQualityKilometresPerHour is not null)
        {
            if (file.Data.SpeedQualityKilometresPerHour.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.SpeedQualityKilometresPerHour[index].ToString(FormatOptions.Instance.Speed.Units), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.TriggerEventTimeSeconds is not null)
        {
            if (file.Data.TriggerEventTimeSeconds.Count == file.Details.LineCount)
            {
                // Like elapsed time, the event time is cast to double and written with six
                // decimals, for example 0.125 becomes "0.125000".
                AppendString(dataList, ((double)file.Data.TriggerEventTimeSeconds[index]).ToString("0.000000"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.GpsSatellites is not null)
        {
            if (file.Data.GpsSatellites.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.GpsSatellites[index].ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.GlonassSatellites is not null)
        {
            if (file.Data.GlonassSatellites.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.GlonassSatellites[index].ToVboString(), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.GpsLongitudinalAcceleration is not null)
        {
            if (file.Data.GpsLongitudinalAcceleration.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.GpsLongitudinalAcceleration[index].ToString(CultureInfo.CurrentCulture, AccelerationUnit.Gravities, ToStringOptions.AsIs, "00.00"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        if (file.Data.GpsLateralAcceleration is not null)
        {
            if (file.Data.GpsLateralAcceleration.Count == file.Details.LineCount)
            {
                AppendString(dataList, file.Data.GpsLateralAcceleration[index].ToString(CultureInfo.CurrentCulture, AccelerationUnit.Gravities, ToStringOptions.AsIs, "00.00"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, "0", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }

        // The video file index and sync time are written only when the AviFiles container exists.
        // Each part is then checked for null on its own.
        if (file.Data.AviFiles is not null)
        {
            if (file.Data.AviFiles.FileIndex is not null)
            {
                if (file.Data.AviFiles.FileIndex.Count == file.Details.LineCount)
                {
                    // For an integer file index, "0000" pads the value to four digits, so 7
                    // becomes "0007".
                    AppendString(dataList, file.Data.AviFiles.FileIndex[index].ToString("0000"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    // The video columns use "-1" as their placeholder, unlike the "0" used by the
                    // other columns.
                    AppendString(dataList, "-1", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }

            if (file.Data.AviFiles.SyncTime is not null)
            {
                if (file.Data.AviFiles.SyncTime.Count == file.Details.LineCount)
                {
                    // For an integer sync time, "000000000" pads to nine digits, so 1234 becomes
                    // "000001234".
                    AppendString(dataList, file.Data.AviFiles.SyncTime[index].ToString("000000000"), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
                else
                {
                    AppendString(dataList, "-1", Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
                }
            }
        }
    }

    /// <summary>
    /// Appends one cell per CAN channel for one sample index, in the same list order
    /// GetCanChannelsHeader uses. A channel whose data length differs from LineCount gets an empty
    /// cell rather than "0", so the column is kept but shows no value.
    /// </summary>
    private static void GetCanChannelsData(ParsedData file, int index, StringBuilder dataList)
    {
        if (file.Data.Can is null) return;

        foreach (var value in file.Data.Can)
        {
            if (value.Data.Count == file.Details.LineCount)
            {
                // Each value is formatted with ToString(true).
                AppendString(dataList, value.Data[index].ToString(true), Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
            else
            {
                AppendString(dataList, string.Empty, Thread.CurrentThread.CurrentUICulture.TextInfo.ListSeparator);
            }
        }
    }

    /// <summary>
    /// Saves the to CSV async.
    /// </summary>
    /// <param name="sourceFileDetails">The source file name.</param>
    /// <param name="samples"></param>
    /// <param name="saveFileName">Name of the save file.</param>
    /// <param name="saveComplete">The save complete.</param>
    public static void SaveToCsvAsync(File.Details sourceFileDetails, IEnumerable<Sample> samples, string saveFileName, System.Action<string> saveComplete, bool includeCalculatedChannels = true)
    {
        // Runs SaveToCsv on a BackgroundWorker thread, so the caller returns as soon as the work
        // has been queued. The completion handler runs once the save ends, whether it succeeded or
        // threw.
        var bw = new BackgroundWorker();

        // The extension is added here, before the lambdas below are built, so the save and the
        // File.Exists check in the completion handler use the same path. The test ignores case:
        // "run1" becomes "run1.CSV", while "run1.Csv" is left as it is. SaveToCsv then finds the
        // suffix already there and adds nothing.
        if (!saveFileName.EndsWith(".csv", System.StringComparison.OrdinalIgnoreCase))
            saveFileName += ".CSV";

        // The work passes no progress receiver. An exception thrown by SaveToCsv is caught by
        // BackgroundWorker and shows up as e.Error in the completion handler.
        bw.DoWork += (s, e) => SaveToCsv(sourceFileDetails, samples, saveFileName, includeCalculatedChannels);
        bw.RunWorkerCompleted += (s, e) =>
        {
            if (saveComplete is not null)
            {
                // The handler passes the path if no error occurred and the file exists, and an
                // empty string otherwise.
                saveComplete(e.Error == null && System.IO.File.Exists(saveFileName) ? saveFileName : string.Empty);
            }
        };

        // The worker is started only after both handlers are attached, so the completion handler
        // cannot be missed.
        bw.RunWorkerAsync();
    }

    /// <summary>
    /// Saves to CSV.
    /// </summary>
    /// <param name="sourceFileDetails">The source file details.</param>
    /// <param name="samples"></param>
    /// <param name="saveFileName">Name of the save file.</param>
    public static void SaveToCsv(File.Details sourceFileDetails, IEnumerable<Sample> samples, string saveFileName, bool includeCalculatedChannels = true, System.Func<double, bool> progressReportReceiver = null)
    {
        // The same case-insensitive ".csv" check as the async method, so a direct call also always
        // writes a file with a CSV extension.
        if (!saveFileName.EndsWith(".csv", System.StringComparison.OrdinalIgnoreCase))
        {
            saveFileName += ".CSV";
        }

        // Passing false for append means an existing file at this path is overwritten.
        // Encoding.UTF8 writes a byte order mark at the start, and disposing the writer flushes
        // all the output to disk.
        using (TextWriter writer = new StreamWriter(saveFileName, false, Encoding.UTF8))
        {
            // The information block must be written before the data, because both go through the
            // same writer in sequence.
            WriteCsvFileInformation(writer, sourceFileDetails);
            WriteCsvFileData(sourceFileDetails, writer, samples, includeCalculatedChannels, progressReportReceiver);
        }
    }

    /// <summary>
    /// Writes the CSV file information.
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="sourceFileDetails">The source file details.</param>
    private static void WriteCsvFileInformation(TextWriter writer, File.Details sourceFileDetails)
    {
        // This block is four lines: "[File]", the source file's name, "[Information]", and the
        // creation time. Write followed by an empty WriteLine puts each value on its own line.
        writer.WriteLine("[File]");
        writer.Write(sourceFileDetails.TheFile.Name);
        writer.WriteLine();
        writer.WriteLine("[Information]");
        writer.Write(sourceFileDetails.CreationDateTime);
        writer.WriteLine();
    }
}
