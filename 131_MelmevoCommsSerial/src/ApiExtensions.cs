/*
 * Turns raw serial API responses (an ok flag plus a byte list whose first byte is a status, with 1
 * meaning success) into typed results: available modules, active channels, live float readings,
 * revision, channel and module information, EEPROM contents, and write or set acknowledgements.
 * Each internal entry point checks the response with ResponseIsOk, either directly or through
 * When. GetAllDataSections then splits the bytes after the status byte into length-prefixed
 * sections. A private reader matches those sections, in order, against the flags that ToFlags
 * yields for the request, and returns None on any count or format mismatch. Live data and EEPROM
 * reads use their own framing instead of length-prefixed sections.
 */
using static Melmevo.FileRoutines.MelmevoDataFile.VbbFile;
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.Utilities;

namespace Melmevo.Comms.Serial
{
    using ChannelRequests = ComPort.ApiProtocol.ChannelRequests;
    using ChannelStatusBits = ComPort.ApiProtocol.ChannelStatusBits;
    using ModuleRequests = ComPort.ApiProtocol.ModuleRequests;
    using ResponseCode = ComPort.ApiProtocol.ResponseCode;

    public static class ApiExtensions
    {
        /// <summary>
        /// Returns false as soon as any entry has a false value; an empty array yields true.
        /// </summary>
        public static bool AllRequestsSuccessful(this (ChannelRequests status, bool value)[] @this)
        {
            var successful = true;
            foreach (var (channel, result) in @this.Where(i => !i.value))
            {
                successful = false;
                break;
            }
            return successful;
        }

        /// <summary>
        /// Each valid section is a module id followed by (channel index, status) byte pairs. The
        /// moduleId argument is not read; every returned tuple carries the id taken from its own
        /// section.
        /// </summary>
        internal static IEnumerable<(RecordId moduleId, List<(byte index, ChannelStatusBits status)> result)> ActiveChannels(this (bool ok, List<byte> data) response, RecordId moduleId)
        {
            // Sections with an even length or an undefined RecordId in their first byte are
            // dropped rather than failing the whole response.
            foreach (var ds in response.When(ResponseIsOk).GetAllDataSections().Where(ds => ds.ContainsValidModuleActiveChannelData()))
            {
                yield return ds.ModuleActiveChannelData();
            }
        }

        /// <summary>
        /// Each section must be exactly two bytes, [module id][response code]; other sections are
        /// skipped.
        /// </summary>
        internal static IEnumerable<(RecordId recordId, ResponseCode result)> AvailableModules(this (bool ok, List<byte> data) response)
        {
            foreach (var ds in response.When(ResponseIsOk).GetAllDataSections().Where(ds => ds.ContainsValidAvailableModule()))
            {
                yield return ((RecordId)ds[0], (ResponseCode)ds[1]);
            }
        }

        /// <summary>
        /// The payload after the status byte is one block per module: [module id][channel count][4
        /// bytes per channel].
        /// </summary>
        internal static IEnumerable<(RecordId moduleId, List<float> values)> GetLiveChannelData(this (bool ok, List<byte> data) response)
        {
            if (ResponseIsOk(response))
            {
                // Skip(1) removes the status byte that ResponseIsOk just checked.
                foreach (var moduleData in ExtractModuleLiveData(response.data.Skip(1).ToList()))
                {
                    yield return moduleData;
                }
            }
        }

        /// <summary>
        /// Only an exact three-byte reply [1][1][revision] succeeds; for example [1,1,7] gives
        /// (true, 7). Any other shape gives (false, 0).
        /// </summary>
        internal static (bool ok, byte revision) GetRevision(this (bool ok, List<byte> data) response)
        {
            return ResponseIsOk(response) && response.data.Count == 3 && response.data[1] == 1
                ? (true, response.data[2])
                : (false, (byte)0);
        }

