/*
 * Gives read and write access to the internal analogue-to-digital settings object.
 */
namespace Melmevo.VBox.Setup
{
    public interface IInternalAnalogueToDigital
    {
        InternalAnalogueToDigital InternalAnalogueToDigital { get; set; }
    }
}
