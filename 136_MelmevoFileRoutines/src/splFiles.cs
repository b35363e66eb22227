/*
 * Loads track line definitions (start/finish, finish and splits) from a file on a BackgroundWorker
 * and returns them with a status through e.Result. A .VBO file contributes only its [laptiming]
 * section, whose lines are rewritten into the bracketed-header plus coordinate-line pairs that
 * ExtractSplitInfo parses for other files. ReadSplitInfo turns each coordinate line into a
 * splitPositionInformation in Splits, and Load resets the culture when parsing ends.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Melmevo.DataTypes;
using System.ComponentModel;

namespace Melmevo.FileRoutines
{
    class splFiles
    {
        /// <summary>
        /// Read-only status and splits pair handed to the worker's completion handler through
        /// e.Result.
        /// </summary>
        internal class ResultInfo
        {
            internal readonly Splits Splits;
            internal readonly FileStatus Status;
            internal ResultInfo(FileStatus Status, Splits Splits)
            {
                this.Status = Status;
                this.Splits = Splits;
            }
        }
        BackgroundWorker bw;
        FileInfo file;
        Splits Splits;
        FileStatus ResultStatus;
        internal splFiles(BackgroundWorker bw, FileInfo file)
        {
            this.bw = bw;
            this.file = file;
        }
        /// <summary>
        /// ResultStatus is set only when VBO data is missing or unusable; otherwise it keeps its
        /// default value.
        /// </summary>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            string FileExtension = file.Extension.ToUpper();
            Splits = new Splits();
            if (FileExtension == ".VBO")
            {
                vboFiles VBOFile = new vboFiles(this.file);
                List<string> Data = VBOFile.ReadFileSection(file.FullName, "[laptiming]");

                if (Data.Count == 0)
                {
                    ResultStatus = FileStatus.DataNotFound;
                }
                else
                {
                    ExtractSplitInfoFromVBOFile(Data);
                }
            }
            else
            {
                using (TextReader reader = new StreamReader(file.FullName))
                {
                    string line = null;
                    List<string> strings = new List<string>();

                    while ((line = reader.ReadLine()) != null)
                    {
                        strings.Add(line);
                    }
                    ExtractSplitInfo(strings, FileExtension);
                }
            }
            // Runs after both branches, so the culture is reset whichever path parsed the file.
            CheckCulture.ResetDefaultCulture();
            e.Result = new ResultInfo(ResultStatus, Splits);
        }

        /// <summary>
        /// Builds a bracketed header from a laptiming line. Word 0 is the type, words 1 to 4 the
        /// coordinates and words from 6 on the name, so word 5 is skipped. With six or fewer words
        /// the bracket is closed, giving "[Start finish]"; with a name, no ']' is added.
        /// </summary>
        private string ExtractSplitNameFromVBOFile(string[] strs, string SplitName)
        {
            StringBuilder sbSplitName = new StringBuilder(SplitName);
            if (strs.Length > 6)
            {
                for (int i = 6; i < strs.Length; i++)
                {
                    sbSplitName.Append(" ");
                    sbSplitName.Append(strs[i]);
                }
            }
            else
            {
                sbSplitName.Append("]");
            }
            return sbSplitName.ToString();
        }

        /// <summary>
        /// Turns each line of five or more words into a header line plus a line of its four
        /// coordinates, the layout ExtractSplitInfo expects; split headers are numbered in order
        /// from 1.
        /// </summary>
        private void ExtractSplitInfoFromVBOFile(List<string> strings)
        {
            int SplitNumber = 1;
            List<string> Data = new List<string>();

            foreach (string str in strings)
            {
                string[] strs = str.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (strs.Length >= 5)
                {
                    //Split information found; it now needs to be put in a format that
                    //ExtractSplitInfo can digest
                    if (strs[0] == "Start")
                    {
                        Data.Add(ExtractSplitNameFromVBOFile(strs, "[Start finish"));
                    }
                    else if (strs[0] == "Finish")
                    {
                        Data.Add(ExtractSplitNameFromVBOFile(strs, "[Finish"));
                    }
                    else if (strs[0] == "Split")
                    {
                        Data.Add(ExtractSplitNameFromVBOFile(strs, "[Split " + SplitNumber));
                        SplitNumber++;
                    }
                    // The coordinate line is added even when word 0 is not Start, Finish or Split;
                    // with no header before it, ExtractSplitInfo drops it as unrecognised.
                    StringBuilder sb = new StringBuilder();
                    for (int i = 1; i < 5; i++)
                    {
                        sb.Append(strs[i]);
                        sb.Append(" ");
                    }
                    Data.Add(sb.ToString());
                }
            }
            if (Data.Count > 0)
            {
                ExtractSplitInfo(Data, ".SPL"); //treat it as a NomV2 split
            }
            else
            {
                // With no usable line, the result is an error status and no splits.
                ResultStatus = FileStatus.ErrorLoadingFile;
            }
        }

        /// <summary>
        /// Consumes lines from the front: a recognised header reads its coordinates from lines[1],
        /// unrecognised lines are dropped one at a time, and the loop ends when the list is empty.
        /// </summary>
        private void ExtractSplitInfo(List<string> lines, string fileExtension)
        {
            bool decimalSeparatorChecked = false;
            int SplitNumber = 1;

            while (lines.Count > 0)
            {
                if (lines[0].ToLower().Contains(@"[start finish"))
                {
                    ReadSplitInfo(Resources.StartFinish, lines[1], splitType.StartFinish, fileExtension, ref decimalSeparatorChecked);
                    lines.RemoveRange(0, 2);
                }
                else if (lines[0].ToLower().Contains(@"[finish"))
                {
                    ReadSplitInfo(Resources.Finish, lines[1], splitType.Finish, fileExtension, ref decimalSeparatorChecked);
                    lines.RemoveRange(0, 2);
                }
                else if (lines[0].ToLower().Contains(@"[split"))
                {
                    // A split name comes after '¬' with its last character removed, so
                    // "[Split¬Turn 3]" gives "Turn 3". Otherwise the split is numbered from
                    // SplitNumber, which counts every split header.
                    string[] split1 = lines[0].Split('¬');
                    if (split1.Length == 2)
                    {
                        lines[0] = split1[1].Remove(split1[1].Length - 1);
                    }
                    else
                    {
                        lines[0] = Resources.Split + " " + SplitNumber;
                    }
                    SplitNumber++;
                    // Split lines are not removed here: the header is overwritten with the name,
                    // and later passes drop that name and the coordinate line through the final
                    // branch unless they match a header.
                    ReadSplitInfo(lines[0], lines[1], splitType.Split, fileExtension, ref decimalSeparatorChecked);
                }
                else
                {
                    lines.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Parses four numbers as longitude, latitude, longitude, latitude for the two ends of a
        /// line. .DSF values are divided by 100000, so 1800000 becomes 18; for other files both
        /// longitudes are negated. A longitude beyond ±10800 or a latitude beyond ±5400 is set to
        /// 0, and the line is added unless all four values end up 0.
        /// </summary>
        private void ReadSplitInfo(string name, string data, splitType type, string fileExtension, ref bool decimalSeparatorChecked)
        {
            if (data != null)
            {
                // The culture check runs on each line until it returns true, then is skipped for
                // the rest of the load.
                if (!decimalSeparatorChecked)
                    decimalSeparatorChecked = CheckCulture.IsOK(data);

                string[] measurements = data.ToLower().Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // A line without exactly four space-separated values is ignored.
                if (measurements.Length == 4)
                {
                    longitude Longitude1 = new longitude(double.Parse(measurements[0]));
                    latitude Latitude1 = new latitude(double.Parse(measurements[1]));
                    longitude Longitude2 = new longitude(double.Parse(measurements[2]));
                    latitude Latitude2 = new latitude(double.Parse(measurements[3]));

                    if (fileExtension == ".DSF")
                    {
                        Longitude1 = (longitude)((double)Longitude1 / 100000);
                        Latitude1 = (latitude)((double)Latitude1 / 100000);
                        Longitude2 = (longitude)((double)Longitude2 / 100000);
                        Latitude2 = (latitude)((double)Latitude2 / 100000);
                    }
                    else
                    {
                        Longitude1 = (longitude)(-(double)Longitude1);
                        Longitude2 = (longitude)(-(double)Longitude2);
                    }

                    if ((double)Longitude1 > (90 * 120) || (double)Longitude1 < -(90 * 120))
                    {
                        Longitude1 = (longitude)0d;
                    }
                    if ((double)Latitude1 > (45 * 120) || (double)Latitude1 < -(45 * 120))
                    {
                        Latitude1 = (latitude)0d;
                    }
                    if ((double)Longitude2 > (90 * 120) || (double)Longitude2 < -(90 * 120))
                    {
                        Longitude2 = (longitude)0d;
                    }
                    if ((double)Latitude2 > (45 * 120) || (double)Latitude2 < -(45 * 120))
                    {
                        Latitude2 = (latitude)0d;
                    }
                    if ((double)Longitude1 != 0 || (double)Latitude1 != 0 || (double)Longitude2 != 0 || (double)Latitude2 != 0)
                    {
                        Splits.Add(new splitPositionInformation(type, name, Longitude1, Latitude1, Longitude2, Latitude2));
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

    }
}
