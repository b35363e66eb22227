// Stand-in for a VBOX unit (a device) on a pseudo-terminal: the console start.
using System;
using System.Globalization;
using System.IO;

namespace VBoxUnit
{
    public static class Program
    {
        /// <summary>
        /// VBoxUnit.exe unitType(hex) subType serialNumber [settings.bin] [--link /dev/ttyUSBn]:
        /// prints the port name, answers until its input ends, then writes the settings memory
        /// back to the file when one was given.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("VBoxUnit unitType(hex) subType serialNumber [settings.bin] [--link /dev/ttyUSBn]");
                return 1;
            }

            byte unitType = byte.Parse(args[0], NumberStyles.HexNumber);
            char subType = args[1][0];
            int serialNumber = int.Parse(args[2]);
            string file = null;
            string link = null;
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--link" && i + 1 < args.Length)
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
                Console.WriteLine(unit.PortName);
                while (Console.ReadLine() != null)
                {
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
