using System;
using System.Runtime.Serialization;
using System.Windows;

namespace VBOXTestSuite
{
    /// <summary>
    /// Container for stored user position
    /// </summary>
    [Serializable]
    [DataContract]
    public class WindowPlacementSetting
    {
        /// <summary>
        /// Leaves every field at its default until it is assigned.
        /// </summary>
        public WindowPlacementSetting()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowPlacementSetting"/> class.
        /// </summary>
        public WindowPlacementSetting(WindowPlacement plc)
        {
            // All fields are copied unchanged, including length and flags, so the stored placement
            // holds exactly the values it was read with. Renaming a field changes its DataContract
            // member name, so settings saved earlier would no longer fill it.
            length = plc.length;
            flags = plc.flags;
            showCmd = plc.showCmd;
            minPosition = plc.minPosition;
            maxPosition = plc.maxPosition;
            normalPosition = plc.normalPosition;
        }

        /// <summary> Size of structure in bytes, for marshalling </summary>
        [DataMember]
        public int length;

        /// <summary> see MSDN http://msdn.microsoft.com/en-us/library/windows/desktop/ms632612.aspx </summary>
        [DataMember]
        public int flags;

        /// <summary>
        /// The SW_ flags for Windows API ShowWindow, this encodes the window minimized/maximized/normal state
        /// http://msdn.microsoft.com/en-us/library/windows/desktop/ms633548.aspx
        /// </summary>
        [DataMember]
        public int showCmd;

        /// <summary>
        /// Position when window is minimised
        /// </summary>
        [DataMember]
        public Point minPosition;

        /// <summary>
        /// Position when window is maximised
        /// </summary>
        [DataMember]
        public Point maxPosition;

        /// <summary>
        /// Window rectangle when window is in its normal state
        /// </summary>
        [DataMember]
        public Rect normalPosition;
    }
}
