/*
 * Writes a stream of samples as a KML document containing one path: a name, an optional
 * description with the recording's duration, a line style, and a single Placemark whose LineString
 * coordinates come from the samples. Samples are read in order, and each one with a GPS status
 * below 4 is left out of the path. The caller's progress callback is called once per sample and
 * can stop the export early. The XML elements are still closed in reverse order, so a stopped
 * export leaves a well-formed file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.VBoxFileProcessor.KMLExport.Properties;
using Melmevo.VBoxFileProcessor.Persistence;

namespace Melmevo.VBoxFileProcessor.KMLExport
{
    [FileProcessorExport]
    public class KMLExport : FileProcessorExportBase
    {
        public override string FileExtension => "kml";
        public override string FileTypeDescription => Resources.Description;
        /// <summary>
        /// Flag combination of the channels each sample must carry, because the loop looks these up
        /// with First, which throws when a channel is absent.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.GPS_Status | VBoxChannel.GPS_Latitude | VBoxChannel.GPS_Longitude;

        protected override string DefaultSoftware => "Google Earth";
        protected override string DefaultSoftwareExeFileName => @"client\googleearth.exe";
        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => @"Google\Google Earth";

        public override void FileSave(MelmevoDataFile.ParsedData originalFileData,
            MelmevoDataFile.File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples,
            string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver)
        {
            // Denominator for progress reporting, taken from the original file rather than from
            // the modified samples being written.
            double totalLines = originalFileData.Details.LineCount;
            // A missing start or end time counts as 0, so when both are missing the duration is 0
            // and no description is written.
            double totalTime = (double)originalFileData.Details.EndUtcTime.GetValueOrDefault((TimeSeconds)0d) -
                               (double)originalFileData.Details.StartUtcTime.GetValueOrDefault((TimeSeconds)0d);

            var cfg = new XmlWriterSettings();
            cfg.Indent = true;

            FileStream f = File.Create(exportFileNameFullPath);
            var writer = XmlWriter.Create(f, cfg);
            writer.WriteStartDocument();
            writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
            writer.WriteStartElement("Document");

            // Add all the header information.
            writer.WriteStartElement("Name");
            writer.WriteString(Resources.PathTitle);
            writer.WriteEndElement();

            if (totalTime != 0)
            {
                writer.WriteStartElement("description");
                // The duration is rounded to whole units by the "0" format, e.g. 123.6 becomes
                // "124".
                writer.WriteString(string.Format(Resources.PathDescription, totalTime.ToString("0")));
                writer.WriteEndElement();
            }

            // We define a style for the path
            writer.WriteStartElement("Style");
            writer.WriteStartAttribute("id");
            writer.WriteString("yellowLine");
            writer.WriteEndAttribute();
            writer.WriteStartElement("LineStyle");
            writer.WriteStartElement("color");
            writer.WriteString("7f00ffff");
            writer.WriteEndElement();
            writer.WriteStartElement("width");
            writer.WriteString("4");
            writer.WriteEndElement();
            writer.WriteEndElement(); // LineStyle
            writer.WriteEndElement(); // Style


            writer.WriteStartElement("Placemark");
            writer.WriteStartElement("styleUrl");
            writer.WriteString("#yellowLine");
            writer.WriteEndElement();
            writer.WriteStartElement("LineString");
            writer.WriteStartElement("extrude");
            writer.WriteString("1");
            writer.WriteEndElement();
            writer.WriteStartElement("tessellate");
            writer.WriteString("1");
            writer.WriteEndElement();
            writer.WriteStartElement("altitudeMode");
            writer.WriteString("absolute");
            writer.WriteEndElement();
            writer.WriteStartElement("coordinates");

            // Counts every sample, including skipped ones, so progress follows input consumed
            // rather than points written.
            int position = 0;
            foreach (var sample in modifiedFileSamples)
            {
                var q = sample.StandardChannels.Channels;

                // Don't export zeroed coordinates
                if (q.First(c => c.StandardChannel == VBoxChannel.GPS_Status).Value >= 4)
                {
                    var latitude = q.First(c => c.StandardChannel == VBoxChannel.GPS_Latitude);
                    var longitude = q.First(c => c.StandardChannel == VBoxChannel.GPS_Longitude);
                    // Altitude is optional; when the channel is absent the coordinate gets only
                    // two values.
                    var altitude = q.FirstOrDefault(c => c.StandardChannel == VBoxChannel.GPS_Altitude);
                    // KML orders each tuple as longitude, latitude, altitude. Both angles are
                    // divided by 60, e.g. 3000 becomes 50. InvariantCulture keeps a dot as the
                    // decimal separator, so commas only separate values.
                    var str = (Convert.ToDouble(longitude.Value)/60).ToString(CultureInfo.InvariantCulture) + ","
                        + (Convert.ToDouble(latitude.Value)/60).ToString(CultureInfo.InvariantCulture)
                        + (altitude != null ? ("," + Convert.ToDouble(altitude.Value).ToString(CultureInfo.InvariantCulture)) : string.Empty) + "\r\n";
                    writer.WriteString(str);
                    // Pushes each coordinate line to the file as soon as it is written.
                    writer.Flush();
                }

                position++;
                if (progressPercentageReceiver != null)
                {
                    // Passes a percentage, e.g. sample 50 of 200 lines gives 25. A false return
                    // ends the loop, and the closing code below still runs.
                    if (!progressPercentageReceiver(position*100/totalLines)) break;
                }
            }

            // Close the pertinent elements
            writer.WriteEndElement(); // Coordinates
            writer.WriteEndElement(); // LineString
            writer.WriteEndElement(); // Placemark
            writer.WriteEndElement(); // Document
            writer.WriteEndElement(); // KML
            // Closing the writer first flushes any pending XML before the underlying stream is
            // closed.
            writer.Close();
            f.Close();
        }
    }
}
