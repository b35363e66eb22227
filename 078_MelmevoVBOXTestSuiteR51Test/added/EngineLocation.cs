namespace Melmevo.VBOXTestSuite.R51Test
{
    /// <summary>
    /// Where the engine sits in the vehicle; it decides the reference point of the run (the front,
    /// the middle or the rear of the vehicle) and so the reference length. Front is the default, as
    /// the session data's offsets are measured from the front when the location is not known.
    /// </summary>
    public enum EngineLocation
    {
        Front,
        Middle,
        Rear,
    }
}
