using System;
using System.IO;

namespace Melmevo.DataTypes.CAN
{
    /// <summary>
    /// A CAN class that contains full DBC information.
    /// </summary>
    [Serializable]
    public class FullCAN : CANData
    {
        #region Public Properties and Fields

        private bool isEncrypted = false;
        /// <summary>
        /// Retrieves and sets whether the record is encrypted or not.
        /// </summary>
        public bool IsEncrypted
        {
            get { return isEncrypted; }
            set
            {
                if (isEncrypted != value)
                {
                    isEncrypted = value;
                    OnNotify("IsEncrypted");
                }
            }
        }

        private uint unitSerialNumber = 0;
        /// <summary>
        /// Retrieves and sets the serial number of the unit with which the database is to be used after encryption.
        /// </summary>
        public uint UnitSerialNumber
        {
            get { return unitSerialNumber; }
            set
            {
                if (unitSerialNumber != value)
                {
                    unitSerialNumber = value;
                    OnNotify("UnitSerialNumber");
                }
            }
        }

        private string group = string.Empty;        
        /// <summary>
        /// Retrieves and sets the group name for the database.
        /// </summary>
        public string Group
        {
            get { return group; }
            set
            {
                if (group != value)
                {
                    group = value;
                    OnNotify("Group");
                }
            }
        }

        private string make = string.Empty;
        /// <summary>
        /// Retrieves and sets the make of the database.
        /// </summary>
        public string Make
        {
            get { return make; }
            set
            {
                if (make != value)
                {
                    make = value;
                    OnNotify("Make");
                }
            }
        }

        private string model = string.Empty;
        /// <summary>
        /// Retrieves and sets the model for the database.
        /// </summary>
        public string Model
        {
            get { return model; }
            set
            {
                if (model != value)
                {
                    model = value;
                    OnNotify("Model");
                }
            }
        }

        private string dataBaseFullName = string.Empty;
        /// <summary>
        /// Retrieves and sets the full, absolute path to the DBC file used to create the decoded data.
        /// </summary>
        public string DataBaseFullName
        {
            get { return dataBaseFullName; }
            set
            {
                // Raises DataBaseName's notification before DataBaseFullName's, so listeners of
                // the full name see both values already updated.
                if (dataBaseFullName != value)
                {
                    dataBaseFullName = value;
                    // An empty path clears the short name instead of building a FileInfo, which
                    // would throw on an empty string.
                    if (value == string.Empty)
                        DataBaseName = string.Empty;
                    else
                    {
                        // FileInfo gives the file name without touching the disk; for
                        // "C:\dbc\car.dbc" DataBaseName becomes "car.dbc". A malformed path throws
                        // here after the full name is already stored.
                        FileInfo info = new FileInfo(value);
                        DataBaseName = info.Name;
                    }
                    OnNotify("DataBaseFullName");
                }
            }
        }

        /// <summary>
        /// Set only through DataBaseFullName, so the short name always matches the file name of the
        /// full path.
        /// </summary>
        private string dataBaseName = string.Empty;
        /// <summary>
        /// Retrieves and sets the name of the DBC file used to decode the signal.
        /// </summary>
        public string DataBaseName
        {
            get { return dataBaseName; }
            internal set
            {
                if (dataBaseName != value)
                {
                    dataBaseName = value;
                    OnNotify("DataBaseName");
                }
            }
        }

        /// <summary>
        /// Defaults match Clear, which restores Brake, Frequency and Level0.
        /// </summary>
        private CANTranChannels canTranChannel = CANTranChannels.Brake;
        /// <summary>
        /// Retrieves and sets the CANTranChannel enumeration.
        /// </summary>
        public CANTranChannels CANTranChannel
        {
            get { return canTranChannel; }
            set
            {
                if (canTranChannel != value)
                {
                    canTranChannel = value;
                    OnNotify("CANTranChannel");
                }
            }
        }

        private CANTranOutputTypes canTranOutputType = CANTranOutputTypes.Frequency;
        /// <summary>
        /// Retrieves and sets the CANTranOutputType enumeration.
        /// </summary>
        public CANTranOutputTypes CANTranOutputType
        {
            get { return canTranOutputType; }
            set
            {
                if (canTranOutputType != value)
                {
                    canTranOutputType = value;
                    OnNotify("CANTranOutputType");
                }
            }
        }

        private CANTranPriorities canTranPriority = CANTranPriorities.Level0;
        /// <summary>
        /// Retrieves and sets the CANTranPriority enumeration.
        /// </summary>
        public CANTranPriorities CANTranPriority
        {
            get { return canTranPriority; }
            set
            {
                if (canTranPriority != value)
                {
                    canTranPriority = value;
                    OnNotify("CANTranPriority");
                }
            }
        }

