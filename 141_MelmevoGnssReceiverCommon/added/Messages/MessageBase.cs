using System;
using System.Text;
using Newtonsoft.Json;

namespace Melmevo.Gnss.Receiver.Common.Messages
{
    /// <summary>
    /// A message between the receiver server and its clients: the payload of a "$T=" frame is the message as
    /// UTF-8 JSON (with type names where a member is declared as a base type).
    /// </summary>
    public abstract class MessageBase
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>The message as frame payload bytes.</summary>
        public byte[] Serialize() => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(this, GetType(), Settings));

        /// <summary>The message in the payload, or null when the bytes are not such a message.</summary>
        public static T Deserialize<T>(byte[] bytes)
            where T : MessageBase
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), Settings);
            }
            catch (JsonException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
