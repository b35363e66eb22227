/*
 * Backs a WPF dialog for editing how vehicle position traces are drawn on a map, session by
 * session. The view model takes its starting state from the parent map view model: the vertex
 * flag, a cloned cursor definition and the session list. It selects the first session if there is
 * one. The first time a session is selected, it builds a list of trace settings and caches it by
 * session key, so edits survive switching between sessions. The list holds one "main" entry for
 * the subject vehicle, then one entry for each other vehicle. Colour changes go through a WinForms
 * colour picker, and the OK and Cancel commands close the dialog through the dialog service with
 * true or false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Melmevo.Core;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using System.Windows.Controls;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase.Map
{
    /// <summary>
    /// Interaction logic for VehicleStyleDialog.xaml
    /// </summary>
    public partial class VehicleStyleDialog
    {
        public VehicleStyleDialog()
        {
            InitializeComponent();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }
    }

    /// <summary>
    /// DialogView names VehicleStyleDialog as the view for this view model; derived properties are
    /// refreshed by raising PropertyChanged with their names whenever a value they depend on
    /// changes.
    /// </summary>
    [DialogView(typeof(VehicleStyleDialog))]
    public class VehicleStyleDialogViewModel : INotifyPropertyChanged
    {
        private CursorDefinition currentCursorDefinition;
        private MapAreaViewModel parent;
        /// <summary>
        /// Cache of trace settings keyed by SessionKey; an entry is added the first time a session
        /// is selected and reused afterwards, and getters below that index it directly rely on that
        /// entry existing for the selected session.
        /// </summary>
        private Dictionary<string, List<PositionTraceSetting>> subjectTargetTraceSettingsPerSession = new Dictionary<string, List<PositionTraceSetting>>();
        private List<PluginLevelSessionInfo> sessionsList;
        private List<PositionTraceStyleItem> lineStyles;
        /// <summary>
        /// Starts true, so target vehicles are displayed unless the user turns them off.
        /// </summary>
        private bool showTargets = true;
        private PositionTraceSetting selectedSessionSubjectVehicleTraceSetting;
        private PluginLevelSessionInfo selectedSession;
        private MelmevoCommand changeColourCommand;
        private bool showVertices;
        private Dictionary<CursorDefinition.Type, string> availableCursorTypes;
        private MelmevoCommand okCommand;

        public VehicleStyleDialogViewModel(MapAreaViewModel parent)
        {
            this.parent = parent;
            this.ShowVertices = parent.ShowVertices;
            currentCursorDefinition = this.parent.Parent.ParentWindowViewModel.UserConfigCursorDefinition.Clone();
            sessionsList = this.parent.Parent.SessionInfoList;

            // Only a non-empty list gets an initial selection; with no sessions SelectedSession
            // stays null and SessionBrush, PositionTraceSettings and SubjectTargetTraceSettings
            // all return null.
            if (sessionsList.Count > 0)
            {
                SelectedSession = sessionsList[0];
            }
        }

        public List<PluginLevelSessionInfo> SessionsList
        {
            get { return sessionsList; }
        }

        public List<PositionTraceStyleItem> LineStyles
        {
            get
            {
                // Built once from every PositionTraceStyle value, so each Find below returns one
                // of these same item instances, and any defined style has a matching item.
                if (lineStyles == null)
                {
                    lineStyles = Enum.GetValues(typeof(PositionTraceStyle))
                        .Cast<PositionTraceStyle>()
                        .Select(c => new PositionTraceStyleItem(c))
                        .ToList();
                }

                return lineStyles;
            }
        }

        public bool IsTargetVehicle
        {
            // False when no session or no Session object is present; otherwise it is the session's
            // own flag.
            get { return selectedSession?.Session != null && selectedSession.Session.IsTargetVehicle; }
        }

        public bool HasTargetVehiclesDisplay
        {
            get
            {
                // True only with targets shown and more than one cached entry, meaning the main
                // vehicle plus at least one other; a session with two other vehicles has three
                // entries, for example.
                return showTargets && selectedSession != null &&
                       subjectTargetTraceSettingsPerSession[selectedSession.SessionKey].Count > 1;
            }
        }

        public System.Windows.Media.Brush SessionBrush
        {
            get
            {
                // A new brush is built from the main setting's DisplayColour on every read, which
                // is why the setter below and ChangeColour raise SessionBrush.
                if (SelectedSessionSubjectVehicleTraceSetting != null)
                {
                    var rgb = SelectedSessionSubjectVehicleTraceSetting.DisplayColour;
                    return new SolidColorBrush(rgb);
                }

                return null;
            }
        }

        public PositionTraceSetting SelectedSessionSubjectVehicleTraceSetting
        {
            get { return selectedSessionSubjectVehicleTraceSetting; }
            set
            {
                if (selectedSessionSubjectVehicleTraceSetting != value)
                {
                    selectedSessionSubjectVehicleTraceSetting = value;
                    PropertyChanged.Raise(this, "SelectedSessionSubjectVehicleTraceSetting");
                    PropertyChanged.Raise(this, "SessionBrush");
                }
            }
        }

        public bool HasSessions
        {
            get { return sessionsList.Count > 0; }
        }

        public PluginLevelSessionInfo SelectedSession
        {
            get { return selectedSession; }
            set
            {
                // Reselecting the current session does nothing: no cache work and no
                // notifications.
                if (selectedSession != value)
                {
                    selectedSession = value;
                    PropertyChanged.Raise(this, "SelectedSession");

                    if (SelectedSession != null)
                    {
                        // First visit to this session: build its list, starting with the subject
                        // vehicle under the name "main", which the else branch later looks up.
                        if (!subjectTargetTraceSettingsPerSession.ContainsKey(selectedSession.SessionKey))
                        {
                            // The session colour is passed for both colour arguments, and the line
                            // style is the LineStyles item whose Style equals the session's
                            // MainVehicleTraceStyle.
                            SelectedSessionSubjectVehicleTraceSetting = new PositionTraceSetting("main",
                                selectedSession.Colour, selectedSession.Colour,
                                LineStyles.Find(c => c.Style == selectedSession.MainVehicleTraceStyle),
                                selectedSession.Session.TraceThickness, selectedSession.Session.IsTargetVehicle, this);

                            List<PositionTraceSetting> traceSettingForSessions =
                                new List<PositionTraceSetting> { SelectedSessionSubjectVehicleTraceSetting };

                            // Other vehicles are appended only when the session names at least
                            // one.
                            if (selectedSession.Session.OtherVehiclesAvailable != null &&
                                selectedSession.Session.OtherVehiclesAvailable.Count > 0)
                            {
                                // When OtherVehiclePoints has an entry for the vehicle name, its
                                // Item2 gives the colour, Item3 the style and Item4 the thickness.
                                // Without an entry the colour is null, the style is the default
                                // PositionTraceStyle and the thickness is 1, while the session
                                // colour is passed as the second colour either way.
                                traceSettingForSessions.AddRange(selectedSession.Session.OtherVehiclesAvailable.Select(c =>
                                    new PositionTraceSetting(c,
                                        (selectedSession.SessionData.OtherVehiclePoints != null && selectedSession.SessionData.OtherVehiclePoints.ContainsKey(c)) ?
                                        selectedSession.SessionData.OtherVehiclePoints[c].Item2?.ToMediaColour() : null,
                                        selectedSession.Colour,
                                        LineStyles.Find(f => f.Style == (selectedSession.SessionData.OtherVehiclePoints != null && selectedSession.SessionData.OtherVehiclePoints.ContainsKey(c) ?
                                            selectedSession.SessionData.OtherVehiclePoints[c].Item3.GetValueOrDefault() : default(PositionTraceStyle))),
                                        selectedSession.SessionData.OtherVehiclePoints != null && selectedSession.SessionData.OtherVehiclePoints.ContainsKey(c) ?
                                        selectedSession.SessionData.OtherVehiclePoints[c].Item4 : 1,
                                        selectedSession.Session.IsTargetVehicle,
                                        this)));
                            }

                            subjectTargetTraceSettingsPerSession.Add(selectedSession.SessionKey, traceSettingForSessions);
                        }
                        else
                        {
                            // Returning to a cached session reuses its "main" entry, so earlier
                            // edits to it are kept.
                            SelectedSessionSubjectVehicleTraceSetting =
                                subjectTargetTraceSettingsPerSession[selectedSession.SessionKey]
                                    .Find(c => c.VehicleType == "main");
                        }
                    }

                    // Raised on every actual change, including a change to null, since all four
                    // properties derive from the selected session.
                    PropertyChanged.Raise(this, "SubjectTargetTraceSettings");
                    PropertyChanged.Raise(this, "HasTargetVehiclesDisplay");
                    PropertyChanged.Raise(this, "PositionTraceSettings");
                    PropertyChanged.Raise(this, "IsTargetVehicle");
                }
            }
        }

        public List<PositionTraceSetting> PositionTraceSettings
        {
            get
            {
                // Checks for a cache entry and returns null when it is absent, where
                // SubjectTargetTraceSettings indexes directly; otherwise both return the same
                // list.
                if (selectedSession != null && subjectTargetTraceSettingsPerSession.ContainsKey(selectedSession.SessionKey))
                {
                    return subjectTargetTraceSettingsPerSession[selectedSession.SessionKey];
                }

                return null;
            }
        }


        public MelmevoCommand ChangeColourCommand
        {
            get
            {
                if (changeColourCommand == null)
                {
                    changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
                }

                return changeColourCommand;
            }
        }

        /// <summary>
        /// Colour editing is enabled only while a session is selected.
        /// </summary>
        private bool CanChangeColour(object parameter)
        {
            return selectedSession != null;
        }

        /// <summary>
        /// The parameter must be null or a PositionTraceSetting: null edits the selected session's
        /// main setting, with the picker starting from the session's Colour; otherwise the given
        /// setting is edited, starting from its DisplayColour.
        /// </summary>
        private void ChangeColour(object parameter)
        {
            var originalColour = parameter == null ? selectedSession.Colour : ((PositionTraceSetting)parameter).DisplayColour;

            var colorDialog = new System.Windows.Forms.ColorDialog();

            // Set the current color of the dialog
            colorDialog.Color = System.Drawing.Color.FromArgb(originalColour.A, originalColour.R, originalColour.G, originalColour.B);

            // Show the dialog
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Get the selected color
                (((PositionTraceSetting)parameter) ?? SelectedSessionSubjectVehicleTraceSetting).VehicleColour = colorDialog.Color.ToMediaColour();
                // Refreshes the swatch bound to SessionBrush, which rebuilds its brush from the
                // main setting on each read.
                PropertyChanged.Raise(this, "SessionBrush");
            }
        }

        /// <summary>
        /// Gives the assembly the whole per-session cache, which holds only the sessions selected
        /// while this view model existed.
        /// </summary>
        internal Dictionary<string, List<PositionTraceSetting>> SubjectTargetTraceSettingsPerSession
        {
            get { return subjectTargetTraceSettingsPerSession; }
        }

        public List<PositionTraceSetting> SubjectTargetTraceSettings
        {
            get
            {
                if (selectedSession != null)
                {
                    // Indexes the cache directly; selectedSession is only assigned in its setter,
                    // which always caches an entry for a non-null session.
                    return subjectTargetTraceSettingsPerSession[selectedSession.SessionKey];
                }

                return null;
            }
        }

        public bool ShowVertices
        {
            get { return showVertices; }
            set
            {
                if (showVertices != value)
                {
                    showVertices = value;
                    PropertyChanged.Raise(this, "ShowVertices");
                }
            }
        }

        public bool ShowTargets
        {
            get { return showTargets; }
            set
            {
                if (showTargets != value)
                {
                    showTargets = value;
                    PropertyChanged.Raise(this, "ShowTargets");
                    PropertyChanged.Raise(this, "HasTargetVehiclesDisplay");
                }
            }
        }

        public Dictionary<CursorDefinition.Type, string> AvailableCursorDefinitions
        {
            get
            {
                if (availableCursorTypes == null)
                {
                    // Built once, mapping each CursorDefinition.Type value to its enum name for
                    // display.
                    availableCursorTypes = Enum.GetValues(typeof(CursorDefinition.Type))
                        .Cast<CursorDefinition.Type>()
                        .ToDictionary(c => c, d => d.ToString());
                }

                return availableCursorTypes;
            }
        }

        /// <summary>
        /// The instance obtained through Clone() of the parent window's UserConfigCursorDefinition
        /// in the constructor, so dialog edits go to this instance.
        /// </summary>
        public CursorDefinition CurrentCursorDefinition
        {
            get { return currentCursorDefinition; }
        }

        public MelmevoCommand OKCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new Melmevo.Core.Win.MelmevoCommand(OnOK, CanOK);
                }

                return okCommand;
            }
        }

        private bool CanOK(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Closes the dialog with a true result through the shared DialogService instance; OnCancel
        /// passes false instead.
        /// </summary>
        internal void OnOK(object parameter)
        {
           DialogService.MyInstance.CloseDialog(this, true);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Cancel Command

        private MelmevoCommand cancelCommand;
        public MelmevoCommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new Melmevo.Core.Win.MelmevoCommand(OnCancel, CanCancel);
                }

                return cancelCommand;
            }
        }

        private bool CanCancel(object parameter)
        {
            return true;
        }

        private void OnCancel(object parameter)
        {
            DialogService.MyInstance.CloseDialog(this, false);
        }

        #endregion
    }
}
