/*
 * Wraps one session inside a plugin as a bindable per-session entry. It holds the session's colour
 * and brush, its regions, its legend flags and lazily built session data, and it talks to the rest
 * of the program through WeakReferenceMessenger messages. The constructor gives the session a
 * default colour if it has none and builds the brush on the dispatcher thread. Unless in
 * online-no-session mode, it also measures header widths, pushes the file colour, creates the
 * close and colour commands and subscribes to region messages. Adding and removing regions hands
 * colours back to the shared colour provider. Dispose unregisters every message, disposes the
 * session data and removes the entry from its parent.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using CommunityToolkit.Mvvm.Messaging;

using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.SessionManager;
using Melmevo.SessionManager.Messages;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using Melmevo.WPF.Utilities;

using ColourDialog = System.Windows.Forms.ColorDialog;
using DialogResult = System.Windows.Forms.DialogResult;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.VBOXTestSuite.PluginBase;

/// <summary>
/// Class for the "per session" level, children of top level SessionInfo class
/// </summary>
public partial class PluginLevelSessionInfo : INotifyPropertyChanged, IGraphSession, IDisposable
{
    #region Private members

    /// <summary>
    /// Starts as true, set by the constructor; a change through IsSelected always broadcasts a
    /// selection message.
    /// </summary>
    private bool isSelected;
    private bool isActive;

    /// <summary>
    /// Set by Dispose; once true, SessionData no longer builds a new data object and returns null.
    /// </summary>
    private bool disposed;
    private bool isAverageSelected;

    /// <summary>
    /// Rebuilt on the dispatcher thread each time the colour changes, because a SolidColorBrush
    /// belongs to the thread that created it.
    /// </summary>
    private Brush brush;
    /// <summary>
    /// Computed by SetReportSessionTitle from the measured display name plus fixed margins.
    /// </summary>
    private double suggestedHeaderWidth;
    private double suggestedHeaderWidthInReport;
    /// <summary>
    /// The display name, shortened with "..." until it fits 160 device-independent pixels.
    /// </summary>
    private string sessionTitleForReport;

    private MelmevoCommand closeCommand;
    private ObservableCollection<Region> regions;
    private DefaultColourProvider colourProvider;
    /// <summary>
    /// Set to true by SetSessionColour and not reset anywhere in this class; passed on in
    /// ColourChangedEventArgs so receivers know the old colour was user-chosen.
    /// </summary>
    private bool isCustomColour;
    /// <summary>
    /// While true, RegionCollectionChangedHandler still raises property notifications but sends no
    /// selection messages.
    /// </summary>
    private bool silentOnSelectionChange;
    private MelmevoCommand changeColourCommand;
    private List<GraphDataSeries> graphDataSeriesList;
    private bool onlineModeNoSession;
    /// <summary>
    /// Created on first read of SessionData and disposed and cleared by Dispose.
    /// </summary>
    private SessionDataBase sessionData;
    private bool atleastOneGraphDataSeriesHasSameColourAsThis;
    /// <summary>
    /// True when SessionData was built as a plain SessionDataBase because the parent gave no data
    /// type.
    /// </summary>
    private bool emptysessiondata;

    #endregion Private members

    #region Constructors

    /// <summary>
    /// Order matters here: the colour must exist before the brush is built, and regions must exist
    /// before any region message can arrive.
    /// </summary>
    public PluginLevelSessionInfo(SessionBase session, DefaultColourProvider colourProvider, PluginViewModelBase parent, bool onlineModeNoSession = false)
    {
        Parent = parent;
        isSelected = true;
        Session = session;
        this.colourProvider = colourProvider;
       
        this.onlineModeNoSession = onlineModeNoSession;
        // Online-no-session entries always get DarkCyan, while real sessions take the next colour
        // from the shared provider.
        if (!Session.Colour.HasValue)
        {
            Session.Colour = this.onlineModeNoSession ? System.Drawing.Color.DarkCyan : colourProvider.NextDefaultColor.ToDrawingColour();
        }

        if (Session.Colour.HasValue)
        {
            // Invoke blocks until the brush is built on the UI thread, so the brush is ready
            // before construction goes on.
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                brush = new SolidColorBrush(Colour);
            });
            PropertyChanged.Raise(this, "Brush");
        }

        // The handler is attached before any region is added, so every later add or remove sends
        // selection messages.
        regions = new ObservableCollection<Region>();
        regions.CollectionChanged += regions_CollectionChanged;
        if (!onlineModeNoSession)
        {
            // Text measurement needs a WPF visual and DPI, so it is skipped when the process is
            // not a WPF application.
            if (!Helper.IsNotWpfApplication)
            {
                SetReportSessionTitle();
                SetFileColour();
            }

            //Any per session level UI must be excluded from Online Mode No Session
            closeCommand = new Melmevo.Core.Win.MelmevoCommand(OnClose, CanClose);
            changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
            
            // Region messages are filtered by plugin content id and session key in the handlers,
            // because every entry receives every message.
            WeakReferenceMessenger.Default.Register<RegionColourChangedMessage>(this, nregion_ColourChanged);
            WeakReferenceMessenger.Default.Register<RegionSelectionChangedMessage>(this, nregion_SelectionChanged);
               
        }

        // Registered in every mode, so even an online-no-session entry redraws when its session's
        // colour changes elsewhere.
        WeakReferenceMessenger.Default.Register<SessionColourChangedMessage>(this, SessionColourChanged);
    }

    /// <summary>
    /// Reacts only when the message's Sender is this entry's own session; messages about other
    /// sessions are ignored.
    /// </summary>
    private void SessionColourChanged(object o, SessionColourChangedMessage message)
    {
        if (message.Sender == Session)
        {
            RefreshSessionColor();
        }
    }

    /// <summary>
    /// Runs on the dispatcher because it creates a TextBlock to read the default font. It is called
    /// again by the SessionTitle setter after a rename.
    /// </summary>
    private void SetReportSessionTitle()
    {
        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            TextBlock overallLegendTextBlock = new();
            // PixelsPerDip is required by FormattedText to measure text at the current screen
            // scale.
            DpiScale dpiScale = VisualTreeHelper.GetDpi(overallLegendTextBlock);
            double textPixelsPerDip = dpiScale.PixelsPerDip;
            FormattedText ft = new FormattedText(Session.SessionDisplayName, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(overallLegendTextBlock.FontFamily, overallLegendTextBlock.FontStyle, overallLegendTextBlock.FontWeight, overallLegendTextBlock.FontStretch), overallLegendTextBlock.FontSize, Brushes.Black, textPixelsPerDip);
            // The fixed parts add up to 63, so a name measuring 100 gives a suggested width of
            // 163.
            suggestedHeaderWidth = ft.Width
                                   + 5 //Margin left
                                   + 14 //min width
                                   + 2 //margin right 
                                   + 10 + 5 //checkbox margin
                                   + 16 //params button width
                                   + 5 + 6; //Borders

            sessionTitleForReport = Session.SessionDisplayName;
            FormattedText ftReport = new FormattedText(sessionTitleForReport, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(overallLegendTextBlock.FontFamily, overallLegendTextBlock.FontStyle, overallLegendTextBlock.FontWeight, overallLegendTextBlock.FontStretch), overallLegendTextBlock.FontSize, Brushes.Black, textPixelsPerDip);
            // Removes one character per pass and adds "...". A name too wide for 160 becomes its
            // first n-1 characters plus "...", then n-2, and so on. The loop stops once the text
            // fits or only one character is left, so a very wide font can still leave it over 160.
            for (int length = sessionTitleForReport.Length - 1; ftReport.Width > 160 && length > 0; length--)
            {
                // Each pass takes fewer characters than the untouched name had, so Substring only
                // ever keeps original characters and never an earlier "...".
                sessionTitleForReport = sessionTitleForReport.Substring(0, length) + "...";
                ftReport = new FormattedText(sessionTitleForReport, System.Globalization.CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, new Typeface(overallLegendTextBlock.FontFamily, overallLegendTextBlock.FontStyle, overallLegendTextBlock.FontWeight, overallLegendTextBlock.FontStretch), overallLegendTextBlock.FontSize, Brushes.Black, textPixelsPerDip);
            }

            // The report header adds 23 fixed pixels to the shortened title's width.
            suggestedHeaderWidthInReport = ftReport.Width
                                   + 5 //Margin left
                                   + 10 //colour indicator
                                   + 5 //margin right
                                   + 3; //borders
        });
    }

    /// <summary>
    /// Region collection changed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e">Event Args fired</param>
    internal void regions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        RegionCollectionChangedHandler(sender, e);
    }

    /// <summary>
    /// Called with e null by code that selects or clears every region at once. selectedAll takes
    /// precedence over unselectedAll, and with both false a bare message without region arguments
    /// is sent.
    /// </summary>
    internal void RegionCollectionChangedHandler(object sender, NotifyCollectionChangedEventArgs e, bool selectedAll = false, bool unselectedAll = false)
    {
        // These derived properties are recomputed from Regions, so bindings must be told after
        // every collection change, even while silent.
        PropertyChanged.Raise(this, "AverageRegions");
        PropertyChanged.Raise(this, "NonAggregateRegions");
        PropertyChanged.Raise(this, "NoRegionSelected");
        PropertyChanged.Raise(this, "AverageNotSelected");
        if (!silentOnSelectionChange)
        {
            if (e != null)
            {
                if (e.OldItems != null)
                {
                    // Each removed region is reported as deselected and each added one as
                    // selected, one message per region.
                    foreach (Region r in e.OldItems)
                    {
                        WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this, RegionSelectionEventArgs = new RegionSelectedEventArgs(SessionKey, r.Id, r.Category, false) });
                    }
                }

                if (e.NewItems != null)
                {
                    foreach (Region r in e.NewItems)
                    {
                        WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this, RegionSelectionEventArgs = new RegionSelectedEventArgs(SessionKey, r.Id, r.Category, true) });
                    }
                }
            }
            else
            {
                if (selectedAll)
                {
                    // Guid.Empty and a null category stand for "all regions" in a single message.
                    WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this, RegionSelectionEventArgs = new RegionSelectedEventArgs(SessionKey, Guid.Empty, null, true) });
                }
                else if (unselectedAll)
                {
                    WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this, RegionSelectionEventArgs = new RegionSelectedEventArgs(SessionKey, Guid.Empty, null, false) });
                }
                else
                {   WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this });
                }
            }
        }
    }

    private bool CanClose(object parameter)
    {
        // Closing is blocked only while the session is writing its details to file; an entry
        // without a session can always close.
        return Session == null || !Session.CurrentlySavingSessionDetailsInFile;
    }

    private void OnClose(object parameter)
    {
        WeakReferenceMessenger.Default.Send(new PluginLevelSessionClosedMessage { Sender = this });
    }

    private bool CanChangeColour(object parameter)
    {
        return true;
    }

    /// <summary>
    /// Uses the Windows Forms colour dialog, so the WPF colour is converted to System.Drawing and
    /// back.
    /// </summary>
    private void ChangeColour(object parameter)
    {
        ColourDialog colorDialog = new ColourDialog
        {
            Color = System.Drawing.Color.FromArgb(Colour.A, Colour.R, Colour.G, Colour.B)
        };
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            // Setting Colour runs the whole setter chain: session update, message and file colour.
            // Cancel leaves everything unchanged.
            Colour = System.Windows.Media.Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
        }
    }

    #endregion Constructors

    #region Public properties

    /// <summary>
    /// True if we do not have a session
    /// </summary>
    public bool OnlineModeNoSession
    {
        get { return onlineModeNoSession; }
        internal set
        {
            if (onlineModeNoSession != value)
            {
                onlineModeNoSession = value;

                PropertyChanged.Raise(this, "OnlineModeNoSession");
            }
        }
    }

    internal PluginViewModelBase Parent { get; private set; }

    public Color Colour
    {
        get
        {
            // An entry without a session or without a session colour reports the default Color
            // value.
            if (Session?.Colour is null)
            {
                return default(Color);
            }

            return Session.Colour.Value.ToMediaColour();
        }

        set
        {
            // Nothing happens, and no message is sent, when the new colour matches the current
            // one.
            if (!Session.Colour.Value.IsSameAs(value))
            {
                // The event arguments are built before SetSessionColour so that OldColor still
                // holds the previous colour.
                ColourChangedEventArgs eventArgs = new ColourChangedEventArgs(Colour, value, isCustomColour, SessionKey, true);

                SetSessionColour(value);
                WeakReferenceMessenger.Default.Send(new PluginLevelSessionColourChangedMessage { Sender = this, EventArgs = eventArgs });
                //Inform the session changed for the session also since the file Colour changes when we customise the plugin level session Colour
                SetFileColour();
            }
        }
    }

    /// <summary>
    /// Sets the colour without sending the plugin-level colour message; callers send that
    /// themselves.
    /// </summary>
    private void SetSessionColour(Color value)
    {
        Session.Colour = value.ToDrawingColour();
        if (sessionData != null)
        {
            Helper.ApplicationCurrentDispatcher.Invoke(() =>
            {
                // The vehicle brush is updated only if session data already exists; otherwise
                // SessionData sets it up later from the session.
                sessionData.VehicleFillBrush = new SolidColorBrush(value);
            });
        }

        isCustomColour = true;

        PropertyChanged.Raise(this, "Colour");

        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            brush = new SolidColorBrush(Colour);
            PropertyChanged.Raise(this, "Brush");
        });

        // Average regions share the session colour, so they are recoloured with it. Individual and
        // other regions keep their own colours.
        foreach(var region in regions.Where(c=>c.AggregateMode == RegionAggregate.Average))
        {
            region.Colour = value;
        }
    }

    /// <summary>
    /// Applies map trace settings. The main-vehicle entry sets this session's style, thickness and
    /// colour. Any other entry whose vehicle type is already in OtherVehiclePoints replaces that
    /// tuple's colour, style and thickness.
    /// </summary>
    internal void SetLineStyles(List<Map.PositionTraceSetting> posSettings)
    {
        Color sessionColor = default(System.Windows.Media.Color);
        posSettings?.ForEach(positionTrck =>
        {
            if (positionTrck.IsMainVehicle && positionTrck.VehicleColour != null)
            {
                MainVehicleTraceStyle = positionTrck.SelectedStyle.Style;
                Session.TraceThickness = positionTrck.Thickness;
                sessionColor = (Color)positionTrck.VehicleColour;
                SetSessionColour((Color)positionTrck.VehicleColour);
            }
            else if (SessionData.OtherVehiclePoints.ContainsKey(positionTrck.VehicleType))
            {
                // Item1 is kept. A missing colour becomes null and a default style becomes null,
                // so only the given values are stored.
                sessionData.OtherVehiclePoints[positionTrck.VehicleType] = (sessionData.OtherVehiclePoints[positionTrck.VehicleType].Item1,
                                                                    positionTrck.VehicleColour is null ? null : ((Color)positionTrck.VehicleColour).ToDrawingColour(),
                                                                    positionTrck.SelectedStyle.Style != default(PositionTraceStyle) ? positionTrck.SelectedStyle.Style : null,
                                                                    positionTrck.Thickness);
            }
        });

        // Built after the loop. sessionColor stays at its default when no main-vehicle entry with
        // a colour was found, but the message and file colour update still go out.
        ColourChangedEventArgs eventArgs = new(Colour, sessionColor, isCustomColour, SessionKey, true)
        { DoneAsPartOfOverallStyleChange = true };
        WeakReferenceMessenger.Default.Send(new PluginLevelSessionColourChangedMessage { Sender = this, EventArgs = eventArgs });
        //Inform the session changed for the session also since the file Colour changes when we customise the plugin level session Colour
        SetFileColour();
    }

    public bool NoRegionSelected
    {
        get
        {
            if (Regions != null)
            {
                // An empty collection gives true, the same as a null one.
                return Regions.All(c => !(c.IsSelected));
            }

            return true;
        }
    }

    public bool AverageNotSelected
    {
        get
        {
            if (Regions != null)
            {

                // True unless at least one Average region is selected.
                return !Regions.Any(c => c.AggregateMode == RegionAggregate.Average && c.IsSelected);
            }
            return true;
        }
    }

    public List<GraphDataSeries> GraphDataSeriesList
    {
        get
        {
            return graphDataSeriesList;
        }
        set
        {
            // Compared by reference, so putting back the same list object raises nothing, even if
            // its contents changed.
            if(ReferenceEquals(graphDataSeriesList, value) == false)
            {
                graphDataSeriesList = value;
                PropertyChanged.Raise(this, "GraphDataSeriesList");
                PropertyChanged.Raise(this, "CanShowChildDataSeriesInDetailedLegend");
                PropertyChanged.Raise(this, "CanShowThisItemInDetailedLegend");
            }
        }
    }

    /// <summary>
    /// Lets callers re-evaluate legend visibility after changing series lists in place, which the
    /// setter cannot detect.
    /// </summary>
    public void RefreshDetailedLegendVisibilities()
    {
        PropertyChanged.Raise(this, "CanShowChildDataSeriesInDetailedLegend");
        PropertyChanged.Raise(this, "CanShowThisItemInDetailedLegend");
    }

    /// <summary>
    /// Child data series are shown in the detailed legend only if there are more than 1 entries. Otherwise show the colour for this session
    /// </summary>
    public bool CanShowChildDataSeriesInDetailedLegend
    {
        get
        {
            if (graphDataSeriesList != null)
            {
                // With two or more series the children are always shown.
                if (graphDataSeriesList.Count > 1)
                {
                    return true;
                }
                else if (graphDataSeriesList.Count == 1)
                {
                    // A single series is shown only if a sibling session has more than one, so all
                    // rows line up. Example: this entry has 1 and a sibling has 3, giving true;
                    // both have 1, giving false.
                    if (Parent?.SessionInfoList?.Any(c => c != this && c.GraphDataSeriesList != null && c.GraphDataSeriesList.Count > 1) == true)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }

    public bool CanShowThisItemInDetailedLegend
    {
        get
        {
            // Shown whenever any series has legend text. Otherwise, a selected entry is shown only
            // if one of its regions has a series with legend text, and an unselected entry falls
            // through to true.
            if (graphDataSeriesList == null || graphDataSeriesList.Count <= 0 || !graphDataSeriesList.Any(g => !string.IsNullOrEmpty(g.LegendText)))
            {
                if (isSelected)
                {
                    if (regions != null)
                    {
                        return regions.Count(r => r.GraphDataSeriesList != null && r.GraphDataSeriesList.Any(gr => !string.IsNullOrEmpty(gr.LegendText))) > 0;
                    }

                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// This is used to set the Detailed Legend so that the headers on the corner are not visible if there is no other legend with this same colour
    /// </summary>
    public bool AtleastOneGraphDataSeriesHasSameColourAsThis
    {
        get
        {
            return atleastOneGraphDataSeriesHasSameColourAsThis;
        }
        set
        {
            if (atleastOneGraphDataSeriesHasSameColourAsThis != value)
            {
                atleastOneGraphDataSeriesHasSameColourAsThis = value;
                PropertyChanged.Raise(this, "AtleastOneGraphDataSeriesHasSameColourAsThis");


            }
        }

    }

    /// <summary>
    /// Lets callers silence selection messages while they change many regions at once.
    /// </summary>
    internal bool SilentOnSelectionChange
    {
        get
        {
            return silentOnSelectionChange;
        }
        set
        {
            silentOnSelectionChange = value;
        }
    }

    /// <summary>
    /// Get the Brush to use in the Vehicle Colour
    /// </summary>
    public Brush Brush
    {
        get { return brush; }
    }

    /// <summary>
    /// Gets/sets the MainVehicleTraceStyle value
    /// </summary>
    public PositionTraceStyle MainVehicleTraceStyle
    {
        // Stored on the session itself, so every entry for the same session shares it.
        get { return Session.TraceStyle; }
        set { Session.TraceStyle = value; }
    }

    /// <summary> Gets a value indicating whether the session data was created without a plugin specific type. </summary>
    public bool EmptySessionData
    {
        get { return emptysessiondata; }
    }

    public SessionDataBase SessionData
    {
        get
        {
            // Built at most once per entry and never after Dispose, which leaves the field null so
            // this getter returns null.
            if (sessionData == null && !disposed)
            {
                if (Parent.SessionDataType != null)
                {
                    emptysessiondata = false;
                    // Created through the parent's type with a parameterless constructor; the
                    // result must derive from SessionDataBase.
                    sessionData = Activator.CreateInstance(Parent.SessionDataType) as SessionDataBase;
                }
                else
                {
                    emptysessiondata = true;
                    sessionData = new SessionDataBase();
                }

                sessionData.Session = Session;
                // Session is assigned first so PopulateSessionValues can read it.
                sessionData.PopulateSessionValues(this, Parent);
                sessionData.Info = this;
                if (Session != null)
                {
                    if (Session.VehicleColour.HasValue)
                    {
                        // Taken from the session's vehicle colour, not from Colour.
                        sessionData.VehicleFillBrush = new System.Windows.Media.SolidColorBrush(Session.VehicleColour.Value.ToMediaColour());
                    }
                }
            }

            return sessionData;
        }
    }

    /// <summary>
    /// Logging status received from the datasource.
    /// </summary>
    internal bool Logged { get; set; }

    /// <summary>
    /// Gets a key for the session
    /// </summary>
    public string SessionKey
    {
        get
        {
            // In online-no-session mode the key comes from the online connection session for the
            // parent's host. Either path gives null when something along it is missing.
            return OnlineModeNoSession ? SessionsMaster.Instance?.GetOnlineConnectionSession(Parent?.HostId)?.SessionKey : Session?.SessionKey;
        }
    }

    /// <summary>
    /// Gets a Friendly title for the Session
    /// </summary>
    public string SessionTitle
    {
        get
        {
            return Session?.SessionDisplayName;
        }
        set
        {
            // Empty or unchanged names are ignored.
            if (Session.SessionDisplayName != value && !string.IsNullOrEmpty(value))
            {
                Session.SessionDisplayName = value;
                PropertyChanged.Raise(this, "SessionTitle");
                // Measures the new name again so the header widths and the shortened report title
                // match it.
                SetReportSessionTitle();
                // Every active plugin refreshes its titles: multiple-runs views refresh their
                // result grids, and all others refresh every session entry.
                Parent.ParentWindowViewModel?.ActivePlugins?.ForEach(c =>
                {
                    if (c.ViewModel is Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.MultipleRunsTestViewModel multipleRuns)
                    {
                        multipleRuns.ResultGrids?.ForEach(r => r.RefreshTitle());
                    }
                    else
                    {
                        c.ViewModel?.SessionInfoList?.ForEach(s => s.RefreshSessionTitle());
                    }
                });
            }
        }
    }

    internal void RefreshSessionTitle()
    {
        PropertyChanged.Raise(this, "SessionTitle");
    }
    /// <summary>
    /// Used when the session colour was changed elsewhere. It only re-reads the colour and rebuilds
    /// the brush, without sending colour messages.
    /// </summary>
    internal void RefreshSessionColor()
    {
        PropertyChanged.Raise(this, "Colour");

        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            brush = new SolidColorBrush(Colour);
            PropertyChanged.Raise(this, "Brush");
        });
    }

    /// <summary>
    /// Gets a friendly title for the Session
    /// </summary>
    public string SessionTitleForReport
    {
        get
        {
            return sessionTitleForReport;
        }
    }

    /// <summary>
    /// Gets the text width for the session header
    /// </summary>
    public double SuggestedHeaderWidth
    {
        get
        {
            return suggestedHeaderWidth;
        }
    }

    public double SuggestedHeaderWidthInReport
    {
        get
        {
            return suggestedHeaderWidthInReport;
        }
    }

    public SessionBase Session { get; internal set; }

    /// <summary>
    /// Gets the close command
    /// </summary>
    public MelmevoCommand CloseCommand
    {
        get
        {
            return closeCommand;
        }
    }

    /// <summary>
    /// Gets the change colour command
    /// </summary>
    public MelmevoCommand ChangeColourCommand
    {
        get
        {
            return changeColourCommand;
        }
    }

    public string ExportCaption
    {
        get { return SessionKey; }
    }

    /// <summary>
    /// Gets the collection of regions
    /// </summary>
    public ObservableCollection<Region> Regions
    {
        get
        {
            return regions;
        }
    }

    public List<Region> AverageRegions
    {
        get
        {
            return Regions.Where(c => c.AggregateMode == RegionAggregate.Average).ToList();
        }
    }

    public List<Region> NonAggregateRegions
    {
        get
        {
            return Regions.Where(c => c.AggregateMode == null).ToList();
        }
    }

    List<IGraphResult> IGraphSession.NonAggregateRegions
    {
        get
        {
            return NonAggregateRegions.Cast<IGraphResult>().ToList();
        }
    }

    List<IGraphResult> IGraphSession.AverageRegions
    {
        get
        {
            return AverageRegions.Cast<IGraphResult>().ToList();
        }
    }

    ObservableCollection<IGraphResult> IGraphSession.Regions
    {
        get
        {
            // A new collection is built on each read, so changes to it never reach the real
            // regions and later region changes never show in it.
            return new ObservableCollection<IGraphResult>(Regions.Cast<IGraphResult>());
        }
    }

    /// <summary>Gets a value indicating whether this object has regions.</summary>
    /// <value>true if this object has regions, false if not.</value>
    public bool HasRegions
    {
        get { return regions.Count != 0; }
    }

    /// <summary>
    /// Gets a value indicating whether this object is active
    /// </summary>
    public bool IsActive
    {
        get { return isActive; }
        set
        {
            if (isActive != value)
            {
                isActive = value;

                PropertyChanged.Raise(this, "IsActive");

                // The message goes out only when the entry becomes active, not when it stops being
                // active.
                if (value)
                {
                    WeakReferenceMessenger.Default.Send(new PluginLevelSessionActiveChangedMessage { Sender = this });
                }
            }
        }
    }

    /// <summary>
    /// Gets a value indicating whether this object is selected
    /// </summary>
    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            if (isSelected != value)
            {
                isSelected = value;

                PropertyChanged.Raise(this, "IsSelected");

                // Sent with no region arguments, so receivers treat it as a session-level change.
                WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this });
            }
        }
    }

    public bool IsAverageSelected
    {
        get { return isAverageSelected; }
        set
        {
            if (isAverageSelected != value)
            {
                isAverageSelected = value;

                PropertyChanged.Raise(this, "IsAverageSelected");
            }
        }
    }

    internal int? VboChannelsCountInCurrentSessionScan { get; set; }

    internal bool VboSessionCorrupted { get; set; }

    #endregion Public properties

    #region Internal methods

    /// <summary>
    /// Returns the existing region if one has this id, so repeated calls never add duplicates. A
    /// new region is appended with Order = Count + 1, so with two regions it gets order 3. Adding
    /// it fires CollectionChanged, which reports it as selected.
    /// </summary>
    internal Region AddRegion(Guid id, ResourceMapper caption, RegionAggregate mode, string category)
    {
        Region nregion = null;
        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            nregion = regions.FirstOrDefault(c => c.Id.Equals(id));
            if (nregion == null)
            {
                // Individual regions take the session colour; every other mode draws a fresh
                // colour from the provider.
                Color colour = mode == RegionAggregate.Individual ? Colour : colourProvider.NextDefaultColor;
                int order = regions.Count + 1;
                nregion = new Region(id, order, caption, colour, mode, category, SessionKey, this);
                regions.Add(nregion);
                PropertyChanged.Raise(this, "HasRegions");
            }
        });

        return nregion;
    }

    /// <summary>
    /// Returns an existing region with the same id unchanged. A new region gets the user colour if
    /// one is given (marked as user-defined), or else the next default colour.
    /// </summary>
    internal Region AddRegion(Guid id,
                            string category,
                            int order,
                            ResourceMapper caption,
                            TimeSeconds startTime,
                            TimeSeconds endTime,
                            DistanceMetres startDistance,
                            DistanceMetres endDistance,
                            Color? userDefinedColor)
    {
        Region nregion = null;
        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            nregion = regions.FirstOrDefault(c => c.Id.Equals(id));
            if (nregion == null)
            {
                nregion = new Region(id, order, caption, startTime, endTime, startDistance, endDistance, userDefinedColor.HasValue ? userDefinedColor.Value : colourProvider.NextDefaultColor, userDefinedColor.HasValue, category, SessionKey, Parent, this);
                // Inserts before the first region with a higher Order, keeping the list ascending.
                // With orders 1 and 3, a new order 2 goes in at index 1, and with no higher order
                // it is appended.
                Region r = regions.FirstOrDefault(c => c.Order > order);
                if (r == null)
                {
                    regions.Add(nregion);
                }
                else
                {
                    regions.Insert(regions.IndexOf(r), nregion);
                }

                PropertyChanged.Raise(this, "HasRegions");
            }
        });

        return nregion;
    }

    /// <summary>
    /// Only regions of this plugin instance and this session are handled.
    /// </summary>
    private void nregion_ColourChanged(object o, RegionColourChangedMessage message)
    {
        if (message.Sender.PluginContentId != Parent.ContentID || message.Sender.SessionName != SessionKey)
        {
            return;
        }

        ColourChangedEventArgs nargs;
        Region r = message.Sender;
        ColourChangedEventArgs args = message.EventArgs;
        if (r.AggregateMode == RegionAggregate.Average)
        {
            // Changing an Average region recolours the session, which recolours all Average
            // regions and sends its own message. A second message with this session's key follows.
            Colour = args.NewColor;
            nargs = new ColourChangedEventArgs(args.OldColor, args.NewColor, args.OldColourIsCustomColour, SessionKey, true);
        }
        else
        {
            // A colour goes back to the provider only when it was a default colour: not fixed by
            // the plugin, not custom, and actually changed.
            if (r.PluginDefinedFixedColour == false && !args.OldColourIsCustomColour)
            {
                if (args.OldColor != args.NewColor)
                {
                    colourProvider.ColorGivenBack = args.OldColor;
                }
            }

            nargs = args;
        }

        WeakReferenceMessenger.Default.Send(new PluginLevelSessionColourChangedMessage { Sender = this, EventArgs = nargs });
    }

    /// <summary>
    /// Hands back every default colour before clearing. The finally block makes sure selection
    /// messages are switched back on even if clearing throws.
    /// </summary>
    internal void ClearAllRegions()
    {
        silentOnSelectionChange = true;
        try
        {
            for (int i = regions.Count - 1; i >= 0; i--)
            {
                if (!regions[i].PluginDefinedFixedColour)
                {
                    colourProvider.ColorGivenBack = regions[i].Colour;
                }
            }

            regions.Clear();
        }
        finally
        {
            silentOnSelectionChange = false;
        }
    }

    /// <summary>
    /// Returns the region's colour to the provider unless the plugin fixed it. Removing it fires
    /// CollectionChanged, which reports the region as deselected; an unknown id does nothing.
    /// </summary>
    internal void RemoveRegion(Guid id)
    {
        Helper.ApplicationCurrentDispatcher.Invoke(() =>
        {
            Region r = regions.FirstOrDefault(c => c.Id.Equals(id));
            if (r != null)
            {
                if (r.PluginDefinedFixedColour == false)
                {
                    colourProvider.ColorGivenBack = r.Colour;
                }
                regions.Remove(r);
                PropertyChanged.Raise(this, "HasRegions");
            }
        });
    }

    /// <summary>
    /// Passes a region's own selection change on as a session-level message carrying that region's
    /// id, category and new state.
    /// </summary>
    private void nregion_SelectionChanged(object o, RegionSelectionChangedMessage msg)
    {
        if (msg.Sender.PluginContentId != Parent.ContentID || msg.Sender.SessionName != SessionKey)
        {
            return;
        }

        Region r = msg.Sender;
        WeakReferenceMessenger.Default.Send(new PluginLevelSessionSelectionChangedMessage { Sender = this, RegionSelectionEventArgs = new RegionSelectedEventArgs(SessionKey, r.Id, r.Category, r.IsSelected) });
    }
    #endregion
    public event PropertyChangedEventHandler PropertyChanged;
    #region Private methods

    ///<summary>
    ///Sends the session colour so that the file level colour follows it
    /// </summary>
    private void SetFileColour()
    {
        FileColourMessageParam param = new FileColourMessageParam(SessionKey, Colour);
        WeakReferenceMessenger.Default.Send(new SessionColourChangeMessage { Sender = Parent, EventArgs = param });
    }
    #endregion Private methods

    #region IDisposable Methods
    /// <summary>
    /// Unregisters first so that no message is handled while tearing down. The key is read before
    /// Session is cleared so the parent's entry can still be removed. A second call finds Session
    /// null and only unregisters again and sets the flag.
    /// </summary>
    public void Dispose()
    {
        WeakReferenceMessenger.Default.UnregisterAll(this);
        if (Session != null)
        {
            string key = Session.SessionKey;

            if (sessionData != null)
            {
                sessionData.Dispose();
                sessionData = null;
            }
            Parent?.SessionInfos?.Remove(key);
            Session = null;
        }

        disposed = true;
    }

    public bool Disposed
    {
        get { return disposed; }
    }
    #endregion
}
