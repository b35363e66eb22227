/*
 * Reads a CanTran C source file on a BackgroundWorker thread and turns each row of its flash
 * signal-description array into a FullCAN object. Load skips lines until it finds the array
 * declaration. It then splits every later line with GetStringParts, checks the braces of the
 * initialiser row, decodes the hexadecimal identifier, length, flag and frame fields and the
 * decimal scaling fields, and adds the signal to a list. Reading stops at a terminator row or at
 * end of file, and the list is returned through DoWorkEventArgs.Result. A malformed row is
 * reported in a message box and skipped, and parsing carries on with the next line.
 */
namespace Melmevo.FileRoutines
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Threading;
    using System.Text;
    using System.Windows.Forms;
    using System.IO;
    using Melmevo.DataTypes.CAN;
    using DataFormats = Melmevo.DataTypes.CAN.DataFormats;

    class CANTranFiles
    {
        #region Private memebers
        BackgroundWorker bw;
        FileInfo file;
        /// <summary>
        /// Replaced with a new list at the start of each Load, so a run returns only the rows it
        /// read itself.
        /// </summary>
        List<FullCAN> CANSignals;
        #endregion
        #region Constructor
        internal CANTranFiles(BackgroundWorker bw, FileInfo file)
        {
            this.bw = bw;
            this.file = file;        
        }
        #endregion
        /// <summary>
        /// Runs as the DoWork handler on a worker thread. A failure to open the file is not caught
        /// here and reaches the worker's completion as e.Error, while errors in a single row are
        /// caught line by line.
        /// </summary>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
            using (TextReader textReader = new StreamReader(file.FullName))
            {
                CANSignals = new List<FullCAN>();
                string line;
                // Becomes true only once: after the declaration line is found, the else branch
                // that tests for it never runs again, so the declaration itself is never parsed as
                // a row.
                bool startFilling=false;
                while ((line = textReader.ReadLine()) != null)
                {
                    if (startFilling)
                    {
                        try
                        {
                            {
                                #region Line part split
                                string[] lineParts = GetStringParts(line);
                                // Lines that open with a block comment, blank lines (which give
                                // one empty part) and lines with fewer than eleven fields are
                                // passed over without any report.
                                if (!lineParts[0].Contains("/*") && lineParts.Length >= 11)
                                {
                                    #region Check the line is correct
                                    // A row must open its first field with '{' and close its
                                    // eleventh with '}'. A row with enough fields but without
                                    // these braces is reported as an invalid line.
                                    if ((lineParts[0].Contains("{") && lineParts[10].Contains("}")))
                                    {
                                        //Trim the line of unwanted defines                
                                        lineParts[0] = lineParts[0].Remove(lineParts[0].IndexOf('{'), 1);
                                        // Only the first '{' and the first '}' are removed,
                                        // leaving plain values that can be trimmed and parsed.
                                        lineParts[10] = lineParts[10].Remove(lineParts[10].IndexOf('}'), 1);
                                        // Field layout: 0 model, 1 frame byte, 2 identifier, 3 DLC
                                        // and output level, 4 flags, 5 start bit, 6 length, 7
                                        // scale, 8 offset, 9 minimum, 10 maximum. Any fields after
                                        // the eleventh are ignored.
                                        for (int i = 0; i < 11; i++)
                                        {
                                            lineParts[i] = lineParts[i].Trim();
                                        }
                                        //Process the individual components of the line and populate the FullCAN object
                                        FullCAN canSignal = new FullCAN();
                                        canSignal.DataBaseFullName = file.FullName;
                                        canSignal.Model = lineParts[0]; //The model
                                        // Parsed as hex. For example, 80000123 has the top bit
                                        // set, so the branch below stores identifier 0x123 with
                                        // extended format.
                                        canSignal.Identifier = Convert.ToUInt32(lineParts[2], 16);
                                        if ((canSignal.Identifier & 0x80000000) == 0x80000000) //the top bit marks an extended format identifier, so remove that bit.
                                        {
                                            canSignal.Identifier = canSignal.Identifier & 0X7FFFFFFF;
                                            canSignal.IdFormat = IdFormats.Extended;
                                        }
                                        else
                                        {
                                            canSignal.IdFormat = IdFormats.Standard;
                                        }
                                        //DLC and channel
                                        byte tempByte = Convert.ToByte(lineParts[3], 16);
                                        // Field 3 packs the DLC in its low nibble and the output
                                        // level in bits 4 to 6. For example, 0x38 gives DLC 8 and
                                        // level 3.
                                        canSignal.DLC = (byte)(tempByte & 0xF);
                                        canSignal.StartBit = Convert.ToByte(lineParts[5], 16);
                                        canSignal.Length = Convert.ToByte(lineParts[6], 16);
                                        // The terminator test runs after masking, so a raw
                                        // identifier of either FFFFFFFF or 7FFFFFFF qualifies. The
                                        // break leaves the whole read loop, so no later line is
                                        // parsed.
                                        if ((canSignal.Identifier == 0x7FFFFFFF) && (canSignal.DLC == 0xF) && (canSignal.StartBit == 0xFF) && (canSignal.Length == 0xFF))
                                        {
                                            break; //We have reached the end of the flash array
                                        }
                                        else
                                        {
                                            canSignal.CANTranOutputLevel = (byte)((tempByte >> 4) & 0x7);
                                        }

                                        // Bit 7 of the flags field selects the byte order: set
                                        // means MSB, clear means LSB.
                                        if ((Convert.ToByte(lineParts[4], 16) & 0x80) == 0x80)
                                        {
                                            canSignal.Endian = Endians.MSB;
                                        }
                                        else
                                        {
                                            canSignal.Endian = Endians.LSB;
                                        }
                                        //If intel then adjust the start bit                        
                                        if (canSignal.Endian == Endians.LSB)
                                        {
                                            int offset = (int)canSignal.StartBit;
                                            // Mirrors the byte index and keeps the bit position
                                            // within the byte. Start bit 3 (byte 0) becomes 56 + 3
                                            // = 59 (byte 7). Start bit 10 (byte 1, bit 2) becomes
                                            // 56 - 16 + 10 = 50 (byte 6, bit 2).
                                            offset = 56 - (offset / 8 * 16);
                                            offset = offset + canSignal.StartBit;
                                            canSignal.StartBit = (byte)offset;
                                        }
                                        //Data Format
                                        byte tempflags = Convert.ToByte(lineParts[4], 16);
                                        // Mask 0x63 keeps bits 0, 1, 5 and 6 and drops the endian
                                        // bit, so only the five listed values are accepted. Any
                                        // other value, such as 0x03, throws, and the row is
                                        // skipped with a message.
                                        tempflags = (byte)(tempflags & 0x63);
                                        switch (tempflags)
                                        {
                                            case 0x00://00000000
                                                {
                                                    canSignal.DataFormat = DataFormats.Signed;
                                                    break;
                                                }
                                            case 0x01://0000001
                                                {
                                                    canSignal.DataFormat = DataFormats.ASCII;
                                                    break;
                                                }
                                            case 0x02://0000010
                                                {
                                                    canSignal.DataFormat = DataFormats.Real;
                                                    break;
                                                }
                                            case 0x20://0100000
                                                {
                                                    canSignal.DataFormat = DataFormats.Unsigned;
                                                    break;
                                                }
                                            case 0x40://1000000
                                                {
                                                    canSignal.DataFormat = DataFormats.Always;
                                                    break;
                                                }
                                            default:
                                                {
                                                    throw new ArgumentException("Invalid data format in CanTran flags");
                                                }
                                        }
                                        //Process CANData Members
                                        canSignal.Scale = Convert.ToDouble(lineParts[7]);
                                        canSignal.Offset = Convert.ToDouble(lineParts[8]);
                                        canSignal.Minimum = Convert.ToDouble(lineParts[9]);
                                        canSignal.Maximum = Convert.ToDouble(lineParts[10]);
                                        //CAN Channel
                                        tempByte = 0;
                                        try
                                        {
                                            // When this field isn't hexadecimal, tempByte stays 0,
                                            // which decodes below as channel 0, priority 0 and
                                            // Continuous output.
                                            tempByte = Convert.ToByte(lineParts[1], 16);
                                        }
                                        catch (SystemException)
                                        {
                                            //The second field holds the units text, so the frame byte keeps its default
                                        }
                                        // Frame byte layout: bits 5-7 hold the channel, bits 3-4
                                        // the output type and bits 0-2 the priority. For example,
                                        // 0x29 gives channel 1, priority 1 and, since bits 3-4
                                        // equal 1, Stop output.
                                        canSignal.CANTranChannel = (CANTranChannels)(byte)((tempByte >> 5) & 0x7);
                                        canSignal.CANTranPriority = (CANTranPriorities)(tempByte & 0x7);
                                        tempByte = (byte)(tempByte >> 3);
                                        tempByte = (byte)(tempByte & 0x3);
                                        // Only the value 1 in bits 3-4 means Stop; the values 0, 2
                                        // and 3 all map to Continuous.
                                        canSignal.CANTranOutputType = tempByte == 0x01 ? CANTranOutputTypes.Stop : CANTranOutputTypes.Continuous;
                                        //add to the list of signals
                                        CANSignals.Add(canSignal);
                                    }
                                    else
                                    {
                                        // This is caught just below like every other row error, so
                                        // a message box appears and reading continues with the
                                        // next line.
                                        throw new ArgumentException("Invalid line in source file structure");
                                    }
                                    #endregion Check the line is correct
                                }
                                #endregion Line part split
                            }
                        }
                        catch (ArgumentException ex)
                        {
                            // A box is shown for each failing row, and none of them stops the
                            // load.
                            MessageBox.Show(ex.Message, "Parsing CanTran source - Argument Invalid");
                        }
                        catch (Exception ex)
                        {
                            // Catches errors that are not ArgumentException. Examples are a
                            // FormatException from a field that isn't valid hex or decimal, and an
                            // OverflowException from a value too large for its byte or uint
                            // target.
                            MessageBox.Show(ex.Message, "Parsing CanTran source - Unknown error");
                        }
                    }
                    else
                    {
                        //check the line we are reading..
                        if (line.Contains("struct _FL_SIGNAL_DESCRIPTION flash flSignalDescriptions[MAX_NUM_FL_SIGNAL_DESC]"))
                        {
                            //Start filling the objects
                            startFilling = !startFilling;
                        }
                    }
                }
                // If the marker line is absent or no row is valid, this is an empty list rather
                // than null.
                e.Result = CANSignals;
            }
        }
        /// <summary>
        /// Gets string parts from a CAN TRAN source file. Culture insensitive parser - accepts " to delimit commas in description strings.
        /// </summary>
        /// <param name="line">Line of text to process</param>
        /// <returns>String arry parts seperated using comma delimiter</returns>
        private string[] GetStringParts(string line)
        {
            List<string> parts = new List<string>();
            StringBuilder tempString = new StringBuilder();
            // Double quotes toggle this flag and are dropped from the output. While the flag is
            // set, commas are kept as text instead of splitting the line.
            bool inQuote = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (inQuote)
                {
                    if (line[i] == '"')
                    {
                        inQuote = false;
                    }
                    else
                    {
                        tempString.Append(line[i]);
                    }
                }
                else
                {
                    if (line[i] == '"')
                    {
                        inQuote = true;
                    }
                    else if (line[i] == ',')
                    {
                        // Each field is trimmed. For example, { M1, "a, b", 0x100 gives "{ M1",
                        // "a, b" and "0x100".
                        parts.Add(tempString.ToString().Trim());
                        tempString.Length = 0;
                    }
                    else
                    {
                        tempString.Append(line[i]);
                    }
                }
            }
            // The text after the last comma is always added, so the result has at least one
            // element even for an empty line. An unclosed quote puts the rest of the line into
            // this final field.
            parts.Add(tempString.ToString().Trim());
            return parts.ToArray();
        }
    }
}
