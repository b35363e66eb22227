/*
 * Answers questions about a RecordId and builds display names for it. Most answers come from a
 * RecordIdAttribute that GetAttributes finds by reflection, so a value with no attributed member
 * falls back to false, null or a generated name. External module ids, 80 to 95, are handled apart:
 * their editability and names come from a unit type word or from the given group name instead of
 * the attribute. The eeprom overloads of GetDescription handle the CAN FD bus names and pass every
 * other id on to the unitType or groupName overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Core;
using static Melmevo.VBox.Setup.Eeprom.VBox4;
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;

namespace Melmevo.FileRoutines
{
    public static class RecordIdExtensionMethods
    {
        /// <summary>
        /// For an external module the answer rests only on unitType, and any value except 0x17 and
        /// 0x19 allows editing; other ids need the NameAndUnits flag in their attribute, and an id
        /// with no attribute gives false.
        /// </summary>
        public static bool CanModifyNameAndUnits(this RecordId @this, byte unitType)
        {
            if(@this.IsExternalModule())
            {
                return unitType != 0x17 && (unitType != 0x19);
            }
            else
            {
                return @this.CanNameAndUnitsBeChangedByUser();
            }
        }

        private static bool CanNameAndUnitsBeChangedByUser(this RecordId @this)
        {
            var attributes = @this.GetAttributes();
            return attributes != null && attributes.CanModify.HasFlag(ModifibleSettings.NameAndUnits);
        }

        public static bool IsExternalModule(this RecordId @this)
        {
            // External module ids are the 16 values from 80 to 95 inclusive, so 79 and 96 both
            // give false.
            var moduleid = (int)@this;
            return (moduleid >= 80) && (moduleid <= 95);
        }

        public static bool IsConnectedViaSerial(this RecordId @this)
        {
            return (@this == RecordId.SerialImu) || 
                (@this == RecordId.SerialImu05) || 
                (@this == RecordId.WeatherStation) || 
                (@this == RecordId.SteeringWheelSensor) || 
                (@this == RecordId.WheelSpeed) || 
                (@this == RecordId.SoundMeter_Module1) || 
                (@this == RecordId.SoundMeter_Module2);
        }

        public static bool IsExternalModule(this RecordId @this, ushort unitType, ushort requiredUnitType)
        {
            // Example: unitType 0x1735 has high byte 0x17, so it matches only when
            // requiredUnitType is 0x17 and the id is an external module.
            return @this.IsExternalModule() && ((unitType >> 8) == requiredUnitType);
        }

        public static bool IsDsp03(this RecordId @this, ushort unitType)
        {
            // Decided from the high byte of unitType: 0x0701 gives 0x07 and counts, while 0x0801
            // does not.
            return ((unitType >> 8) == 0x07) || ((unitType >> 8) == 0x12) || ((unitType >> 8) == 0x14) || ((unitType >> 8) == 0x2c);
        }

        public static bool IsInternalCanInput(this RecordId @this)
        {
            // Can02_1 and both CAN FD ids count as internal CAN inputs.
            return @this == RecordId.Can02_1 || @this.IsCanFd();
        }

        public static bool IsCanFd(this RecordId @this)
        {
            return @this == RecordId.CanFD_1 || @this == RecordId.CanFD_2;
        }

        public static bool IsExternalCan02(this RecordId @this, ushort unitType)
        {
            return (unitType >> 8) == 0x0b || (unitType >> 8) == 0x23;
        }

        public static bool IsAdasModule(this RecordId @this)
        {
            return @this == RecordId.AdasSubject ||
                @this == RecordId.AdasTarget1 ||
                @this == RecordId.AdasTarget2 ||
                @this == RecordId.AdasTarget3 ||
                @this == RecordId.AdasStaticTarget1 ||
                @this == RecordId.AdasStaticTarget2 ||
                @this == RecordId.AdasStaticTarget3 ||
                @this == RecordId.AdasLineSubjectP1 ||
                @this == RecordId.AdasLineSubjectP2 ||
                @this == RecordId.AdasLineSubjectP3 ||
                @this == RecordId.AdasLineTarget1P1 ||
                @this == RecordId.AdasLineTarget2P1 ||
                @this == RecordId.AdasLineTarget3P1 ||
                @this == RecordId.AdasSignPosts;
        }

        public static string GetDescription(this RecordId @this, string groupName, EepromDefinition eeprom)
        {
            // CAN FD ids read eeprom.CanFdSettings for the bus name, so eeprom must not be null
            // for them; every other id ignores it and uses the group-name rules.
            return (@this.IsCanFd()) ? @this.GetCanFdDescription(eeprom) : @this.GetDescription(groupName);
        }

        public static string GetDescription(this RecordId @this, string groupName)
        {
            // The first rule that fits wins: external module, then SerialImu05, then any defined
            // enum value, then the fallback. The first two reshape groupName instead of reading
            // the attribute.
            if (@this.IsExternalModule())
            {
                return GetExternalModuleDescription();
            }
            else if (@this == RecordId.SerialImu05)
            {
                return GetSerialImu05Description();
            }
            else if (System.Enum.IsDefined(typeof(RecordId), @this))
            {
                // The literal 0 binds to the unitType overload, so the result is the attribute's
                // Description, or null for a defined value with no attribute.
                return @this.GetDescription(0);
            }
            else
            {
                // An undefined value with a blank groupName becomes a name such as "Group 42", and
                // the byte cast keeps only the low eight bits.
                return string.IsNullOrWhiteSpace(groupName) ? $"Group {(byte)@this}" : groupName;
            }

            string GetExternalModuleDescription()
            {
                // Example: "IMU01 (1234)" loses "(1234)" and the trailing space, then matches
                // IMU01 case-insensitively and becomes "IMU".
                groupName = TrimSerialNumberFromModuleName();

                if (groupName.ToUpper().Contains("IMU01"))
                {
                    groupName = "IMU";
                }

                return groupName;
            }

            string TrimSerialNumberFromModuleName()
            {
                // A null name gives an empty string, so the ToUpper call above never sees null.
                if (groupName == null)
                {
                    return "";
                }

                // The text between the last '(' and the last ')' is removed only if it parses as
                // an int: "Module (A)" keeps its bracket, while "Module (12)" becomes "Module".
                if (groupName.Contains("(") && groupName.Contains(")"))
                {
                    var serialNumber = groupName.Substring(groupName.LastIndexOf('(') + 1, groupName.LastIndexOf(')') - groupName.LastIndexOf('(') - 1);
                    if (int.TryParse(serialNumber, out _))
                    {
                        groupName = groupName.Substring(0, groupName.LastIndexOf('('));
                    }
                }

                return groupName.TrimEnd();
            }

            string GetSerialImu05Description()
            {
                // Null or empty names are returned unchanged.
                if (string.IsNullOrEmpty(groupName))
                {
                    return groupName;
                }

                // Everything from the first '-' is dropped, then a final S in either case gets a
                // hyphen before it: "IMU05S-2" becomes "IMU05S" and then "IMU05-S".
                if (groupName.Contains("-"))
                {
                    groupName = groupName.Substring(0, groupName.IndexOf("-"));
                }

                if (groupName.ToUpper().EndsWith("S"))
                {
                    groupName = groupName.Insert(groupName.Length - 1, "-");
                }

                return groupName;
            }
        }

        public static string GetDescription(this RecordId @this, EepromDefinition eeprom, ushort unitType = 0)
        {
            // This is the same routing as the groupName overload, but non-CAN FD ids go to the
            // unitType overload; the CAN FD path ignores unitType.
            return (@this.IsCanFd()) ? @this.GetCanFdDescription(eeprom) : @this.GetDescription(unitType);
        }

        public static string GetDescription(this RecordId @this, ushort unitType = 0)
        {
            string result = null;
            // subType keeps the low byte before unitType is cut to its high byte for external
            // modules, so 0x1737 gives subType 0x37 and unitType 0x17 (23).
            byte subType = (byte) unitType;

            if (@this.IsExternalModule())
            {
                unitType = (ushort)(unitType >> 8);

                switch (unitType)
                {
                    case 0x00:
                        result = "N/A";
                        break;
                    case 23:
                        result = "IMU";
                        // Sub types 0x35 to 0x37 give "IMU05", and 0x37 adds "-S"; any other sub
                        // type leaves plain "IMU".
                        if ((subType >= 0x35) && (subType <= 0x37)) // 53 - 55
                        {
                            result = (subType == 0x37) ? result + "05-S" : result + "05";
                        }
                        break;

                    default:
                        // Any other high byte is looked up in Modules.List by UnitType and gives
                        // the first match's MelmevoName, or "Unknown" if nothing matches.
                        result = Modules.List.Any(m => m.UnitType == unitType) ? Modules.List.FirstOrDefault(m => m.UnitType == unitType).MelmevoName : "Unknown";
                        break;
                }
            }
            else
            {
                // A defined id with no attribute leaves result null, while an undefined one is
                // named "Group N" after its low byte.
                var attributes = @this.GetAttributes();
                if (attributes != null)
                {
                    result = attributes.Description;
                    if (@this == RecordId.SerialImu05)
                    {
                        // SerialImu05 adds "-S" only for sub type 0x37.
                        result = (subType == 0x37) ? result + "-S" : result;
                    }
                }
                else if (!System.Enum.IsDefined(typeof(RecordId), @this))
                {
                    result = $"Group {(byte)@this}";
                }
            }

            return result;
        }

        /// <summary>
        /// Returns a new array filled from the attribute's groups, so a caller that changes it
        /// leaves the attribute's array as it was. The result is null if there is no attribute or
        /// no groups.
        /// </summary>
        public static UIChannelGroup[] GetGroups(this RecordId @this)
        {
            UIChannelGroup[] groups = null;
            var attributes = @this.GetAttributes();

            if (attributes != null && attributes.Groups != null)
            {
                groups = new UIChannelGroup[attributes.Groups.Length];
                for (var i = 0; i < groups.Length; i++)
                {
                    groups[i] = attributes.Groups[i];
                }
            }

            return groups;
        }

        public static bool IsInGroup(this RecordId @this, UIChannelGroup group)
        {
            var groups = @this.GetGroups();
            // A null group list counts as not being in the group.
            return groups?.Contains(group) == true;
        }

        public static bool IsOnlyInGroup(this RecordId @this, UIChannelGroup group)
        {
            var groups = @this.GetGroups();
            // True only for exactly one group equal to group; a null list, or two or more groups,
            // gives false.
            return (groups != null) && (groups.Length == 1) && (groups[0] == @group);
        }

        public static bool IsDsp03CanModule(this RecordId @this)
        {
            // True for every id except Gnss, GnssEvent and GnssExtra.
            return @this != RecordId.Gnss &&
                    @this != RecordId.GnssEvent &&
                    @this != RecordId.GnssExtra;
        }

        public static bool CanLogStatusBeChangedByUser(this RecordId @this)
        {
            var canBeChanged = false;
            var attributes = @this.GetAttributes();

            if (attributes != null)
            {
                // With no attribute the flag stays false; otherwise the Log flag decides.
                canBeChanged = attributes.CanModify.HasFlag(ModifibleSettings.Log);
            }

            return canBeChanged;
        }

        public static bool CanSendOverCanStatusBeChangedByUser(this RecordId @this)
        {
            var canBeChanged = false;
            var attributes = @this.GetAttributes();

            if (attributes != null)
            {
                canBeChanged = attributes.CanModify.HasFlag(ModifibleSettings.SendOverCan);
            }

            return canBeChanged;
        }

        public static int? GetInternalSerialNumber(this RecordId @this)
        {
            var attributes = @this.GetAttributes();
            // Null whenever the id has no attribute.
            return attributes?.InternalSerialNumber;
        }

        private static string GetCanFdDescription(this RecordId @this, EepromDefinition eeprom)
        {
            // CanFD_1 reads CanFd1BusName, and any other id that reaches here reads CanFd2BusName.
            var busName = @this == RecordId.CanFD_1 ? eeprom.CanFdSettings.CanFd1BusName : eeprom.CanFdSettings.CanFd2BusName;
            var canFdDescription = @this.GetDescription();
            // The unitType description is appended after three spaces unless it equals the bus
            // name exactly, case-sensitive: bus "Chassis" with description "CAN FD 1" gives
            // "Chassis   CAN FD 1".
            return busName + (string.Equals(busName, canFdDescription) ? "" : "   " + canFdDescription);
        }

        private static RecordIdAttribute GetAttributes(this RecordId @this)
        {
            // Every attribute-based answer in this class comes through this scan. Each call walks
            // the enum's public static fields and returns the first field found whose value equals
            // the id and that carries a RecordIdAttribute.
            var enumType = typeof(RecordId);
            // Looks the attribute up on every member of the value: a record also has the names the
            // modules and set-up UIs give it, and ToString may give one of those. A value with no
            // named member gives null.
            foreach (var field in enumType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                if ((RecordId)field.GetValue(null) == @this && Attribute.GetCustomAttribute(field, typeof(RecordIdAttribute)) is RecordIdAttribute attribute)
                {
                    return attribute;
                }
            }
            return null;
        }
    }
}
