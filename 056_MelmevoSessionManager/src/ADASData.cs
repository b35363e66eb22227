using System.Collections.Generic;
using System.Linq;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.VBox.Setup;
using static Melmevo.VBox.Setup.Eeprom.VBox3iv3;
using VBox4 = Melmevo.VBox.Setup.Eeprom.VBox4;

namespace Melmevo.SessionManager
{
    /// <summary>
    /// Class represents ADAS data.
    /// Encapsulates the access to ADAS data stored in EEPROM
    /// </summary>
    public class ADASData
    {
        /// <summary>
        /// Format pattern for a target mode suffix; with 2 it gives "Target2".
        /// </summary>
        private const string ADASModeTargetSuffix = "Target{0}";

        /// <summary>
        /// Lane definitions
        /// </summary>
        public List<LaneDefinition> Lanes { get; } = new List<LaneDefinition>();

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="eepromBytes">EEPROM in bytes</param>
        /// <param name="unitType">Unit type of the EEPROM</param>
        public ADASData(byte[] eepromBytes, byte unitType)
        {
            // The definition type follows the unit type; any other definition leaves every
            // property at its default and both lists null.
            object eeprom = EEPROM.GetEepromDefinition(eepromBytes, unitType);
            if(eeprom is EepromDefinition defVBox3i)
            {
                Initialise(defVBox3i);
                return;
            }
            if(eeprom is VBox4.EepromDefinition defVBox4)
            {
                Initialise(defVBox4);
            }
        }

        private void Initialise(EepromDefinition eeprom)
        {
            string adasModestring = eeprom.AdasSettings.Mode.ToString();
            this.AdasMode = adasModestring;
            this.IsTargetVehicle = false;
            // Only targets 1 to 3 are checked; the first match sets TargetName and stops the loop,
            // otherwise IsTargetVehicle ends false.
            for (int i = 1; i <= 3; i++)
            {
                this.IsTargetVehicle = adasModestring.EndsWith(string.Format(ADASModeTargetSuffix,i), System.StringComparison.InvariantCultureIgnoreCase);
                if (this.IsTargetVehicle) 
                {
                    this.TargetName = string.Format(ADASModeTargetSuffix, i);
                    break;
                }
            }
            //If the vehicle is not in ADAS mode dont bother
            this.IsAdasModeEnabled = adasModestring != "AdasMode_Off";

            //If the Reference is 0 then dont load the ADAS data from the file as the vehicle was not doing ADAS
            if (this.IsAdasModeEnabled && (eeprom.AdasSettings.Reference.LatRad != 0 || eeprom.AdasSettings.Reference.LngRad != 0 || eeprom.AdasSettings.Reference.Alt != 0))
            {
                this.Reference = eeprom.AdasSettings.Reference.ToGeodetic();

                //load ADAS data from the file only if it is a subject vehicle
                if (!adasModestring.EndsWith("_Target1", System.StringComparison.OrdinalIgnoreCase)
                    && !adasModestring.EndsWith("_Target2", System.StringComparison.OrdinalIgnoreCase)
                    && !adasModestring.EndsWith("_Target3", System.StringComparison.OrdinalIgnoreCase))
                {
                    //loading signpos3
                    if (eeprom.AdasSettings.Signposts != null)
                    {
                        // Unset points are dropped, so the list may be shorter than the stored
                        // array and may be empty.
                        this.SignPosts = eeprom.AdasSettings.Signposts.Where(s => !s.Equals(ENUpoint_t.PointNotSet)).Select(c => c.ToLocalTangentPlane()).ToList();
                    }

                    //Loading static targets
                    if (eeprom.AdasSettings.StaticTarget != null)
                    {
                        // The heading goes through float before widening to double, so it keeps
                        // only single precision.
                        this.StaticTargets = eeprom.AdasSettings.StaticTarget.Where(s => !s.Equals(ENUpoint_t.PointNotSet)).Select(c => ((double)(float)c.Heading, c.ToLocalTangentPlane())).ToList();
                    }
                    //remaing of the data is not used by the tool so dont bother loading.
                }
            }

            // Subject means ADAS is on and the mode names no target, whether or not a reference
            // was set.
            if (this.IsAdasModeEnabled && !this.IsTargetVehicle)
            {
                this.IsSubjectVehicle = true;
            }
        }

