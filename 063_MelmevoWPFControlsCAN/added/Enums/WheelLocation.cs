namespace Melmevo.WPF.Controls.CAN.Enums
{
    /// <summary>
    /// The wheel a wheel speed signal belongs to; WheelExtensions indexes its short names by this order.
    /// </summary>
    public enum WheelLocation
    {
        Unknown,
        FrontLeft,
        FrontRight,
        RearLeft,
        RearRight
    }
}
