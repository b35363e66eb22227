namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest.Controls
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.IO;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Data;

  using Melmevo.Core.Win;
  using Melmevo.Libraries.Adas;
  using Melmevo.WPF.Controls;

  using VBOXTestSuite.PluginBase.Properties;
  using VBOXTestSuite.PluginBase.Settings;

  /// <summary>Interaction logic for LaneSelectionControl.xaml</summary>
  public partial class LaneSelectionControl : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Dialog filter in "description|patterns" form. All three extensions are offered as a single
    /// choice.
    /// </summary>
    private const string CompatibleFileFilter = "(*.VBO; *.DBN; *.VBC)|*.VBO;*.DBN;*.VBC";

    /// <summary>
    /// Holds the RefreshCommand of this control's DrawingBoard, set when that board raises
    /// Loaded.
    /// </summary>
    private Melmevo.Core.MelmevoCommand refreshDrawingBoardCommand;

    public static readonly DependencyProperty TitleProperty =
      DependencyProperty.Register("Title", typeof(string), typeof(LaneSelectionControl), new PropertyMetadata(null));

    public static readonly DependencyProperty LaneTitleFormatProperty =
      DependencyProperty.Register("LaneTitleFormat", typeof(string), typeof(LaneSelectionControl), new PropertyMetadata(null));

    /// <summary>Identifies the Lanes dependency property</summary>
    public static readonly DependencyProperty LanesProperty =
      DependencyProperty.Register(
        "Lanes", 
        typeof(List<Melmevo.Libraries.Adas.Lane>), 
        typeof(LaneSelectionControl), 
        new PropertyMetadata(null, LanesChanged));

    /// <summary>Identifies the LanePolylinesProperty dependency property</summary>
    public static readonly DependencyProperty LanePolylinesProperty =
      DependencyProperty.Register(
        "LanePolylines",
        typeof(List<DrawingBoardPolyline>),
        typeof(LaneSelectionControl),
        new PropertyMetadata(null));

    /// <summary>Identifies the SurveyLaneCommand dependency property</summary>
    public static readonly DependencyProperty SurveyLaneCommandProperty =
      DependencyProperty.Register("SurveyLaneCommand", typeof(MelmevoCommand), typeof(LaneSelectionControl), new PropertyMetadata(null));

    public static readonly DependencyProperty ExternalRefreshCommandProperty =
    DependencyProperty.Register("ExternalRefreshCommand", typeof(Melmevo.Core.MelmevoCommand), typeof(LaneSelectionControl), new PropertyMetadata(null));

    /// <summary>The refresh lane command.</summary>
    private MelmevoCommand refreshLaneCommand;

    /// <summary>The load lane file command.</summary>
    private MelmevoCommand loadLaneFileCommand;

    /// <summary>The reset lane file command.</summary>
    private MelmevoCommand clearLaneCommand;

    private bool availableInOnlineMode = true;

    public LaneSelectionControl()
    {
      this.LoadViewFromUri("/Melmevo.VBOXTestSuite.PluginBase;component/multiplerunstest/controls/laneselectioncontrol.xaml");
      this.Loaded += LoadHandler;
    }

    private void LoadHandler(object sender, RoutedEventArgs e)
    {
      if (Lanes == null)
      {
        return;
      }

      // Reattaches the handlers detached on unload, without subscribing twice.
      foreach (var lane in Lanes)
      {
        lane.PropertyChanged -= Lane_PropertyChanged;
        lane.PropertyChanged += Lane_PropertyChanged;
      }
    }

    private static void LanesChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
    {
      var laneSelectionControl = dependencyObject as LaneSelectionControl;
      if (laneSelectionControl == null)
      {
        return;
      }

      // Handlers are first detached from the replaced list so its lanes stop triggering redraws.
      // Only replacing the whole list reaches this callback. Lanes added to the same list later
      // are never subscribed.
      var oldLanes = e.OldValue as List<Melmevo.Libraries.Adas.Lane>;
      if (oldLanes != null)
      {
        foreach (var lane in oldLanes)
        {
          lane.PropertyChanged -= laneSelectionControl.Lane_PropertyChanged;
        }
      }

      if (laneSelectionControl.Lanes == null)
      {
        return;
      }

      foreach (var lane in laneSelectionControl.Lanes)
      {
        lane.PropertyChanged += laneSelectionControl.Lane_PropertyChanged;
      }
    }

    private void Lane_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only these two property names, in any letter case, cause the polylines to be rebuilt.
      // Other lane changes are not redrawn.
      if (string.Equals(e.PropertyName, "Colour", StringComparison.InvariantCultureIgnoreCase)
          || string.Equals(e.PropertyName, "ApplySmoothAndSpeedFilter", StringComparison.InvariantCultureIgnoreCase))
      {
        this.RefreshLanes();
      }
    }

    /// <summary>
    /// The user control_ unload.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void UnloadHandler(object sender, RoutedEventArgs e)
    {
      if (Lanes == null)
      {
        return;
      }

      // Detaching stops the lanes' events from keeping this control referenced after it is
      // unloaded.
      foreach (var lane in Lanes)
      {
        lane.PropertyChanged -= Lane_PropertyChanged;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool AvailableInOnlineMode
    {
      get
      {
        return availableInOnlineMode;
      }

      set
      {
        // PropertyChanged is raised only when the value actually changes.
        if (value == availableInOnlineMode)
        {
          return;
        }

        availableInOnlineMode = value;

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(AvailableInOnlineMode)));
      }
    }

    public string SurveyModeEnabledText
    {
      get
      {
        return Properties.Resources.SurveyLane;
      }
    }
    
    public string SurveyModeDisabledText
    {
      get
      {
        // Composed as the SurveyLane text followed by the OnlineOnly text in brackets.
        return Properties.Resources.SurveyLane + " (" + Properties.Resources.OnlineOnly + ")";
      }
    }

    /// <summary>Gets or sets the title</summary>
    public string Title
    {
      get
      {
        // A null or non-string value is replaced with the localized default on first read. This
        // means a Title set to null reads back as the default.
        if (!(GetValue(TitleProperty) is string))
        {
          SetValue(TitleProperty, Properties.Resources.LaneSelection);
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
        }

        return GetValue(TitleProperty) as string;
      }

      set
      {
        SetValue(TitleProperty, value);

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title)));
      }
    }

    /// <summary>Gets or sets the title format</summary>
    public string LaneTitleFormat
    {
      get
      {
        // Same lazy default as Title, using the Lane resource.
        if (!(GetValue(LaneTitleFormatProperty) is string))
        {
          SetValue(LaneTitleFormatProperty, Properties.Resources.Lane);
          PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaneTitleFormat)));
        }

        return GetValue(LaneTitleFormatProperty) as string;
      }

      set
      {
        SetValue(LaneTitleFormatProperty, value);

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LaneTitleFormat)));
      }
    }

    /// <summary>Gets or sets the Lanes</summary>
    public List<Melmevo.Libraries.Adas.Lane> Lanes
    {
      get
      {
        return GetValue(LanesProperty) as List<Melmevo.Libraries.Adas.Lane>;
      }

      set
      {
        SetValue(LanesProperty, value);
      }
    }

    /// <summary>Gets or sets the LanePolylines</summary>
    public List<DrawingBoardPolyline> LanePolylines
    {
      get
      {
        return GetValue(LanePolylinesProperty) as List<DrawingBoardPolyline>;
      }

      set
      {
        SetValue(LanePolylinesProperty, value);
      }
    }

    /// <summary>Gets or sets the command to execute when a lane survey is requested.</summary>
    public MelmevoCommand SurveyLaneCommand
    {
      // The getter is private, so only this control reads the command. It must be set before the
      // survey item can be selected.
      private get
      {
        return GetValue(SurveyLaneCommandProperty) as MelmevoCommand;
      }

      set
      {
        SetValue(SurveyLaneCommandProperty, value);
      }
    }

    public Melmevo.Core.MelmevoCommand ExternalRefreshCommand
    {
      get
      {
        return GetValue(ExternalRefreshCommandProperty) as MelmevoCommand;
      }

      set
      {
        SetValue(ExternalRefreshCommandProperty, value);
      }
    }

    /// <summary>Gets the refresh lane command.</summary>
    public MelmevoCommand RefreshLaneCommand
    {
      get
      {
        return refreshLaneCommand ?? (refreshLaneCommand = new MelmevoCommand(
                 RefreshLaneCommandExecute,
                 RefreshLaneCommandCanExecute));
      }
    }

    /// <summary>Gets the load lane file command.</summary>
    private MelmevoCommand LoadLaneFileCommand
    {
      get
      {
        return loadLaneFileCommand ?? (loadLaneFileCommand = new MelmevoCommand(
                 LoadLaneFileCommandExecute,
                 LoadLaneFileCommandCanExecute));
      }
    }

    /// <summary>Gets the clear lane command.</summary>
    private MelmevoCommand ClearLaneCommand
    {
      get
      {
        return clearLaneCommand ?? (clearLaneCommand = new MelmevoCommand(
                 ClearLaneCommandExecute,
                 ClearLaneCommandCanExecute));
      }
    }

    /// <summary>The refresh lane command can execute.</summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    private bool RefreshLaneCommandCanExecute(object parameter)
    {
      return true;
    }

    /// <summary>The refresh lane command execute.</summary>
    /// <param name="parameter">The parameter.</param>
    private void RefreshLaneCommandExecute(object parameter)
    {
      var lane = parameter as Melmevo.Libraries.Adas.Lane;
      if (lane == null || Lanes == null)
      {
        return;
      }

      // Lanes are matched by Id, ignoring case. Only FileFullName is copied across. All lanes are
      // redrawn even when no Id matches.
      var laneFromList = Lanes.FirstOrDefault(l => string.Equals(l.Id, lane.Id, StringComparison.InvariantCultureIgnoreCase));
      if (laneFromList != null)
      {
        laneFromList.FileFullName = lane.FileFullName;
      }

      this.RefreshLanes();
    }

    /// <summary>The load lane file command can execute.</summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    private bool LoadLaneFileCommandCanExecute(object parameter)
    {
      return true;
    }

    /// <summary>The load lane file command execute.</summary>
    /// <param name="parameter">The parameter.</param>
    private void LoadLaneFileCommandExecute(object parameter)
    {
      var lane = parameter as Melmevo.Libraries.Adas.Lane;
      if (lane == null)
      {
        return;
      }

      this.LoadLaneFile(lane);
    }

    /// <summary>The clear lane command can execute.</summary>
    /// <param name="parameter">The parameter.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    private bool ClearLaneCommandCanExecute(object parameter)
    {
      return true;
    }

    /// <summary>The clear lane command execute.</summary>
    /// <param name="parameter">The parameter.</param>
    private void ClearLaneCommandExecute(object parameter)
    {
      var lane = parameter as Melmevo.Libraries.Adas.Lane;
      if (lane == null)
      {
        return;
      }

      this.ClearLaneFile(lane);
    }

    /// <summary>
    /// Does nothing until this control's DrawingBoard has loaded and supplied its refresh command.
    /// </summary>
    public void LaneDefinitionControl_RefreshRequested(object sender, EventArgs e)
    {
      refreshDrawingBoardCommand?.Execute(null);
    }

    private void LoadLaneFile_OnSelected(object sender, RoutedEventArgs e)
    {
      var item = sender as ComboBoxItem;
      if (item == null || item.Parent is ComboBox == false)
      {
        return;
      }

      // The lane comes from the parent ComboBox's Tag. Items not directly inside a ComboBox are
      // ignored. A Tag that is not a Lane becomes null and is rejected by the command.
      this.LoadLaneFileCommand.Execute((item.Parent as ComboBox).Tag as Melmevo.Libraries.Adas.Lane);
    }

    /// <summary>The load lane file.</summary>
    /// <param name="lane">The lane.</param>
    private void LoadLaneFile(Melmevo.Libraries.Adas.Lane lane)
    {
      // NOTE: There's no need to check whether the passed parameter is a Lane.
      // NOTE: Since we won't get to this point unless the lane can be executed or passed the canExecute expression.
      var dialog = new Microsoft.Win32.OpenFileDialog { Filter = CompatibleFileFilter, CheckFileExists = true };
      // Cancelling the dialog, or picking a file that no longer exists, leaves the lane unchanged
      // and skips the redraw.
      if (dialog.ShowDialog() != true || File.Exists(dialog.FileName) == false)
      {
        return; // early return
      }

      lane.FileFullName = dialog.FileName;

      this.RefreshLanes();
    }

    private void SurveyLane_OnSelected(object sender, RoutedEventArgs e)
    {
      var item = sender as ComboBoxItem;
      if (item == null || item.Parent is ComboBox == false)
      {
        return;
      }

      this.SurveyLaneCommand.Execute((item.Parent as ComboBox).Tag as Melmevo.Libraries.Adas.Lane);
    }

    /// <summary>The clear lane file.</summary>
    /// <param name="lane">The lane.</param>
    private void ClearLaneFile(Melmevo.Libraries.Adas.Lane lane)
    {
      // NOTE: There's no need to check whether the passed parameter is a Lane.
      // NOTE: Since we won't get to this point unless the lane can be executed or passed the canExecute expression.

      lane.Clear();

      this.RefreshLanes();
    }

    /// <summary>
    /// Refreshes the supplied Lane through the refresh lane command, or all Lanes when no Lane is supplied.
    /// </summary>
    public void RefreshLanes(Melmevo.Libraries.Adas.Lane lane)
    {
      // A null lane means all lanes are rebuilt directly, skipping the Id lookup.
      if (lane == null)
      {
        this.RefreshLanes();
        return;
      }

      this.RefreshLaneCommand.Execute(lane);
    }

    /// <summary>The refresh lanes.</summary>
    private void RefreshLanes()
    {
      if (Lanes != null)
      {
        // Only lanes with a Definition are drawn. A new list is built on every call, so the
        // dependency property always gets a new value.
        this.LanePolylines = Lanes.Where(l => l.Definition != null).Select(
          l =>
            new DrawingBoardPolyline(
              l.DisplayName,
              l.Colour.ToMediaBrush(),
              l.Thickness,
              l.Dashed ? PolylineDrawingStyle.Dash : PolylineDrawingStyle.DrawLine,
              l.Definition.Data.Select(p => new DrawingBoardPolylinePoint(new LatLongAndXY(null, p.ToNewLocalTangentPlane()))).ToList(),
              l.Definition.Reference.ToNewGeodetic().Value,
              false,
              false,
              true,
              null,
              l.Id,
              false,
              null,
              null,
              true)).ToList();
      }

      // Lanes is announced although the same list instance is kept, so bindings re-read the lane
      // data.
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.Lanes)));
      this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(this.LanePolylines)));

      // The external command receives this control as its parameter. The board refresh runs last,
      // after LanePolylines has been replaced.
      this.ExternalRefreshCommand?.Execute(this);
      refreshDrawingBoardCommand?.Execute(null);
    }

    private void DrawingBoard_Loaded(object sender, RoutedEventArgs e)
    {
      var drawingBoard = sender as DrawingBoard;
      if (drawingBoard == null)
      {
        return;
      }

      // The board's command is stored before RefreshLanes runs, so that first refresh reaches this
      // board.
      refreshDrawingBoardCommand = drawingBoard.RefreshCommand;

      // Polylines are built here only if none exist yet, so reloading the board keeps the current
      // ones.
      if (this.LanePolylines == null || this.LanePolylines.Any() == false)
      {
        if (this.Lanes != null)
        {
          this.RefreshLanes();
        }
      }
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var comboBox = sender as ComboBox;
      if (comboBox == null)
      {
        return;
      }

      this.FindAndSelectFilename(comboBox);
    }

    private void FindAndSelectFilename(ComboBox comboBox)
    {
      foreach (var thing in comboBox.Items)
      {
        var item = thing as ComboBoxItem;
        if (item == null)
        {
          continue;
        }

        // The item tagged "Filename" (any case) is always re-selected after any choice, so the
        // other items act as one-shot actions. Re-selecting an already selected item raises no new
        // SelectionChanged, so this does not recurse.
        if (((item.Tag as string) ?? string.Empty).Equals("Filename", StringComparison.InvariantCultureIgnoreCase))
        {
          comboBox.SelectedItem = item;
          comboBox.Background = item.Background;

          // NOTE: This updates the background of the ComboBox when it is not in focus
          var bi = comboBox.SelectionBoxItem as ComboBoxItem;
          if (bi != null)
          {
            bi.Background = item.Background;
          }

          break;
        }
      }
    }

    private void ClearButton_OnLoaded(object sender, RoutedEventArgs e)
    {
      var button = sender as Button;
      if (button == null)
      {
        return;
      }

      // The private command is attached in code when the button loads.
      button.Command = this.ClearLaneCommand;
    }

    private void Selector_OnLoaded(object sender, RoutedEventArgs e)
    {
      var comboBox = sender as ComboBox;
      if (comboBox == null)
      {
        return;
      }

      // NOTE: Forces the User Control to be loaded first, when dealing with a multi-language support step.
      // NOTE: Where the initial language is set to a language other than US English, this prevents the binding of VBOX 
      // NOTE: test plugin user controls to the localization assemblies from failing as was happening in the previous 
      // NOTE: implementation i.e. where we would load the Test in the Configuration Manager before loading the Settings in the Config Manager.
      // NOTE: This is why replicating it like this within this user control and it's styling in the generic.xaml.
      comboBox.IsDropDownOpen = true;
      comboBox.IsDropDownOpen = false;
      // NOTE: End.

      this.FindAndSelectFilename(comboBox);

      // Every item must be a ComboBoxItem, or Cast throws. The prefix match finds the item whether
      // it shows the enabled or the disabled text, because the disabled text begins with
      // SurveyLane.
      var surveyLaneItem = comboBox.Items.Cast<ComboBoxItem>().FirstOrDefault(x => (x.Content as string ?? string.Empty).StartsWith(Properties.Resources.SurveyLane));
      if (surveyLaneItem == null)
      {
        // NOTE: This should not happen
        return;
      }

      // The survey item counts as online only when the DataContext is a SurveySettingsBase whose
      // Parent reports online mode. Any other DataContext gives false.
      this.AvailableInOnlineMode = (this.DataContext as SurveySettingsBase)?.Parent.IsInOnlineMode ?? false;

      // IsEnabled follows later changes to AvailableInOnlineMode. The label is chosen only once
      // here, from the value read just above.
      surveyLaneItem.SetBinding(ComboBoxItem.IsEnabledProperty, new Binding(nameof(this.AvailableInOnlineMode)) { Mode = BindingMode.OneWay, Source = this });
      surveyLaneItem.SetCurrentValue(ComboBoxItem.ContentProperty, this.AvailableInOnlineMode ? this.SurveyModeEnabledText : this.SurveyModeDisabledText);
    }
  }

}
