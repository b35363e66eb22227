using System;
using System.Resources;
using Melmevo.Core;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;

#pragma warning disable 1591

namespace Melmevo.VBox.Setup
{
    /// <summary>
    /// Enum for allowable message keys.
    /// </summary>
    public enum Messages
    {
        /// <summary>
        /// Keys are numbered implicitly from 0. Reordering or inserting renumbers every key after
        /// it.
        /// </summary>
        EepromUpdated,
        AdasUpdated,
        NoMedia,
        IsBusy,
        IsEditingChannels,
        ClearNewDirectoryName,
        ListDirectories,
        SetTrackEntryPoint,
        DirectoryCreated,

        // the VBOX 4 module's (091) names: the same values as the names above where they mean the same, new values otherwise (README)
        EepromChanged = EepromUpdated,
        MediaApiNewDirectoryCreated = DirectoryCreated,
        ReconfigureEcu,
        ReinitializeContent,
        CalibrationStateChanged,
        MediaApiOnDirectorySelectionDialogOpened,
        MediaApiDirectorySelectionDialogClosed,
        ApiError,
        FlashStatus,

        // the VBOX 3i v2 setup UI's (052) names: the same values as above where they mean the same, new ones otherwise (README)
        Enabled,
        DisableSetupScreenMenu,
        GotMediaCardList,
        MediaApiRefreshDone,
        RefreshMediaApi,
        RefreshMediaCardList,
        SaveVBox,
        UpdateCalDateProperty,
        // the VBOX 4 setup UI's (098) names: new values (README)
        RefreshSetupScreenData,
        RefreshCanView,
        NewSignPostEntryPoint,
    }

}
#pragma warning restore 1591
