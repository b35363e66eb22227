using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using Melmevo.FileRoutines.Win.Properties;
using SettingsFileRoutines = Melmevo.FileRoutines.MelmevoSettingsFiles;

namespace Melmevo.FileRoutines.Win
{
    /// <summary>
    /// This class is used to load and save settings files for logging units.
    /// </summary>
    public static class MelmevoSettingsFiles
    {
        /// <summary>
        /// Loads a data file if the file passes the matching test, parsing out he data so it can be easily be communicated to the logger
        /// </summary>
        public static bool Load(short requiredUnitType, byte requiredSubType, Version requiredVersion, int? requiredSerialNumber, ref byte[] data, out string errorMessage, out bool userCancelled)
        {
            // A throwaway list lets callers that do not need extra RSF data use the full overload.
            List<(SettingsFileRoutines.RsfExtraData, object)> extraData = new List<(SettingsFileRoutines.RsfExtraData, object)>();
            return Load(requiredUnitType, requiredSubType, requiredVersion, requiredSerialNumber, ref data, ref extraData, out errorMessage, out userCancelled);
        }

        /// <summary>
        /// Loads a data file if the file passes the matching test, parsing out he data so it can be easily be communicated to the logger
        /// </summary>
        public static bool Load(short requiredUnitType, byte requiredSubType, Version requiredVersion, int? requiredSerialNumber, ref byte[] data, ref List<(SettingsFileRoutines.RsfExtraData, object)> extraData, out string errorMessage, out bool userCancelled)
        {
            // Stays false on Cancel; userCancelled tells a cancel apart from a file that failed to
            // match.
            bool success = false;
            OpenFileDialog openFileDialog = new OpenFileDialog();
            StringBuilder filter = new StringBuilder();
            filter.Append(Resources.RsfFilter);
            filter.Append('|');
            filter.Append(Resources.AllFilesFilter);
            openFileDialog.Filter = filter.ToString();
            var dialog = openFileDialog.ShowDialog();
            if (dialog.Value)
            {
                // The file is checked against the required unit type, subtype, version and
                // optional serial number before data is filled in.
                success = SettingsFileRoutines.Load(openFileDialog.FileName, requiredUnitType, requiredSubType, requiredVersion, requiredSerialNumber, ref data, ref extraData, out errorMessage, out userCancelled);
            }
            else
            {
                // Both out parameters have to be set on every path, so Cancel gives an empty
                // message.
                userCancelled = true;
                errorMessage = string.Empty;
            }
            return success;
        }

        /// <summary>
        /// Asks the user for a file name and saves the settings data to it
        /// </summary>
        public static Tuple<bool, string> Save(short unitType, byte subType, Version version, int serialNumber, byte[] data, List<(SettingsFileRoutines.RsfExtraData, object)> extraData = null)
        {
            string fileName = GetSaveFileName();
            if (!string.IsNullOrEmpty(fileName))
            {
                return SettingsFileRoutines.Save(fileName, unitType, subType, version, serialNumber, data, extraData);
            }
            // Cancel returns false with an empty message, the same shape as a failed save result.
            return new Tuple<bool, string>(false, "");
        }

        public static string GetSaveFileName()
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.AddExtension = true;
            saveFileDialog.Filter = Resources.RsfFilter;
            var result = saveFileDialog.ShowDialog();
            // Cancel returns null, which Save tests with IsNullOrEmpty.
            if (!result.Value)
            {
                return null;
            }
            return saveFileDialog.FileName;
        }
    }
}
