namespace Melmevo.SatGen.Core
{
    /// <summary>
    /// The kind of vehicle a scenario's route is driven with. Car, RaceCar, Train and Pedestrian map to the
    /// kinematic presets (TransportHelper); the others use the scenario's custom dynamics.
    /// </summary>
    public enum Dynamics
    {
        Static,
        Pedestrian,
        Walk,
        Cycle,
        Motorcycle,
        Car,
        RaceCar,
        Train,
        Custom,
    }
}
