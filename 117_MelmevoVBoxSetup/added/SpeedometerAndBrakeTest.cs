namespace Melmevo.VBox.Setup
{
    using Melmevo.DataSource;
    using static Melmevo.VBox.Setup.Model;

    /// <summary>
    /// The gates of the speedometer accuracy test or of the braking distance test: a start gate
    /// and an end split for left- and right-hand drive, taken from the image's speedo or brake
    /// gates (<see cref="TestSettings"/> writes them back in its gate block and its settings file).
    /// </summary>
    public class SpeedometerAndBrakeTest : BasePropertyChanged
    {
        private VirtualGateDefinition startGate;
        private VirtualGateDefinition endGate;
        private VirtualGateDefinition rightHandStartGate;
        private VirtualGateDefinition rightHandEndGate;

        /// <param name="eeprom">The unit's image</param>
        /// <param name="isSpeedometerTest">True for the speedometer test's gates, false for the brake test's</param>
        public SpeedometerAndBrakeTest(EepromDefinition eeprom, bool isSpeedometerTest)
        {
            this.StartGate.SetSplitPoint(isSpeedometerTest ? eeprom.SpeedoTestStartGate : eeprom.BrakeTestStartGate);
            this.StartGate.Type = SplitType.Gate;
            this.EndGate.SetSplitPoint(isSpeedometerTest ? eeprom.SpeedoTestEndGate : eeprom.BrakeTestEndGate);
            this.EndGate.Type = SplitType.Split;
            this.RightHandStartGate.SetSplitPoint(isSpeedometerTest ? eeprom.SpeedoTestRightHandStartGate : eeprom.BrakeTestRightHandStartGate);
            this.RightHandStartGate.Type = SplitType.Gate;
            this.RightHandEndGate.SetSplitPoint(isSpeedometerTest ? eeprom.SpeedoTestRightHandEndGate : eeprom.BrakeTestRightHandEndGate);
            this.RightHandEndGate.Type = SplitType.Split;
        }

        public VirtualGateDefinition StartGate
        {
            get { return this.startGate ?? (this.startGate = new VirtualGateDefinition()); }
            set
            {
                this.startGate = value;
                this.RaisePropertyChanged("StartGate");
            }
        }

        public VirtualGateDefinition EndGate
        {
            get { return this.endGate ?? (this.endGate = new VirtualGateDefinition()); }
            set
            {
                this.endGate = value;
                this.RaisePropertyChanged("EndGate");
            }
        }

        public VirtualGateDefinition RightHandStartGate
        {
            get { return this.rightHandStartGate ?? (this.rightHandStartGate = new VirtualGateDefinition()); }
            set
            {
                this.rightHandStartGate = value;
                this.RaisePropertyChanged("RightHandStartGate");
            }
        }

        public VirtualGateDefinition RightHandEndGate
        {
            get { return this.rightHandEndGate ?? (this.rightHandEndGate = new VirtualGateDefinition()); }
            set
            {
                this.rightHandEndGate = value;
                this.RaisePropertyChanged("RightHandEndGate");
            }
        }
    }
}