        /// <summary>
        /// Byte range 0 to 255.
        /// </summary>
        private byte canTranOutputLevel = 0;
        /// <summary>
        /// Retrieves and sets the CAN output level of a brake or reverse trigger signal.
        /// </summary>
        public byte CANTranOutputLevel
        {
            get { return canTranOutputLevel; }
            set
            {
                if (canTranOutputLevel != value)
                {
                    canTranOutputLevel = value;
                    OnNotify("CANTranOutputLevel");
                }
            }
        }

        /// <summary>
        /// Defaults to 500.0, the value Clear also restores.
        /// </summary>
        private double baudRate = 500.0;
        /// <summary>
        /// Retrieves and sets the baud rate of the CAN controller.
        /// </summary>
        public double BaudRate
        {
            get { return baudRate; }
            set
            {
                if (baudRate != value)
                {
                    baudRate = value;
                    OnNotify("BaudRate");
                }
            }
        }

        private string applicableVehicles = string.Empty;
        /// <summary>
        /// Retrieves and sets the vehicles that the signal applies to.
        /// </summary>
        public string ApplicableVehicles
        {
            get { return applicableVehicles; }
            set
            {
                if (applicableVehicles != value)
                {
                    applicableVehicles = value;
                    OnNotify("ApplicableVehicles");
                }
            }
        }

        private string obdOrColor = string.Empty;
        /// <summary>
        /// Retrieves and sets the Code for the OBD signal.
        /// </summary>
        public string OBDOrColour
        {
            get { return obdOrColor; }
            set
            {
                if (obdOrColor != value)
                {
                    obdOrColor = value;
                    OnNotify("OBDOrColour");
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the details of this signal into another signal object.
        /// </summary>
        /// <param name="signal">Object to copy into.</param>
        public void Clone(FullCAN signal)
        {
            // Base fields are copied first; each setter here notifies only when the value actually
            // changes.
            base.Clone(signal);

            signal.IsEncrypted = IsEncrypted;
            signal.UnitSerialNumber = UnitSerialNumber;
            signal.Group = Group;
            signal.Make = Make;
            signal.Model = Model;
            // Copying the full name also sets the target's DataBaseName through the setter, so
            // DataBaseName needs no line of its own.
            signal.DataBaseFullName = DataBaseFullName;
            signal.CANTranChannel = CANTranChannel;
            signal.CANTranOutputType = CANTranOutputType;
            signal.CANTranPriority = CANTranPriority;
            signal.CANTranOutputLevel = CANTranOutputLevel;
            signal.BaudRate = BaudRate;
            signal.ApplicableVehicles = ApplicableVehicles;
            signal.OBDOrColour = OBDOrColour;
        }

        /// <summary>
        /// Checks if an object is the same as this one.
        /// </summary>
        /// <param name="signal">Other object to check.</param>
        /// <returns>Boolean value to say if the objects are the same or not.</returns>
        public bool Equals(FullCAN signal)
        {
            // Base comparison runs first and short-circuits; a null signal throws in the field
            // comparisons unless the base check has already returned false. BaudRate is compared
            // exactly as a double.
            return ((base.Equals(signal)) &&
                IsEncrypted == signal.IsEncrypted &&
                UnitSerialNumber == signal.UnitSerialNumber &&
                Group == signal.Group &&
                Make == signal.Make &&
                Model == signal.Model &&
                DataBaseFullName == signal.DataBaseFullName &&
                CANTranChannel == signal.CANTranChannel &&
                CANTranOutputType == signal.CANTranOutputType &&
                CANTranPriority == signal.CANTranPriority &&
                CANTranOutputLevel == signal.CANTranOutputLevel &&
                BaudRate == signal.BaudRate &&
                ApplicableVehicles == signal.ApplicableVehicles &&
                OBDOrColour == signal.OBDOrColour);
        }

        /// <summary>
        /// Clears the current signal details.
        /// </summary>
        public override void Clear()
        {
            // Resets to the same defaults as the field initialisers, so a cleared record compares
            // equal to a new one in the fields held here.
            base.Clear();
            IsEncrypted = false;
            UnitSerialNumber = 0;
            Group = string.Empty;
            Make = string.Empty;
            Model = string.Empty;
            DataBaseFullName = string.Empty;
            CANTranChannel = CANTranChannels.Brake;
            // Goes through the setter, so a change notification is raised for CANTranOutputType
            // when Clear resets it.
            CANTranOutputType = CANTranOutputTypes.Frequency;
            CANTranPriority = CANTranPriorities.Level0;
            CANTranOutputLevel = 0;
            BaudRate = 500.0;
            ApplicableVehicles = string.Empty;
            OBDOrColour = string.Empty;
        }

        #endregion
    }
}
