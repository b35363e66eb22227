using System;
using Melmevo.Core;

namespace Melmevo.SetupApi
{
    internal static partial class Helper
    {
        /// <summary>
        /// The firmware version in the unit's version text.
        /// </summary>
        internal static Version GetMelmevoModuleFirmwareVersion(sbyte[] versionString) =>
            versionString.GetMelmevoModuleFirmwareVersion();
    }
}
