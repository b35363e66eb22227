using System;
using System.Collections.Generic;
using System.Text;
using Melmevo.DataTypes;

namespace Melmevo.FileRoutines
{
    /// <summary>
    /// This is the _parsedCANdata class which is part of the parsedData class
    /// </summary>
    public class parsedCANData
    {
        //Declare local variables
        private String name;
        private String units;
        List<canData> data;

        /// <summary>
        /// This is the Name to store the name of the CAN Signals loaded in the file
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// This is the Units to store the units of the CAN Signals loaded in the file
        /// </summary>
        public string Units
        {
            get { return units; }
            set { units = value; }
        }

        /// <summary>
        /// This is the Data to store the CAN Signals data loaded in the file
        /// </summary>
        public List<canData> Data
        {
            get { return data; }
            set { data = value; }
        }

        /// <summary>
        /// Returns a copy cut to maxLength characters, with square brackets changed to round ones
        /// and spaces to underscores. Backslashes are left in place and other characters pass
        /// through.
        /// </summary>
        private string CheckString(string value, int maxLength)
        {
            StringBuilder trimmedValue = new StringBuilder(value);

            // The cut happens before the swaps, so a character past maxLength is dropped even if
            // it would have been swapped.
            if (trimmedValue.Length > maxLength)
            {
                trimmedValue.Length = maxLength;
            }

            for (int i = 0; i < trimmedValue.Length; i++)
            {
                if(trimmedValue[i] == '\\')
                {
                    continue;
                }
                else if (trimmedValue[i] == '[')
                {
                    trimmedValue[i] = '(';
                }
                else if (trimmedValue[i] == ']')
                {
                    trimmedValue[i] = ')';
                }
                else if (trimmedValue[i] == ' ')
                {
                    trimmedValue[i] = '_';
                }
            }

            return trimmedValue.ToString();
        }

        /// <summary>
        /// This is the initializer for the parsedCANdata class
        /// </summary>
        /// <param name="name">The CAN Signals Name</param>
        /// <param name="units">The CAN Signals Units</param>
        public parsedCANData(String name, String units)
        {
            // The constructor passes name and units as given; CheckString is not applied to them
            // here.
            this.Name = name;
            this.Units = units;
            // Data always starts as an empty list, so callers can add to it without a null check.
            data = new List<canData>();
        }
    }
}
