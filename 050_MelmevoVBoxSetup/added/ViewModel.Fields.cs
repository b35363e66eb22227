using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Melmevo.Comms.Serial.ComPort.ApiProtocol;
using Melmevo.Libraries.Adas;
using Melmevo.VBox.Setup.Properties;
using RecordId = Melmevo.FileRoutines.MelmevoDataFile.VbbFile.RecordId;

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// The view model's fields and plain properties that its files use and none declares, typed
    /// after their use (those the VBOX 4 module's copy of the class declares are as it has them).
    /// </summary>
    public partial class ViewModel
    {
        // The unit's modules (through the API) and what the API reported of each.
        private ObservableCollection<IVBoxApiModule> modules;
        private IDictionary<RecordId, (ResponseCode responseCode, ushort serialNumber, int moduleNumber, Version version, byte moduleType)> apiModules;
        private readonly object ModuleLock = new object();

        // Live preview: the module previewed, the second one (the CAN hub's VCI 2 on the robot page),
        // the one held while preview is suspended.
        private RecordId previewModule;
        private RecordId previewModule2;
        private bool livePreviewIsSuspended;
        private readonly object PreviewLock = new object();
        private bool isUpdatingModuleInformation;
        private Summary externalModuleSummary;

        private RecordId SuspendedId { get; set; }

        private bool PreviewGnssRequired { get; set; }

        private RecordId PreviewCanHubVci2Id { get; set; }

        /// <summary>When the ADAS target's preview stops waiting for its link time (ticks).</summary>
        private long? AdasTargetPreiviewLinkTimeTimeout { get; set; }

        private Dictionary<RecordId, IList<(string EmbeddedName, string DisplayedName, float MaxValue, float MinValue, ChannelStatusBits ChannelStatusBits, byte[] Data)>> AvailableChannelsCache =
            new Dictionary<RecordId, IList<(string EmbeddedName, string DisplayedName, float MaxValue, float MinValue, ChannelStatusBits ChannelStatusBits, byte[] Data)>>();

        // Whether to turn on the CAN identifiers a setting needs, once asked.
        private bool? AutoEnableDualAntennaTxIdentifiers { get; set; } = false;

        private bool? AutoEnableKalmanFilterAttitudeTxIdentifiers { get; set; } = false;

        // The robot's settings, and those when the robot page was opened.
        private RobotMode robotMode;
        private RobotSubMode robotSubMode;
        private RobotVehicleType vehicleType;
        private AdasPoint abdPedestrianCollisionPoint = AdasPoint.PointNotSet;

        private RobotMode OldRobotMode { get; set; }

        private RobotSubMode OldRobotSubMode { get; set; }

        private RobotVehicleType OldRobotVehicleType { get; set; }

        private AdasPoint OldRobotAdbPedestrianCollisionPoint { get; set; }

        public Summary RobotSummary { get; private set; } = new Summary(VBox3iResources.Robot, string.Empty);

        // The local datum's commands and survey.
        private bool isClearingLocalDatum;
        private ICommand clearLocalDatum;
        private ICommand loadLocalDatum;
        private ICommand localDatumSurvey;
        private ICommand saveLocalDatum;

        public LocalDatumSurvey LocalDatumSurveyData { get; private set; }

        private ImuLeverArmOffsets gpsAntennaToWheelSpeedOffset;

        public ReadOnlyCollection<ushort> AvailableElevationMasks { get; private set; }

        private readonly string BackUpFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Melmevo", "VBOX Setup", "Backup");

        // The application's dispatcher, read where it is used (not while the view model is made).
        private Dispatcher dispatcher => Application.Current != null && Application.Current.Dispatcher != null ? Application.Current.Dispatcher : null;

        /// <summary>
        /// The wheel speed inputs' handler: a change is written into its place in the settings (the
        /// inverse of CreateWheelSpeedInputs).
        /// </summary>
        private PropertyChangedEventHandler eh => WheelSpeedInput_PropertyChanged;

        private void WheelSpeedInput_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is VciChannel wheelSpeed)
            {
                if (ReferenceEquals(sender, wheelSpeedInputs[0]))
                {
                    UpdateImuWheelSpeed(wheelSpeed, ref _model.eeprom.ImuWheelSpeed1);
                }
                else if (ReferenceEquals(sender, wheelSpeedInputs[1]))
                {
                    UpdateImuWheelSpeed(wheelSpeed, ref _model.eeprom.ImuWheelSpeed2);
                }
            }
        }
    }
}
