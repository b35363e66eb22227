/*
 * Reads a logger file in two passes on a BackgroundWorker. A text pass walks the bracketed header,
 * channel units and comments sections. It gives each declared channel an index, a byte offset and
 * a size in dbnChannel, and creates the ParsedData lists that the Load flags ask for. A binary
 * pass then skips the bytes the text pass counted and reads fixed-length records framed by '$' and
 * CR LF, resynchronising after any record that fails the length, framing or checksum test.
 * Accepted records are decoded big-endian, channel by channel, and both passes update BytesRead,
 * whose setter reports whole-percent progress.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Melmevo.DataTypes;
using Melmevo.Global;
using Union = Melmevo.DataSource.Union;
using System.ComponentModel;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// One instance serves one file; the channel layout built by the text pass must exist before
    /// the binary pass runs, and Load runs both in that order.
    /// </summary>
    class dbnFiles
    {
        BackgroundWorker bw;
        FileInfo file;
        /// <summary>
        /// Channel layout: for each channel an index, a byte offset within the record payload and a
        /// size in bytes; the code treats an index of -1 as a channel not declared, and DataSize is
        /// the running payload length.
        /// </summary>
        dbnDataIndex dbnChannel;
        parsedData ParsedData;

        /// <summary>
        /// Running byte offset into the file, shared by both passes; the binary pass uses it to
        /// skip the header and to detect the end of the file.
        /// </summary>
        long bytesRead;
        double percentComplete;
        int oldPercent;
        /// <summary>
        /// Setting this recomputes percentComplete against file.Length and reports only when the
        /// whole percent rises; with a 2000-byte file, going from 490 to 500 bytes moves 24% to 25%
        /// and fires one report, while smaller steps inside 25% fire none.
        /// </summary>
        long BytesRead
        {
            get { return bytesRead; }
            set
            {
                bytesRead = value;
                percentComplete = bytesRead;
                percentComplete = (percentComplete / (double)file.Length) * 100;
                if ((int)percentComplete > oldPercent)
                {
                    bw.ReportProgress((int)percentComplete);
                    oldPercent = (int)percentComplete;
                }
            }
        }

        internal dbnFiles(BackgroundWorker bw, FileInfo file, parsedData ParsedData)
        {
            this.bw = bw;
            this.file = file;
            this.ParsedData = ParsedData;
            this.dbnChannel = new dbnDataIndex();
        }

        /// <summary>
        /// Entry point with the DoWork signature. The header is read as text in code page 1252, and
        /// the file is reopened as binary only when at least one channel was declared;
        /// FileShare.ReadWrite lets it open while other handles to the file are open for reading or
        /// writing.
        /// </summary>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            // Stays -1 when no [header] section is found, which skips the binary pass.
            int channelsFound = -1;
            BytesRead = 0;
            using (TextReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(1252)))
            {
                channelsFound = readFileSections(reader); //read header, capture activated channels, comments and units
            }
            if (channelsFound > 0)
            {
                using (BinaryReader reader = new BinaryReader(File.Open(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    readData(reader, channelsFound);
                    LoadMelmevoDataFile.CalculateLogRate(ParsedData);
                }
            }
        }

        /// <summary>
        /// Scans lines until [data] and returns the channel count from readHeader, or -1 without a
        /// header. Each section reader consumes lines until a bracketed one and hands that line
        /// back through its out parameter, and the checks below then run on it in sequence. So the
        /// order header, channel units, comments, data is followed in one pass. A marker handed
        /// back after its own check has already run is not rechecked, and the next read lands
        /// inside that section.
        /// </summary>
        private int readFileSections(TextReader reader)
        {
            int index = -1;
            string line = null;
            // 34 is the default model number; readComments switches it to 37 when a comment
            // mentions "mini".
            ParsedData.FileDetails.UnitModelNumber = 34;

            while ((line = reader.ReadLine()) != null)
            {
                // The 2 added per line stands for the CR LF terminator, which assumes CRLF endings
                // and one byte per character. The total, which includes the [data] line before the
                // break, is the byte count readData skips to reach the first record.
                BytesRead += (line.Length + 2);
                if (line.ToLower().Contains("[header]"))
                {
                    index = readHeader(reader, out line);
                }
                if (line.ToLower().Contains(@"[channel units]"))
                {
                    readUnits(reader, out line);
                }
                if (line.ToLower().Contains(@"[comments]"))
                {
                    readComments(reader, out line);
                }
                if (line.ToLower().Contains(@"[data]"))
                {
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Each non-empty line is taken as a name followed by a size in parentheses; the last
        /// character after '(' is removed before parsing. Known names fill their dbnChannel entry
        /// in declaration order, so offsets accumulate: SATS(1), TIME(3), LATITUDE(4) give offsets
        /// 0, 1 and 4 and a DataSize of 8. The count of assigned channels is returned when a line
        /// starting with '[' is read, and that line goes back to the caller.
        /// </summary>
        private int readHeader(TextReader reader, out string line)
        {
            int index = 0;
            int oldIndex = 0;
            line = null;
            // The first declared channel starts at offset zero.
            dbnChannel.DataSize = 0;

            while ((line = reader.ReadLine()) != null)
            {
                BytesRead += (line.Length + 2);
                if (line.TrimStart().StartsWith("["))
                {
                    return index;
                }
                if (line != "")
                {
                    string[] split = line.Split('(');
                    split[1] = split[1].Remove(split[1].Length - 1);
                    switch (split[0].ToUpper())
                    {
                        case "SATS":
                            if (dbnChannel.Satellites.index == -1)
                            {
                                dbnChannel.Satellites.index = index++;
                                dbnChannel.Satellites.position = dbnChannel.DataSize;
                                dbnChannel.Satellites.size = int.Parse(split[1]);
                                dbnChannel.DataSize += int.Parse(split[1]);
                                // The satellite byte also carries the DGPS, brake, WAV and RTK
                                // flags, so those lists are created together with Satellites.
                                if (ParsedData.SatellitesLoad)
                                {
                                    ParsedData.Satellites = new List<satellites>();
                                    ParsedData.DGPS = new List<status>();
                                    ParsedData.BrakeTrigger = new List<status>();
                                    ParsedData.WAVFile = new List<bool>();
                                    ParsedData.RTK = new List<status>();
                                }
                            }
                            break;
                        case "TIME":
                            if (dbnChannel.utcTime.index == -1)
                            {
                                dbnChannel.utcTime.index = index++;
                                dbnChannel.utcTime.position = dbnChannel.DataSize;
                                dbnChannel.utcTime.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.utcTime.size;
                                if (ParsedData.UTCTimeLoad)
                                {
                                    ParsedData.UTCTime = new List<time>();
                                }
                            }
                            break;
                        case "LATITUDE":
                            if (dbnChannel.latitude.index == -1)
                            {
                                dbnChannel.latitude.index = index++;
                                dbnChannel.latitude.position = dbnChannel.DataSize;
                                dbnChannel.latitude.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.latitude.size;
                                if (ParsedData.LatitudeLoad)
                                {
                                    ParsedData.LatitudeY_minutes = new List<latitude>();
                                }
                            }
                            break;
                        case "LONGITUDE":
                            if (dbnChannel.longitude.index == -1)
                            {
                                dbnChannel.longitude.index = index++;
                                dbnChannel.longitude.position = dbnChannel.DataSize;
                                dbnChannel.longitude.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.longitude.size;
                                if (ParsedData.LongitudeLoad)
                                {
                                    ParsedData.LongitudeX_minutes = new List<longitude>();
                                }
                            }
                            break;
                        case "VELOCITY":
                            if (dbnChannel.speed.index == -1)
                            {
                                dbnChannel.speed.index = index++;
                                dbnChannel.speed.position = dbnChannel.DataSize;
                                dbnChannel.speed.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.speed.size;
                                if (ParsedData.SpeedLoad)
                                {
                                    ParsedData.SpeedKmh = new List<speed>();
                                }
                            }
                            break;
                        case "HEADING":
                            if (dbnChannel.heading.index == -1)
                            {
                                dbnChannel.heading.index = index++;
                                dbnChannel.heading.position = dbnChannel.DataSize;
                                dbnChannel.heading.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.heading.size;
                                if (ParsedData.HeadingLoad)
                                {
                                    ParsedData.Heading = new List<heading>();
                                }
                            }
                            break;
                        case "HEIGHT":
                            if (dbnChannel.height.index == -1)
                            {
                                dbnChannel.height.index = index++;
                                dbnChannel.height.position = dbnChannel.DataSize;
                                dbnChannel.height.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.height.size;
                                if (ParsedData.HeightLoad)
                                {
                                    ParsedData.HeightM = new List<distance>();
                                }
                            }
                            break;
                        case "VERT_SPEED":
                            if (dbnChannel.verticalVelocity.index == -1)
                            {
                                dbnChannel.verticalVelocity.index = index++;
                                dbnChannel.verticalVelocity.position = dbnChannel.DataSize;
                                dbnChannel.verticalVelocity.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.verticalVelocity.size;
                                if (ParsedData.VerticalVelocityLoad)
                                {
                                    ParsedData.VerticalVelocityKmh = new List<speed>();
                                }
                            }
                            break;
                        // The checksum field takes space in the record so that later offsets stay
                        // right, but it gets no list; its bytes are covered only by the record
                        // check.
                        case "CHKSUM":
                            if (dbnChannel.checksum.index == -1)
                            {
                                dbnChannel.checksum.index = index++;
                                dbnChannel.checksum.position = dbnChannel.DataSize;
                                dbnChannel.checksum.size = int.Parse(split[1]);
                                dbnChannel.DataSize += dbnChannel.checksum.size;
                            }
                            break;
                        // Any other name is taken as a CAN channel.
                        default:
                            index = ProcessCANChannel(split, index);
                            break;
                    }
                    // The index did not advance when a known name was repeated after its entry was
                    // already assigned, so the repeat is handed to ProcessCANChannel. If the
                    // default branch already tried and found no free slot, this call finds none
                    // either.
                    if (oldIndex == index)
                    {
                        //channel in file is linked to in unit CAN channel i.e. "ECU SPEED [09,5F]"
                        index = ProcessCANChannel(split, index);
                    }
                    oldIndex = index;
                }
            }
            return index;
        }

        /// <summary>
        /// Puts the named channel in the first free slot of dbnChannel.can, with the next index and
        /// the current DataSize as its offset. Slots fill in order, and each one appends a
        /// ParsedData.CAN entry, so ParsedData.CAN[i] matches slot i; readUnits and
        /// extractChannelData rely on this. An empty name or a full slot array returns the count
        /// unchanged.
        /// </summary>
        private int ProcessCANChannel(string[] str, int channelsFound)
        {
            if (str[0] != "")
            {
                for (int i = 0; i < dbnChannel.can.Length; i++)
                {
                    if (dbnChannel.can[i].index == -1)
                    {
                        dbnChannel.can[i].index = channelsFound++;
                        dbnChannel.can[i].position = dbnChannel.DataSize;
                        dbnChannel.can[i].size = int.Parse(str[1]);
                        dbnChannel.DataSize += dbnChannel.can[i].size;

                        if (ParsedData.CANLoad)
                        {
                            // The first slot creates the list, so each file's CAN channels start
                            // in a fresh list.
                            if (i == 0)
                            {
                                ParsedData.CAN = new List<parsedCANData>();
                            }
                            ParsedData.CAN.Add(new parsedCANData(str[0], string.Empty));
                        }

                        break;
                    }
                }
            }
            return channelsFound;
        }

        /// <summary>
        /// Stores each non-empty line until any line containing '['. A comment that contains '['
        /// ends the section early and is handed back as the next marker.
        /// </summary>
        private void readComments(TextReader reader, out string line)
        {
            ParsedData.FileDetails.CommentsSection = new List<string>();
            line = null;

            while ((line = reader.ReadLine()) != null)
            {
                BytesRead += (line.Length + 2);
                if (line.Contains("["))
                {
                    return;
                }
                if (line != "")
                {
                    ParsedData.FileDetails.CommentsSection.Add(line);
                    if (line.ToLower().Contains("mini"))
                    {
                        ParsedData.FileDetails.UnitModelNumber = 37;
                    }
                }
            }
        }

        /// <summary>
        /// Gives each non-empty line, in order, to the next ParsedData.CAN entry as its Units, so
        /// units must be listed in the header's CAN channel order; lines beyond the CAN count are
        /// dropped.
        /// </summary>
        private void readUnits(TextReader reader, out string line)
        {
            int channelsFound = 0;
            line = null;

            while ((line = reader.ReadLine()) != null)
            {
                BytesRead += (line.Length + 2);
                if (line.Contains("["))
                {
                    return;
                }
                if (channelsFound < ParsedData.CAN.Count && line != "")
                {
                    ParsedData.CAN[channelsFound++].Units = line;
                }
            }
        }

        /// <summary>
        /// Accepts a record only when it is exactly DataSize bytes long (already including the 3
        /// frame bytes), starts with '$' (36), ends with CR (13) LF (10), and its inner bytes pass
        /// Checksum.Check. A short read at the end of the file fails the length test, and a
        /// CheckSumException counts as a failed check.
        /// </summary>
        private bool CheckDBNStringOK(byte[] data)
        {
            bool isDBNOK = false;
            if (data.Length == dbnChannel.DataSize && data[0] == 36 && data[data.Length - 2] == 13 && data[data.Length - 1] == 10)
            {
                // The bytes between '$' and CR LF, including any CHKSUM channel, are queued for
                // the check; an 11-byte record yields 8.
                Queue<byte> tempData = new Queue<byte>(data.Length - 3);
                for (int q = 1; q < data.Length - 2; q++)
                {
                    tempData.Enqueue(data[q]);

                }
                try
                {
                    isDBNOK = Checksum.Check(tempData, (uint)tempData.Count, 0x1024);
                }
                catch (CheckSumException)
                {
                    //if data is incorrect, then just remove the corrupt data.
                }
            }
            return isDBNOK;
        }

        /// <summary>
        /// Reads records from just past the [data] line until BytesRead reaches the file length,
        /// and decodes each record that passes CheckDBNStringOK. A failed record starts a
        /// byte-by-byte search for CR LF followed by '$'. The '$' and the next DataSize-1 bytes
        /// then form a new record, which is checked again, and bytes passed over are lost.
        /// </summary>
        private void readData(BinaryReader reader, int channelsFound)
        {
            bool moveOn = true;
            // The binary reader starts at offset 0, so the text pass's byte count is read and
            // discarded; this lands on the first record only if that count matches the header's
            // real length.
            reader.ReadBytes((int)BytesRead); // remove header
            // Records wrap the channel bytes in a leading '$' and a trailing CR LF, so a DataSize
            // of 8 gives 11-byte records.
            dbnChannel.DataSize += 3; //add padding around data
            try
            {
                while (BytesRead < file.Length)
                {
                    byte[] data = reader.ReadBytes(dbnChannel.DataSize);
                    BytesRead += dbnChannel.DataSize;
                    while (!CheckDBNStringOK(data))
                    {
                        // Reaching the file end mid-search drops the record, and the outer loop
                        // then ends because BytesRead is past the length.
                        if (BytesRead >= file.Length) //if end of data has been reached, then stop
                        {
                            moveOn = false;
                            break;
                        }
                        // During the search only data[0] is used, as a one-byte buffer; the whole
                        // array is replaced once a new record start is found.
                        data[0] = reader.ReadByte();
                        BytesRead += 1;
                        if (data[0] == 13 && BytesRead < file.Length) //new line has been detected!
                        {
                            data[0] = reader.ReadByte();
                            BytesRead += 1;
                            if (data[0] == 10 && BytesRead < file.Length)
                            {
                                data[0] = reader.ReadByte();
                                // A '$' after CR LF is taken as the next record start; it is kept,
                                // DataSize-1 more bytes are read, and DataSize is added to cover
                                // both.
                                if (data[0] == 36) //start data already read, so realign
                                {
                                    byte[] dataNew = reader.ReadBytes(dbnChannel.DataSize - 1);
                                    data = new byte[(dataNew.Length + 1)];
                                    data[0] = 36;
                                    for (int i = 0; i < dataNew.Length; i++)
                                    {
                                        data[i + 1] = dataNew[i];
                                    }
                                    BytesRead += dbnChannel.DataSize;
                                }
                                else
                                {
                                    // Any other byte after CR LF is skipped, and its count is
                                    // added here because the read above did not add one.
                                    BytesRead += 1;
                                }
                            }
                        }
                    }
                    if (moveOn)
                    {
                        extractChannelData(data);
                    }
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                // An ArgumentOutOfRangeException ends the load and keeps the records decoded so
                // far.
                return;
            }
        }

        /// <summary>
        /// Decodes one accepted record. Each channel's bytes sit at 1 + its offset, the 1 skipping
        /// the '$', and are assembled most significant byte first, so 0x01 0x2C gives 300. Each
        /// declared channel whose Load flag is set appends one value per record, which keeps those
        /// lists aligned by record, and LineCount counts the records.
        /// </summary>
        private void extractChannelData(byte[] data)
        {
            int temp;
            int counter;
            temporaryStorage extractedData = new temporaryStorage(32);
            ParsedData.FileDetails.LineCount++;

            if (dbnChannel.Satellites.index != -1)
            {
                if (ParsedData.SatellitesLoad)
                {
                    // The byte casts keep only the last byte of a longer field, since shifting a
                    // byte left by 8 and casting back gives 0.
                    extractedData.Satellites = (satellites)(byte)0;
                    for (counter = 0; counter < dbnChannel.Satellites.size; counter++)
                    {
                        extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites << 8);
                        extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites | data[1 + dbnChannel.Satellites.position + counter]);
                    }
                    // Bits in the satellite byte: 128 is DGPS, 64 is brake trigger, 32 is RTK.
                    // When bit 128 is set, bit 32 is instead a WAV marker and is cleared.
                    if (((byte)extractedData.Satellites & 128) == 128)
                    {
                        if (((byte)extractedData.Satellites & 32) == 32)
                        {
                            ParsedData.WAVFile.Add(true);
                            extractedData.statusFlags = (status)true;
                            ParsedData.DGPS.Add(extractedData.statusFlags);

                            extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites - 32);
                        }
                        else
                        {
                            ParsedData.WAVFile.Add(false);
                            extractedData.statusFlags = (status)true;
                            ParsedData.DGPS.Add(extractedData.statusFlags);
                        }

                        extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites - 128);
                    }
                    else
                    {
                        extractedData.statusFlags = (status)false;
                        ParsedData.DGPS.Add(extractedData.statusFlags);
                        ParsedData.WAVFile.Add(false);
                    }
                    // Trace for 0xE5 (229): bits 128 and 32 are set, so WAV and DGPS are true, and
                    // removing 32 and then 128 leaves 69. Bit 64 then marks the brake trigger and
                    // leaves 5. Bit 32 is clear, so RTK is false and 5 satellites are stored.
                    extractedData.statusFlags = (status)(((byte)extractedData.Satellites & 64) == 64);
                    ParsedData.BrakeTrigger.Add(extractedData.statusFlags);
                    if ((bool)extractedData.statusFlags)
                    {
                        extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites - 64);
                    }

                    // When bit 128 was set, bit 32 was already cleared as the WAV marker, so RTK
                    // reads false for such records.
                    extractedData.statusFlags = (status)(((byte)extractedData.Satellites & 32) == 32);
                    ParsedData.RTK.Add(extractedData.statusFlags);
                    if ((bool)extractedData.statusFlags)
                    {
                        extractedData.Satellites = (satellites)(byte)((byte)extractedData.Satellites - 32);
                    }

                    ParsedData.Satellites.Add(extractedData.Satellites);
                }
            }

            if (dbnChannel.utcTime.index != -1)
            {
                if (ParsedData.UTCTimeLoad)
                {
                    // Three bytes 0x12 0xD6 0x87 give 1234567, stored as 12345.67.
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.utcTime.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.utcTime.position + counter];
                    }
                    extractedData.UTC = (time)((double)temp / 100.0d);// is in hundreth of a second (minimum resolution 1sec)
                    ParsedData.UTCTime.Add(extractedData.UTC);
                }
            }

            if (dbnChannel.latitude.index != -1)
            {
                if (ParsedData.LatitudeLoad)
                {
                    // A 4-byte field with its top bit set comes out negative, because the shifts
                    // wrap in two's complement; shorter fields stay non-negative. With the
                    // division by 100000, 306000000 becomes 3060.0.
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.latitude.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.latitude.position + counter];
                    }
                    extractedData.Latitude = (latitude)((double)temp / 100000.0d);
                    ParsedData.LatitudeY_minutes.Add(extractedData.Latitude);
                }
            }

            if (dbnChannel.longitude.index != -1)
            {
                if (ParsedData.LongitudeLoad)
                {
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.longitude.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.longitude.position + counter];
                    }
                    // Same assembly and scaling as latitude, so a negative 4-byte value stays
                    // negative.
                    extractedData.Longitude = (longitude)((double)temp / 100000.0d);
                    ParsedData.LongitudeX_minutes.Add(extractedData.Longitude);
                }
            }
            if (dbnChannel.speed.index != -1)
            {
                if (ParsedData.SpeedLoad)
                {
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.speed.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.speed.position + counter];
                    }
                    extractedData.Speed = (speed)(temp / 100.0d);// is in km/h to 2 decimal places / can be m/s
                    ParsedData.SpeedKmh.Add(extractedData.Speed);
                }
            }
            if (dbnChannel.heading.index != -1)
            {
                if (ParsedData.HeadingLoad)
                {
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.heading.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.heading.position + counter];
                    }
                    extractedData.Heading = (heading)(temp / 100.0d);// is in degrees to 2 decimal places
                    ParsedData.Heading.Add(extractedData.Heading);
                }
            }
            if (dbnChannel.height.index != -1)
            {
                if (ParsedData.HeightLoad)
                {
                    temp = 0;
                    for (counter = 0; counter < dbnChannel.height.size; counter++)
                    {
                        temp <<= 8;
                        temp |= data[1 + dbnChannel.height.position + counter];
                    }
                    extractedData.Height = (distance)(temp / 100.0d); // is in metres to 2 decimal places
                    ParsedData.HeightM.Add(extractedData.Height);
                }
            }
            if (dbnChannel.verticalVelocity.index != -1)
            {
                if (ParsedData.VerticalVelocityLoad)
                {
                    // A short makes a 2-byte value signed: 0xFF 0x9C gives -100, which is -1.00
                    // before conversion.
                    short temp2 = 0;
                    for (counter = 0; counter < dbnChannel.verticalVelocity.size; counter++)
                    {
                        temp2 <<= 8;
                        temp2 |= data[1 + dbnChannel.verticalVelocity.position + counter];
                    }
                    extractedData.VerticalVelocity = (speed)(temp2 / 100.0d);// is in m/s to 2 decimal places
                    // Only the value divided by KMHtoMetresPerSecond() is stored; the unconverted
                    // value stays in extractedData.
                    ParsedData.VerticalVelocityKmh.Add((speed)((double)extractedData.VerticalVelocity / Melmevo.Global.Constants.Velocity.KMHtoMetresPerSecond()));
                }
            }
            // Slot i of dbnChannel.can feeds ParsedData.CAN[i], because ProcessCANChannel filled
            // both in the same order.
            if (ParsedData.CANLoad)
            {
                for (int i = 0; i < dbnChannel.can.Length; i++)
                {
                    if (dbnChannel.can[i].index != -1)
                    {
                        temp = 0;
                        for (counter = 0; counter < dbnChannel.can[i].size; counter++)
                        {
                            temp <<= 8;
                            temp |= data[1 + dbnChannel.can[i].position + counter];
                        }
                        // A 4-byte field is not scaled; its raw 32-bit pattern goes into Union and
                        // is read back from the data member.
                        if (dbnChannel.can[i].size == 4)
                        {
                            Union convert;
                            convert = new Union();
                            convert.temp = temp;
                            extractedData.CAN[i] = (canData)(double)convert.data;
                        }
                        else
                        {
                            // Other sizes treat values above 32767 as negative 16-bit numbers and
                            // then divide by 100, so 0xFF38 (65336) becomes -200 and then -2.00.
                            if (temp > 32767) //if 2 byte signed, then convert
                            {
                                temp -= 65536;
                            }
                            extractedData.CAN[i] = (canData)(temp / 100.0d);
                        }

                        ParsedData.CAN[i].Data.Add(extractedData.CAN[i]);
                    }
                }
            }
        }
    }
}
