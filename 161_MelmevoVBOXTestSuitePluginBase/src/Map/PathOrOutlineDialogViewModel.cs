/*
 * View model for the dialog that lists, loads, recolours and removes path or outline overlays on a
 * map. It holds no overlay list of its own: OutlineFiles is the parent MapAreaViewModel's
 * collection, and every add, remove or colour change is delegated to that parent. Loading works
 * through a queue: OnLoad fills vboFilesToOpenYet from a multi-select file picker,
 * LoadFilesOneByOne takes the head, skips ids already loaded, and ReadFile parses it by extension,
 * with the VBO path resuming the queue from reader_LoadComplete. Any change sets someThingChanged,
 * which is handed back as the dialog result when it closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;
using Melmevo.Libraries.Adas;
using Melmevo.Utilities;
using Melmevo.WPF.Controls;
using Melmevo.WPF.Utilities;
namespace Melmevo.VBOXTestSuite.PluginBase.Map;

[DialogView(typeof(PathOrOutlineDialog))]
public class PathOrOutlineDialogViewModel : INotifyPropertyChanged
{
    #region Private Fields

    /// <summary>
    /// Prefixed onto a file's full path to form an OutlineFile Id; the duplicate check in
    /// LoadFilesOneByOne compares against ids built the same way.
    /// </summary>
    internal const string OutlineFileIDPrefix = "Path_Or_Outline_";

    /// <summary>
    /// Files still waiting to be read; items are always taken from index 0, so they load in the
    /// order the picker returned them.
    /// </summary>
    private List<string> vboFilesToOpenYet;

    private MapAreaViewModel parent;
    /// <summary>
    /// Set by colour changes, removals, successful loads and ShowLabel edits, and never cleared in
    /// this class, so one change anywhere makes the dialog report true on close.
    /// </summary>
    private bool someThingChanged;
    private MelmevoCommand closeCommand,
        changeColourCommand,
        removeCommand,
        loadCommand;
    private bool showLabel;
    private int sampleCount;
    private bool loading;
    #endregion Private Fields

    #region Constructor
    public PathOrOutlineDialogViewModel(MapAreaViewModel parent, bool showLabel)
    {
        this.parent = parent;
        this.showLabel = showLabel;
    }
    #endregion Constructor

    #region CloseCommand

    public MelmevoCommand CloseCommand
    {
        get
        {
            if (closeCommand == null)
                closeCommand = new Melmevo.Core.Win.MelmevoCommand(OnClose, CanClose);
            return closeCommand;
        }
    }

    private bool CanClose(object parameter)
    {
        return true;
    }

    private void OnClose(object parameter)
    {
        // Passes someThingChanged as the dialog result so the caller can tell whether any overlay
        // was edited.
        DialogService.MyInstance.CloseDialog(this, someThingChanged);
    }

    #endregion CloseCommand

    #region ChangeColourCommand

    public MelmevoCommand ChangeColourCommand
    {
        get
        {
            if (changeColourCommand == null)
                changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
            return changeColourCommand;
        }
    }

    private bool CanChangeColour(object parameter)
    {
        OutlineFile file = parameter as OutlineFile;
        // Colour can be changed only for an OutlineFile that was not added by a plugin; a null or
        // non-OutlineFile parameter disables the command.
        return file != null && !file.AddedByPlugin;
    }

    private void ChangeColour(object parameter)
    {
        var file = (OutlineFile)parameter;
        var dialog = new System.Windows.Forms.ColorDialog();
        // The WinForms ColorDialog needs a System.Drawing.Color, so the WPF colour is rebuilt
        // channel by channel; cancelling leaves both the colour and someThingChanged untouched.
        dialog.Color = System.Drawing.Color.FromArgb(file.Colour.A, file.Colour.R, file.Colour.G, file.Colour.B);
        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            parent.ChangeColourForOutlineFile(file, dialog.Color);
            someThingChanged = true;
        }
    }

    #endregion ChangeColourCommand

    #region RemoveCommand

    public MelmevoCommand RemoveCommand
    {
        get
        {
            if (removeCommand == null)
                removeCommand = new Melmevo.Core.Win.MelmevoCommand(OnRemove, CanRemove);
            return removeCommand;
        }
    }

    private bool CanRemove(object parameter)
    {
        return true;
    }

    private void OnRemove(object parameter)
    {
        // Direct cast, so the command parameter must be an OutlineFile or this throws
        // InvalidCastException.
        var file = (OutlineFile)parameter;
        parent.RemoveOutlineFile(file);
        someThingChanged = true;
    }

    #endregion RemoveCommand

    #region LoadCommand

    public MelmevoCommand LoadCommand
    {
        get
        {
            if (loadCommand == null)
                loadCommand = new Melmevo.Core.Win.MelmevoCommand(OnLoad, CanLoad);
            return loadCommand;
        }
    }

    private bool CanLoad(object parameter)
    {
        return true;
    }

    private void OnLoad(object parameter)
    {
        var dialog = new OpenFileDialog();
        dialog.Multiselect = true;
        // Starts in the last data directory only when one is recorded and still exists on disk.
        if (!string.IsNullOrEmpty(PluginViewModelBase.LastUsedDataFileDirectory) && Directory.Exists(PluginViewModelBase.LastUsedDataFileDirectory))
            dialog.InitialDirectory = PluginViewModelBase.LastUsedDataFileDirectory;
        // Four separate filter entries, one per extension, so the user sees one file type at a
        // time.
        dialog.Filter = "(*.vbo)|*.vbo|(*.dbn)|*.dbn|(*.vbc)|*.vbc|(*.cir)|*.cir";
        if (dialog.ShowDialog().GetValueOrDefault(false))
        {
            vboFilesToOpenYet = new List<string>();
            vboFilesToOpenYet.AddRange(dialog.FileNames);
            // Loading is set before the queue runs and is cleared by LoadFilesOneByOne once the
            // queue is empty.
            Loading = true;
            if (!string.IsNullOrEmpty(dialog.FileName))
            {
                // FileName is the first selected file; its folder becomes the shared starting
                // directory for later file dialogs.
                PluginViewModelBase.LastUsedDataFileDirectory = Path.GetDirectoryName(dialog.FileName);
            }
            LoadFilesOneByOne();
        }
    }

    #endregion LoadCommand

    public bool ShowLabel
    {
        get
        {
            return showLabel;
        }
        set
        {
            if (showLabel != value)
            {
                showLabel = value;
                someThingChanged = true;
                PropertyChanged.Raise(this, "ShowLabel");
            }
        }
    }

    private void LoadFilesOneByOne()
    {
        //If there are no files left to open, stop command and tidy up.
        if (vboFilesToOpenYet == null || vboFilesToOpenYet.Count == 0)
        {
            Loading = false;
            return;
        }

        //Take next unopened vbo file.
        string flUsed = vboFilesToOpenYet[0];

        //Remove the entry as currently being opened.
        vboFilesToOpenYet.RemoveAt(0);

        //Check file hasn't previously been opened
        if (OutlineFiles.Any(c => c.Id == OutlineFileIDPrefix + flUsed))
        {
            MessageBoxHelper.ShowMessage(Properties.Resources.OutLineAlreadyExists, Properties.Resources.PathOutLine, MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
            // A duplicate is reported and then skipped by recursing straight to the next queued
            // file.
            LoadFilesOneByOne();
            return;
        }
        ReadFile(flUsed);
    }

    internal void ReadFile(string file)
    {
        if (File.Exists(file))
        {
            // Extensions are compared case-insensitively, so ".VBC" and ".vbc" take the same
            // branch.
            if (file.EndsWith(".vbc", StringComparison.InvariantCultureIgnoreCase))
            {
                //Load File as TestTrack file
                Lane vbcfile = new Lane(file, LaneType.Lane);
                List<LatLongAndXY> positions = new List<LatLongAndXY>();
                foreach (Melmevo.DataSource.LocalTangentPlane item in vbcfile.Definition.Data)
                {
                    // Lane points are already local tangent-plane coordinates, so each entry
                    // carries no latitude/longitude, only the converted plane position.
                    positions.Add(new LatLongAndXY(null, (Melmevo.Geodetics.LocalTangentPlane)item));
                }
                // Uses the lane's reference point as the origin and passes on the lane's
                // IsPointFile and Heading; the id is the prefix plus the full path, matching the
                // duplicate check.
                parent.AddOutlineFile(new OutlineFile(OutlineFileIDPrefix + file, Path.GetFileName(file), positions, vbcfile.Definition.Reference.ToNewGeodetic().Value, new System.Windows.Media.Color(), false, false, true, vbcfile.IsPointFile, vbcfile.Heading), false);
                someThingChanged = true;
                LoadFilesOneByOne();
                return;
            }
            else if (file.EndsWith(".cir", StringComparison.InvariantCultureIgnoreCase))
            {
                // The CIR load runs as one call, so progress jumps from 0 straight to 100 around
                // it.
                SampleCount = 0;
                parent.Parent.GetService().LoadCirFile(parent.Parent, file, false);
                SampleCount = 100;
                someThingChanged = true;
                LoadFilesOneByOne();
            }
            else
            {
                // Any other extension is parsed by VBOReader; the work that follows happens in
                // reader_LoadComplete, which also moves the queue on.
                VBOReader reader = new VBOReader(file, true);
                reader.LoadComplete += reader_LoadComplete;
                SampleCount = 0;
                reader.Load();
            }
        }
    }

    private void reader_LoadComplete(object sender, MelmevoDataFile.LoadCompleteEventArgs e)
    {
        // A parse that yields no details is logged, including any reader error, the reader is
        // disposed and the next file is tried.
        if (e.ParsedData?.Details == null)
        {
            var reader = sender as VBOReader;
            RLLogger.GetLogger().LogMessage($"Couldn't read the outline file '{reader?.VBOFileName}', so it was skipped.");
            if (reader != null)
            {
                if (reader.Error != null)
                {
                    RLLogger.GetLogger().LogException(reader.Error);
                }

                reader.Dispose();
            }
            LoadFilesOneByOne();
            return;
        }
        
        // LineCount is the denominator for progress: with 200 lines, after the 50th sample c is 50
        // and SampleCount becomes 50 * 100 / 200 = 25.
        int count = e.ParsedData.Details.LineCount;
        double c = 0;
        List<LatLongAndXY> positions = new List<LatLongAndXY>();
        Ecef? ecef = null;
        Geodetic? geo = null;
        foreach (Sample item in e.ParsedData.Samples)
        {
            if (item.HasLocation())
            {
                // Latitude and longitude channel values are divided by 60 before FromDegrees, so
                // they are read as minutes; a missing Height channel gives height 0.
                Geodetic general = Geodetic.FromDegrees(item.StandardChannels.Channels.Find(c1 => c1.StandardChannel == VBoxChannel.Latitude).Value / 60, item.StandardChannels.Channels.Find(c1 => c1.StandardChannel == VBoxChannel.Longitude).Value / 60, item.StandardChannels.Channels.Find(c1 => c1.StandardChannel == VBoxChannel.Height)?.Value ?? 0);
                // The first sample with a location becomes the origin, and every position, that
                // one included, is stored as a NED offset from it.
                if (!ecef.HasValue)
                {
                    geo = general;
                    ecef = general.ToEcefEGM96();
                }
                // Copied into locals because ToNed takes the origin by ref.
                Geodetic origin = geo.Value;
                Ecef originEcef = ecef.Value;
                positions.Add(new LatLongAndXY(general, general.ToEcefEGM96().ToNed(ref origin, ref originEcef)));
            }
            // Counts every sample, located or not, so progress still reaches 100 when some samples
            // lack a position.
            c++;
            double o = (c) * 100 / count;
            SampleCount = (int)o;
        }
        // geo is set only if some sample had a location; a file with none adds no overlay but the
        // reader is still disposed.
        if (geo.HasValue)
        {
            parent.AddOutlineFile(new OutlineFile(OutlineFileIDPrefix + e.ParsedData.Details.TheFile.FullName, System.IO.Path.GetFileName(e.ParsedData.Details.TheFile.FullName), positions, geo.Value), false);
            someThingChanged = true;
        }
        ((VBOReader)sender).Dispose();
        LoadFilesOneByOne();
    }

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Public Properties
    public int SampleCount
    {
        get
        {
            return sampleCount;
        }
        set
        {
            if (sampleCount != value)
            {
                sampleCount = value;
                PropertyChanged.Raise(this, "SampleCount");
                // After each progress change the dispatcher is pumped at Background priority so
                // work at that priority, such as rendering the new value, can run while loading
                // continues.
                CommandHelper.DoEvents(DispatcherPriority.Background);
            }
        }
    }

    internal bool SomeThingChanged
    {
        get
        {
            return someThingChanged;
        }
    }

    public bool Loading
    {
        get
        {
            return loading;
        }
        set
        {
            if (loading != value)
            {
                loading = value;
                PropertyChanged.Raise(this, "Loading");
            }
        }
    }

    /// <summary>
    /// Returns the parent's collection itself, so adds and removes made through the parent show up
    /// here without extra notification.
    /// </summary>
    public ObservableCollection<OutlineFile> OutlineFiles
    {
        get
        {
            return parent.outlineFiles;
        }
    }

    #endregion Public Properties
}
