namespace Melmevo.DataTypes
{
  /// <summary>
  /// Holds one logged sample. Both Clone methods copy every field one by one, so a field added here
  /// must also be added to Clear and to both Clone methods.
  /// </summary>
  public class VBOXData
  {
    /// <summary>
    /// The VBOX type the VBOXData object is compatible with.
    /// </summary>
    /// <remarks>default value is <see cref="VBOXTypes.VBOXII"/>; <see cref="Clear"/> sets it to
    /// <see cref="VBOXTypes.Unknown"/></remarks>
    public VBOXTypes VBOXType
    {
      get { return vboxType; }
      set { vboxType = value; }
    }
    /// <summary>
    /// The rate that data is sent to this object
    /// </summary>
    public double SampleRateHz
    {
      get
      {
        return sampleRateHz;
      }
      set
      {
        sampleRateHz = value;
      }
    }

    /// <summary>
    /// Resets all of the values of a VBOXData object back to their default values.
    /// </summary>
    /// <param name="ClearCRCCount">If this is true then the CRC Error count is also reset</param>
    public void Clear(bool ClearCRCCount)
    {
      // Clear sets Unknown, while a new object starts as VBOXII, so a cleared object and a new one
      // differ here.
      VBOXType = VBOXTypes.Unknown;
      Satellites = 0;
      BrakeTrigger = false;
      DGPS = false;
      RTK = false;
      WAVFile = false;
      UTCTime = 0;
      LatitudeY_minutes = 0;
      LongitudeX_minutes = 0;
      SpeedKmh = 0;
      Heading = 0;
      Height = 0;
      VerticalVelocityKmh = 0;
      // -1 marks "no solution yet"; it is outside the named values, so code that reads this must
      // allow for an unnamed value.
      SolutionType = (Melmevo.DataTypes.solutionType)(-1);
      SpeedQualityKmh = 0;
      TriggerEventTime = 0;
      LatG = 0;
      LongG = 0;
      MemoryUsed = 0;
      // The rate is reset along with the data, so a caller must set it again after Clear.
      SampleRateHz = 0;

      // The count is kept by default so that errors add up across samples; only an explicit
      // request sets it back to zero.
      if (ClearCRCCount) CRCError = 0;
    }
    /// <summary>
    /// Copies the data from one VBOXData object into another. This avoids re-allocating memory.
    /// </summary>
    /// <param name="data">The VBOXData object to store the data.</param>
    public void Clone(VBOXData data)
    {
      // Writes into the object passed in, so data must not be null. Unlike Clear, this copies the
      // CRC count as well.
      data.VBOXType = VBOXType;
      data.Satellites = Satellites;
      data.BrakeTrigger = BrakeTrigger;
      // Reads the backing field; the value is the same as the DGPS property.
      data.DGPS = dgps;
      data.RTK = RTK;
      data.WAVFile = WAVFile;
      data.UTCTime = UTCTime;
      data.LatitudeY_minutes = LatitudeY_minutes;
      data.LongitudeX_minutes = LongitudeX_minutes;
      data.SpeedKmh = SpeedKmh;
      data.Heading = Heading;
      data.Height = Height;
      data.VerticalVelocityKmh = VerticalVelocityKmh;
      data.SolutionType = SolutionType;
      data.SpeedQualityKmh = SpeedQualityKmh;
      data.TriggerEventTime = TriggerEventTime;
      data.LatG = LatG;
      data.LongG = LongG;
      data.MemoryUsed = MemoryUsed;
      data.SampleRateHz = SampleRateHz;
      data.CRCError = CRCError;
    }
    /// <summary>
    /// Creates a copy of this <see cref="VBOXData"/>.
    /// </summary>
    /// <returns>A copy of this <see cref="VBOXData"/>.</returns>
    public VBOXData Clone()
    {
      // Builds a new object and copies every field, CRCError included, so the copy has no link to
      // this one.
      VBOXData data = new VBOXData();
      data.VBOXType = VBOXType;
      data.Satellites = Satellites;
      data.BrakeTrigger = BrakeTrigger;
      data.DGPS = dgps;
      data.RTK = RTK;
      data.WAVFile = WAVFile;
      data.UTCTime = UTCTime;
      data.LatitudeY_minutes = LatitudeY_minutes;
      data.LongitudeX_minutes = LongitudeX_minutes;
      data.SpeedKmh = SpeedKmh;
      data.Heading = Heading;
      data.Height = Height;
      data.VerticalVelocityKmh = VerticalVelocityKmh;
      data.SolutionType = SolutionType;
      data.SpeedQualityKmh = SpeedQualityKmh;
      data.TriggerEventTime = TriggerEventTime;
      data.LatG = LatG;
      data.LongG = LongG;
      data.MemoryUsed = MemoryUsed;
      data.SampleRateHz = SampleRateHz;
      data.CRCError = CRCError;
      return data;
    }
    /// <summary>The number of satellites in use</summary>
    public satellites Satellites
    {
      get { return this.satellites; }
      set { this.satellites = value; }
    }

