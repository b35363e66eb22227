/*
 * Wraps file dialogs around the shared CAN database routines. The Load overloads build an
 * open-file filter from the requested database types and hand each chosen path to the shared
 * loader, or report an aborted load when the user cancels. Saving uses a save dialog for DBC. REF
 * files are written either by converting a temporary VCI file with an embedded converter program
 * or by writing a compressed binary layout directly. CAN display export first drops signals whose
 * make is not a known database. The save and check methods switch the thread culture to en-GB and
 * restore it afterwards, so the numeric text does not depend on the user's settings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using Melmevo.DataSource;
using Melmevo.FileRoutines.Win.Properties;
using System.IO;
using System.Diagnostics;
using System.Text;
using System.Collections.ObjectModel;
using Melmevo.Compression;
using CanDataBaseRoutines = Melmevo.FileRoutines.CanDataBase;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    /// This class is mainly responisble for loading the various database files
    /// </summary>
    public static class CanDataBase
    {
        /// <summary>
        /// Prompts the user to load a Can Data base file, and an event fires when the file has successfully been parsed
        /// </summary>
        public static void Load(bool allowMultipleFiles = false)
        {
            Load(CanDataBaseRoutines.FileType.Dbc | CanDataBaseRoutines.FileType.Vci | CanDataBaseRoutines.FileType.Ref | CanDataBaseRoutines.FileType.Melmevo, string.Empty, allowMultipleFiles);
        }

        /// <summary>
        /// Prompts the user to load a Can Data base file, and an event fires when the file has successfully been parsed
        /// </summary>
        /// <param name="fileType">The database file types available when loading a database</param>
        /// <param name="initialDirectory">The directory the dialog opens in, if it exists</param>
        public static void Load(CanDataBaseRoutines.FileType fileType, string initialDirectory, bool allowMultipleFiles = false)
        {
            // Each selected type appends its resource filter and a '|' separator, and records its
            // wildcard pattern for the combined entry built below.
            StringBuilder filter = new StringBuilder();
            List<String> filterNames = new List<string>();
            if ((fileType & CanDataBaseRoutines.FileType.Dbc) == CanDataBaseRoutines.FileType.Dbc)
            {
                filter.Append(Resources.DbcFilter);
                filter.Append('|');
                filterNames.Add("*.DBC");
            }
            if ((fileType & CanDataBaseRoutines.FileType.Vci) == CanDataBaseRoutines.FileType.Vci)
            {
                filter.Append(Resources.VciFilter);
                filter.Append('|');
                filterNames.Add("*.VCI");
            }
            if ((fileType & CanDataBaseRoutines.FileType.Ref) == CanDataBaseRoutines.FileType.Ref)
            {
                filter.Append(Resources.RefFilter);
                filter.Append('|');
                filterNames.Add("*.REF");
            }
            if ((fileType & CanDataBaseRoutines.FileType.Melmevo) == CanDataBaseRoutines.FileType.Melmevo)
            {
                filter.Append(Resources.CanTranFilter);
                filter.Append('|');
                filterNames.Add("*.C");
            }

            // If no recognised type flag is set, the filter stays empty and the method returns
            // without showing a dialog or reporting an abort.
            if (!string.IsNullOrEmpty(filter.ToString()))
            {
                // Drops the trailing '|' left by the last type; otherwise the filter's
                // description/pattern pairs would be uneven.
                filter.Remove(filter.Length - 1, 1);
                // With more than one type, a combined entry is put first. Its label lists the
                // patterns joined by commas, and its pattern joins them by semicolons (e.g.
                // *.DBC;*.VCI), so the dialog first shows every database type together.
                if ((filterNames.Count > 1))
                {
                    var typesFilter = new StringBuilder(Resources.AllCanDatabaseFiles + " (");
                    foreach (var item in filterNames)
                    {
                        typesFilter.Append(item);
                        typesFilter.Append(',');
                    }
                    typesFilter.Remove(typesFilter.Length - 1, 1);
                    typesFilter.Append('|');
                    foreach (var item in filterNames)
                    {
                        typesFilter.Append(item);
                        typesFilter.Append(';');
                    }
                    typesFilter.Remove(typesFilter.Length - 1, 1);
                    typesFilter.Append('|');
                    filter.Insert(0, typesFilter.ToString());
                }

                OpenFileDialog openFileDialog = new OpenFileDialog { Filter = filter.ToString(), Title = Resources.SelectFileToLoad };
                if (!String.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
                {
                    openFileDialog.InitialDirectory = initialDirectory;
                }
                openFileDialog.Multiselect = allowMultipleFiles;
                bool? dialogResult = openFileDialog.ShowDialog();

                if (dialogResult.Value)
                {
                    foreach (var file in openFileDialog.FileNames)
                    {
                        CanDataBaseRoutines.Load(file);
                    }
                }
                else
                {
                    // Cancelling is reported through the shared routines instead of loading
                    // anything.
                    CanDataBaseRoutines.UserAbortedLoad();
                }
            }
        }

        /// <summary>
        /// Selects how SaveRef writes a REF file: V1 converts through a temporary VCI file and an
        /// external converter, and V2 writes the binary layout directly.
        /// </summary>
        public enum RefFileVersion
        {
            V1,
            V2
        }

        public static void SaveToDbcAsync(Collection<CanFullSignal> signals, Action<string> saveComplete)
        {
            // The file name comes from a save dialog; the shared routine does the write and calls
            // the completion callback.
            SaveFileDialog saveFileDialog = new SaveFileDialog { Filter = Resources.DbcFilter, AddExtension = true };
            bool? result = saveFileDialog.ShowDialog();
            if ((result.HasValue) && (result.Value))
            {
                CanDataBaseRoutines.SaveToDbcAsync(signals, saveComplete, saveFileDialog.FileName);
            }
            else
            {
                // On cancel the callback still runs, with an empty string, so callers are not left
                // waiting; a null callback is skipped.
                if (saveComplete != null)
                {
                    saveComplete(String.Empty);
                }
            }
        }

        public static void SaveRef(Collection<CanFullSignal> signals, string fileName, uint serialNumber, bool saveDlc = true, RefFileVersion refVersion = RefFileVersion.V1)
        {
            var oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // en-GB fixes the decimal separator and number formats used when signal values are
                // turned into text below.
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                switch (refVersion)
                {
                    case RefFileVersion.V1:
                        // V1 works in a fresh folder under the temp path, named by a new GUID, so
                        // concurrent saves do not share files.
                        string tempPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                        Directory.CreateDirectory(tempPath);
                        // The converter program is stored as an embedded resource and written out
                        // on every save.
                        File.WriteAllBytes(Path.Combine(tempPath, "VciToRef.exe"), Properties.Resources.VCItoREF);
                        // The VCI file takes the target's name with a .VCI extension. The copy
                        // below looks for the REF output beside it under the target's own file
                        // name.
                        string vciFile = Path.Combine(tempPath, Path.ChangeExtension(Path.GetFileName(fileName), ".VCI"));
                        string refFile = Path.Combine(tempPath, Path.GetFileName(fileName));
                        CanDataBaseRoutines.SaveVci(signals, vciFile, saveDlc);
                        if (File.Exists(vciFile))
                        {
                            Process pr = new Process();
                            pr.StartInfo.FileName = Path.Combine(tempPath, "VciToRef.exe");
                            // The whole argument is quoted so a path with spaces stays one
                            // argument; with DLC it reads "DLC:<vci path>".
                            pr.StartInfo.Arguments = "\"" + (saveDlc ? "DLC:" : "");
                            pr.StartInfo.Arguments += vciFile + "\"";
                            pr.Start();
                            pr.WaitForExit();
                            // If no REF file appears, the target is left as it was. Otherwise any
                            // existing target is deleted first, because File.Copy without
                            // overwrite throws when the destination exists.
                            if (File.Exists(refFile))
                            {
                                if (File.Exists(fileName))
                                {
                                    File.Delete(fileName);
                                }
                                File.Copy(refFile, fileName);
                            }
                        }
                        Directory.Delete(tempPath, true);
                        break;
                    case RefFileVersion.V2:
                        // FileMode.Create truncates an existing file, so V2 always rewrites the
                        // target from scratch.
                        using (var refWriter = new BinaryWriter(File.Open(fileName, FileMode.Create)))
                        {
                            // Write the version header
                            string tempString = saveDlc ? "Melmevo Can Data File V2a\r\n" : "Melmevo Can Data File V2\r\n";
                            // The header says V2a when each record carries a DLC value and V2
                            // otherwise. Writing a char array emits the characters in the writer's
                            // UTF-8 encoding with no length prefix.
                            refWriter.Write(tempString.ToCharArray());
                            string serialNumberString = serialNumber.ToString();
                            tempString = "Unit serial number : " + serialNumberString + "\r\n";
                            refWriter.Write(tempString.ToCharArray());
                            byte[] serial = new byte[serialNumberString.Length];
                            for (int i = 0; i < serialNumberString.Length; i++)
                            {
                                serial[i] = (byte)serialNumberString[i];
                            }
                            byte[] data = ZLib.Compress(serial);
                            int length = data.Length;
                            // Every compressed block is preceded by its length as two bytes, high
                            // byte first; a 300-byte block is written as 0x01 then 0x2C. The
                            // signal count below uses the same encoding.
                            refWriter.Write((byte)(length >> 8));
                            refWriter.Write((byte)length);
                            refWriter.Write(data);

                            length = signals.Count;
                            refWriter.Write((byte)(length >> 8));
                            refWriter.Write((byte)length);
                            foreach (var signal in signals)
                            {
                                byte startBit = signal.StartBit;
                                // Motorola start bits are remapped by reversing the byte index
                                // within an 8-byte frame while keeping the bit within the byte. So
                                // bit 7 becomes 63 and bit 8 becomes 48. Intermediate byte
                                // arithmetic wraps: for 63, 0*16-56 gives 200, and adding 63 gives
                                // 7.
                                if (signal.ByteOrder == Melmevo.DataSource.ByteOrder.Motorola)
                                {
                                    byte temp = startBit;
                                    temp = (byte)((63 - temp) / 8);
                                    temp = (byte)(temp * 16);
                                    temp = (byte)(temp - 56);
                                    temp = (byte)(temp + startBit);
                                    startBit = temp;
                                }
                                // Fields are joined with commas in a fixed order, numbers are
                                // formatted under the en-GB culture set above, and ByteOrder is
                                // written by its enum name.
                                tempString = signal.Name + "," + signal.Identifier + "," + signal.Units + "," + startBit + "," + signal.Length + "," + signal.Offset + "," + signal.Scale + "," + signal.Maximum + "," + signal.Minimum + "," + signal.DataFormat + "," + signal.ByteOrder + ",";
                                if (saveDlc)
                                {
                                    // With DLC the record ends "...,<byte order>,,<DLC>," once the
                                    // next line runs; without DLC it ends "...,<byte order>,,".
                                    tempString = string.Join(",", tempString, signal.DataLengthCode);
                                }
                                tempString += ",";
                                // Each character is narrowed to one byte, so only the low 8 bits
                                // of any non-ASCII character in a name or unit are kept.
                                serial = new byte[tempString.Length];
                                for (int i = 0; i < tempString.Length; i++)
                                {
                                    serial[i] = (byte)tempString[i];
                                }
                                data = ZLib.Compress(serial);
                                length = data.Length;
                                refWriter.Write((byte)(length >> 8));
                                refWriter.Write((byte)length);
                                refWriter.Write(data);
                            }
                        }
                        break;
                }

            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
            }

        }

        public static void SaveCanDisplay(Collection<CanFullSignal> signals, string fileName)
        {
            var oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
                List<String> databasenames;
                // Splits the signals into those whose make is a known CAN display database and a
                // list of the distinct unknown makes.
                CheckForCanDisplayModels(signals, out databasenames, out List<CanFullSignal> exportSignals, out List<String> unknownModels);
                bool doit = true;
                if (unknownModels.Count > 0)
                {
                    StringBuilder stb = new StringBuilder();
                    foreach (string univer in unknownModels)
                    {
                        stb.AppendLine(univer);
                    }

                    // The user must confirm skipping the unrecognised makes; the dialog defaults
                    // to No, and answering No cancels the whole export.
                    if (System.Windows.MessageBox.Show("The following models were not recognised, and will not be exported" + Environment.NewLine + Environment.NewLine + stb.ToString() + Environment.NewLine + Environment.NewLine + "Do you wish to continue?", "Confirmation", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.No) == MessageBoxResult.No)
                        doit = false;
                }
                if (doit)
                    CanDataBaseRoutines.SaveCanDisplay(fileName, databasenames, exportSignals);

            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }

        /// <summary>
        /// This function baically trys to determine how many models will be exproted. using the list of known database to determine validity
        /// where we have a few types that are knwon to be matching to onne database type
        /// </summary>
        private static void CheckForCanDisplayModels(Collection<CanFullSignal> signals, out List<string> DataBaseNames, out List<CanFullSignal> signalsToExport, out List<string> UnknownMakes)
        {
            // ToUpper below is culture-sensitive, so setting en-GB here keeps the upper-casing of
            // makes the same whatever the user's culture. The culture that was current on entry is
            // restored.
            var oldCulture = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");

                // All three outputs are created before the loop, so an empty signal collection
                // yields three empty lists.
                DataBaseNames = new List<string>();
                UnknownMakes = new List<string>();
                signalsToExport = new List<CanFullSignal>();

                foreach (var sig in signals)
                {
                    // Makes are compared upper-cased against the known list, so 'abc' and 'ABC'
                    // both match an entry 'ABC', and each upper-cased name is added to
                    // DataBaseNames once.
                    if (!string.IsNullOrEmpty(sig.Make) && CanDataBaseRoutines.CanDisplayKnownDatabases.IndexOf(sig.Make.ToUpper()) != -1)
                    {
                        signalsToExport.Add(sig);
                        if (DataBaseNames.IndexOf(sig.Make.ToUpper()) == -1)
                            DataBaseNames.Add(sig.Make.ToUpper());
                    }
                    else
                    {
                        // Unknown makes keep their original case, so 'Abc' and 'ABC' are listed
                        // separately; null or empty makes appear once as '---'.
                        string name = sig.Make;
                        if (string.IsNullOrEmpty(name))
                        {
                            name = "---";
                        }
                        if (UnknownMakes.IndexOf(name) == -1)
                            UnknownMakes.Add(name);
                    }
                }


            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = oldCulture;
            }
        }
    }
}
