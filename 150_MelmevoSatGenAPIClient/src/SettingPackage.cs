/*
 * Envelope serialized to JSON that pairs a message type with its payload, built by SendRequest for
 * each request.
 */
namespace Melmevo.SatGen.APIClient
{
    public class SettingPackage<T, U>
    {
        public SettingPackage(T messageType, U value)
        {
            this.MessageType = messageType;
            this.Message = value;
        }

        public T MessageType { get; set; }

        public U Message { get; set; }
    }
}
