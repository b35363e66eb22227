/*
 * Defines what a plugin can read from and change on its host window: identity and version, online
 * and replay state, the active plugin panels and main window, chart and map defaults, culture and
 * cursor settings, and commands for saving data and refreshing online channels.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.Map;

namespace Melmevo.VBOXTestSuite.PluginBase;

public interface IPluginHostWindowViewModel
{
    string HostId { get; }

    bool Disposed { get; }

    string Version { get; }

    bool IsRunningTestInOnlineMode { get; }

    /// <summary>
    /// Observable, so bindings are notified when plugins are added or removed.
    /// </summary>
    ObservableCollection<Dockable> ActivePlugins { get; }

    Window MainWindow { get; }

    void SaveTestRunAsVbo(List<MultipleRunsTest.RunsAsVboFileSaveParameter> param);

    double TimeLag { get; }

    bool DefaultChartLineStyleAsSmooth { get; set; }

    Boolean DefaultChartLineShowPoints { get; set; }

    Boolean DefaultShowMapModeIsRoadView { get; set; }

    bool IsRePlaying { get; set; }

    MelmevoCommand SaveDataAsCommand { get; }

    List<string> FilesInOrder { get; }

    string SelectedCulture { get; set; }

    bool KeyPressedOnTextBox { get; set; }

    bool InternalTestingMode { get; }

    bool CanRefreshOnlineChannels { get; }

    ICommand RefreshOnlineChannelsCommand { get; }

    bool IsOnlineConnectionBroken2 { get; }

    CursorDefinition UserConfigCursorDefinition { get; set; }

    void SaveUserSettings();
}
