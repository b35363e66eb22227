/*
 * Holds the operator-entered test and vehicle fields that go with each measurement, plus the
 * chosen output file format. Every string setter stores the value and then calls
 * RaisePropertyChanged with the property's own name. TsvFileWriter reads these fields when it
 * builds both the output file name and the vehicle columns of the TSV. The file format is the only
 * field tied to application settings: it is loaded from ConfigSelectedFileFormat when the object
 * is created, and it is written back and saved on every change.
 */
using Melmevo.Utilities;

namespace VTSWifiDataCollector
{
    public class DrabetixData : BasePropertyChanged
    {
        /// <summary>
        /// These string fields start as null, unlike drabetixTestNumber. TsvFileWriter removes the
        /// file name token of a null field, because String.Replace treats a null replacement as
        /// empty, and it writes a null column value as an empty cell.
        /// </summary>
        private string ccrno;
        private string chassyNo;
        private string exportCountry;
        private string factoryCode;
        private string handleLR;
        private string lineCode;
        private string lineNo;
        private string lotNo;
        private string process;
        private string sys18Code;
        private string testDivision;
        private string testEngineer;
        private string testEquipment;
        private string testEquipmentNo;
        private string vehicleModel;
        private string workshopCode;
        public string CCRNo
        {
            get => ccrno;
            set
            {
                ccrno = value;
                RaisePropertyChanged(nameof(CCRNo));
            }
        }

        public string ChassyNo
        {
            get => chassyNo;
            set
            {
                chassyNo = value;
                RaisePropertyChanged(nameof(ChassyNo));
            }
        }

        public string ExportCountry
        {
            get => exportCountry;
            set
            {
                exportCountry = value;
                RaisePropertyChanged(nameof(ExportCountry));
            }
        }

        public string FactoryCode
        {
            get => factoryCode;
            set
            {
                factoryCode = value;
                RaisePropertyChanged(nameof(FactoryCode));
            }
        }

        public string HandleLR
        {
            get => handleLR;
            set
            {
                handleLR = value;
                RaisePropertyChanged(nameof(HandleLR));
            }
        }

        public string LineCode
        {
            get => lineCode;
            set
            {
                lineCode = value;
                RaisePropertyChanged(nameof(LineCode));
            }
        }

        public string LineNo
        {
            get => lineNo;
            set
            {
                lineNo = value;
                RaisePropertyChanged(nameof(LineNo));
            }
        }

        public string LotNo
        {
            get => lotNo;
            set
            {
                lotNo = value;
                RaisePropertyChanged(nameof(LotNo));
            }
        }

        /// <summary>
        /// This number is appended directly after the file format name on the TSV's second line and
        /// replaces {TN} in file names. For example, a format whose name is X with the number 123
        /// yields X123.
        /// </summary>
        private string drabetixTestNumber = string.Empty;
        public string DrabetixTestNumber
        {
            get => drabetixTestNumber;
            set
            {
                drabetixTestNumber = value;
                RaisePropertyChanged(nameof(DrabetixTestNumber));
            }
        }

        public string Process
        {
            get => process;
            set
            {
                process = value;
                RaisePropertyChanged(nameof(Process));
            }
        }

        /// <summary>
        /// Restores the last saved choice. The stored integer is used only if it is below the
        /// number of names in FileFormatPrefix; otherwise the value falls back to 0. For example,
        /// with three names a stored 5 becomes 0. The check counts names, so it matches the enum
        /// only while its values run from 0 upward without gaps.
        /// </summary>
        private FileFormatPrefix selectedFileFormat =
            (FileFormatPrefix)((Properties.Settings.Default.ConfigSelectedFileFormat <
                                System.Enum.GetNames(typeof(FileFormatPrefix)).Length)
                       ? Properties.Settings.Default.ConfigSelectedFileFormat
                       : 0);
        public FileFormatPrefix SelectedFileFormat
        {
            get => selectedFileFormat;
            // The notification goes out first. Then the integer value is stored in
            // ConfigSelectedFileFormat and the settings are saved, so the next instance's
            // initializer picks it up. Assigning the same value again still causes a save.
            set
            {
                selectedFileFormat = value;
                RaisePropertyChanged(nameof(SelectedFileFormat));
                Properties.Settings.Default.ConfigSelectedFileFormat = (int)SelectedFileFormat;
                Properties.Settings.Default.Save();
            }
        }

        public string SYS18Code
        {
            get => sys18Code;
            set
            {
                sys18Code = value;
                RaisePropertyChanged(nameof(SYS18Code));
            }
        }

        public string TestDivision
        {
            get => testDivision;
            set
            {
                testDivision = value;
                RaisePropertyChanged(nameof(TestDivision));
            }
        }

        public string TestEngineer
        {
            get => testEngineer;
            set
            {
                testEngineer = value;
                RaisePropertyChanged(nameof(TestEngineer));
            }
        }

        public string TestEquipment
        {
            get => testEquipment;
            set
            {
                testEquipment = value;
                RaisePropertyChanged(nameof(TestEquipment));
            }
        }

        public string TestEquipmentNo
        {
            get => testEquipmentNo;
            set
            {
                testEquipmentNo = value;
                RaisePropertyChanged(nameof(TestEquipmentNo));
            }
        }

        public string VehicleModel
        {
            get => vehicleModel;
            set
            {
                vehicleModel = value;
                RaisePropertyChanged(nameof(VehicleModel));
            }
        }

        public string WorkshopCode
        {
            get => workshopCode;
            set
            {
                workshopCode = value;
                RaisePropertyChanged(nameof(WorkshopCode));
            }
        }
    }
}
