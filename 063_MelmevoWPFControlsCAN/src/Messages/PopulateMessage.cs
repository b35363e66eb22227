/*
 * Sends a list of signal wrappers to one target control by storing the list as a property under
 * that control's key name.
 */
using System.Collections.Generic;
using Melmevo.WPF.Controls.CAN.Enums;

namespace Melmevo.WPF.Controls.CAN.Messages
{
    public class PopulateMessage : MessagePropertiesBase
    {
        public static class ControlKeyNames
        {
            public const string NotSupported = "NotSupported";
            public const string CanMessageExplorer = "Explorer";
            public const string MelmevoModules = "Module";
            public const string VehicleDatabase = "VehicleDb";
        }

        /// <summary>
        /// Indexed by the integer value of ControlKeys, so this order must match the enum; for
        /// example, a value of 1 picks "Explorer".
        /// </summary>
        private static readonly string[] KeyArray = new[]
        {
            ControlKeyNames.NotSupported,
            ControlKeyNames.CanMessageExplorer,
            ControlKeyNames.MelmevoModules,
            ControlKeyNames.VehicleDatabase
        };
        
        private PopulateMessage(ControlKeys controlKey,
            List<PathedCanSignalWrapper> pathedCanSignalWrappers)
        {
            // A ControlKeys value outside 0 to 3 throws IndexOutOfRangeException here.
            var key = KeyArray[(int) controlKey];
            SetProperty(key, pathedCanSignalWrappers);
        }

        /// <summary>
        /// Must contain key &amp; list of Wrappers
        /// </summary>
        public static PopulateMessage Create(ControlKeys targetControlKey,
            List<PathedCanSignalWrapper> signals)
            => new(targetControlKey, signals);
    }
}
