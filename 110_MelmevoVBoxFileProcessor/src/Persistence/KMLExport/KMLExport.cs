/*
 * Writes the samples as a KML document with one semi-transparent yellow line style and one
 * placemark whose LineString coordinates come from each sample's longitude, latitude and, if
 * present, height. Samples with a speed below 4 are left out of the path but still count toward
 * progress. A progress callback can stop the loop early; the open elements are then still closed,
 * so a partial export is still well-formed XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Xml;
using Melmevo.FileRoutines;
using Melmevo.DataSource;
using Melmevo.VBoxFileProcessor.Persistence.KMLExport.Properties;

namespace Melmevo.VBoxFileProcessor.Persistence.KMLExport
{
    [FileProcessorExport]
    public class KMLExport : FileProcessorExportBase
    {
        public override string FileExtension => "kml";

        public override string FileTypeDescription => Resources.Description;

        /// <summary>
        /// FileSave looks up Speed, Latitude and Longitude with First, which throws if any of these
        /// channels is missing from a sample.
        /// </summary>
        public override VBoxChannel RequiredStandardChannel => VBoxChannel.Speed | VBoxChannel.Latitude | VBoxChannel.Longitude;

        protected override string DefaultSoftware => "Google Earth";

        protected override string DefaultSoftwareExeFileName => "client\\googleearth.exe";

        protected override string DefaultSoftwareMostCommonInstallLocationInProgramFiles => "Google\\Google Earth";

        public override void FileSave(MelmevoDataFile.ParsedData originalFileData, MelmevoDataFile.File.Details modifiedFileDetails, IEnumerable<Sample> modifiedFileSamples, string exportFileNameFullPath, Func<double, bool> progressPercentageReceiver)
        {
            int numberOfSamples = originalFileData.Details.LineCount;
            // A missing start or end time counts as zero. If both are missing, the duration is 0
            // and no description is written. For example, a start of 100 s and an end of 460 s
            // give 360, written as "360".
            double fileDurationS = (double)(originalFileData.Details.EndUtcTime ?? (TimeSeconds)0d) - (double)(originalFileData.Details.StartUtcTime ?? (TimeSeconds)0d);

            XmlWriterSettings settings = new XmlWriterSettings
            {
                Indent = true,
            };

            FileStream fs = File.Create(exportFileNameFullPath);
            XmlWriter writer = XmlWriter.Create(fs, settings);
            writer.WriteStartDocument();
            writer.WriteStartElement("kml", "http://www.opengis.net/kml/2.2");
            writer.WriteStartElement("Document");
            writer.WriteStartElement("name");
            writer.WriteString(Resources.PathTitle);
            writer.WriteEndElement(); // name
            if (fileDurationS != 0)
            {
                writer.WriteStartElement("description");
                writer.WriteString(string.Format(Resources.PathDescription, fileDurationS.ToString("0")));
                writer.WriteEndElement(); // description
            }

            writer.WriteStartElement("Style");
            writer.WriteStartAttribute("id");
            writer.WriteString("yellowLine"); // only one declared here
            writer.WriteEndAttribute();
            writer.WriteStartElement("LineStyle");
            writer.WriteStartElement("color");
            // KML colors are aabbggrr hex, so 7f is about half opacity and 00ffff (blue 00, green
            // ff, red ff) is yellow.
            writer.WriteString("7f00ffff");
            writer.WriteEndElement(); // color
            writer.WriteStartElement("width");
            writer.WriteString("4");
            writer.WriteEndElement(); // width
            writer.WriteEndElement(); // LineStyle
            writer.WriteEndElement(); // Style

            writer.WriteStartElement("Placemark");
            writer.WriteStartElement("styleUrl");
            writer.WriteString("#yellowLine");
            writer.WriteEndElement(); // styleUrl
            writer.WriteStartElement("LineString");
            writer.WriteStartElement("extrude");
            writer.WriteString("1");
            writer.WriteEndElement(); // extrude
            writer.WriteStartElement("tessellate");
            writer.WriteString("1");
            writer.WriteEndElement(); // tessellate
            writer.WriteStartElement("altitudeMode");
            writer.WriteString("clampedToGround");
            writer.WriteEndElement(); // altitudeMode
            writer.WriteStartElement("coordinates");

            int sampleNum = 0;
            foreach (var sample in modifiedFileSamples)
            {
                // The speed check drops near-stationary points, so the drawn path avoids clusters
                // where the logger stood still.
                if (sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Speed).Value >= 4)
                {
                    var lat = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Latitude);
                    var lon = sample.StandardChannels.Channels.First(c => c.StandardChannel == VBoxChannel.Longitude);
                    var alt = sample.StandardChannels.Channels.FirstOrDefault(c => c.StandardChannel == VBoxChannel.Height);

                    // KML wants longitude before latitude, with commas between values, so the
                    // invariant culture keeps '.' as the decimal mark. Dividing by 60 scales the
                    // channel values, so 3086.4 becomes 51.44; height is written unscaled.
                    var line = ((double)lon.Value / 60).ToString(CultureInfo.InvariantCulture) + "," + ((double)lat.Value / 60).ToString(CultureInfo.InvariantCulture) + (alt != null ? ("," + alt.Value.ToString(CultureInfo.InvariantCulture)) : string.Empty) + "\r\n";
                    writer.WriteString(line);
                    writer.Flush();
                }

                sampleNum++;

                if (progressPercentageReceiver != null)
                {
                    // The percentage uses the original file's LineCount, not the count of modified
                    // samples, so it need not end at exactly 100. For example, sample 50 of 200
                    // reports 25. A LineCount of 0 yields Infinity rather than an exception.
                    var shouldContinue = progressPercentageReceiver(sampleNum * 100.0 / numberOfSamples);
                    if (!shouldContinue)
                    {
                        // Leaving the loop still runs the closing calls below, so the coordinates
                        // gathered so far are kept.
                        break;
                    }
                }
            }

            writer.WriteEndElement(); // coordinates
            writer.WriteEndElement(); // LineString
            writer.WriteEndElement(); // Placemark
            writer.WriteEndElement(); // Document
            writer.WriteEndElement(); // kml
            // The writer is closed before the stream so that its buffered output reaches the file
            // first.
            writer.Close();
            fs.Close();
        }
    }
}
