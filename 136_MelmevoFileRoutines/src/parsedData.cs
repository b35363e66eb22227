namespace Melmevo.FileRoutines
{
using System;
using System.Collections.Generic;
using System.Linq;
using Melmevo.DataTypes;

    /// <summary>
    /// Holds all the information in a parsed file
    /// </summary>
    public class parsedData
    {
        /// <summary>
        /// Each flag chooses whether one channel is read when a file is loaded. Every flag starts
        /// true, so a new instance loads every channel until DeSelectLoadAll or a single flag turns
        /// some off.
        /// </summary>
        public bool SatellitesLoad = true;
        public bool UTCTimeLoad = true;
        public bool LatitudeLoad = true;
        public bool LongitudeLoad = true;
        public bool SpeedLoad = true;
        public bool SpeedQualityLoad = true;
        public bool HeadingLoad = true;
        public bool HeightLoad = true;
        public bool VerticalVelocityLoad = true;
        public bool TriggerEventTimeLoad = true;
        public bool GPSSatellitesLoad = true;
        public bool GlonassSatellitesLoad = true;
        public bool GPSLongAccLoad = true;
        public bool GPSLatAccLoad = true;
        public bool SolutionTypeLoad = true;
        public bool AVIFilesLoad = true;
        /// <summary>
        /// CANLoad is set with the others by SelectChannelsToLoad. Any new flag added here has to
        /// be added there too, or SelectLoadAll and DeSelectLoadAll will leave it unchanged.
        /// </summary>
        public bool CANLoad = true;
        /// <summary>
        /// The file parameters
        /// </summary>
        /// <remarks>Contains the file's version, data generation frequency and date created</remarks> 
        fileDetails details ;
        /// <summary>
        /// The constructor always sets this to a new fileDetails, so it is only null if a caller
        /// assigns null.
        /// </summary>
        public fileDetails FileDetails
        {
            // The same object is returned, not a copy, so a caller's changes to it also change
            // this instance.
            get { return details; }
            set { details = value; }
        }
        /// <summary>
        /// A buffer containing the Number of satellites in view
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.satellites> satellites;

        /// <summary>
        /// A buffer containing the initial state of the brake trigger
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.status> brakeTrigger;

        /// <summary>
        /// A buffer containing the initial state of the DGPS base
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.status> dgps;

        /// <summary>
        /// A buffer containing the initial state of the RTK Enabled 
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.status> rtk;

        /// <summary>
        /// A buffer containing the wav status of the file
        /// </summary>
        System.Collections.Generic.List<bool> wavFile;

        /// <summary>
        /// A buffer containing the UTC time
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.time> utcTime;

        /// <summary>
        /// A buffer containing the latitude Y coordinate in minutes
        /// </summary>
        /// <remarks>Multiply by 60 to get its value in degrees</remarks>
        System.Collections.Generic.List<Melmevo.DataTypes.latitude> latitudeY_minutes;

        /// <summary>
        /// A buffer containing the longitude X coordinate in minutes 
        /// </summary>
        /// <remarks>Multiply by 60 to get its value in degrees, South is positive, North is negative</remarks>
        System.Collections.Generic.List<Melmevo.DataTypes.longitude> longitudeX_minutes;

        /// <summary>
        /// A buffer containing the absolute speeds in Km/h
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.speed> speedKmh;

        /// <summary>
        /// A buffer containing values indicating the quality of the speed value in <see cref="SpeedKmh">SpeedKmh</see> list
        /// </summary>
        /// <remarks>0 indicates a good speed reading and 255 indicates a bad speed reading, Waveboard file only</remarks>
        System.Collections.Generic.List<Melmevo.DataTypes.speed> speedQualityKmh;

        /// <summary>
        /// A buffer containing the positive direction of travel in degrees
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.heading> heading;

        /// <summary>
        /// A buffer containing the height in metres
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.distance> heightM;

        /// <summary>
        /// A buffer containing vertical velocity values in Km/h
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.speed> verticalVelocityKmh;

        /// <summary>
        /// When wav mode is 0, this buffer will contain the time.
        /// When wav mode is non-zero, this buffer will hold wav data.
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.triggerEventTime> triggerEventTime;

        /// <summary>
        /// A buffer containing the number of GPS satellites locked
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.satellites> gpsSatellites;

        /// <summary>
        /// A buffer containing the number of Glonass satellites locked
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.satellites> glonassSatellites;

        /// <summary>
        /// A buffer containing the longitudinal accelerations from the GPS
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.Acceleration> gpsLongAcc;

        /// <summary>
        /// A buffer containing the latitudinal accelerations from the GPS
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.Acceleration> gpsLatAcc;

        /// <summary>
        /// List of GPS SolutionType flags
        /// </summary>
        System.Collections.Generic.List<Melmevo.DataTypes.solutionType> solutionType;

        /// <summary>
        /// List of indices for finding the AVI frame that is associated with the GPS frame
        /// </summary>
        System.Collections.Generic.List<int> aviFileIndex;

        /// <summary>
        /// List of times at which to sync the AVI
        /// </summary>
        /// <remarks>In MS</remarks>
        System.Collections.Generic.List<int> aviSyncTime;

        /// <summary>
        /// List of parsed CAN data
        /// </summary>
        System.Collections.Generic.List<parsedCANData> can;

        /// <summary>
        /// Sets whether every channel is loaded when loading a file
        /// </summary>
        void SelectChannelsToLoad(bool select)
        {
            // The order of these assignments does not matter. The one rule is that each public
            // Load flag is set here once, so a select-all or deselect-all really covers every
            // channel.
            SatellitesLoad = select;
            UTCTimeLoad = select;
            LatitudeLoad = select;
            LongitudeLoad = select;
            SpeedLoad = select;
            SpeedQualityLoad = select;
            HeadingLoad = select;
            HeightLoad = select;
            VerticalVelocityLoad = select;
            TriggerEventTimeLoad = select;
            GPSSatellitesLoad = select;
            GlonassSatellitesLoad = select;
            GPSLongAccLoad = select;
            GPSLatAccLoad = select;
            SolutionTypeLoad = select;
            AVIFilesLoad = select;
            CANLoad = select;
        }

        /// <summary>
        /// Enables all channels to be loaded when loading a file
        /// </summary>
        /// <remarks>This method enables all channels to be loaded so a full file is loaded in the application.  If you want to parse the file only once, then specific channels can be loaded saving memory and parsing time</remarks>
        public void SelectLoadAll()
        {
            // Use this before loading when the whole file is wanted, for example after an earlier
            // DeSelectLoadAll.
            SelectChannelsToLoad(true);
        }

        /// <summary>
        /// Prevents all channels from being loaded when loading a file
        /// </summary>
        /// <remarks>This method disables all channels from being loaded so only specified channels can be loaded saving memory and parsing time</remarks>
        public void DeSelectLoadAll()
        {
            // After this, turn single flags back on to load only those channels. For example,
            // DeSelectLoadAll and then LatitudeLoad and LongitudeLoad set to true loads only
            // position.
            SelectChannelsToLoad(false);
        }
        /// <summary>
        /// A buffer containing the Number of satellites in view
        /// </summary>
        /// <value>A Array of integers containing the number of satellites in view</value>
        /// <returns>An Array of integers containing the number of satellites in view</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.satellites> Satellites
        {
            // The list fields have no initial value and the constructor does not create them, so
            // each getter returns null until a list is assigned.
            get { return satellites; }
            // The setter stores the caller's list itself, so later changes the caller makes to
            // that list are seen here.
            set { satellites = value; }
        }

        /// <summary>
        /// A buffer containing the initial state of the brake trigger
        /// </summary>
        /// <value>A array of Booleans containing true if the brake trigger is open or false if it is closed</value>
        /// <returns>A array of Booleans containing true if the brake trigger is open or false if it is closed</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.status> BrakeTrigger
        {
            get { return brakeTrigger; }
            set { brakeTrigger = value; }
        }

        /// <summary>
        /// A buffer containing the initial state of the DGPS base
        /// </summary>
        /// <value>A array of Booleans containing true if the DGPS base is active or false if it is inactive</value>
        /// <returns>A array of Booleans containing true if the DGPS base is active or false if it is inactive</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.status> DGPS
        {
            get { return dgps; }
            set { dgps = value; }
        }

        /// <summary>
        /// A buffer containing the initial state of the RTK Enabled 
        /// </summary>
        /// <value>A array of Booleans containing true if the RTK is active or false if it is inactive</value>
        /// <returns>A array of Booleans containing true if the RTK is active or false if it is inactive</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.status> RTK
        {
            get { return rtk; }
            set { rtk = value; }
        }

        /// <summary>
        /// A buffer containing the wav status of the file
        /// </summary>
        /// <value>An array of Booleans containing true if the file is a wav file or false if it is not</value>
        /// <returns>An array of Booleans containing true if the file is a wav file or false if it is not</returns>
        public System.Collections.Generic.List<bool> WAVFile
        {
            get { return wavFile; }
            set { wavFile = value; }
        }
        /// <summary>
        /// A buffer containing the UTC time
        /// </summary>
        /// <value>Array of integers containing UTC time in hundredths of a second</value>
        /// <returns>An Array of integers containing UTC time in hundredths of a second</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.time> UTCTime
        {
            // The documented unit is hundredths of a second, so 1 second past the start of the
            // time count reads as 100.
            get { return utcTime; }
            set { utcTime = value; }
        }
        /// <summary>
        /// A buffer containing the latitude Y coordinate in minutes
        /// </summary>
        /// <value>A array of doubles containing the latitude Y coordinate in minutes</value>
        /// <returns>A array of doubles containing the latitude Y coordinate in minutes</returns>
        /// <remarks>Multiply by 60 to get its value in degrees</remarks>
        public System.Collections.Generic.List<Melmevo.DataTypes.latitude> LatitudeY_minutes
        {
            // The value is in minutes as documented, so any code that works with degrees has to
            // convert it first.
            get { return latitudeY_minutes; }
            set { latitudeY_minutes = value; }
        }

        /// <summary>
        /// A buffer containing the longitude X coordinate in minutes 
        /// </summary>
        /// <value>A array of doubles containing the longitude X coordinate in minutes</value>
        /// <returns>A array of doubles containing the longitude X coordinate in minutes</returns>
        /// <remarks>Multiply by 60 to get its value in degrees, South is positive, North is negative</remarks>
        public System.Collections.Generic.List<Melmevo.DataTypes.longitude> LongitudeX_minutes
        {
            // The documented sign rule for this value is the reverse of the usual one, so keep it
            // in mind when comparing with positions from other sources.
            get { return longitudeX_minutes; }
            set { longitudeX_minutes = value; }
        }

        /// <summary>
        /// A buffer containing the absolute speeds in Km/h
        /// </summary>
        /// <value>An array of doubles containing the absolute speeds in Km/h</value>
        /// <returns>An array of doubles containing the absolute speeds in Km/h</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.speed> SpeedKmh
        {
            get { return speedKmh; }
            set { speedKmh = value; }
        }

        /// <summary>
        /// A buffer containing values indicating the quality of the speed value in <see cref="SpeedKmh">SpeedKmh</see> list
        /// </summary>
        /// <value>A array of doubles 0 for a good speed or 255 indicated a bad speed</value>
        /// <returns>A array of doubles containing the speed quality</returns>
        /// <remarks>0 indicates a good speed reading and 255 indicates a bad speed reading, Waveboard file only</remarks>
        public System.Collections.Generic.List<Melmevo.DataTypes.speed> SpeedQualityKmh
        {
            // This list has the same element type as SpeedKmh but holds a quality flag, not a
            // speed. 0 marks a good reading and 255 a bad one.
            get { return speedQualityKmh; }
            set { speedQualityKmh = value; }
        }

        /// <summary>
        /// A buffer containing the positive direction of travel in degrees
        /// </summary>
        /// <value>An array of doubles containing direction in degrees</value>
        /// <returns>An array of doubles containing direction in degrees</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.heading> Heading
        {
            get { return heading; }
            set { heading = value; }
        }

        /// <summary>
        /// A buffer containing the height in metres
        /// </summary>
        /// <value>A array of doubles containing the height in metres</value>
        /// <returns>A array of doubles containing the height metres</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.distance> HeightM
        {
            get { return heightM; }
            set { heightM = value; }
        }

        /// <summary>
        /// A buffer containing vertical velocity values in Km/h
        /// </summary>
        /// <value>A array of doubles containing vertical velocity values in Km/h</value>
        /// <returns>A array of doubles containing vertical velocity values in Km/h s</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.speed> VerticalVelocityKmh
        {
            get { return verticalVelocityKmh; }
            set { verticalVelocityKmh = value; }
        }

        /// <summary>
        /// When wav mode is 0, this buffer will contain the time.
        /// When wav mode is non-zero, this buffer will hold wav data.
        /// </summary>
        /// <value>A array of doubles containing the cumulated time from the start of the lap</value>
        /// <returns>A array of doubles containing the cumulated time from the start of the lap</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.triggerEventTime> TriggerEventTime
        {
            // Read the contents by the file's wav mode: they are a time when that mode is 0, and
            // wav data otherwise.
            get { return triggerEventTime; }
            set { triggerEventTime = value; }
        }

        /// <summary>
        /// A buffer containing the number of GPS satellites locked
        /// </summary>
        /// <value>An array of integers containing the n umber of GPS satellites locked</value>
        /// <returns>An array of integers containing the n umber of GPS satellites locked</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.satellites> GPSSatellites
        {
            get { return gpsSatellites; }
            set { gpsSatellites = value; }
        }

        /// <summary>
        /// A buffer containing the number of Glonass satellites locked
        /// </summary>
        /// <value>An array of integers containing the n umber of Glonass satellites locked</value>
        /// <returns>An array of integers containing the n umber of Glonass satellites locked</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.satellites> GlonassSatellites
        {
            get { return glonassSatellites; }
            set { glonassSatellites = value; }
        }

        /// <summary>
        /// A buffer containing the longitudinal accelerations from the GPS
        /// </summary>
        /// <value>An array of integers containing the longitudinal accelerations from the GPS</value>
        /// <returns>An array of integers containing the longitudinal accelerations from the GPS</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.Acceleration> GPSLongAcc
        {
            get { return gpsLongAcc; }
            set { gpsLongAcc = value; }
        }

        /// <summary>
        /// A buffer containing the latitudinal accelerations from the GPS
        /// </summary>
        /// <value>An array of integers containing the latitudinal accelerations from the GPS</value>
        /// <returns>An array of integers containing the latitudinal accelerations from the GPS</returns>
        public System.Collections.Generic.List<Melmevo.DataTypes.Acceleration> GPSLatAcc
        {
            get { return gpsLatAcc; }
            set { gpsLatAcc = value; }
        }

        /// <summary>
        /// List of GPS SolutionType flags
        /// </summary>
        public System.Collections.Generic.List<Melmevo.DataTypes.solutionType> SolutionType
        {
            get { return solutionType; }
            set { solutionType = value; }
        }

        /// <summary>
        /// List of indices for finding the AVI frame that is associated with the GPS frame
        /// </summary>
        public System.Collections.Generic.List<int> AVIFileIndex
        {
            // These indices link each GPS frame to its AVI frame, so the list is read position by
            // position alongside the GPS channels.
            get { return aviFileIndex; }
            set { aviFileIndex = value; }
        }

        /// <summary>
        /// List of times at which to sync the AVI
        /// </summary>
        public System.Collections.Generic.List<int> AVISyncTime
        {
            // The documented unit is milliseconds.
            get { return aviSyncTime; }
            set { aviSyncTime = value; }
        }

        /// <summary>
        /// Like the other channel lists, this stays null until a list of parsed CAN data is
        /// assigned.
        /// </summary>
        public System.Collections.Generic.List<parsedCANData> CAN
        {
            get { return can; }
            set { can = value; }
        }
       
        /// <summary>
        /// Default constructor for the class parsedData
        /// </summary>
        public parsedData()
        {
            // Only FileDetails is created here. The channel lists are left null for the loader or
            // a caller to assign.
            FileDetails = new fileDetails();
        }
    }
}