        internal static (bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))
                ChannelInformation(this (bool ok, List<byte> data) response, ChannelRequests requiredInformation)
        {
            // If the response is not ok or the sections do not match the requested flags, the
            // tuple passed to Reduce is the result: empty strings, scale 1, offset 0, no status. A
            // successful read leaves unrequested fields at 0, so its scale is 0, not 1.
            return response.When(ResponseIsOk)
                .ReadChannelInformation(requiredInformation)
                .Reduce((false, ("", "", 1f, 0f, default(ChannelStatusBits), new byte[0])));
        }

        /// <summary>
        /// Returns one entry per channel on success; the failure value passed to Reduce is a
        /// single-element list, so callers cannot rely on its length equalling channelCount.
        /// </summary>
        internal static List<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))>
                ChannelInformation(this (bool ok, List<byte> data) response, ChannelRequests requiredInformation, int channelCount)
        {
            var channelsInformation = response.When(ResponseIsOk).ReadChannelsInformation(requiredInformation, channelCount);
            var failed = new List<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))>
            {
                (false, ("", "", 1f, 0f, default(ChannelStatusBits), new byte[0]))
            };
            return channelsInformation.Reduce(failed);
        }

        internal static IEnumerable<byte> EepromData(this (bool ok, List<byte> data) response)
        {
            // ReadEepromInformation gives null when When produced no value, and the
            // null-conditional then makes this method return null instead of an empty sequence.
            return response.When(ResponseIsOk).ReadEepromInformation()?.SelectMany(l => l);
        }

        /// <summary>
        /// Requests only the EepromSize flag; the fallback carries size -1, whereas a successful
        /// read that somehow lacked the section would keep the reader's initial 0.
        /// </summary>
        internal static (bool ok, short eepromSize) EepromSize(this (bool ok, List<byte> data) response)
        {
            return response.When(ResponseIsOk)
                .ReadModuleInformation(ModuleRequests.EepromSize)
                .Reduce((false, (default(ResponseCode), (ushort)0, 0, new Version(), (byte)0, (short)-1)))
                .ToEepromSize();
        }

        internal static bool IsEeepromWriteOk(this (bool ok, List<byte> data) response)
        {
            return response.When(ResponseIsOk).CheckAllEepromWriteResults();
        }

        /// <summary>
        /// The result is the Option from ToSetChannelInfoOk, which is None when the section count
        /// is not a whole multiple of the requested flags.
        /// </summary>
        internal static Option<(bool ok, (ChannelRequests status, bool value)[])> IsSetChannelInformationOk(
            this (bool ok, List<byte> data) response, ChannelRequests requiredInformation)
        {
            return response.When(ResponseIsOk).ToSetChannelInfoOk(requiredInformation);
        }

        /// <summary>
        /// Parses the same way as EepromSize but drops the eeprom size field from the result.
        /// </summary>
        internal static (bool ok, (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels))
                ModuleInformation(this (bool ok, List<byte> data) response, ModuleRequests requiredInformation)
        {
            return response.When(ResponseIsOk)
                .ReadModuleInformation(requiredInformation)
                .Reduce((false, (default(ResponseCode), (ushort)0, 0, new Version(), (byte)0, (short)-1)))
                .ToModuleInformationWithoutEepromSize();
        }

        /// <summary>
        /// Reads consecutive (index, status) byte pairs.
        /// </summary>
        private static List<(byte index, ChannelStatusBits status)> ActiveChannelData(this List<byte> @this)
        {
            var activeChannels = new List<(byte index, ChannelStatusBits status)>();
            // The bound Count - 1 makes sure a pair is complete; a trailing odd byte is ignored.
            // For example, [3,0x01,5] yields only (3, 0x01).
            for (var i = 0; i < @this.Count - 1;)
            {
                activeChannels.Add((@this[i++], (ChannelStatusBits)@this[i++]));
            }
            return activeChannels;
        }

        private static bool ContainsValidAvailableModule(this List<byte> @this)
        {
            return @this.Count == 2 && Enum.IsDefined(typeof(RecordId), @this[0]);
        }

        private static bool ContainsValidModuleActiveChannelData(this List<byte> @this)
        {
            return @this.Count % 2 == 1 && Enum.IsDefined(typeof(RecordId), @this[0]);
        }

        /// <summary>
        /// Splits the bytes into [length][payload] sections; for example [2,a,b,1,c] yields [a,b]
        /// then [c].
        /// </summary>
        private static IEnumerable<List<byte>> ExtractDataSection(this IList<byte> @this)
        {
            // The second condition stops at the first section whose declared length runs past the
            // end, so a truncated tail is silently dropped instead of yielding a short section.
            for (int index = 0; index < @this.Count && index + @this[index] < @this.Count; index += @this[index] + 1)
            {
                yield return @this.Skip(index + 1).Take(@this[index]).ToList();
            }
        }

        private static IEnumerable<(RecordId moduleId, List<float> values)> ExtractModuleLiveData(this IList<byte> @this)
        {
            // Continues only while a defined module id and its count byte are present and all
            // count*4 float bytes fit. For example, a 10-byte block [id,2,...8 bytes] passes
            // because 10 >= 0+2+2*4. The first unknown id or truncated block ends the sequence.
            for (var index = 0; index < @this.Count && Enum.IsDefined(typeof(RecordId), @this[index]) && index + 1 < @this.Count && @this.Count >= index + 2 + (@this[index + 1] * 4);)
            {
                var moduleId = (RecordId)@this[index++];
                var channelCount = @this[index++];
                var values = new List<float>(channelCount);
                // index advances 4 per channel, so after the inner loop it points at the next
                // module's id byte.
                for (var c = 0; c < channelCount; c++, index += 4)
                {
                    values.Add(@this.Skip(index).Take(4).ToList().AsFloat());
                }
                yield return (moduleId, values);
            }
        }

        /// <summary>
        /// Yields nothing when the Option is empty or its ok flag is false. skipFirstByte drops the
        /// status byte so that section parsing starts at the first length prefix.
        /// </summary>
        internal static IEnumerable<List<byte>> GetAllDataSections(this Option<(bool ok, List<byte> data)> option, bool skipFirstByte = true)
        {
            if (option is Some<(bool ok, List<byte> data)> some)
            {
                (bool ok, List<byte> data) response = some;
                if (response.ok)
                {
                    foreach (var dataSection in ExtractDataSection(response.data.Skip(skipFirstByte ? 1 : 0).ToList()))
                    {
                        yield return dataSection;
                    }
                }
            }
        }

        private static bool IsValidEepromRead((bool ok, List<byte> data) response)
        {
            return ResponseIsOk(response) && response.data[1] == 1 && (response.data[2] != response.data.Count - 2);
        }

        /// <summary>
        /// The first byte of the section is the module id; the rest is handed to ActiveChannelData
        /// as pairs.
        /// </summary>
        private static (RecordId moduleId, List<(byte index, ChannelStatusBits status)> result) ModuleActiveChannelData(this List<byte> @this)
        {
            return ((RecordId)@this[0], @this.Skip(1).ToList().ActiveChannelData());
        }

        /// <summary>
        /// Expects sections grouped channel by channel, each group holding one section per
        /// requested flag in ToFlags order.
        /// </summary>
        private static Option<List<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))>>
                ReadChannelsInformation(this Option<(bool ok, List<byte> data)> option, ChannelRequests requestedInformation, int channelCount)
        {
            if (option is Some<(bool ok, List<byte> data)>)
            {
                var requestArray = requestedInformation.ToFlags().Cast<ChannelRequests>().ToArray();
                var chunks = GetAllDataSections(option).ToList();
                // For example, Name|Units for 3 channels needs exactly 6 sections, and channel 1
                // uses sections 2 and 3. Any other count returns None.
                if (chunks.Count == requestArray.Length * channelCount)
                {
                    var channelInformation =
                        new List<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))>(channelCount);
                    for (var e = 0; e < channelCount; e++)
                    {
                        var info =
                            ExtractChannelInforamation(requestArray, chunks.Skip(e * requestArray.Length).Take(requestArray.Length).ToList());
                        if (info is Some<(bool ok, (string name, string units, float scale, float offset,
                            ChannelStatusBits channelStatus, byte[] extraConfigData))> some)
                        {
                            channelInformation.Add(some);
                        }
                        else
                        {
                            break;
                        }
                    }

                    // All-or-nothing: a failed channel breaks the loop, the count check fails, and
                    // None is returned instead of a partial list.
                    if (channelInformation.Count == channelCount)
                        return channelInformation;
                }
            }

            return None.Value;
        }

        /// <summary>
        /// skipFirstByteWhenReadingDataSections is forwarded to GetAllDataSections, so a caller can
        /// keep byte 0 as the first length prefix.
        /// </summary>
        private static Option<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits
            channelStatus, byte[] extraConfigData))> ReadChannelInformation(this Option<(bool ok, List<byte> data)> option,
            ChannelRequests requestedInformation, bool skipFirstByteWhenReadingDataSections = true)
        {
            if (option is Some<(bool ok, List<byte> data)>)
            {
                var requestArray = requestedInformation.ToFlags().Cast<ChannelRequests>().ToArray();
                return ExtractChannelInforamation(requestArray, GetAllDataSections(option, skipFirstByteWhenReadingDataSections).ToList());
            }
            else
            {
                return None.Value;
            }
        }

        /// <summary>
        /// Fills each field from the section at the same position as its flag, so the order of
        /// requiredInformation must match the order of the sections in the response.
        /// </summary>
        private static
            Option<(bool ok, (string name, string units, float scale, float offset, ChannelStatusBits channelStatus, byte[] extraConfigData))>
                ExtractChannelInforamation(ChannelRequests[] requiredInformation, List<List<byte>> dataSections)
        {
            // A section count different from the flag count returns None, leaving it to the
            // caller's fallback.
            if (dataSections.Count == requiredInformation.Length)
            {
                var name = "";
                var units = "";
                var scale = 0.0F;
                var offset = 0.0F;
                var status = ChannelStatusBits.None;
                var data = new byte[0];

                for (var i = 0; i < requiredInformation.Length; i++)
                {
                    switch (requiredInformation[i])
                    {
                        case ChannelRequests.Name:
                            name = dataSections[i].AsString();
                            break;
                        case ChannelRequests.Units:
                            units = dataSections[i].AsString();
                            break;
                        case ChannelRequests.Scale:
                            scale = dataSections[i].AsFloat();
                            break;
                        case ChannelRequests.Offset:
                            offset = dataSections[i].AsFloat();
                            break;
                        case ChannelRequests.Status:
                            // Status is taken from the first byte of its section.
                            status = (ChannelStatusBits)dataSections[i][0];
                            break;
                        case ChannelRequests.ExtraConfigInfo:
                            data = dataSections[i].ToArray();
                            break;
                        // All is a combined flag; reaching this case means ToFlags did not split
                        // it into single flags.
                        case ChannelRequests.All:
                            throw new ArgumentException($"ToFlags method should not return this value");
                    }
                }
                return (true, (name, units, scale, offset, status, data));
            }
            else
            {
                return None.Value;
            }
        }

        private static IEnumerable<List<byte>> ReadEepromInformation(this Option<(bool ok, List<byte> data)> option)
        {
            return option is Some<(bool ok, List<byte> data)> ? option.GetAllEeepromReadInformation() : null;
        }

        /// <summary>
        /// Parses the bytes after the status byte as a sequence of EEPROM read records.
        /// </summary>
        private static IEnumerable<List<byte>> GetAllEeepromReadInformation(this Option<(bool ok, List<byte> data)> option)
        {
            if (option is Some<(bool ok, List<byte> data)> some)
            {
                (bool ok, List<byte> data) response = some;
                if (response.ok)
                {
                    foreach (var dataSection in ExtractEepromReadInformation(response.data.Skip(1).ToList()))
                    {
                        yield return dataSection;
                    }
                }
            }
        }

        /// <summary>
        /// A length byte of 0 stands for 256, since a byte cannot hold 256 itself.
        /// </summary>
        private static int EepromReadPacketLength(byte data)
        {
            return data == 0 ? 256 : (int)data;
        }

        /// <summary>
        /// Records are laid out as [result][length][payload]; exactly one list is yielded per
        /// record header found.
        /// </summary>
        private static IEnumerable<List<byte>> ExtractEepromReadInformation(this IList<byte> @this)
        {
            for (int index = 0; index + 1 < @this.Count;)
            {
                var readLength = EepromReadPacketLength(@this[index + 1]);
                // A record contributes its payload only if its result byte is 1 and its payload
                // fits; otherwise it contributes an empty list, so in EepromData's flattened
                // output those bytes are just absent. For example, [1,3,a,b,c] yields [a,b,c].
                yield return index + 1 + readLength < @this.Count && @this[index] == 1
                    ? @this.Skip(index + 2).Take(readLength).ToList()
                    : new List<byte>();
                // The index moves past the declared record length even when the record failed or
                // was truncated, which keeps later records aligned.
                index += readLength + 2;
            }
        }

        /// <summary>
        /// The status byte at data[0] is not checked here; IsEeepromWriteOk filters the response
        /// through When(ResponseIsOk) first.
        /// </summary>
        private static bool CheckAllEepromWriteResults(this Option<(bool ok, List<byte> data)> option)
        {
            var success = false;
            if (option is Some<(bool ok, List<byte> data)> some)
            {
                (bool ok, List<byte> data) response = some;
                // An odd count means a status byte followed by whole [result][error] pairs.
                if (response.ok && response.data.Count % 2 == 1)
                {
                    success = true;
                    // Stops at the first failing pair. A reply of only the status byte has no
                    // pairs and counts as success. For example, [1,1,0,1,0] is true and
                    // [1,1,0,1,2] is false.
                    for (int e = 1; success && e < response.data.Count; e += 2)
                    {
                        success = CheckEepromWriteResult(response.data.Skip(e).Take(2).ToList());
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// A write pair succeeds only when it is exactly [1][0].
        /// </summary>
        private static bool CheckEepromWriteResult(List<byte> data) => data?.Count == 2 && data[0] == 1 && data[1] == 0;

        /// <summary>
        /// Every requested flag must have one section, in ToFlags order; fields not requested keep
        /// their initial values, such as Fail for active and 0 for eeprom size.
        /// </summary>
        private static Option<(bool ok, (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels, short eepromSize))>
                ReadModuleInformation(this Option<(bool ok, List<byte>)> option, ModuleRequests requestedInformation)
        {
            if (option is Some<(bool ok, List<byte> data)>)
            {
                var ok = false;
                var resultActive = ResponseCode.Fail;
                var resultChannels = (byte)0;
                var resultUnitType = (ushort)0;
                var resultSerialNumber = 0;
                short resultEepromSize = 0;
                var version = new Version();
                var dataSections = GetAllDataSections(option).ToList();
                var requestArray = requestedInformation.ToFlags().Cast<ModuleRequests>().ToArray();
                if (dataSections.Count == requestArray.Length)
                {
                    ok = true;

                    for (int i = 0; i < requestArray.Length; i++)
                    {
                        // Once a section fails validation, the remaining sections are skipped and
                        // None is returned.
                        if (!ok)
                        {
                            break;
                        }

                        switch (requestArray[i])
                        {
                            case ModuleRequests.Active:
                                if (dataSections[(int)i].Count == 1 && Enum.IsDefined(typeof(ResponseCode), dataSections[i][0]))
                                    resultActive = (ResponseCode)dataSections[i][0];
                                else
                                    ok = false;
                                break;
                            case ModuleRequests.ChannelCount:
                                if (dataSections[i].Count == 1)
                                    resultChannels = dataSections[i][0];
                                else
                                    ok = false;
                                break;
                            case ModuleRequests.SerialNumber:
                                resultSerialNumber = dataSections[i].AsInteger();
                                break;
                            case ModuleRequests.UnitType:
                                // Unit type is two bytes, high byte first; for example [0x12,0x34]
                                // gives 0x1234.
                                if (dataSections[i].Count == 2)
                                {
                                    resultUnitType = dataSections[i][0];
                                    resultUnitType <<= 8;
                                    resultUnitType |= dataSections[i][1];
                                }
                                else
                                    ok = false;
                                break;
                            case ModuleRequests.Version:
                                version = dataSections[i].AsVersion();
                                break;
                            case ModuleRequests.EepromSize:
                                {
                                    // The integer from AsInteger is narrowed to short, so values
                                    // outside the short range do not survive the cast.
                                    resultEepromSize = (short)dataSections[i].AsInteger();
                                }
                                break;
                            case ModuleRequests.AllExceptEepromSize:
                                throw new ArgumentException(
                                $"ToFlags method should not return this value");
                        }

                    }
                }
                if (ok)
                    return (true, (resultActive, resultUnitType, resultSerialNumber, version, resultChannels, resultEepromSize));
            }
            return None.Value;
        }

        /// <summary>
        /// A response is ok only when the transport flag is set, at least one byte arrived and the
        /// first byte, the status, is 1.
        /// </summary>
        internal static bool ResponseIsOk((bool ok, List<byte> data) response)
        {
            return response.ok && response.data.Count >= 1 && response.data[0] == 1;
        }

        /// <summary>
        /// Keeps the ok flag and only the eeprom size from the full module tuple.
        /// </summary>
        private static (bool ok, short eepromSize) ToEepromSize(
            this (bool ok, (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels, short eepromSize)) @this)
        {
            return (@this.ok, @this.Item2.eepromSize);
        }

        private static (bool ok, (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels)) ToModuleInformationWithoutEepromSize(
            this (bool ok,
                (ResponseCode active, ushort unitType, int serialNumber, Version version, byte channels, short eepromSize)) @this)
        {
            return (@this.ok, (@this.Item2.active, @this.Item2.unitType, @this.Item2.serialNumber, @this.Item2.version, @this.Item2.channels));
        }

        /// <summary>
        /// Each result pairs the requested flag with whether its section was exactly the single
        /// byte 1.
        /// </summary>
        private static Option<(bool ok, (ChannelRequests status, bool value)[])> ToSetChannelInfoOk(
            this Option<(bool ok, List<byte> data)> option, ChannelRequests requiredInformation)
        {
            if (option is Some<(bool ok, List<byte> data)>)
            {
                var requestedArray = requiredInformation.ToFlags().Cast<ChannelRequests>().ToArray();
                var dataSections = option.GetAllDataSections().ToList();
                // The count must be a positive whole multiple of the flag count; for example,
                // Name|Scale with 4 sections means 2 channels.
                if (dataSections.Count >= requestedArray.Length && dataSections.Count % requestedArray.Length == 0)
                {
                    var count = dataSections.Count / requestedArray.Length;
                    var checkResults = new(ChannelRequests status, bool value)[dataSections.Count];
                    for (int i = 0; i < count; i++)
                    {
                        for (int j = 0; j < requestedArray.Length; j++)
                        {
                            // Results are ordered channel by channel, so with two flags
                            // checkResults[3] is the second flag of the second channel.
                            checkResults[i * requestedArray.Length + j] = (requestedArray[j],
                                dataSections[i * requestedArray.Length + j].Count == 1 &&
                                dataSections[i * requestedArray.Length + j][0] == 1);
                        }
                    }

                    return (true, checkResults);
                }
            }

            return None.Value;
        }
    }
}
