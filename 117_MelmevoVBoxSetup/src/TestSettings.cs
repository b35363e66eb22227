/*
 * Holds the vehicle test settings for a VBox setup: it loads them from an EEPROM definition,
 * exposes them as change-notifying properties for binding, and writes them back either as raw
 * bytes at fixed offsets or as XML. The centreline distance and the pre-start and pre-end
 * distances are kept in metres and converted to the user's distance units on each access. The six
 * check distances are kept in user units and are converted when the shared Units object changes.
 * AddData fills a preallocated byte list, using AddSplitData for each gate and AddTestOrder for
 * the run order, while ReadXml and WriteXml round-trip the same values through attributes and
 * child elements. BeginEdit, CancelEdit and EndEdit snapshot and restore the editable values, and
 * the MoveTestUp and MoveTestDown commands reorder TestOrder around SelectedTest.
 */
using System;
using System.Windows;
using System.ComponentModel.Composition;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using static Melmevo.Core.MelmevoCommand;
using System.Windows.Input;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Derives from GalviVan and overrides its location, identity and size members with fixed
    /// values, because the bytes of this structure go to hard-coded offsets in AddData.
    /// </summary>
    public class TestSettings : GalviVan
    {
        #region Fields

        /// <summary>
        /// The Units instance passed in by the caller. Its DistanceUnits decides how every distance
        /// property converts between metres and user units, and the constructor subscribes to its
        /// PropertyChanged event.
        /// </summary>
        private Units _units;

        /// <summary>
        /// Created on the first read of MoveTestUp or MoveTestDown and reused after that.
        /// </summary>
        private ICommand moveTestUp;
        private ICommand moveTestDown;

        /// <summary>
        /// Backing fields for the four gate definitions. Each property creates its gate on first
        /// read, and the constructor reads all four, so AddData can use the fields directly.
        /// </summary>
        private VirtualGateDefinition clearVisionTestSplit, clearVisionTestRightHandSplit, centrelineTestSplit, centrelineTestRightHandSplit;
        /// <summary>
        /// Times are rounded on set. The four message and alert display times are also held at 2 or
        /// above by their setters.
        /// </summary>
        private double clearVisionTestTime, messageDisplayTime, alertDisplayTime, driveTrainSelectionMessageDisplayTime, repeatTestsMessageDisplayTime;
        /// <summary>
        /// Null unless the subtype passed to the constructor is zero. Every writer and reader below
        /// checks for null before touching them.
        /// </summary>
        private SpeedometerAndBrakeTest speedometerTest, brakeTest;
        private PowerBackDoorTest powerBackDoorTest;

        /// <summary>
        /// Flag and display time for the numeric centreline result. The time has no property: it is
        /// copied from the EEPROM and written back only at offset 16346.
        /// </summary>
        private bool centrelineTestDisplayNumericalResult;
        private float centreLineTestDisplayNumericalResultDisplayTime;

        /// <summary>
        /// Held in metres. CentrelineTestDistance converts it to and from user units on every get
        /// and set.
        /// </summary>
        private double centrelineTestDistanceMetres;
        /// <summary>
        /// Held in user units, unlike the neighbouring metres fields. AddData converts each entry
        /// to metres when writing.
        /// </summary>
        private ObservableCollection<double> centrelineTestCheckDistance;
        /// <summary>
        /// Also held in metres. The matching properties convert on access.
        /// </summary>
        private double centrelineTestPreStartDistance, centrelineTestPreEndDistance;

        /// <summary>
        /// Snapshot taken by BeginEdit and restored by CancelEdit. The distances here are in user
        /// units because they are read through the properties.
        /// </summary>
        private VirtualGateDefinition _clearVisionTestSplit, _clearVisionTestRightHandSplit, _centrelineTestSplit, _centrelineTestRightHandSplit;
        private double _clearVisionTestTime, _messageDisplayTime, _alertDisplayTime, _driveTrainSelectionMessageDisplayTime, _repeatTestsMessageDisplayTime;
        private double _centrelineTestDistance;
        private List<double> _centrelineTestCheckDistance;
        private double _centrelineTestPreStartDistance, _centrelineTestPreEndDistance;

        /// <summary>
        /// The order shown to the user. It never contains the fixed ids that AddTestOrder appends
        /// itself.
        /// </summary>
        private ObservableCollection<TestId> testOrder;
        private bool abortTests;
        private TestId? selectedTest;
        /// <summary>
        /// Set from a RepeatTest entry in the EEPROM order rather than being kept as an entry in
        /// testOrder.
        /// </summary>
        private bool repeatTests = false;

        #endregion

        /// <summary>
        /// Returns the larger of value and minimum: (1.5, 2) gives 2 and (3, 2) gives 3. The
        /// display-time setters pass their own stored result through it.
        /// </summary>
        private Func<double, double, double> CheckForMinimumValue = (value, minimum) =>
        {
            if (value < minimum)
            {
                return minimum;
            }
            else
            {
                return value;
            }
        };

        /// <summary>
        /// The order of the steps matters: units are stored before any unit-dependent read, the
        /// centreline distance field is set before the clamp handler that compares against it, and
        /// that handler is attached before the stored check distances are added.
        /// </summary>
        internal TestSettings(Model.EepromDefinition eeprom, Units units, byte subType, Version vboxVersion, string configType)
        {
            ConfigType = configType;

            VBoxVersion = vboxVersion;

            // Packs the four signature bytes into one integer, with Signature[0] in the most
            // significant byte, and compares it with a fixed threshold.
            Union temp = new Union();
            temp.b3_MSB = eeprom.Signature[0];
            temp.b2 = eeprom.Signature[1];
            temp.b1 = eeprom.Signature[2];
            temp.b0_LSB = eeprom.Signature[3];
            IsGateWidthSupported = temp.temp > 0x01000600;

            //Before reading any units dependant data set the local units, this is done so if the settings are changed half way through this (very long) method to
            //attempt to keep the data consistant
            _units = units;
            // CentrelineTestDistance has no backing field in user units, so a change of distance
            // units must re-raise it for bindings to reread the converted value. The check
            // distances are held in user units, so they are converted from the previous units.
            var previousDistanceUnits = _units.DistanceUnits;
            _units.PropertyChanged += new PropertyChangedEventHandler((o, e) =>
            {
                if (e.PropertyName == "DistanceUnits")
                {
                    // The converted list is built before Clear, because clearing first would empty
                    // the source. Each value goes from the previous units to metres and then into
                    // the new units.
                    List<double> convertedCheckDistances = CentrelineTestCheckDistance.Select(d => GpsUnitsConverter.DistanceMetresToUserUnits(GpsUnitsConverter.DistanceUserUnitsToMetres(d, previousDistanceUnits), _units.DistanceUnits)).ToList();
                    previousDistanceUnits = _units.DistanceUnits;
                    // Clear and each Add fire CollectionChanged, so every converted entry is
                    // clamped against CentrelineTestDistance, which already reads in the new
                    // units.
                    CentrelineTestCheckDistance.Clear();
                    foreach (double convertedCheckDistance in convertedCheckDistances)
                    {
                        CentrelineTestCheckDistance.Add(convertedCheckDistance);
                    }
                    RaisePropertyChanged("CentrelineTestDistance");
                }
            });

            // Set through the properties so that rounding and the minimum clamps apply to EEPROM
            // values as well. A stored message time of 0 comes out as 2.
            ClearVisionTestTime = eeprom.ClearVisionTestTime;

            // Reading the property creates the gate before its point is loaded. The type is then
            // forced to Gate whatever the EEPROM held.
            ClearVisionTestSplit.SetSplitPoint(eeprom.ClearVisionTest);
            ClearVisionTestSplit.Type = SplitType.Gate;

            ClearVisionTestRightHandSplit.SetSplitPoint(eeprom.ClearVisionRightHandTest);
            ClearVisionTestRightHandSplit.Type = SplitType.Gate;

            CentrelineTestSplit.SetSplitPoint(eeprom.CentreLineTest);
            CentrelineTestSplit.Type = SplitType.Gate;

            CentrelineTestRightHandSplit.SetSplitPoint(eeprom.CentrelineRightHandTest);
            CentrelineTestRightHandSplit.Type = SplitType.Gate;

            SubType = subType;
            // Only subtype 0 gets these objects. For other subtypes they stay null, which removes
            // speedometer and brake from testOrder below and makes AddData pad or skip their
            // slots.
            speedometerTest = (subType == 0) ? new SpeedometerAndBrakeTest(eeprom, true) : null;
            brakeTest = (subType == 0) ? new SpeedometerAndBrakeTest(eeprom, false) : null;
            powerBackDoorTest = (subType == 0) ? new PowerBackDoorTest(eeprom) : null;

            MessageDisplayTime = eeprom.MessageDisplayTime;
            AlertDisplayTime = eeprom.AlertDisplayTime;
            DriveTrainSelectionMessageDisplayTime = eeprom.DriveTrainSelectionMessageDisplayTime;
            RepeatTestsMessageDisplayTime = eeprom.RepeatTestsMessageDisplayTime;

            // Assigned to the field rather than through CentrelineTestDistance, so the check
            // distances are not regenerated as equal sixths. The stored values are added below
            // instead.
            centrelineTestDistanceMetres = eeprom.CentreLineTestDistance;
            centrelineTestDisplayNumericalResult = eeprom.CentreLineTestDisplayNumericalResult != 0;
            centreLineTestDisplayNumericalResultDisplayTime = eeprom.CentreLineTestDisplayNumericalResultDisplayTime;
            RaisePropertyChanged("CentrelineTestDistance");

            // After any change, every entry larger than CentrelineTestDistance is lowered to it.
            // With a distance of 100, adding 120 stores 120 and then replaces it with 100. That
            // replacement raises another event, which finds nothing above the limit.
            CentrelineTestCheckDistance.CollectionChanged += new NotifyCollectionChangedEventHandler(
            (o, e) =>
            {
                for (int j = 0; j < CentrelineTestCheckDistance.Count; j++)
                {
                    // The 1e-11 tolerance stops values that are equal apart from floating-point
                    // noise from being rewritten.
                    if (Maths.Compare(CentrelineTestCheckDistance[j], CentrelineTestDistance, 1e-11) == ValueIs.GreaterThan)
                    {
                        CentrelineTestCheckDistance[j] = CentrelineTestDistance;
                    }
                }
            });

            // Each Add is converted from metres to user units and passes through the clamp handler
            // above, so no stored check distance can exceed the centreline distance.
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck1Distance, units.DistanceUnits));
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck2Distance, units.DistanceUnits));
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck3Distance, units.DistanceUnits));
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck4Distance, units.DistanceUnits));
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck5Distance, units.DistanceUnits));
            CentrelineTestCheckDistance.Add(GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestCheck6Distance, units.DistanceUnits));

            // The property setter converts back to metres rounded to 4 places, so the field ends
            // up in metres again.
            CentrelineTestPreStartDistance = GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestPreStartDistance, units.DistanceUnits);

            CentrelineTestPreEndDistance = GpsUnitsConverter.DistanceMetresToUserUnits(eeprom.CentreLineTestPreEndDistance, units.DistanceUnits);

            AbortTests = eeprom.AbortTests != 0;

            repeatTests = false;
            // Example: a stored order of B, A, B, RepeatTest plus an undefined byte gives
            // testOrder B, A with repeatTests true. The next loop appends the tests that are still
            // missing.
            testOrder = new ObservableCollection<TestId>();
            foreach (byte testId in eeprom.TestOrder)
            {
                // IsDefined is given a byte, which only works when TestId's underlying type is
                // byte; otherwise it throws ArgumentException.
                if (Enum.IsDefined(typeof(TestId), testId))
                {
                    if (testOrder.IndexOf((TestId)testId) == -1)
                    {
                        // These fixed ids are never added to testOrder. AddTestOrder writes them
                        // after the user order.
                        switch ((TestId)testId)
                        {
                            case TestId.RepeatTest:
                                repeatTests = true;
                                break;
                            case TestId.WifiTest:
                            case TestId.PowerBackDoorCalibrationTest:
                            case TestId.CreateResultRecordNumberTest:
                            case TestId.ExitNumberTest:
                                break;
                            default:
                                testOrder.Add((TestId)testId);
                                break;
                        }
                    }
                }
            }

            // Appends every remaining non-fixed test in the order Enum.GetValues returns, which is
            // ascending value order, so testOrder ends up with each test exactly once.
            foreach (TestId testId in Enum.GetValues(typeof(TestId)))
            {
                switch (testId)
                {
                    case TestId.RepeatTest:
                    case TestId.WifiTest:
                    case TestId.PowerBackDoorCalibrationTest:
                    case TestId.CreateResultRecordNumberTest:
                    case TestId.ExitNumberTest:
                        continue;
                }
                if (testOrder.IndexOf(testId) == -1)
                {
                    testOrder.Add(testId);
                }
            }

            // Removal comes after both loops, since the second loop would otherwise add these
            // tests back.
            if (SpeedometerTest == null)
            {
                testOrder.Remove(TestId.SpeedometerAccuracy);
            }
            if (BrakeTest == null)
            {
                testOrder.Remove(TestId.BrakingDistance);
            }
        }

        private string ConfigType { get; set; }

        /// <summary>
        /// Byte offset where AddData starts the test times block.
        /// </summary>
        public override int AddressLocation
        {
            get
            {
                return 236;
            }
        }

        /// <summary>
        /// Number location, structure id location and structure id are all zero for this structure;
        /// AddData places its bytes at its own fixed offsets.
        /// </summary>
        public override int NumberLocation
        {
            get
            {
                return 0 * 8;
            }
        }

        public override int StructureIdLocation
        {
            get
            {
                return 0 * 8;
            }
        }
        public override ushort StructureId
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Comes from the EEPROM signature in the constructor, or from SetIsGateWidthSupported.
        /// </summary>
        public bool IsGateWidthSupported { get; private set; }

        public SpeedometerAndBrakeTest SpeedometerTest
        {
            get { return speedometerTest; }
            set
            {
                speedometerTest = value;
                RaisePropertyChanged("SpeedometerTest");
            }
        }

        public SpeedometerAndBrakeTest BrakeTest
        {
            get { return brakeTest; }
            set
            {
                brakeTest = value;
                RaisePropertyChanged("BrakeTest");
            }
        }

        public PowerBackDoorTest PowerBackDoorTest
        {
            get { return powerBackDoorTest; }
            set
            {
                powerBackDoorTest = value;
                RaisePropertyChanged("PowerBackDoorTest");
            }
        }

        /// <summary>
        /// Created on first read, so the getter never returns null. If the setter is given null,
        /// the next read replaces it with a new empty gate.
        /// </summary>
        public VirtualGateDefinition ClearVisionTestSplit
        {
            get
            {
                if (clearVisionTestSplit == null)
                {
                    clearVisionTestSplit = new VirtualGateDefinition();
                }
                return clearVisionTestSplit;
            }
            set
            {
                clearVisionTestSplit = value;
                RaisePropertyChanged("ClearVisionTestSplit");
            }
        }

        public VirtualGateDefinition ClearVisionTestRightHandSplit
        {
            get
            {
                if (clearVisionTestRightHandSplit == null)
                {
                    clearVisionTestRightHandSplit = new VirtualGateDefinition();
                }
                return clearVisionTestRightHandSplit;
            }
            set
            {
                clearVisionTestRightHandSplit = value;
                RaisePropertyChanged("ClearVisionTestRightHandSplit");
            }
        }

        public VirtualGateDefinition CentrelineTestSplit
        {
            get
            {
                if (centrelineTestSplit == null)
                {
                    centrelineTestSplit = new VirtualGateDefinition();
                }
                return centrelineTestSplit;
            }
            set
            {
                centrelineTestSplit = value;
                RaisePropertyChanged("CentrelineTestSplit");
            }
        }

        public VirtualGateDefinition CentrelineTestRightHandSplit
        {
            get
            {
                if (centrelineTestRightHandSplit == null)
                {
                    centrelineTestRightHandSplit = new VirtualGateDefinition();
                }
                return centrelineTestRightHandSplit;
            }
            set
            {
                centrelineTestRightHandSplit = value;
                RaisePropertyChanged("CentrelineTestRightHandSplit");
            }
        }

        /// <summary>
        /// Rounded with Maths.Round to 3 places. Unlike the display times, it has no minimum.
        /// </summary>
        public double ClearVisionTestTime
        {
            get { return clearVisionTestTime; }
            set
            {
                clearVisionTestTime = Maths.Round(value, 3);
                RaisePropertyChanged("ClearVisionTestTime");
            }
        }
        
        public double MessageDisplayTime
        {
            get { return messageDisplayTime; }
            set
            {
                // The value == 0 test lets 0 through even when the field already holds 0, so the
                // clamp still runs. For 1: store 1, notify, reassign 2; 2 differs from 1, so store
                // 2 and notify; reassigning 2 then matches and stops. For 5, the reassignment of 5
                // matches at once.
                if (value != messageDisplayTime || value == 0)
                {
                    messageDisplayTime = Maths.Round(value, 3);
                    RaisePropertyChanged("MessageDisplayTime");
                    MessageDisplayTime = CheckForMinimumValue(messageDisplayTime, 2);
                }
            }
        }
        
        public double AlertDisplayTime
        {
            get { return alertDisplayTime; }
            set
            {
                // Same round, notify, then clamp-to-2 recursion as MessageDisplayTime.
                if (value != alertDisplayTime || value == 0)
                {
                    alertDisplayTime = Maths.Round(value, 3);
                    RaisePropertyChanged("AlertDisplayTime");
                    AlertDisplayTime = CheckForMinimumValue(alertDisplayTime, 2);
                }
            }
        }

        public double DriveTrainSelectionMessageDisplayTime
        {
            get { return driveTrainSelectionMessageDisplayTime; }
            set
            {
                // Same round, notify, then clamp-to-2 recursion as MessageDisplayTime.
                if (value != driveTrainSelectionMessageDisplayTime || value == 0)
                {
                    driveTrainSelectionMessageDisplayTime = Maths.Round(value, 3);
                    RaisePropertyChanged("DriveTrainSelectionMessageDisplayTime");
                    DriveTrainSelectionMessageDisplayTime = CheckForMinimumValue(driveTrainSelectionMessageDisplayTime, 2);
                }
            }
        }

        public bool RepeatTests
        {
            // This flag is what puts RepeatTest into the EEPROM order in AddTestOrder. It is read
            // from and written to XML as a True or False attribute.
            get { return repeatTests; }
            set
            {
                repeatTests = value;
                RaisePropertyChanged("RepeatTests");
            }
        }

        public double RepeatTestsMessageDisplayTime
        {
            get { return repeatTestsMessageDisplayTime; }
            set
            {
                // Same round, notify, then clamp-to-2 recursion as MessageDisplayTime.
                if (value != repeatTestsMessageDisplayTime || value == 0)
                {
                    repeatTestsMessageDisplayTime = Maths.Round(value, 3);
                    RaisePropertyChanged("RepeatTestsMessageDisplayTime");
                    RepeatTestsMessageDisplayTime = CheckForMinimumValue(repeatTestsMessageDisplayTime, 2);
                }
            }
        }

        /// <summary>
        /// Created on first read when null. The units handler and AddData reach the collection
        /// through this property, so they act on whatever collection is current.
        /// </summary>
        public ObservableCollection<double> CentrelineTestCheckDistance
        {
            get
            {
                return centrelineTestCheckDistance ?? (centrelineTestCheckDistance = new ObservableCollection<double>());
            }
            set
            {
                centrelineTestCheckDistance = value;
                RaisePropertyChanged("CentrelineTestCheckDistance");
            }
        }

        /// <summary>
        /// Returns null when VBoxVersion is below 1.2.3514, and AddData then leaves offsets 16345
        /// to 16349 alone. The setter reads value.Value, so assigning null throws
        /// InvalidOperationException.
        /// </summary>
        public bool? CentrelineTestDisplayNumericalResult
        {
            get
            {
                if (VBoxVersion.CompareTo(new Version("1.2.3514")) == -1)
                {
                    return null;
                }
                else
                {
                    return centrelineTestDisplayNumericalResult;
                }
            }
            set
            {
                centrelineTestDisplayNumericalResult = value.Value;
                RaisePropertyChanged("CentrelineTestDisplayNumericalResult");
            }
        }

        /// <summary>
        /// The getter converts the metres field to user units and rounds to 3 places. The setter
        /// stores metres rounded to 4 places and rebuilds the six check distances as equal sixths:
        /// a distance of 120 gives 20, 40, 60, 80, 100 and 120. Each Add is clamped against the
        /// rounded getter, so the last entry can be trimmed to it.
        /// </summary>
        public double CentrelineTestDistance
        {
            get
            {
                return Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(centrelineTestDistanceMetres, _units.DistanceUnits), 3);
            }
            set
            {
                centrelineTestDistanceMetres = Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, _units.DistanceUnits), 4);
                CentrelineTestCheckDistance.Clear();
                for (int i = 1; i <= 6; i++)
                {
                    CentrelineTestCheckDistance.Add((i / 6.0) * GpsUnitsConverter.DistanceMetresToUserUnits(centrelineTestDistanceMetres, _units.DistanceUnits));
                }
                RaisePropertyChanged("CentrelineTestDistance");
            }
        }

        /// <summary>
        /// Same storage as CentrelineTestDistance: metres rounded to 4 places inside, user units
        /// rounded to 3 places outside, with no check distances involved.
        /// </summary>
        public double CentrelineTestPreStartDistance
        {
            get
            {
                return Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(centrelineTestPreStartDistance, _units.DistanceUnits), 3);
            }
            set
            {
                centrelineTestPreStartDistance = Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, _units.DistanceUnits), 4);
                RaisePropertyChanged("CentrelineTestPreStartDistance");
            }
        }

        public double CentrelineTestPreEndDistance
        {
            get
            {
                return Maths.Round(GpsUnitsConverter.DistanceMetresToUserUnits(centrelineTestPreEndDistance, _units.DistanceUnits), 3);
            }
            set
            {
                centrelineTestPreEndDistance = Maths.Round(GpsUnitsConverter.DistanceUserUnitsToMetres(value, _units.DistanceUnits), 4);
                RaisePropertyChanged("CentrelineTestPreEndDistance");
            }
        }

        /// <summary>
        /// AddData writes this flag as 0xFF or 0 at offset 378.
        /// </summary>
        public bool AbortTests
        {
            get { return abortTests; }
            set
            {
                abortTests = value;
                RaisePropertyChanged("AbortTests");
            }
        }

        /// <summary>
        /// The setter replaces the list and notifies. The move commands edit the list in place, and
        /// ObservableCollection raises its own change events for those edits.
        /// </summary>
        public ObservableCollection<TestId> TestOrder
        {
            get { return testOrder; }
            set
            {
                testOrder = value;
                RaisePropertyChanged("TestOrder");
            }
        }

        /// <summary>
        /// The test the move commands act on. It is null when nothing is selected, which disables
        /// both commands.
        /// </summary>
        public TestId? SelectedTest
        {
            get { return selectedTest; }
            set
            {
                selectedTest = value;
                RaisePropertyChanged("SelectedTest");
            }
        }

        /// <summary>
        /// Subtype given to the constructor. Zero is the only value that creates the speedometer,
        /// brake and power back door objects.
        /// </summary>
        internal byte SubType { get; private set; }

        public ICommand MoveTestUp
        {
            get
            {
                return moveTestUp ?? (moveTestUp = new MelmevoCommand(ExecuteMoveTestUp, CanExecuteMoveTestUp));
            }
        }

        public ICommand MoveTestDown
        {
            get
            {
                return moveTestDown ?? (moveTestDown = new MelmevoCommand(ExecuteMoveTestDown, CanExecuteMoveTestDown));
            }
        }

        /// <summary>
        /// Compared with 1.2.3514 by CentrelineTestDisplayNumericalResult.
        /// </summary>
        private Version VBoxVersion { get; set; }

        /// <summary>
        /// Reports zero sizes; AddData writes to fixed offsets rather than relying on a computed
        /// size.
        /// </summary>
        public override int GetDataSize()
        {
            return 0;
        }

        public override int RequiredStructureSize()
        {
            return 0;
        }

        /// <summary>
        /// Returns the list untouched, adding no address, number or id bytes.
        /// </summary>
        public override List<byte> AddAddressNumberAndIdData(List<byte> data, int index, ushort count)
        {
            return data;
        }

        /// <summary>
        /// Writes into data by index and never appends, so the list must already reach index 16377.
        /// Each float is written as the four bytes of its bit pattern, least significant first.
        /// Bytes of any block that is skipped keep what the caller supplied.
        /// </summary>
        public override List<byte> AddData(List<byte> data, ref int index)
        {
            List<byte> returnData = data;
            //write test times

            int addr = AddressLocation;
            // Union holds a float in data and exposes its bit pattern as temp, which the shifts
            // split into bytes.
            Union temp = new Union();
            temp.data = (float)ClearVisionTestTime;
            // Clear-vision test time goes to 236–239, then the centreline distance in metres to
            // 240–243.
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            temp.data = (float)centrelineTestDistanceMetres;
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            // Check distances are converted from user units back to metres. With the six entries
            // the code builds, they fill 244–267, and the pre-start distance lands at 268–271.
            foreach (double checkDistance in CentrelineTestCheckDistance)
            {
                temp.data = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(checkDistance, _units.DistanceUnits);
                returnData[addr++] = (byte)(temp.temp >> 0 * 8);
                returnData[addr++] = (byte)(temp.temp >> 1 * 8);
                returnData[addr++] = (byte)(temp.temp >> 2 * 8);
                returnData[addr++] = (byte)(temp.temp >> 3 * 8);
            }

            // Reads the property, which is rounded to 3 places in user units, and converts it
            // back, so the written value can differ slightly from the metres field.
            temp.data = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(CentrelineTestPreStartDistance, _units.DistanceUnits);
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            // Jumps to 360: message time at 360–363, alert time at 364–367.
            addr = 360;
            temp.data = (float)MessageDisplayTime;
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            temp.data = (float)AlertDisplayTime;
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            // Pre-end distance at 374–377, the abort flag at 378, and the repeat-tests message
            // time at 379–382.
            addr = 374;
            temp.data = (float)GpsUnitsConverter.DistanceUserUnitsToMetres(CentrelineTestPreEndDistance, _units.DistanceUnits);
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            returnData[addr++] = AbortTests ? (byte)0xFF : (byte)0;

            temp.data = (float)RepeatTestsMessageDisplayTime;
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            // When the power back door test exists, writes 0 and then its calibration and
            // abort-calibration timeouts at 383–394. Otherwise those bytes are left as they were.
            if (PowerBackDoorTest != null)
            {
                temp.data = 0f;
                returnData[addr++] = (byte)(temp.temp >> 0 * 8);
                returnData[addr++] = (byte)(temp.temp >> 1 * 8);
                returnData[addr++] = (byte)(temp.temp >> 2 * 8);
                returnData[addr++] = (byte)(temp.temp >> 3 * 8);

                temp.data = (float)PowerBackDoorTest.CalibrationTimeout;
                returnData[addr++] = (byte)(temp.temp >> 0 * 8);
                returnData[addr++] = (byte)(temp.temp >> 1 * 8);
                returnData[addr++] = (byte)(temp.temp >> 2 * 8);
                returnData[addr++] = (byte)(temp.temp >> 3 * 8);

                temp.data = (float)PowerBackDoorTest.AbortCalibrationTimeout;
                returnData[addr++] = (byte)(temp.temp >> 0 * 8);
                returnData[addr++] = (byte)(temp.temp >> 1 * 8);
                returnData[addr++] = (byte)(temp.temp >> 2 * 8);
                returnData[addr++] = (byte)(temp.temp >> 3 * 8);
            }

            // The gate table starts at 15360, and each AddSplitData call writes 36 bytes. When a
            // test is absent, addr moves past two Model.VirtualGateDefinition structures instead
            // of writing gates.
            addr = 15360;
            if (BrakeTest != null)
            {
                AddSplitData(returnData, BrakeTest.StartGate, ref addr);
                AddSplitData(returnData, BrakeTest.EndGate, ref addr);
            }
            else
            {
                addr += ((Marshal.SizeOf(typeof(Model.VirtualGateDefinition))) * 2);
            }

            // Uses the fields directly; the constructor's property reads created them.
            AddSplitData(returnData, clearVisionTestRightHandSplit, ref addr);

            AddSplitData(returnData, centrelineTestRightHandSplit, ref addr);

            if (SpeedometerTest != null)
            {
                AddSplitData(returnData, SpeedometerTest.RightHandStartGate, ref addr);
                AddSplitData(returnData, SpeedometerTest.RightHandEndGate, ref addr);
            }
            else
            {
                addr += ((Marshal.SizeOf(typeof(Model.VirtualGateDefinition))) * 2);
            }

            if (BrakeTest != null)
            {
                AddSplitData(returnData, BrakeTest.RightHandStartGate, ref addr);
                AddSplitData(returnData, BrakeTest.RightHandEndGate, ref addr);
            }
            else
            {
                addr += ((Marshal.SizeOf(typeof(Model.VirtualGateDefinition))) * 2);
            }

            AddSplitData(returnData, clearVisionTestSplit, ref addr);

            AddSplitData(returnData, centrelineTestSplit, ref addr);

            // The speedometer gates close the table, so nothing needs padding when they are
            // absent.
            if (SpeedometerTest != null)
            {
                AddSplitData(returnData, SpeedometerTest.StartGate, ref addr);
                AddSplitData(returnData, SpeedometerTest.EndGate, ref addr);
            }

            // Drive-train message time at the fixed offset 16374–16377, independent of the gate
            // table.
            addr = 16374;
            temp.data = (float)DriveTrainSelectionMessageDisplayTime;
            returnData[addr++] = (byte)(temp.temp >> 0 * 8);
            returnData[addr++] = (byte)(temp.temp >> 1 * 8);
            returnData[addr++] = (byte)(temp.temp >> 2 * 8);
            returnData[addr++] = (byte)(temp.temp >> 3 * 8);

            // Test order starts at 281. AddTestOrder first resets 15 bytes there.
            addr = 281;
            AddTestOrder(returnData, ref addr);

            // Only written for firmware that supports the numeric result: a flag at 16345 as 1 or
            // 0 (unlike the 0xFF abort flag), then the display time at 16346–16349.
            if (CentrelineTestDisplayNumericalResult != null)
            {
                addr = 16345;
                returnData[addr++] = centrelineTestDisplayNumericalResult ? (byte)1 : (byte)0;

                temp.data = (float)centreLineTestDisplayNumericalResultDisplayTime;
                returnData[addr++] = (byte)(temp.temp >> 0 * 8);
                returnData[addr++] = (byte)(temp.temp >> 1 * 8);
                returnData[addr++] = (byte)(temp.temp >> 2 * 8);
                returnData[addr++] = (byte)(temp.temp >> 3 * 8);
            }

            return returnData;
        }

        /// <summary>
        /// Takes the snapshot once; repeated calls while editing are ignored. Gates are copied
        /// through the copy constructor, so later edits to the live gates do not reach the
        /// snapshot.
        /// </summary>
        public override void BeginEdit()
        {
            if (!_IsEditing)
            {
                _IsEditing = true;

                _clearVisionTestSplit = new VirtualGateDefinition(ClearVisionTestSplit);
                _clearVisionTestRightHandSplit = new VirtualGateDefinition(ClearVisionTestRightHandSplit);
                _centrelineTestSplit = new VirtualGateDefinition(CentrelineTestSplit);
                _centrelineTestRightHandSplit = new VirtualGateDefinition(CentrelineTestRightHandSplit);
                _clearVisionTestTime = ClearVisionTestTime;
                _messageDisplayTime = MessageDisplayTime;
                _alertDisplayTime = AlertDisplayTime;
                _driveTrainSelectionMessageDisplayTime = DriveTrainSelectionMessageDisplayTime;
                _repeatTestsMessageDisplayTime = RepeatTestsMessageDisplayTime;
                _centrelineTestDistance = CentrelineTestDistance;
                _centrelineTestCheckDistance = new List<double>(CentrelineTestCheckDistance);
                _centrelineTestPreStartDistance = CentrelineTestPreStartDistance;
                _centrelineTestPreEndDistance = CentrelineTestPreEndDistance;
            }
        }

        /// <summary>
        /// Restores through the setters so that bindings are notified. CentrelineTestDistance is
        /// restored before the check distances, because its setter rebuilds them as sixths, which
        /// the snapshot list then replaces.
        /// </summary>
        public override void CancelEdit()
        {
            if (_IsEditing)
            {
                ClearVisionTestSplit = new VirtualGateDefinition(_clearVisionTestSplit);
                ClearVisionTestRightHandSplit = new VirtualGateDefinition(_clearVisionTestRightHandSplit);
                CentrelineTestSplit = new VirtualGateDefinition(_centrelineTestSplit);
                CentrelineTestRightHandSplit = new VirtualGateDefinition(_centrelineTestRightHandSplit);
                ClearVisionTestTime = _clearVisionTestTime;
                MessageDisplayTime = _messageDisplayTime;
                AlertDisplayTime = _alertDisplayTime;
                DriveTrainSelectionMessageDisplayTime = _driveTrainSelectionMessageDisplayTime;
                RepeatTestsMessageDisplayTime = _repeatTestsMessageDisplayTime;
                CentrelineTestDistance = _centrelineTestDistance;
                CentrelineTestCheckDistance = new ObservableCollection<double>(_centrelineTestCheckDistance);
                CentrelineTestPreStartDistance = _centrelineTestPreStartDistance;
                CentrelineTestPreEndDistance = _centrelineTestPreEndDistance;

                // Drops the snapshot copies so the next BeginEdit starts fresh.
                _clearVisionTestSplit = null;
                _clearVisionTestRightHandSplit = null;
                _centrelineTestSplit = null;
                _centrelineTestCheckDistance = null;

                _IsEditing = false;
            }
        }

        /// <summary>
        /// Keeps the edited values and ends the edit; no values change.
        /// </summary>
        public override void EndEdit()
        {
            if (_IsEditing)
            {
                _IsEditing = false;
            }
        }

        /// <summary>
        /// Expects the reader to be on the TestSettings element. ClearVisionTestTime and
        /// CentrelineTestDistance are required, because double.Parse throws when the attribute is
        /// missing. Parsing uses the current culture, matching the ToString calls in WriteXml.
        /// </summary>
        public override void ReadXml(XmlReader reader)
        {
            reader.MoveToContent();
            ClearVisionTestTime = double.Parse(reader.GetAttribute("ClearVisionTestTime"));
            #region Message display times
            // Each optional time falls back to a default when the attribute is missing, empty or
            // unparsable. The setters then apply rounding and the minimum of 2.
            string time = reader.GetAttribute("MessageDisplayTime");
            double value;
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                MessageDisplayTime = value;
            }
            else
            {
                MessageDisplayTime = 10;
            }
            time = reader.GetAttribute("AlertDisplayTime");
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                AlertDisplayTime = value;
            }
            else
            {
                AlertDisplayTime = 3;
            }
            time = reader.GetAttribute("DriveTrainSelectionMessageDisplayTime");
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                DriveTrainSelectionMessageDisplayTime = value;
            }
            else
            {
                DriveTrainSelectionMessageDisplayTime = 10;
            }
            // These attributes are only read when the test exists, and WriteXml only writes them
            // in that case.
            if (PowerBackDoorTest != null)
            {
                time = reader.GetAttribute("PowerBackDoorCalibrationTimeout");
                if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
                {
                    PowerBackDoorTest.CalibrationTimeout = value;
                }
                else
                {
                    PowerBackDoorTest.CalibrationTimeout = 10;
                }
                time = reader.GetAttribute("PowerBackDoorAbortCalibrationTimeout");
                if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
                {
                    PowerBackDoorTest.AbortCalibrationTimeout = value;
                }
                else
                {
                    PowerBackDoorTest.AbortCalibrationTimeout = 10;
                }

                time = reader.GetAttribute("CalibrateBackDoorMessageDisplayTime");
                if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
                {
                    PowerBackDoorTest.MessageDisplayTime = value;
                }
                else
                {
                    PowerBackDoorTest.MessageDisplayTime = 10;
                }
            }
            time = reader.GetAttribute("RepeatTestsMessageDisplayTime");
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                RepeatTestsMessageDisplayTime = value;
            }
            else
            {
                RepeatTestsMessageDisplayTime = 3;
            }
            #endregion
            // Check distances are not stored in XML. Setting CentrelineTestDistance below rebuilds
            // them as equal sixths of the distance read.
            time = reader.GetAttribute("CentrelineTestPreStartDistance");
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                CentrelineTestPreStartDistance = value;
            }
            else
            {
                CentrelineTestPreStartDistance = 0;
            }

            CentrelineTestDistance = double.Parse(reader.GetAttribute("CentrelineTestDistance"));

            time = reader.GetAttribute("CentrelineTestPreEndDistance");
            if (!String.IsNullOrEmpty(time) && double.TryParse(time, out value))
            {
                CentrelineTestPreEndDistance = value;
            }
            else
            {
                CentrelineTestPreEndDistance = 0;
            }

            // bool.TryParse accepts the True and False text that WriteXml produces, ignoring case.
            time = reader.GetAttribute("RepeatTests");
            bool test;
            if (!String.IsNullOrEmpty(time) && bool.TryParse(time, out test))
            {
                RepeatTests = test;
            }
            else
            {
                RepeatTests = false;
            }

            time = reader.GetAttribute("AbortTests");
            if (!String.IsNullOrEmpty(time) && bool.TryParse(time, out test))
            {
                AbortTests = test;
            }
            else
            {
                AbortTests = false;
            }

            // Captured before ReadStartElement, which moves the reader off the element.
            bool isEmptyElement = reader.IsEmptyElement;
            //move on a node
            reader.ReadStartElement();

            if (!isEmptyElement)
            {
                // Reads child elements until the closing TestSettings tag. The ReadEndElement
                // after the loop then consumes that tag.
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        switch (reader.LocalName)
                        {
                            // A gate read with type None gets a default: start gates and single
                            // test gates become Gate, end gates become Split.
                            case "CentrelineTestGate":
                                CentrelineTestSplit.ReadXml(reader);
                                if (CentrelineTestSplit.Type == SplitType.None)
                                {
                                    CentrelineTestSplit.Type = SplitType.Gate;
                                }
                                break;
                            case "CentrelineTestRightHandGate":
                                CentrelineTestRightHandSplit.ReadXml(reader);
                                if (CentrelineTestRightHandSplit.Type == SplitType.None)
                                {
                                    CentrelineTestRightHandSplit.Type = SplitType.Gate;
                                }
                                break;
                            case "ClearVisionTestGate":
                                ClearVisionTestSplit.ReadXml(reader);
                                if (ClearVisionTestSplit.Type == SplitType.None)
                                {
                                    ClearVisionTestSplit.Type = SplitType.Gate;
                                }
                                break;
                            case "ClearVisionTestRightHandGate":
                                ClearVisionTestRightHandSplit.ReadXml(reader);
                                if (ClearVisionTestRightHandSplit.Type == SplitType.None)
                                {
                                    ClearVisionTestRightHandSplit.Type = SplitType.Gate;
                                }
                                break;
                            // Elements for tests that do not exist on this subtype are skipped
                            // without being read.
                            case "SpeedoTestStartGate":
                                if (SpeedometerTest != null)
                                {
                                    SpeedometerTest.StartGate.ReadXml(reader);
                                    if (SpeedometerTest.StartGate.Type == SplitType.None)
                                    {
                                        SpeedometerTest.StartGate.Type = SplitType.Gate;
                                    }
                                }
                                break;
                            case "SpeedoTestEndGate":
                                if (SpeedometerTest != null)
                                {
                                    SpeedometerTest.EndGate.ReadXml(reader);
                                    if (SpeedometerTest.EndGate.Type == SplitType.None)
                                    {
                                        SpeedometerTest.EndGate.Type = SplitType.Split;
                                    }
                                }
                                break;
                            case "SpeedoTestRightHandStartGate":
                                if (SpeedometerTest != null)
                                {
                                    SpeedometerTest.RightHandStartGate.ReadXml(reader);
                                    if (SpeedometerTest.RightHandStartGate.Type == SplitType.None)
                                    {
                                        SpeedometerTest.RightHandStartGate.Type = SplitType.Gate;
                                    }
                                }
                                break;
                            case "SpeedoTestRightHandEndGate":
                                if (SpeedometerTest != null)
                                {
                                    SpeedometerTest.RightHandEndGate.ReadXml(reader);
                                    if (SpeedometerTest.RightHandEndGate.Type == SplitType.None)
                                    {
                                        SpeedometerTest.RightHandEndGate.Type = SplitType.Split;
                                    }
                                }
                                break;
                            case "BrakeTestStartGate":
                                if (BrakeTest != null)
                                {
                                    BrakeTest.StartGate.ReadXml(reader);
                                    if (BrakeTest.StartGate.Type == SplitType.None)
                                    {
                                        BrakeTest.StartGate.Type = SplitType.Gate;
                                    }
                                }
                                break;
                            case "BrakeTestEndGate":
                                if (BrakeTest != null)
                                {
                                    BrakeTest.EndGate.ReadXml(reader);
                                    if (BrakeTest.EndGate.Type == SplitType.None)
                                    {
                                        BrakeTest.EndGate.Type = SplitType.Split;
                                    }
                                }
                                break;
                            case "BrakeTestRightHandStartGate":
                                if (BrakeTest != null)
                                {
                                    BrakeTest.RightHandStartGate.ReadXml(reader);
                                    if (BrakeTest.RightHandStartGate.Type == SplitType.None)
                                    {
                                        BrakeTest.RightHandStartGate.Type = SplitType.Gate;
                                    }
                                }
                                break;
                            case "BrakeTestRightHandEndGate":
                                if (BrakeTest != null)
                                {
                                    BrakeTest.RightHandEndGate.ReadXml(reader);
                                    if (BrakeTest.RightHandEndGate.Type == SplitType.None)
                                    {
                                        BrakeTest.RightHandEndGate.Type = SplitType.Split;
                                    }
                                }
                                break;
                            case "TestOrder":
                                // An empty TestOrder element leaves the current order unchanged.
                                isEmptyElement = reader.IsEmptyElement;
                                reader.ReadStartElement();
                                if (isEmptyElement)
                                {
                                    break;
                                }
                                bool allParsed = true;
                                List<TestId> temp = new List<TestId>();
                                while (reader.MoveToContent() == XmlNodeType.Element)
                                {
                                    if (reader.LocalName == "Test")
                                    {
                                        reader.MoveToContent();
                                        byte tempValue;
                                        // byte.TryParse fails on a missing Id. Any unparsable or
                                        // undefined id marks the whole list as unusable.
                                        if (byte.TryParse(reader.GetAttribute("Id"), out tempValue) && Enum.IsDefined(typeof(TestId), tempValue))
                                        {
                                            temp.Add((TestId)tempValue);
                                        }
                                        else
                                        {
                                            allParsed = false;
                                        }
                                        isEmptyElement = reader.IsEmptyElement;
                                        reader.ReadStartElement();
                                        if (!isEmptyElement)
                                        {
                                            reader.ReadEndElement();
                                        }
                                    }
                                }

                                reader.ReadEndElement();
                                // Example: current order A, B, C, D and file order C, A. Moving A
                                // to the front gives A, B, C, D, then moving C gives C, A, B, D.
                                // Listed tests lead in file order, and the rest keep their
                                // previous order. Ids not already in testOrder are ignored.
                                if (allParsed)
                                {
                                    //Remove present elements and insert into new order, this way there is no chance of
                                    //an invalid or duplicate test appearing on the test order list
                                    for (int i = temp.Count - 1; i >= 0; i--)
                                    {
                                        if (testOrder.Contains(temp[i]))
                                        {
                                            testOrder.Remove(temp[i]);
                                            testOrder.Insert(0, temp[i]);
                                        }
                                    }
                                    RaisePropertyChanged("TestOrder");
                                }
                                break;
                        }
                    }
                    // Stops at the closing TestSettings tag so that the ReadEndElement below
                    // consumes it.
                    if (reader.NodeType == XmlNodeType.EndElement)
                    {
                        if (reader.Name == "TestSettings")
                        {
                            break;
                        }
                    }
                }
                reader.ReadEndElement();
            }
        }

        /// <summary>
        /// Overrides the value the constructor derived from the EEPROM signature.
        /// </summary>
        public void SetIsGateWidthSupported(bool value)
        {
            IsGateWidthSupported = value;
        }
        
        /// <summary>
        /// Writes its own TestSettings element, which is the element ReadXml expects to be
        /// positioned on. All attributes are written before the first child, as XmlWriter requires.
        /// </summary>
        public override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("TestSettings");

            writer.WriteAttributeString("ClearVisionTestTime", ClearVisionTestTime.ToString());

            writer.WriteAttributeString("MessageDisplayTime", MessageDisplayTime.ToString());
            writer.WriteAttributeString("AlertDisplayTime", AlertDisplayTime.ToString());
            writer.WriteAttributeString("DriveTrainSelectionMessageDisplayTime", DriveTrainSelectionMessageDisplayTime.ToString());

            if (PowerBackDoorTest != null)
            {
                writer.WriteAttributeString("PowerBackDoorCalibrationTimeout", PowerBackDoorTest.CalibrationTimeout.ToString());
                writer.WriteAttributeString("PowerBackDoorAbortCalibrationTimeout", PowerBackDoorTest.AbortCalibrationTimeout.ToString());
                writer.WriteAttributeString("CalibrateBackDoorMessageDisplayTime", PowerBackDoorTest.MessageDisplayTime.ToString());
            }

            writer.WriteAttributeString("RepeatTestsMessageDisplayTime", RepeatTestsMessageDisplayTime.ToString());

            writer.WriteAttributeString("CentrelineTestPreStartDistance", CentrelineTestPreStartDistance.ToString());

            writer.WriteAttributeString("CentrelineTestDistance", CentrelineTestDistance.ToString());

            writer.WriteAttributeString("CentrelineTestPreEndDistance", CentrelineTestPreEndDistance.ToString());

            writer.WriteAttributeString("RepeatTests", RepeatTests.ToString());

            writer.WriteAttributeString("AbortTests", AbortTests.ToString());

            writer.WriteStartElement("CentrelineTestGate");
            CentrelineTestSplit.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("CentrelineTestRightHandGate");
            CentrelineTestRightHandSplit.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("ClearVisionTestGate");
            ClearVisionTestSplit.WriteXml(writer);
            writer.WriteEndElement();

            writer.WriteStartElement("ClearVisionTestRightHandGate");
            ClearVisionTestRightHandSplit.WriteXml(writer);
            writer.WriteEndElement();

            if (SpeedometerTest != null)
            {
                writer.WriteStartElement("SpeedoTestStartGate");
                SpeedometerTest.StartGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("SpeedoTestEndGate");
                SpeedometerTest.EndGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("SpeedoTestRightHandStartGate");
                SpeedometerTest.RightHandStartGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("SpeedoTestRightHandEndGate");
                SpeedometerTest.RightHandEndGate.WriteXml(writer);
                writer.WriteEndElement();
            }

            if (BrakeTest != null)
            {
                writer.WriteStartElement("BrakeTestStartGate");
                BrakeTest.StartGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("BrakeTestEndGate");
                BrakeTest.EndGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("BrakeTestRightHandStartGate");
                BrakeTest.RightHandStartGate.WriteXml(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("BrakeTestRightHandEndGate");
                BrakeTest.RightHandEndGate.WriteXml(writer);
                writer.WriteEndElement();
            }

            // Writes only the user-ordered tests, as byte ids. The fixed ids are not stored, and
            // RepeatTests travels as an attribute.
            writer.WriteStartElement("TestOrder");
            foreach (TestId number in TestOrder)
            {
                writer.WriteStartElement("Test");
                writer.WriteAttributeString("Id", ((byte)number).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a VirtualGateDefinition split structure into the data at the location specified by "address".
        /// </summary>
        /// <param name="data">List of Byte type containing the main body of data for the EEPROM</param>
        /// <param name="split">Class of type VirtualGateDefinition containing the parameters of the split</param>
        /// <param name="address">Integer that specifies the address in bytes at which to write the data</param>
        private void AddSplitData(List<byte> data, VirtualGateDefinition split, ref int address)
        {
            // Writes 36 bytes: four doubles of 8 bytes each, then a 4-byte float, each least
            // significant byte first. Each coordinate is minutes divided by 60, giving degrees,
            // passed through Maths.DegreeToRadian; 90 minutes is 1.5 degrees before conversion.
            doubleUnion temp;
            Union union;

            temp = new doubleUnion();
            temp.data = Maths.DegreeToRadian((double)split.LongitudeMinutes / 60);
            for (int i = 0; i < 8; i++)
            {
                data[address++] = (byte)(temp.temp >> (8 * i));
            }

            temp = new doubleUnion();
            temp.data = Maths.DegreeToRadian((double)split.LatitudeMinutes / 60);
            for (int i = 0; i < 8; i++)
            {
                data[address++] = (byte)(temp.temp >> (8 * i));
            }

            temp = new doubleUnion();
            temp.data = Maths.DegreeToRadian((double)split.LongitudeMinutesMinus10 / 60);
            for (int i = 0; i < 8; i++)
            {
                data[address++] = (byte)(temp.temp >> (8 * i));
            }

            temp = new doubleUnion();
            temp.data = Maths.DegreeToRadian((double)split.LatitudeMinutesMinus10 / 60);
            for (int i = 0; i < 8; i++)
            {
                data[address++] = (byte)(temp.temp >> (8 * i));
            }

            // Gate width is written as a float, not a double.
            union = new Union();
            union.data = (float)split.GateWidthInMetres;
            for (int i = 0; i < 4; i++)
            {
                data[address++] = (byte)(union.temp >> (8 * i));
            }
        }
        
        /// <summary>
        /// Resets 15 bytes from the start address to 0xFF, then writes the user order followed by
        /// the fixed tail: absent speedometer and brake ids, WifiTest,
        /// PowerBackDoorCalibrationTest, RepeatTest when enabled, CreateResultRecordNumberTest and
        /// ExitNumberTest.
        /// </summary>
        private void AddTestOrder(List<byte> data, ref int address)
        {
            // Always clear all testOrder memory locations in order to remove tests that have been deleted (Speedometer and Brake Tests).
            int clearAddress = address;
            for (int i = 0; i < 15; i++)
            {
                data[clearAddress++] = 0xFF;
            }

            // The user order goes first, so the tests the user arranged run before the fixed tail.
            for (int i = 0; i < testOrder.Count; i++)
            {
                data[address++] = (byte)testOrder[i];
            }
            
            // Tests with no settings object were removed from testOrder, but their ids are still
            // written here, after the user order.
            if (SpeedometerTest == null)
            {
                data[address++] = (byte)TestId.SpeedometerAccuracy;
            }

            if (BrakeTest == null)
            {
                data[address++] = (byte)TestId.BrakingDistance;
            }

            data[address++] = (byte)TestId.WifiTest;
            data[address++] = (byte)TestId.PowerBackDoorCalibrationTest;

            // RepeatTest is written only when enabled, in the same place the constructor reads it
            // back as the repeatTests flag.
            if (repeatTests)
            {
                data[address++] = (byte)TestId.RepeatTest;
            }
            data[address++] = (byte)TestId.CreateResultRecordNumberTest;
            data[address++] = (byte)TestId.ExitNumberTest;
        }

        /// <summary>
        /// Enabled only when a test is selected and it is not first. A test missing from the list
        /// gives IndexOf -1, which also fails.
        /// </summary>
        private bool CanExecuteMoveTestUp(object param)
        {
            if (!SelectedTest.HasValue)
            {
                return false;
            }

            int index = TestOrder.IndexOf(SelectedTest.Value);

            return index > 0;
        }

        /// <summary>
        /// Relies on CanExecuteMoveTestUp: at index 0, Insert at -1 would throw. SelectedTest is
        /// reassigned after the remove and insert so that anything bound to it sees the moved test
        /// selected again.
        /// </summary>
        private void ExecuteMoveTestUp(object param)
        {
            TestId testId = SelectedTest.Value;
            int index = TestOrder.IndexOf(testId);
            TestOrder.RemoveAt(index);
            TestOrder.Insert(index - 1, testId);
            SelectedTest = testId;
        }

        private bool CanExecuteMoveTestDown(object param)
        {
            if (!SelectedTest.HasValue)
            {
                return false;
            }

            int index = TestOrder.IndexOf(SelectedTest.Value);

            // index >= 0 rules out a selected test that is not in the list, because IndexOf
            // returns -1 for it.
            return index >= 0 && index < (TestOrder.Count - 1);
        }

        private void ExecuteMoveTestDown(object param)
        {
            // Relies on CanExecuteMoveTestDown: the test is not last, so index + 1 is a valid
            // insert position after the removal.
            TestId testId = SelectedTest.Value;
            int index = TestOrder.IndexOf(testId);
            TestOrder.RemoveAt(index);
            TestOrder.Insert(index + 1, testId);
            SelectedTest = testId;
        }

    }
}
