/*
 * Checks whether an upgrade file may be loaded into the connected unit, and prepares the unit
 * before loading. CheckValidUnit first compares unit types and sub types. It allows listed
 * cross-type swaps after a Yes/No confirmation, then checks the file's serial list against the
 * unit's serial. It returns an empty string when the file is accepted and a user-facing reason
 * otherwise. StopGps and CloseCF act on the port only when the module's function flags include bit
 * value 16, and IsGenII supplies the sub type range test used by the Imu04 rules.
 */
using ObraLix.Properties;
using ObraLix.Views;
using Melmevo.Comms.Serial;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities.Win;
using Resources = ObraLix.Properties.Resources;

namespace ObraLix.Update
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Windows;
    using ViewModels;
    internal static class Shared
    {
        /// <summary>
        /// Returns string.Empty to accept and a message to reject, and may show blocking message
        /// boxes on the way; allowUnitSwapping only affects the ComBox and Vbox pairing.
        /// </summary>
        internal static string CheckValidUnit(
            UnitInformation connectedUnit,
            UpgradeUnitInformation upgradeFileInfo,
            bool allowUnitSwapping = false)
        {
            bool isValid = false;
            string returnedMessage = string.Empty;

            if (connectedUnit.UnitType == upgradeFileInfo.Module.UnitType)
            {
                // For the same unit type, an exact sub type match or a file sub type of 170
                // accepts at once; otherwise the per-type rules below decide.
                isValid = upgradeFileInfo.SubType == (int?)connectedUnit.SubType || upgradeFileInfo.SubType == 170;
                if (false == isValid)
                {
                    switch (upgradeFileInfo.Module.UnitType)
                    {
                        case (int)UnitType.Imu04:
                            // These are character comparisons: sub types below '5' (0x35) on both
                            // sides are interchangeable, as are sub types within IsGenII's '5' to
                            // '7' range on both sides, so a '3' unit with a '6' file is rejected.
                            if (connectedUnit.SubType < '5' && upgradeFileInfo.SubType < '5')
                            {
                                isValid = true;
                            }
                            else if (IsGenII(connectedUnit.SubType.Value) && IsGenII(upgradeFileInfo.SubType))
                            {
                                isValid = true;
                            }
                            break;

                        // These unit types and the HdLite family accept only the exact or 170 sub
                        // type match checked above.
                        case (int)UnitType.Vbox05Di:
                        case (int)UnitType.Vbox06Di:
                            break;

                        case (int)UnitType.ModularAxu:
                            // A unit reporting 255 accepts files of sub type '0' (0x30) or numeric
                            // 2; any other ModularAxu mismatch is rejected.
                            isValid = connectedUnit.SubType == 255 && (upgradeFileInfo.SubType == '0' || upgradeFileInfo.SubType == 2);
                            break;
                        case (int)UnitType.HdLite:
                        case (int)UnitType.HdLiteRev2:
                        case (int)UnitType.HdLiteRev3:
                            isValid = false;
                            break;
                        case (int)UnitType.Imu04Express:
                            // Sub types 255 and 1 form one interchangeable group and 2 stands
                            // alone; a unit with any other sub type is rejected.
                            if (connectedUnit.SubType == 255 || connectedUnit.SubType == 1)
                            {
                                isValid = upgradeFileInfo.SubType == 255 || upgradeFileInfo.SubType == 1;
                            }
                            else if (connectedUnit.SubType == 2)
                            {
                                isValid = upgradeFileInfo.SubType == 2;
                            }
                            break;
                        // Unit types without a rule here accept any sub type.
                        default:
                            isValid = true;
                            break;
                    }
                }
            }
            else
            {
                // For different unit types, only the pairs listed below can be valid; confirmSwap
                // stays true so an accepted pair still needs the user's Yes further down.
                bool confirmSwap = true;
                switch (upgradeFileInfo.Module.UnitType)
                {
                    case (int)UnitType.PcCan:
                        isValid = connectedUnit.UnitType == (byte)UnitType.RedBox;
                        break;
                    case (int)UnitType.RedBox:
                        isValid = connectedUnit.UnitType == (byte)UnitType.PcCan;
                        break;
                    case (int)UnitType.RedBoxDac02:
                    case (int)UnitType.TargetBox:
                        MessageBox.Show("DAC01 / 02 unit swap needs doing");
                        break;
                    case (int)UnitType.Imu04:
                        // An Imu04 file fits an XrsMkIi unit only when the file sub type is below
                        // '5'; the XrsMkIi case mirrors this using the unit's sub type.
                        isValid = connectedUnit.UnitType == (int)UnitType.XrsMkIi && upgradeFileInfo.SubType < '5';
                        break;
                    case (int)UnitType.ComBox:
                        // A ComBox file fits a Vbox unit when swapping is allowed, or when the
                        // file's serial list does not hold exactly one entry; a Vbox file fits a
                        // ComBox unit only when allowUnitSwapping is set.
                        isValid = connectedUnit.UnitType == (int)UnitType.Vbox && (allowUnitSwapping || !(upgradeFileInfo.SerialList.Count == 1));
                        break;
                    case (int)UnitType.Vbox:
                        isValid = allowUnitSwapping && connectedUnit.UnitType == (int)UnitType.ComBox;
                        break;
                    case (int)UnitType.XrsMkIi:
                        isValid = connectedUnit.UnitType == (int)UnitType.Imu04 && connectedUnit.SubType < '5';
                        break;
                    case (int)UnitType.VboxIiS:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiSRtk;
                        break;
                    case (int)UnitType.VboxIiSRtk:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiS;
                        break;
                    // Allow direct switches between the VIDI and VADM vehicle dynamics targets
                    case (int)UnitType.VboxIiSVadm:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiSVidi;
                        break;
                    case (int)UnitType.VboxIiSRtkVadm:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiSRtkVidi;
                        break;
                    case (int)UnitType.VboxIiSVidi:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiSVadm;
                        break;
                    case (int)UnitType.VboxIiSRtkVidi:
                        isValid = connectedUnit.UnitType == (int)UnitType.VboxIiSRtkVadm;
                        break;
                    case (int)UnitType.ModularAxu:
                        // A legacy ModularAxu unit accepts the same sub type, the same 255 rule
                        // used for matching types, or any file of sub type 3, and skips the
                        // confirmation because confirmSwap is cleared.
                        if (connectedUnit.UnitType == (int)UnitType.ModularAxuLegacy)
                        {
                            isValid = connectedUnit.SubType == upgradeFileInfo.SubType ||
                                      (connectedUnit.SubType == 255 && (upgradeFileInfo.SubType == '0' || upgradeFileInfo.SubType == 2));
                            if (!isValid && upgradeFileInfo.SubType == 3)
                            {
                                isValid = true;
                            }
                            confirmSwap = false;
                        }
                        break;
                }

                if (true == isValid && true == confirmSwap)
                {
                    // Shows one dialog per module definition of the connected type, and any No
                    // rejects the swap; with no matching definition the swap is accepted without
                    // asking.
                    foreach (ModuleDefinition mod in Modules.List.Where(m => m.UnitType == connectedUnit.UnitType))
                    {
                        returnedMessage = string.Format("{1} {2} (0x{3}) - {4} 0x{5}{0}{6} {7} (0x{8}) - {4} 0x{9}{0}{0}{10}",
                            Environment.NewLine,
                            Resources.UpdateFileFor,
                            upgradeFileInfo.Module.UserFriendlyName,
                            upgradeFileInfo.Module.UnitType.ToString("X2"),
                            Resources.subtype,
                            ((byte)upgradeFileInfo.SubType).ToString("X2"),
                            Resources.UnitFoundIs,
                            mod.UserFriendlyName,
                            connectedUnit.UnitType.Value.ToString("X2"),
                            (connectedUnit.SubType == null) ? mod.DefaultSubType.Value.ToString("X2") : ((byte)connectedUnit.SubType).ToString("X2"),
                            Resources.ContinueQuery);

                        if (MessageBox.Show(returnedMessage, Resources.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            isValid = false;
                        }
                        // Cleared so that an accepted swap returns empty; a rejected swap gets its
                        // message rebuilt in the invalid branch.
                        returnedMessage = string.Empty;
                    }
                }
            }

            if (!isValid)
            {
                // With no matching module definition, a shorter message without the found unit's
                // name is reported.
                returnedMessage = string.Format("{1}{0}{0}{2} {3} - {4} 0x{5}",
                    Environment.NewLine,
                    Resources.IncorrectUnitTypeFound,
                    Resources.UpdateFileFor,
                    upgradeFileInfo.Module.UserFriendlyName,
                    Resources.subtype,
                    ((byte)upgradeFileInfo.SubType).ToString("X2"));
                // The found-unit message replaces the short one for each matching definition, so
                // the last definition's text is kept.
                foreach (ModuleDefinition mod in Modules.List.Where(m => m.UnitType == connectedUnit.UnitType))
                {
                    returnedMessage = string.Format("{1}{0}{0}{2} {3} - {4} 0x{5}{0}{6} {7} - {4} 0x{8}",
                        Environment.NewLine,
                        Resources.IncorrectUnitTypeFound,
                        Resources.UpdateFileFor,
                        upgradeFileInfo.Module.UserFriendlyName,
                        Resources.subtype,
                        ((byte)upgradeFileInfo.SubType).ToString("X2"),
                        Resources.UnitFoundIs,
                        mod.UserFriendlyName,
                        (connectedUnit.SubType == null) ? mod.DefaultSubType.Value.ToString("X2") : ((byte)connectedUnit.SubType).ToString("X2"));
                    var app = Application.Current as App;
                    // With AllowAnyUpgradeFileInAnyUnit set, a Yes clears the message and the
                    // mismatch is accepted; the serial check is skipped because it runs only on
                    // the valid branch.
                    if (app.AllowAnyUpgradeFileInAnyUnit)
                    {
                        if (System.Windows.MessageBox.Show($"{returnedMessage}{Environment.NewLine}{Environment.NewLine}{Resources.ProceedQuery}", Resources.Confirmation, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            returnedMessage = string.Empty;
                        }
                    }
                }
            }
            else
            {
                // Once the unit is accepted, at least one file serial must fit, so an empty serial
                // list rejects the file.
                isValid = false;
                // A serial passes when it is 0, equals the unit's serial, or its decimal text
                // contains "000000"; for unit 123456, the list {3000000} passes and the list
                // {654321} fails.
                foreach (int serialToMatch in upgradeFileInfo.SerialList.Where(sn => (sn != 0 && sn != connectedUnit.SerialNumber.Value) ? sn.ToString().Contains("000000") : true))
                {
                    isValid = true;
                    break;
                }

                if (!isValid)
                {
                    returnedMessage = string.Format("{0}{1}{2}",
                        Resources.UpdateFileIsNotForThisUnit,
                        Environment.NewLine,
                        Resources.SerialNumberNotFound);
                }
            }

            return returnedMessage;
        }

        internal static void StopGps(UpgradeUnitInformation upgradeFileInfo, ComPort port)
        {
            // GPS is stopped only for modules whose function flags have bit value 16 set; for
            // other modules the port is left untouched.
            if (((int)upgradeFileInfo.Module.ModuleFunctions & 16) == 16)
            {
                port.StopGPS(true, true);
            }
        }

        /// <summary>
        /// Returns true without using the port when bit 16 is clear; otherwise it returns the
        /// result of CloseLogFile.
        /// </summary>
        internal static bool CloseCF(UpgradeUnitInformation upgradeFileInfo, ComPort port)
        {
            bool successfullyClosed = false;
            if (((int)upgradeFileInfo.Module.ModuleFunctions & 16) == 16)
            {
                successfullyClosed = port.CloseLogFile(true, false, true);
            }
            else
            {
                successfullyClosed = true;
            }
            return successfullyClosed;
        }
        /// <summary>
        /// True only for '5', '6' and '7' (0x35 to 0x37).
        /// </summary>
        internal static bool IsGenII(char subType) => subType >= 0x35 && subType <= 0x37;
    }
}
