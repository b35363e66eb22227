/*
 * Reads CAN signal definitions from a VCI text file on a background worker. Load walks the file
 * line by line; each line not starting with '{' is taken as a signal name, and ReadCANSignal then
 * takes the next ten lines from the same reader as that signal's fields. Signals whose fields all
 * parse are collected and returned as the worker result.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

namespace Melmevo.FileRoutines
{
    internal class vciFiles
    {
        private BackgroundWorker bw;
        private FileInfo file;
        private List<Melmevo.DataTypes.CAN.FullCAN> CANSignals;

        internal vciFiles(BackgroundWorker bw, FileInfo file)
        {
            this.bw = bw;
            this.file = file;
        }

        internal void Load(object sender, DoWorkEventArgs e)
        {
            // Fixing the culture to en-GB makes Double.Parse read '.' as the decimal separator
            // whatever the machine's settings are.
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            

            string tempString = string.Empty;

            using (TextReader tr = new StreamReader(file.FullName))
            {
                CANSignals = new List<DataTypes.CAN.FullCAN>();
                DataTypes.CAN.FullCAN CANSignal = new DataTypes.CAN.FullCAN();

                tempString = file.FullName;

                string temp;

                while ((temp = tr.ReadLine()) != null)
                {
                    // Lines starting with '{' are skipped. Because ReadCANSignal reads ahead on
                    // the same reader, the loop resumes after the lines it used, even when parsing
                    // stopped part way.
                    if (!temp.StartsWith("{"))
                    {
                        CANSignal = new DataTypes.CAN.FullCAN();
                        CANSignal.DataBaseFullName = tempString;
                        // A signal is added only when all ten fields parsed; each one records the
                        // file's full path as its database name.
                        if (ReadCANSignal(ref CANSignal, tr, temp))
                            CANSignals.Add(CANSignal);
                    }
                }

                e.Result = CANSignals;
            }
        }

        private Boolean ReadCANSignal(ref Melmevo.DataTypes.CAN.FullCAN signal, TextReader reader, string name)
        {
            Boolean Success = false;
            
            // try to parse our line and return false if not
            try
            {


                // Lines that begin with \viewkind4 or \par keep only the text from the first space
                // on, the space included.
                if (name.StartsWith(@"\viewkind4") || name.StartsWith("\\par"))
                    name = name.Substring(name.IndexOf(" "));

                signal.Name = name;
                for (int i = 1; i <= 10; i++)
                {
                    string readname = reader.ReadLine();

                    if (readname.StartsWith(@"\viewkind4") || readname.StartsWith("\\par"))
                        readname = readname.Substring(readname.IndexOf(" "));

                    Int32 temp32;
                    switch (i)
                    {
                        case 1:
                            // Bit 31 of the identifier flags the extended format and is then
                            // masked off: 0x80000123 becomes Extended with identifier 0x123, while
                            // 0x123 stays Standard.
                            signal.Identifier = UInt32.Parse(readname);
                            if ((signal.Identifier & 0x80000000) == 0x80000000)
                            {
                                signal.IdFormat = Melmevo.DataTypes.CAN.IdFormats.Extended;
                                signal.Identifier = signal.Identifier & 0x7FFFFFFF;
                            }
                            else
                                signal.IdFormat = Melmevo.DataTypes.CAN.IdFormats.Standard;
                            break;
                        case 2:
                            signal.Units = readname;
                            break;
                        case 3:
                            signal.StartBit = Byte.Parse(readname);
                            break;
                        case 4:
                            signal.Length = Byte.Parse(readname);
                            break;
                        case 5:
                            signal.Offset = Double.Parse(readname);
                            break;
                        case 6:
                            signal.Scale = Double.Parse(readname);
                            break;
                        case 7:
                            signal.Maximum = Double.Parse(readname);
                            break;
                        case 8:
                            signal.Minimum = Double.Parse(readname);
                            break;
                        case 9:
                            signal.DataFormat = (Melmevo.DataTypes.CAN.DataFormats)Enum.Parse(typeof(Melmevo.DataTypes.CAN.DataFormats), readname);
                            break;
                        case 10:
                            signal.Endian = (Melmevo.DataTypes.CAN.Endians)Enum.Parse(typeof(Melmevo.DataTypes.CAN.Endians), readname);
                            // Intel start bits are remapped as 56 - (StartBit / 8) * 16 + StartBit
                            // with integer division; StartBit 10 gives 56 - 16 + 10 = 50, and
                            // StartBit 0 gives 56.
                            if (signal.Endian == Melmevo.DataTypes.CAN.Endians.Intel)
                            {
                                temp32 = signal.StartBit;
                                temp32 = 56 - temp32 / 8 * 16;
                                temp32 += (Byte)signal.StartBit;
                                signal.StartBit = (Byte)temp32;
                            }
                            // Success is set only after the tenth field, so a parse error, or a
                            // missing line that leaves readname null, throws into the empty catch
                            // and the method returns false.
                            Success = true;
                            break;
                    }
                }
            }
            catch
            {
            }

            return Success;
        }
    }
}
