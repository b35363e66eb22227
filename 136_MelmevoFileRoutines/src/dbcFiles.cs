/*
 * Reads a text CAN database on a BackgroundWorker thread and returns the signals it defines as a
 * List<FullCAN> in the worker's result. Lines are read one at a time. A BO_ line sets the current
 * message's identifier, name and DLC. Each later SG_ line becomes a signal that carries those
 * message values, and a SIG_VALTYPE_ line marks a matching signal as float or double. Progress
 * comes from a running byte count in the BytesRead setter, which calls ReportProgress, so the
 * worker passed in must have progress reporting enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using Melmevo.DataTypes.CAN;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// This is the dbcFiles class.  This class is used for loading .DBC files containing CAN definitions
    /// </summary>
    internal class dbcFiles
    {
        BackgroundWorker bw;
        FileInfo file;
        List<FullCAN> CANSignals;
        long bytesRead;

        /// <summary>
        /// This function is used to record the total number of bytes read in the .dbc file
        /// </summary>
        private long BytesRead
        {
            get
            {
                return bytesRead;
            }

            // Each assignment turns the running byte count into a percentage of file.Length and
            // reports it only when the whole-number part rises. For a 2000-byte file, 30 bytes
            // gives 1.5, reported as 1; 10 more bytes gives 2.0, reported as 2.
            set
            {
                //Work out percentage of file read
                bytesRead = value;
                percentComplete = bytesRead;
                percentComplete = (percentComplete / file.Length) * 100.0;

                if ((int)percentComplete > oldPercent)
                {
                    //Update background worker progress
                    bw.ReportProgress((int)percentComplete);
                    oldPercent = (int)percentComplete;
                }
            }
        }
        double percentComplete;
        /// <summary>
        /// Holds the last whole percent reported. It starts at 0, so nothing is reported until 1%
        /// is reached.
        /// </summary>
        int oldPercent;

        /// <summary>
        /// This is the initialiser for the dbcFiles class.  This function initialises local variables
        /// </summary>
        /// <param name="bw">This parameter is the BackgroundWorker class being used to load the file</param>
        /// <param name="file">This parameter is the FileInfo class containing file information</param>
        internal dbcFiles(BackgroundWorker bw, FileInfo file)
        {
            //Store local variables
            this.bw = bw;
            this.file = file;
        }

        /// <summary>
        /// This function is used to load the specified .dbc file.  The loaded CAN signals are passed back
        /// to the BackgroundWorker as its result.
        /// </summary>
        /// <param name="sender">This parameter references the BackgroundWorker class</param>
        /// <param name="e">This parameter provides arguments used for the thread</param>
        internal void Load(object sender, DoWorkEventArgs e)
        {
            //Generate extension
            String extension = file.Extension.ToUpper();

            //Initialise CAN Signals list to empty
            CANSignals = new List<FullCAN>();
            // These hold the values from the latest BO_ line, and every SG_ line after it is given
            // them until the next BO_ line.
            String dataBaseName = String.Empty;
            String messageName = String.Empty;
            uint messageId = 0;
            byte messageDlc = 0;
            // Stays false until the first BO_ line, so any lines before a message are ignored.
            // Once set, it is never cleared.
            bool messageFound = false;

            //Set culture to UK English
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");

            using (TextReader reader = new StreamReader(file.FullName, Encoding.GetEncoding(1252)))
            {
                String lineInFile = null;
                dataBaseName = file.FullName;

                while ((lineInFile = reader.ReadLine()) != null)
                {
                    lineInFile = lineInFile.TrimStart(' ');
                    // Adds the trimmed line plus two bytes for a CR LF pair, so the leading spaces
                    // removed above are not counted.
                    BytesRead += lineInFile.Length + 2;

                    // For example, "BO_ 256 Speed: 8 Node" gives identifier 256 from the text
                    // before the first space and the name "Speed" up to the colon. It then skips
                    // the colon and one space and reads a DLC of 8 up to the next space.
                    if (lineInFile.StartsWith("BO_ "))
                    {
                        //Message definition: identifier, name and DLC
                        lineInFile = lineInFile.Remove(0, 4);
                        messageId = Convert.ToUInt32(lineInFile.Substring(0, lineInFile.IndexOf(' ')));
                        lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(' ') + 1);
                        messageName = lineInFile.Substring(0, lineInFile.IndexOf(':'));
                        lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(':') + 2);
                        messageDlc = Convert.ToByte(lineInFile.Substring(0, lineInFile.IndexOf(' ')));
                        if (messageDlc > 8)
                        {
                            messageDlc = 8;
                        }
                        messageFound = true;
                    }
                    else if (messageFound)
                    {
                        // An exception while parsing an SG_ line is caught here. Because Add is
                        // the last step, that signal is simply left out of the list.
                        try
                        {
                            if (lineInFile.StartsWith("SG_"))
                            {
                                //Signal definition belonging to the last message read
                                FullCAN tempSignal = new FullCAN();
                                tempSignal.Group = messageName;
                                tempSignal.DataBaseFullName = dataBaseName;
                                // The low 29 bits are the identifier and bit 31 marks an extended
                                // frame, so 0x80000100 becomes identifier 0x100 with EXTENDED
                                // format.
                                tempSignal.Identifier = messageId & 0x1fffffffu;
                                tempSignal.IdFormat = ((messageId & 0x80000000u) == 0x80000000u) ? IdFormats.EXTENDED : IdFormats.STANDARD;
                                tempSignal.DLC = messageDlc;

                                // For "SG_ Speed : 7|16@0+ (0.01,0) [0|655.35] 'km/h'", removing
                                // "SG_ " and the name up to the colon leaves "7|16@0+ ...". This
                                // gives a start bit of 7 and a length of 16, then the character
                                // after '@' chooses the byte order.
                                lineInFile = lineInFile.Remove(0, 4);
                                tempSignal.Name = lineInFile.Substring(0, lineInFile.IndexOf(':'));
                                lineInFile = lineInFile.Remove(0, tempSignal.Name.Length + 1);
                                tempSignal.Name = tempSignal.Name.Trim();
                                lineInFile = lineInFile.TrimStart(' ');

                                tempSignal.StartBit = Convert.ToByte(lineInFile.Substring(0, lineInFile.IndexOf('|')));
                                lineInFile = lineInFile.Remove(0, lineInFile.IndexOf('|') + 1);
                                tempSignal.Length = Convert.ToByte(lineInFile.Substring(0, lineInFile.IndexOf('@')));
                                lineInFile = lineInFile.Remove(0, lineInFile.IndexOf('@') + 1);

                                if (lineInFile.StartsWith("1"))
                                {
                                    tempSignal.Endian = Endians.LITTLE;
                                }
                                else
                                {
                                    tempSignal.Endian = Endians.BIG;
                                    // For a big-endian signal the start bit is moved once per
                                    // remaining bit: it counts down within a byte and jumps 16 at
                                    // a byte boundary. With start 7 and length 16, the 15 steps go
                                    // from 7 down to 0, jump to 15, and end at 8.
                                    byte startBit = tempSignal.StartBit;
                                    byte bitsLeft = tempSignal.Length;
                                    while (--bitsLeft > 0)
                                    {
                                        if (startBit % 8 == 0)
                                        {
                                            startBit += 16;
                                        }
                                        startBit--;
                                    }
                                    tempSignal.StartBit = startBit;
                                }
                                lineInFile = lineInFile.Remove(0, 1);

                                // A '-' after the byte-order digit marks a signed signal; '+' or
                                // any other character gives unsigned.
                                if (lineInFile.StartsWith("-"))
                                {
                                    tempSignal.DataFormat = DataFormats.SIGNED;
                                }
                                else
                                {
                                    tempSignal.DataFormat = DataFormats.UNSIGNED;
                                }
                                lineInFile = lineInFile.Remove(0, 1);
                                lineInFile = lineInFile.TrimStart(' ');

                                //(scale,offset)
                                if (lineInFile.StartsWith("("))
                                {
                                    lineInFile = lineInFile.Remove(0, 1);
                                    // "(0.01,0)" gives a scale of 0.01 and an offset of 0. Each
                                    // optional group is read only when its opening character comes
                                    // first, so a missing group leaves the FullCAN value as it
                                    // was.
                                    tempSignal.Scale = Convert.ToDouble(lineInFile.Substring(0, lineInFile.IndexOf(',')));
                                    lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(',') + 1);
                                    tempSignal.Offset = Convert.ToDouble(lineInFile.Substring(0, lineInFile.IndexOf(')')));
                                    lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(')') + 1);
                                    lineInFile = lineInFile.TrimStart(' ');
                                }

                                //[minimum|maximum]
                                if (lineInFile.StartsWith("["))
                                {
                                    lineInFile = lineInFile.Remove(0, 1);
                                    // "[0|655.35]" gives a minimum of 0 and a maximum of 655.35.
                                    tempSignal.Minimum = Convert.ToDouble(lineInFile.Substring(0, lineInFile.IndexOf('|')));
                                    lineInFile = lineInFile.Remove(0, lineInFile.IndexOf('|') + 1);
                                    tempSignal.Maximum = Convert.ToDouble(lineInFile.Substring(0, lineInFile.IndexOf(']')));
                                    lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(']') + 1);
                                    lineInFile = lineInFile.TrimStart(' ');
                                }

                                //"units"
                                if (lineInFile.StartsWith("\""))
                                {
                                    lineInFile = lineInFile.Remove(0, 1);
                                    // The units are the text up to the closing quote, such as
                                    // km/h. If there is no closing quote, an exception is thrown
                                    // and the catch leaves the signal out.
                                    tempSignal.Units = lineInFile.Substring(0, lineInFile.IndexOf("\""));
                                }

                                //Add the collected data to the list of CAN signals.
                                CANSignals.Add(tempSignal);
                            }
                        }
                        catch
                        {
                        }

                        // This check is outside the try, so an exception while parsing a
                        // SIG_VALTYPE_ line ends Load and reaches the worker's completion as
                        // e.Error.
                        if (lineInFile.StartsWith("SIG_VALTYPE_"))
                        {
                            //Floating point signal type for an already read signal
                            lineInFile = lineInFile.Remove(0, 12);
                            lineInFile = lineInFile.TrimStart(' ');
                            // "SIG_VALTYPE_ 256 Speed : 1;" gives message 256 and name Speed. The
                            // text after the colon is tested for '1' (float) before '2' (double),
                            // and any other value leaves the format unchanged.
                            messageId = Convert.ToUInt32(lineInFile.Substring(0, lineInFile.IndexOf(' ')));
                            lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(' ') + 1);
                            String signalName = lineInFile.Substring(0, lineInFile.IndexOf(':'));
                            signalName = signalName.Trim();
                            lineInFile = lineInFile.Remove(0, lineInFile.IndexOf(':') + 1);

                            foreach (FullCAN signal in CANSignals)
                            {
                                // The extended bit removed when the signal was stored is added
                                // back, so the comparison uses the identifier as written in the
                                // file. Only the first signal that matches both identifier and
                                // name is changed.
                                uint signalId = signal.Identifier;
                                if (signal.IdFormat == IdFormats.EXTENDED)
                                {
                                    signalId |= 0x80000000u;
                                }

                                if ((signalId == messageId) && (signal.Name == signalName))
                                {
                                    if (lineInFile.Contains("1"))
                                    {
                                        signal.DataFormat = DataFormats.FLOAT;
                                    }
                                    else if (lineInFile.Contains("2"))
                                    {
                                        signal.DataFormat = DataFormats.DOUBLE;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            // The list reaches the worker's RunWorkerCompleted handler as e.Result.
            e.Result = CANSignals;
        }
    }
}
