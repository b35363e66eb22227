using System;
using System.Runtime.InteropServices;
using Melmevo.Core;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The two private doubles still take the first 16 bytes of this 43-byte record, so removing or
    /// reordering them would shift every later field.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, Size = 43)]
    public struct AnalogueDefinition
    {
        /// <summary>
        /// Scale: Input Value * Scale + Offset = Output Value
        /// </summary>
        private Double CalibrationScale;

        /// <summary>
        /// Offset: Input Value * Scale + Offset = Output Value
        /// </summary>
        private Double CalibrationOffset;

        /// <summary>
        /// CanVci analouge channels Definition
        /// </summary>
        public ChannelScaleOffsetDefinition SiScaleOffset;

        /// <summary>
        /// To store name of anaolouge sensor
        /// </summary>
        public StringTenBytes Name;

        /// <summary>
        /// To store units of anaolouge sensor
        /// </summary>
        public StringNineBytes Units;             
    }
}
