namespace Melmevo.WPF.Controls.CAN.Extensions
{
    public static class WheelTextExtensions
    {
        /// <summary>
        /// The short name of a wheel speed signal name, or the name unchanged when it is none.
        /// </summary>
        public static string GetShortText(this string currentText) => WheelExtensions.GetShortText(currentText);
    }
}
