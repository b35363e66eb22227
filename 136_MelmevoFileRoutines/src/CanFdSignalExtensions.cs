/*
 * Turns a parsed CAN FD database file into a flat list of signal descriptors, one for each signal
 * of each message. Message-level values such as ID, size, name and extended flag are copied onto
 * every signal of that message. The file's "VFrameFormat" attribute definition supplies a default
 * ID format, and a message's own "VFrameFormat" value can override it. Motorola start bits are
 * moved from the MSB to the LSB position by MotorolaMsbToLsb; Intel start bits pass through
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataSource;
using Melmevo.DataSource.CanFd;
using Melmevo.DataSource.CanFd.Interfaces;

namespace Melmevo.FileRoutines
{
    public static class CanFdSignalExtensions
    {
        /// <summary>
        /// Used by MotorolaMsbToLsb to spot byte boundaries, where start bit % 8 == 0.
        /// </summary>
        private const int BitsInByte = 8;

        public static List<CanFdFullSignal> ToCanFdFullSignals(this ICanFdFile canFdFile)
        {
            var channels = new List<CanFdFullSignal>();

            // A null result means the file defines no "VFrameFormat" attribute, so dbcDefault
            // falls back to StandardCan.
            var vFrameFormat = canFdFile.MessageAttributes.FirstOrDefault(a => string.Equals(a.Name, "VFrameFormat"));
            var dbcDefault = vFrameFormat?.Default.ToIdFormat() ?? IdFormatType.StandardCan;
            foreach (var message in canFdFile.Messages)
            {
                // A message's attribute value is parsed as an integer index into the file-level
                // definition's values. A non-numeric value makes int.Parse throw, and an index
                // outside DefinitionValues throws as well. If the message has the attribute but
                // the file has no definition, the file default is used.
                var messageFormat = message.Attributes?.Any(a => string.Equals(a.Name, "VFrameFormat")) ==  true
                    ? vFrameFormat?.DefinitionValues[int.Parse(message.Attributes.First(a => string.Equals(a.Name, "VFrameFormat")).Value)].ToIdFormat() ??
                      dbcDefault
                    : dbcDefault;

                foreach (var signal in message.Signals)
                {
                    // Contains is case-sensitive and "M" is tested first, so an indicator holding
                    // both letters is classed as Multiplexer. The double-to-float casts can lose
                    // precision.
                    var canData = new CanFdFullSignal
                                      {
                                          ByteOrder = signal.ByteOrder,
                                          Name = signal.SignalName,
                                          Offset = (float)signal.Offset,
                                          DataFormat = signal.ValueType,
                                          DataLengthCode = message.MessageSize,
                                          Group = message.MessageName,
                                          Identifier = message.MessageId,
                                          IsExtended = message.IsExtended,
                                          Length = signal.SignalSize,
                                          Maximum = (float)signal.Maximum,
                                          Minimum = (float)signal.Minimum,
                                          Multiplexor = signal.MultiplexerSwitchValue,
                                          MultiplexorType = signal.MultiplexerIndicator.Contains("M")
                                                                ? MultiplexorType.Multiplexer
                                                                : signal.MultiplexerIndicator.Contains("m")
                                                                      ? MultiplexorType.Multiplexed
                                                                      : MultiplexorType.None,
                                          OriginalStartBit = signal.StartBit,
                                          Scale = (float)signal.Factor,
                                          StartBit = signal.MotorolaMsbToLsb(),
                                          Units = signal.Unit,
                                          IdFormat = messageFormat
                                      };
                    channels.Add(canData);
                }
            }

            return channels;
        }

        /// <summary>
        /// Walks from the Motorola MSB toward the LSB, one bit per remaining bit of length. At each
        /// byte's lowest bit it jumps to the top bit of the next byte. Example: start 7, length 16
        /// steps down 7→0, then 0+16-1=15, then down to 8, so the result is 8. A length of 0 or 1
        /// leaves the start bit unchanged.
        /// </summary>
        private static uint MotorolaMsbToLsb(this ICanFdSignal signal)
        {
            if (signal.ByteOrder == ByteOrder.Intel)
                return signal.StartBit;
            int startBit = (int)signal.StartBit;
            int length = (int)signal.SignalSize;
            while (--length > 0)
            {
                if (startBit % BitsInByte == 0)
                    startBit += 2 * BitsInByte;
                startBit -= 1;
            }
            return (uint)startBit;
        }
    }
}