    /// <summary>The current status of Brake trigger</summary>
    public status BrakeTrigger
    {
      get { return brakeTrigger; }
      set { brakeTrigger = value; }
    }

    /// <summary>DGPS status</summary>
    public status DGPS
    {
      get { return dgps; }
      set { dgps = value; }
    }

    /// <summary>True if RTK mode is activated</summary>
    public status RTK
    {
      get { return rtk; }
      set { rtk = value; }
    }
    /// <summary>True if a sound file has been recorded</summary>
    public status WAVFile
    {
      get { return wavFile; }
      set { wavFile = value; }
    }
    /// <summary>The current time for the VBOX</summary>
    public time UTCTime
    {
      get { return utcTime; }
      set { utcTime = value; }
    }
    /// <summary>The current latitude</summary>
    public latitude LatitudeY_minutes
    {
      get { return latitudeY_minutes; }
      set { latitudeY_minutes = value; }
    }

    /// <summary>The current longitude</summary>
    public longitude LongitudeX_minutes
    {
      get { return longitudeX_minutes; }
      set { longitudeX_minutes = value; }
    }

    /// <summary>The current Speed</summary>
    public speed SpeedKmh
    {
      get { return speedKmh; }
      set { speedKmh = value; }
    }

    /// <summary>The current heading by GPS</summary>
    public heading Heading 
    {
      get { return this.heading; }
      set { this.heading = value; }
    }

    /// <summary>The current height</summary>
    public distance Height
    {
      get { return height; }
      set { height = value; }
    }

    /// <summary>The current vertical velocity</summary>
    public speed VerticalVelocityKmh
    {
      get { return verticalVelocityKmh; }
      set { verticalVelocityKmh = value; }
    }

    /// <summary>The current solution type</summary>
    public solutionType SolutionType
    {
      get { return this.solutionType; }
      set { this.solutionType = value; }
    }

    /// <summary>The current speed quality</summary>
    public speed SpeedQualityKmh
    {
      get { return speedQualityKmh; }
      set { speedQualityKmh = value; }
    }

    /// <summary>The Trigger Event time</summary>
    public triggerEventTime TriggerEventTime
    {
      get { return this.triggerEventTime; }
      set { this.triggerEventTime = value; }
    }
    /// <summary>The current lateral Acceleration</summary>
    public Acceleration LatG
    {
      get { return latG; }
      set { latG = value; }
    }
    /// <summary>The current longitudional accelleration</summary>
    public Acceleration LongG
    {
      get { return longG; }
      set { longG = value; }
    }

    /// <summary>How much of the memory is used </summary>
    public memoryUsed MemoryUsed
    {
      get { return this.memoryUsed; }
      set { this.memoryUsed = value; }
    }



    /// <summary>
    /// Starts at zero, and Clear sets it back to zero.
    /// </summary>
    private double sampleRateHz;
    private VBOXTypes vboxType = VBOXTypes.VBOXII;
    private satellites satellites;
    private status brakeTrigger;
    private status dgps;
    private status rtk;
    private status wavFile;
    private time utcTime;
    private latitude latitudeY_minutes;
    private longitude longitudeX_minutes;
    private speed speedKmh;
    private heading heading;
    private distance height;
    private speed verticalVelocityKmh;
    private solutionType solutionType;
    private speed speedQualityKmh;
    private triggerEventTime triggerEventTime;
    private Acceleration latG;
    private Acceleration longG;
    private memoryUsed memoryUsed;
    /// <summary>
    /// An unsigned counter, so it cannot be negative; it wraps past uint.MaxValue.
    /// </summary>
    private uint crcError;
    public uint CRCError
    {
      get { return crcError; }
      set { crcError = value; }
    }

  }
}
