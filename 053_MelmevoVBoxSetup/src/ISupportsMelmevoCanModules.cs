using Melmevo.Core;
using System;
using System.Collections.Generic;

namespace Melmevo.VBox.Setup
{
    public interface ISupportsMelmevoCanModules
    {
        /// <summary>
        /// Settable reference to the CAN module set; create and destroy manage its lifetime.
        /// </summary>
        MelmevoCanModules CanModules { get; set; }

        /// <summary>
        /// This is done to supply various vbox types.
        /// Some datafiles may imply up to 16 can receive modules, whereas VBoxes only have 8 at 500kbps
        /// </summary>
        MelmevoCanModules CreateCanModules();
        /// <summary>
        /// Releases the modules made by CreateCanModules.
        /// </summary>
        void DestroyCanModules();

        /// <summary>
        /// Returns the CAN module eeprom addresses and their sizes.
        /// </summary>
        /// <param name="eepromData">the entire byte array of the setup eeprom.</param>
        /// <param name="canModuleCountAddress">the address of where the number of can modules resides in eeprom</param>
        /// <param name="canModulesSize">the size of the total structure</param>
        /// <param name="canModulesAddress">the start address of the CAN module configuraiton</param>
        /// <param name="canModuleConfigurationSize">the size of the CAN modules configuration area</param>
        /// <param name="canModuleConfigurationAddress">the address of the CAN module configuration table in eeprom</param>
        void GetCanModuleEepromInformation(out byte[] eepromData, out int canModuleCountAddress, out int canModulesSize, out int canModulesAddress, out int canModuleConfigurationSize, out int canModuleConfigurationAddress);

        /// <summary>
        /// Each tuple holds four unsigned values describing a log or telemetry area in eeprom.
        /// </summary>
        List<Tuple<uint, uint, uint, uint>> GetLogTelemEepromInformation();

        /// <summary>
        /// Creates an object to show what can modules are defined in eeprom.
        /// </summary>
        /// <returns></returns>
        CanModuleConfigurationDefinition[] GetCanModuleConfiguration();

        /// <summary>
        /// Creates an object to show what can modules are defined in eeprom.
        /// </summary>
        /// <param name="data">byte array loaded from the unit</param>
        /// <returns></returns>
        CanModuleConfigurationDefinition[] GetCanModuleConfiguration(byte[] data);

        /// <summary>
        /// Converts the story of CAN Modules in the GUI to eeprom settings.
        /// </summary>
        /// <param name="canModuleConfiguration"></param>
        /// <returns></returns>
        byte[] GetCanModuleConfigurationAsByteArray(CanModuleConfigurationDefinition[] canModuleConfiguration);

        /// <summary>
        /// Extracts CAN channel settings from the CAN Modules and returns them as a collection of Available Channels.
        /// </summary>
        List<AvailableChannel> GetLoggedCanChannelsAsAvailableChannels();


    }
}
