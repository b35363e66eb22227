// Stand-in for a VBOX unit (a device) on a pseudo-terminal: the console start.
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace VBoxUnit
{
    public static class Program
    {
        /// <summary>
        /// VBoxUnit.exe unitType(hex) subType serialNumber [settings.bin] [--link /dev/ttyUSBn] [--can]:
        /// prints the port name (with --can the line is a CAN adapter with the unit on its bus), answers until its input ends, then writes the settings memory
        /// back to the file when one was given. An input line "vbox mask(hex) field..." sends one message of the standard
        /// channels the mask names, with the raw fields given (Unit.VBoxMessage).
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("VBoxUnit unitType(hex) subType serialNumber [settings.bin] [--link /dev/ttyUSBn] [--can]");
                return 1;
            }

            byte unitType = byte.Parse(args[0], NumberStyles.HexNumber);
            char subType = args[1][0];
            int serialNumber = int.Parse(args[2]);
            string file = null;
            string link = null;
            bool canAdapter = false;
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--can")
                {
                    canAdapter = true;
                }
                else if (args[i] == "--link" && i + 1 < args.Length)
                {
                    link = args[++i];
                }
                else
                {
                    file = args[i];
                }
            }

            byte[] memory = file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
            using (var unit = new Unit(unitType, subType, serialNumber, memory, link))
            {
                unit.IsCanAdapter = canAdapter;
                Console.WriteLine(unit.PortName);
                string input;
                while ((input = Console.ReadLine()) != null)
                {
                    string[] words = input.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    if (words.Length > 1 && words[0] == "vbox")
                    {
                        unit.SendVBoxMessage(uint.Parse(words[1], NumberStyles.HexNumber), Array.ConvertAll(words.Skip(2).ToArray(), w => int.Parse(w, CultureInfo.InvariantCulture)));
                    }
                }
                if (file != null)
                {
                    File.WriteAllBytes(file, unit.Memory);
                }
            }
            return 0;
        }
    }
}
