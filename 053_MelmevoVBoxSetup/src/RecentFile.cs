using System;
using System.Windows.Controls;
using Melmevo.Core;
using Melmevo.VBox.Setup.Properties;

#pragma warning disable 1591
namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// File load/save Status
    /// </summary>
    public enum RcfFileStatus
    {
        /// <summary>
        /// IncorrectUnitType is 0, so a default status is a failure, not Success (which is 2).
        /// Values after it are implicit, so keep the order.
        /// </summary>
        IncorrectUnitType = 0,
        UnknownError,
        Success,
        Cancelled,
        InvalidFileType,
        FileVersionNotSupported,
        SectionsSavedNotFound,
        VBoxSettingsNotFound,
        VBoxOptionsSectionNotFound,
        FileNotForThisUnit,

        // the VBOX 3i robot module's names
        Ok = Success,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        FileSaved = Success,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        SuccessFileSaved = Success,
    }

    /// <summary>
    /// Action to perform on a recent file
    /// </summary>
    public enum RecentFileAction
    {
        /// <summary>
        /// Load is 0 and is the default action. Later members count up by position.
        /// </summary>
        Load = 0,
        RemoveFromList,
        Save,

        // the VBOX 3i robot module's names
        Open = Load,
        Remove = RemoveFromList,
        // the VBOX 3i v2 setup UI's (052) name
        Delete = RemoveFromList,

        // the VBOX 3i v3 module's (050) names: the same values as above, or new ones where none matches (README)
        OpenFile = Load,
        RemoveFile = RemoveFromList,
        Saving = Save,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        LoadConfig = Load,
        RemoveConfig = RemoveFromList,
    }
}
#pragma warning restore 1591
