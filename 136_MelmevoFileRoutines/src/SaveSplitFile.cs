/*
 * Writes the start/finish, finish and split markers of a Splits collection to a text file picked
 * through a save dialog. SaveNewSplitFile builds the dialog filter from the requested file types
 * and, on OK, passes the chosen path to SaveSPL. SaveSPL writes a header for .SPL files only. It
 * then calls WriteSplit once for the start/finish marker, once for the finish marker and twenty
 * times for splits, in that order. WriteSplit finds the requested marker by type and position and
 * formats its coordinates according to the upper-cased extension.
 */
namespace Melmevo.FileRoutines
{
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.IO;
using Melmevo.DataTypes;
using System.Windows.Forms;

    public partial class SaveSplitFile
    {
        /// <summary>
        /// This variable is the declaration of BackgroundWorker - used to talk between threads for loading progress bar.
        /// </summary>
        /// <remark> This is a general declaration, hence an internal declaration at the instance of 'parsing', so there is no need 
        /// to decalre/nstantiate this variable for loading in files.
        /// </remark>
        private BackgroundWorker fileLoader;

        internal void SaveNewSplitFile(Splits Splits, string FileName, string InitialDir, params FileType[] filetypes)
        {
            if (FileName == string.Empty)
            {
                StringBuilder sb = new StringBuilder();
                // Each recognised type adds its filter text followed by a "|" separator between
                // dialog entries.
                foreach (FileType FT in filetypes)
                {
                    switch (FT)
                    {
                        case FileType.ALL: sb.Append(Resources.AllSplitFiles); sb.Append("|"); break;
                        case FileType.SPL: sb.Append(Resources.SPLFileFilter); sb.Append("|"); break;
                        case FileType.DSF: sb.Append(Resources.DSFFileFilter); sb.Append("|"); break;
                        case FileType.VBO: sb.Append(Resources.VBOFileFilter); sb.Append("|"); break;
                    }
                }
                // Drops the trailing "|"; if no recognised type was passed the builder is empty,
                // so Remove gets a start of -1 and throws.
                sb.Remove(sb.Length - 1, 1);

                using (SaveFileDialog saveFileDialog1 = new SaveFileDialog())
                {
                    saveFileDialog1.Filter = sb.ToString();
                    saveFileDialog1.Title = Resources.SelectSplitFile;
                    if (InitialDir != string.Empty)
                    {
                        saveFileDialog1.InitialDirectory = InitialDir;
                    }

                    // Only an OK result writes the file; cancelling returns without saving
                    // anything.
                    if (saveFileDialog1.ShowDialog().Equals(DialogResult.OK))
                    {
                        SaveSPL(Splits, new FileInfo(saveFileDialog1.FileName));
                    }
                }
            }
            else
            {
                FileInfo filename = new FileInfo(FileName);
            }
        }

        #region SPL File
        /// <summary>
        /// index counts matches of SplitType in collection order, so 0 picks the first marker of
        /// that type and 2 picks the third.
        /// </summary>
        private void WriteSplit(TextWriter writer, string Description, Splits Splits, splitType SplitType, int index, string FileExtension)
        {
            int precisionSplit = 6;
            FormatOptions formatOption = FormatOptions.Normal;
            // Zero-coordinate fallback, written when no marker matches or the extension is neither
            // .SPL nor .DSF (for example .VBO), so every requested section is still emitted.
            splitPositionInformation s = new splitPositionInformation(SplitType, string.Empty, (longitude)(double)0, (latitude)(double)0, (longitude)(double)0, (latitude)(double)0);
            foreach (splitPositionInformation splitMarkers in (System.Collections.ObjectModel.Collection<Melmevo.DataTypes.splitPositionInformation>)Splits)
            {
                if (splitMarkers.Type == SplitType)
                {
                    // Post-decrement compares before decrementing: with index 1, the first match
                    // sees 1 and the second match sees 0 and is taken.
                    if (index-- == 0)
                    {
                        switch (FileExtension)
                        {
                            case ".SPL":
                                precisionSplit = 6;
                                formatOption = FormatOptions.Normal;
                                // SPL negates both longitudes, keeps latitudes as they are and
                                // prints six decimals.
                                s = new splitPositionInformation(splitMarkers.Type, splitMarkers.Name, (longitude)(double)(-(double)splitMarkers.X_Longitude), splitMarkers.Y_Latitude, (longitude)(double)(-(double)splitMarkers.X_LongitudeMinus10), splitMarkers.Y_LatitudeMinus10);
                                break;
                            case ".DSF":
                                precisionSplit = 0;
                                formatOption = FormatOptions.Minutes;
                                // DSF multiplies all four coordinates by 100000 and prints no
                                // decimals, so a latitude of 51.5 is written from 5150000.
                                s = new splitPositionInformation(splitMarkers.Type, splitMarkers.Name, (longitude)((double)splitMarkers.X_Longitude * 100000), (latitude)((double)splitMarkers.Y_Latitude * 100000), (longitude)((double)splitMarkers.X_LongitudeMinus10 * 100000), (latitude)((double)splitMarkers.Y_LatitudeMinus10 * 100000));
                                break;
                        }
                        // Leaves the loop at the chosen marker so later markers of the same type
                        // are never examined.
                        break;
                    }
                }
            }
            writer.Write(Description);
            // The marker name is appended after " ¬ " only in SPL output, and only when it is
            // non-empty.
            if (FileExtension == ".SPL" && !string.IsNullOrEmpty(s.Name))
            {
                writer.Write(string.Format(" ¬ {0}", s.Name));
            }
            writer.WriteLine("]");
            // One line per marker: X, Y, X minus 10, Y minus 10, space-separated; the blank line
            // that follows separates sections.
            writer.WriteLine(string.Format("{0} {1} {2} {3}",
                s.X_Longitude.ToString(LatLongFormat.Decimal, formatOption, precisionSplit),
                s.Y_Latitude.ToString(LatLongFormat.Decimal, formatOption, precisionSplit),
                s.X_LongitudeMinus10.ToString(LatLongFormat.Decimal, formatOption, precisionSplit),
                s.Y_LatitudeMinus10.ToString(LatLongFormat.Decimal, formatOption, precisionSplit)));
            writer.WriteLine();
        }

        private void SaveSPL(Splits Splits, FileInfo file)
        {
            using (TextWriter tr = new StreamWriter(file.FullName))
            {
                // Extension is upper-cased so ".spl" also gets the title and timestamp header;
                // other extensions start directly with the first section.
                if (file.Extension.ToUpper() == ".SPL")
                {
                    tr.WriteLine("Start finish line and splits data file");
                    tr.WriteLine(string.Format("File created on {0} at {1}", DateTime.Today.ToShortDateString(), DateTime.Now.ToLongTimeString()));
                    tr.WriteLine();
                }

                WriteSplit(tr, "[Start finish", Splits, splitType.StartFinish, 0, file.Extension.ToUpper());
                WriteSplit(tr, "[Finish", Splits, splitType.Finish, 0, file.Extension.ToUpper());
                // Always twenty split sections labelled 1 to 20, whatever the number of split
                // markers; absent ones are written with zero coordinates.
                for (int i = 0; i < 20; i++)
                {
                    WriteSplit(tr, string.Format("[Split {0}", i + 1), Splits, splitType.Split, i, file.Extension.ToUpper());
                }
            }
        } 
        #endregion
    }
}
