using System.Collections.Generic;

namespace Melmevo.Comms.Serial.ComPort.ApiProtocol.MediaApi
{
    /// <summary>
    /// What the VBOX 4 module reads of an entry: its name as listed, and its attributes, the first
    /// of the record bytes that follow the name, in the FAT attribute bits the unit's media uses
    /// (hidden 0x02, system 0x04, directory 0x10; the place is chosen, as the sources give none).
    /// </summary>
    public partial struct MediaEntry
    {
        /// <summary>The media's root directory.</summary>
        public const string RootDirectory = "/";

        private const byte Hidden = 0x02;
        private const byte SystemFile = 0x04;
        private const byte Directory = 0x10;

        public string Name => DisplayName;

        public bool IsDirectory => HasAttribute(Directory);

        public bool IsHidden => HasAttribute(Hidden);

        public bool IsSystem => HasAttribute(SystemFile);

        /// <summary>The entry the module lists first: the directory named, at the root.</summary>
        public static MediaEntry CreateRootDirectoryMediaEntry(string name) => new MediaEntry(name, new List<byte> { Directory }, new List<string>());

        private bool HasAttribute(byte attribute) => Details?.Length > 0 && (Details[0] & attribute) != 0;
    }
}