        /// <summary>
        /// Same rules as the VBox3i version, applied to the VBox4 definition layout.
        /// </summary>
        private void Initialise(VBox4.EepromDefinition eeprom)
        {
            string adasModestring = eeprom.AdasSettings.Mode.ToString();
            this.AdasMode = adasModestring;
            this.IsTargetVehicle = false;
            for (int i = 1; i <= 3; i++)
            {
                this.IsTargetVehicle = adasModestring.EndsWith(string.Format(ADASModeTargetSuffix, i), System.StringComparison.InvariantCultureIgnoreCase);
                if (this.IsTargetVehicle)
                {
                    this.TargetName = string.Format(ADASModeTargetSuffix, i);
                    break;
                }
            }
            //If the vehicle is not in ADAS mode dont bother
            this.IsAdasModeEnabled = adasModestring != "AdasMode_Off";

            //If the Reference is 0 then dont load the ADAS data from the file as the vehicle was not doing ADAS
            if (this.IsAdasModeEnabled && (eeprom.AdasSettings.Reference.LatRad != 0 || eeprom.AdasSettings.Reference.LngRad != 0 || eeprom.AdasSettings.Reference.Alt != 0))
            {
                this.Reference = eeprom.AdasSettings.Reference.ToGeodetic();

                //load ADAS data from the file only if it is a subject vehicle
                if (!adasModestring.EndsWith("_Target1", System.StringComparison.OrdinalIgnoreCase)
                    && !adasModestring.EndsWith("_Target2", System.StringComparison.OrdinalIgnoreCase)
                    && !adasModestring.EndsWith("_Target3", System.StringComparison.OrdinalIgnoreCase))
                {
                    //loading signpos3
                    if (eeprom.AdasSettings.Signposts != null)
                    {
                        this.SignPosts = eeprom.AdasSettings.Signposts.Where(s => !s.Equals(ENUpoint_t.PointNotSet)).Select(c => c.ToLocalTangentPlane()).ToList();
                    }

                    //Loading static targets
                    if (eeprom.AdasSettings.StaticTarget != null)
                    {
                        this.StaticTargets = eeprom.AdasSettings.StaticTarget.Where(s => !s.Equals(ENUpoint_t.PointNotSet)).Select(c => ((double)(float)c.Heading, c.ToLocalTangentPlane())).ToList();
                    }
                    //remaing of the data is not used by the tool so dont bother loading.
                }
            }

            if (this.IsAdasModeEnabled && !this.IsTargetVehicle)
            {
                this.IsSubjectVehicle = true;
            }
        }

        /// <summary>
        /// To get the Reference/Origin. Set only if it is a subject vehicle.
        /// </summary>
        public Geodetic Reference { get; internal set; }

        /// <summary>
        /// To get the SignPosts as LocalTangentPlane. Set only if it is a subject vehicle.
        /// </summary>
        public List<LocalTangentPlane> SignPosts { get; internal set; }

        /// <summary>
        /// To get the static targets as LocalTangentPlane. Set only if it is a subject vehicle.
        /// </summary>
        public List<(double Heading, LocalTangentPlane)> StaticTargets { get; internal set; }

        /// <summary>
        /// To get the ADAS Mode
        /// </summary>
        public string AdasMode { get; private set; }

        /// <summary>
        /// To check if the session corresponds to the subject vehicle
        /// </summary>
        public bool IsSubjectVehicle { get; private set; }

        /// <summary>
        /// To check if the session corresponds to a target vehicle
        /// </summary>
        public bool IsTargetVehicle { get; private set; }

        /// <summary>
        /// To get the Target index
        /// </summary>
        public string TargetName {get;  private set; }
        
        /// <summary>
        /// To get if ADAS mode is enabled.
        /// </summary>
        public bool IsAdasModeEnabled { get; private set; }
    }
}
