/*
 * Loads server settings from a JSON file. Only members marked JsonProperty are read, and the
 * listening interface text is parsed into an IPAddress that callers can use directly.
 */
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Melmevo.Gnss.Receiver.Common;

namespace Melmevo.Ephemeris;

[JsonObject(MemberSerialization.OptIn)]
public class ServerConfig
{
    /// <summary>
    /// This is not serialized. LoadFromFile fills it from InterfaceIpAddress.
    /// </summary>
    public IPAddress InterfaceIpAddressAddress { get; private set; }

    [JsonProperty]
    public string InterfaceIpAddress { get; private set; }

    /// <summary>
    /// If the JSON omits this, it keeps the int default of 0.
    /// </summary>
    [JsonProperty]
    public int LocalPort { get; private set; }

    public static ServerConfig LoadFromFile(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException("Configuration file not found.", filePath);
        }
            
        string json = File.ReadAllText(filePath);

        var config = JsonConvert.DeserializeObject<ServerConfig>(json);
            
        // Empty JSON or a missing interface address returns null rather than throwing.
        if (config?.InterfaceIpAddress == null)
        {
            return null;
        }
        
        // Text that is not a valid IPv4 or IPv6 address makes Parse throw FormatException.
        config.InterfaceIpAddressAddress = IPAddress.Parse(config.InterfaceIpAddress);
            
        return config;
    }
}
