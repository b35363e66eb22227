/// <summary>
/// How much of a satellite's state is computed: the position, also the velocity, or also the acceleration
/// (the orbit models compare the levels by order).
/// </summary>
internal enum AccuracyLevel
{
    ComputePosition,
    ComputeVelocity,
    ComputeAcceleration,
    Velocity = ComputeVelocity,
    Acceleration = ComputeAcceleration,
}
