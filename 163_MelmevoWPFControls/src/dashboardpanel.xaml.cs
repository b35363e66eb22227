using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Specialized;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.WPF.Utilities;
using Melmevo.DataSource;
using System.Xml;
using System.Runtime.Serialization;
using System.IO;
using System.Windows.Threading;
using Melmevo.LapRecord;
using Melmevo.MathsChannel;
using Melmevo.WPF.Controls.DashBoardControl;
using System.Threading.Tasks;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;

namespace Melmevo.WPF.Controls
{
	/// <summary>
	/// Interaction logic for DashboardPanel.xaml
	/// </summary>
	public partial class DashboardPanel : UserControl
	{
		public DashboardPanel()
		{
			InitializeComponent();
			Loaded += new RoutedEventHandler(DashboardPanel_Loaded);
			Unloaded += new RoutedEventHandler(DashboardPanel_Unloaded);
		}

		private const double GridUnitHeight = 10;
		private const double GridUnitWidth = 10;
		/// <summary>
		/// Splits the serialised gauges in the Layout string. It must never occur inside a gauge's
		/// XML.
		/// </summary>
		private const string LayoutControlSeperator = "@~#^^#~@";
		private const double MinimumControlHeight = 40;
		private const double MinimumControlWidth = 40;

		/// <summary>
		/// The is online dependency property.
		/// </summary>
		public static readonly DependencyProperty IsOnlineProperty =
			DependencyProperty.Register(
			"IsOnline",
			typeof(bool),
			typeof(DashboardPanel),
			new PropertyMetadata(false, IsOnlineChanged));

		/// <summary>
		/// Copied to a field that is passed with every value sent to a shell.
		/// </summary>
		private static void IsOnlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			DashboardPanel s = (DashboardPanel)d;
			s.isOnline = s.IsOnline;
		}

		/// <summary>
		/// The additional size of dashboard dependency property.
		/// </summary>
		public static readonly DependencyProperty AdditionalSizeOfDashboardProperty =
			DependencyProperty.Register("AdditionalSizeOfDashboard",
				typeof(Size),
				typeof(DashboardPanel),
				new PropertyMetadata(new Size(), AdditionalSizeChanged));

		/// <summary>
		/// Only rewrites the layout string. The extra size is applied when initial ratios are
		/// converted in InitialiseSize.
		/// </summary>
		private static void AdditionalSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DashboardPanel)d).BuildLayout();
		}

		/// <summary>
		/// Re-places every shell from its stored values at the new scale.
		/// </summary>
		private static void ScaleFactorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((DashboardPanel)d).RedrawGauges();
		}

		/// <summary>
		/// The selected gauge dependency property.
		/// </summary>
		public static readonly DependencyProperty SelectedGaugeProperty =
			DependencyProperty.Register("SelectedGauge",
			typeof(DashboardDataType),
			typeof(DashboardPanel));

		public static readonly DependencyProperty DashBoardDataTypesProperty =
			DependencyProperty.Register("DashBoardDataTypes",
				typeof(ObservableCollection<DashboardDataType>),
				typeof(DashboardPanel),
				new PropertyMetadata(null,
					DashBoardDataTypesCallback));

		/// <summary>
		/// The refresh units command dependency property.
		/// </summary>
		public static readonly DependencyProperty RefreshUnitsCommandProperty =
			DependencyProperty.Register(
			"RefreshUnitsCommand",
			typeof(MelmevoCommand),
			typeof(DashboardPanel),
			new PropertyMetadata(null));

		/// <summary>
		/// The layout dependency property.
		/// </summary>
		public static readonly DependencyProperty LayoutProperty =
			DependencyProperty.Register(
			"Layout",
			typeof(string),
			typeof(DashboardPanel),
			new PropertyMetadata(null, LayOutChanged));

		/// <summary>
		/// The enable arrow keys to move gauge property.
		/// </summary>
		public static readonly DependencyProperty EnableArrowKeysToMoveGaugeProperty =
			DependencyProperty.Register(
			"EnableArrowKeysToMoveGauge",
			typeof(bool),
			typeof(DashboardPanel),
			new PropertyMetadata(false));

		/// <summary>
		/// The build lay out command property.
		/// </summary>
		public static readonly DependencyProperty BuildLayOutCommandProperty =
			DependencyProperty.Register(
			"BuildLayOutCommand",
			typeof(MelmevoCommand),
			typeof(DashboardPanel),
			new PropertyMetadata(null));

		/// <summary>
		/// The send dash board data command dependency property.
		/// </summary>
		public static readonly DependencyProperty SendDashBoardDataCommandProperty =
			DependencyProperty.Register(
			"SendDashBoardDataCommand",
			typeof(MelmevoCommand),
			typeof(DashboardPanel),
			new PropertyMetadata(null));

		/// <summary>
		/// The check displayed gauges validity command dependency property.
		/// </summary>
		public static readonly DependencyProperty CheckDisplayedGaugesValidityCommandProperty =
			DependencyProperty.Register(
			"CheckDisplayedGaugesValidityCommand",
			typeof(MelmevoCommand),
			typeof(DashboardPanel),
			new PropertyMetadata(null));

		/// <summary>
		/// The un select command property.
		/// </summary>
		public static readonly DependencyProperty UnSelectCommandProperty =
			DependencyProperty.Register(
			"UnSelectCommand",
			typeof(MelmevoCommand),
			typeof(DashboardPanel),
			new PropertyMetadata(null));

		/// <summary>
		/// The scale factor dependency property.
		/// </summary>
		public static readonly DependencyProperty ScaleFactorProperty =
			DependencyProperty.Register(
			"ScaleFactor",
			typeof(double),
			typeof(DashboardPanel),
			new PropertyMetadata(1.0, ScaleFactorChanged));

		/// <summary>
		/// The default height ratio dependency property.
		/// </summary>
		public static readonly DependencyProperty DefaultHeightRatioProperty =
			DependencyProperty.Register(
			"DefaultHeightRatio",
			typeof(double),
			typeof(DashboardPanel),
			new PropertyMetadata(0.0));
		/// <summary>
		/// Static, so setting it stops layout building, layout parsing and collection wiring on
		/// every DashboardPanel at once.
		/// </summary>
		public static bool suppressLayoutBuild = false;

		private Dictionary<string, DashBoardDataEventArgs> lastReceivedData =
			new Dictionary<string, DashBoardDataEventArgs>();
		private bool isOnline;
		private bool justLoaded = true;
		private bool panelLoaded;
		private bool setLayoutPending;
		private bool windowSizeChanged;
		private DashboardControlShell elementHit;
		private DashboardControlShell itemToMove;
		// This is to stop circular reference. When the layout is set we can generate a change in the layout.
		// and we don't want to do this so we use this to stop it.
		private bool selfChangingLayout;
		private Point startPoint;
		private Point mousedowntPoint;
		private Point startOffsetToMovingControl;
		/// <summary>
		/// Static, so the size-change lock is shared by all panels.
		/// </summary>
		private static readonly object locker = new object();
		private Window parentWindow;

		/// <summary>
		/// Occurs when a gauge is added or removed.
		/// </summary>
		public event EventHandler LayoutChanged;

		/// <summary>
		/// Gets or sets the scale factor.
		/// This is how much the size of the control must be inflated/deflated before being displayed.
		/// Sized are held by inflated constants, and when resized to a screen, the deflated size is used.
		/// </summary>
		public double ScaleFactor
		{
			get { return (double)GetValue(ScaleFactorProperty); }
			set { SetValue(ScaleFactorProperty, value); }
		}

		/// <summary>
		/// Gets or sets the additional size of dashboard.
		/// </summary>
		public Size AdditionalSizeOfDashboard
		{
			get { return (Size)GetValue(AdditionalSizeOfDashboardProperty); }
			set { SetValue(AdditionalSizeOfDashboardProperty, value); }
		}

		/// <summary>
		/// Gets the selected gauge.
		/// </summary>
		/// <value>The selected gauge.</value>
		public DashboardDataType SelectedGauge
		{
			get { return (DashboardDataType)GetValue(SelectedGaugeProperty); }
		}


		/// <summary>
		/// Gets or sets the dash board data types.
		/// </summary>
		/// <value>The dash board data types.</value>
		public ObservableCollection<DashboardDataType> DashBoardDataTypes
		{
			get { return (ObservableCollection<DashboardDataType>)GetValue(DashBoardDataTypesProperty); }
			set { SetValue(DashBoardDataTypesProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance is online.
		/// </summary>
		/// <value><c>true</c> if this instance is online; otherwise, <c>false</c>.</value>
		public bool IsOnline
		{
			get { return (bool)GetValue(IsOnlineProperty); }
			set { SetValue(IsOnlineProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether arrow keys can be used to move selected gauge (true) or not (false).
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [enable arrow keys to move gauge]; otherwise, <c>false</c>.
		/// </value>
		public bool EnableArrowKeysToMoveGauge
		{
			get { return (bool)GetValue(EnableArrowKeysToMoveGaugeProperty); }
			set { SetValue(EnableArrowKeysToMoveGaugeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the layout.
		/// </summary>
		public string Layout
		{
			get { return (string)GetValue(LayoutProperty); }
			set { SetValue(LayoutProperty, value); }
		}

		public MelmevoCommand RefreshUnitsCommand
		{
			get { return (MelmevoCommand)GetValue(RefreshUnitsCommandProperty); }
			set { SetValue(RefreshUnitsCommandProperty, value); }
		}

		/// <summary>
		/// Created on first get; the same instance is returned afterwards.
		/// </summary>
		MelmevoCommand moveSelectedGaugeUpCommand;
		public MelmevoCommand MoveSelectedGaugeUpCommand
		{
			get
			{
				if (moveSelectedGaugeUpCommand is null)
				{
					moveSelectedGaugeUpCommand = new Melmevo.Core.Win.MelmevoCommand(MoveSelectedUp, CanMoveSelectedUp);
				}
				return moveSelectedGaugeUpCommand;
			}
		}

		private bool CanMoveSelectedUp(object parameter)
		{
			return EnableArrowKeysToMoveGauge && SelectedGauge != null;
		}

		private void MoveSelectedUp(object parameter)
		{
			if (CanMoveSelectedUp(parameter))
			{
				DashboardControlShell control = GetSelectedGauge();
				// No parameter moves one grid step and snaps. A given offset moves exactly, with
				// no snap, after Convert.ToInt32 rounds it. Example: top 43 moves to 33 and snaps
				// to 30.
				double top = Canvas.GetTop(control) - (parameter == null ? GridUnitHeight : Convert.ToInt32(parameter));
				// A move above the top is refused; the gauge stays where it was.
				if (top < 0)
				{
					return;
				}
				Canvas.SetTop(control, top);
				if (parameter == null)
				{
					SnapTopLeftToGrid(control);
				}
				BuildLayout();
			}
		}

		MelmevoCommand moveSelectedGaugeDownCommand;
		public MelmevoCommand MoveSelectedGaugeDownCommand
		{
			get
			{
				if (moveSelectedGaugeDownCommand is null)
				{
					moveSelectedGaugeDownCommand = new Melmevo.Core.Win.MelmevoCommand(MoveSelectedDown, CanMoveSelectedDown);
				}
				return moveSelectedGaugeDownCommand;
			}
		}

		private bool CanMoveSelectedDown(object parameter)
		{
			return EnableArrowKeysToMoveGauge && SelectedGauge != null;
		}

		private void MoveSelectedDown(object parameter)
		{
			if (CanMoveSelectedDown(parameter))
			{
				DashboardControlShell control = GetSelectedGauge();
				double top = Canvas.GetTop(control) + (parameter == null ? GridUnitHeight : Convert.ToInt32(parameter));
				// A move down is refused once the top would come within 20 px of the bottom.
				// Example: on a 300 px canvas, top stops at 280.
				if (top + (MinimumControlHeight / 2) > myCanvas.ActualHeight)
				{
					return;
				}
				Canvas.SetTop(control, top);
				if (parameter == null)
				{
					SnapTopLeftToGrid(control);
				}
				BuildLayout();
			}
		}

		MelmevoCommand moveSelectedGaugeLeftCommand;
		public MelmevoCommand MoveSelectedGaugeLeftCommand
		{
			get
			{
				if (moveSelectedGaugeLeftCommand is null)
				{
					moveSelectedGaugeLeftCommand = new Melmevo.Core.Win.MelmevoCommand(MoveSelectedLeft, CanMoveSelectedLeft);
				}
				return moveSelectedGaugeLeftCommand;
			}
		}

		private bool CanMoveSelectedLeft(object parameter)
		{
			return EnableArrowKeysToMoveGauge && SelectedGauge != null;
		}

		private void MoveSelectedLeft(object parameter)
		{
			if (CanMoveSelectedLeft(parameter))
			{
				DashboardControlShell control = GetSelectedGauge();
				double left = Canvas.GetLeft(control) - (parameter == null ? GridUnitWidth : Convert.ToInt32(parameter));
				// A move left of 0 is refused.
				if (left < 0)
				{
					return;
				}
				Canvas.SetLeft(control, left);
				if (parameter == null)
				{
					SnapTopLeftToGrid(control);
				}
				BuildLayout();
			}
		}

		private void RedrawGauges()
		{
			if (myCanvas.Children != null)
			{
				foreach (UIElement element in myCanvas.Children)
				{
					DashboardControlShell control = element as DashboardControlShell;
					if (control != null)
					{
						InitialiseSize(control);
					}
				}

				// Sizes change at once. GaugeSizeChangeFinished is sent later from a pool task
				// through the owning dispatcher, after this method has returned.
				Task.Run(() =>
				{
					CommandHelper.DoEvents(DispatcherPriority.Background);
					this.TryInvokeOnOwningDispatcher(() =>
					{
						foreach (UIElement element in myCanvas.Children)
						{
							DashboardControlShell control = element as DashboardControlShell;
							if (control != null)
							{
								control.GaugeSizeChangeFinished();
							}
						}
					});
				});
			}
		}

		MelmevoCommand moveSelectedGaugeRightCommand;
		public MelmevoCommand MoveSelectedGaugeRightCommand
		{
			get
			{
				if (moveSelectedGaugeRightCommand is null)
				{
					moveSelectedGaugeRightCommand = new Melmevo.Core.Win.MelmevoCommand(MoveSelectedRight, CanMoveSelectedRight);
				}
				return moveSelectedGaugeRightCommand;
			}
		}

		private bool CanMoveSelectedRight(object parameter)
		{
			return EnableArrowKeysToMoveGauge && SelectedGauge != null;
		}

		private void MoveSelectedRight(object parameter)
		{
			if (CanMoveSelectedRight(parameter))
			{
				DashboardControlShell control = GetSelectedGauge();
				double left = Canvas.GetLeft(control) + (parameter == null ? GridUnitWidth : Convert.ToInt32(parameter));
				// Unlike the other directions, a move right is clamped to ActualWidth - 20 instead
				// of refused.
				if (left + (MinimumControlWidth / 2) > myCanvas.ActualWidth)
				{
					left = myCanvas.ActualWidth - (MinimumControlWidth / 2);
				}
				Canvas.SetLeft(control, left);
				if (parameter == null)
				{
					SnapTopLeftToGrid(control);
				}
				BuildLayout();
			}
		}

		private DashboardControlShell GetSelectedGauge()
		{
			foreach (UIElement element in myCanvas.Children)
			{
				DashboardControlShell control = element as DashboardControlShell;
				// Matches by reference, so SelectedGauge must be the instance a shell holds.
				// Returns null if none does.
				if (control != null && control.DataType == SelectedGauge)
				{
					return control;
				}
			}
			return null;
		}

		public MelmevoCommand BuildLayOutCommand
		{
			get { return (MelmevoCommand)GetValue(BuildLayOutCommandProperty); }
			set { SetValue(BuildLayOutCommandProperty, value); }
		}

		public double DefaultHeightRatio
		{
			get { return (double)GetValue(DefaultHeightRatioProperty); }
		}

		public MelmevoCommand SendDashBoardDataCommand
		{
			get { return (MelmevoCommand)GetValue(SendDashBoardDataCommandProperty); }
			set { SetValue(SendDashBoardDataCommandProperty, value); }
		}

		public MelmevoCommand CheckDisplayedGaugesValidityCommand
		{
			get { return (MelmevoCommand)GetValue(CheckDisplayedGaugesValidityCommandProperty); }
			set { SetValue(CheckDisplayedGaugesValidityCommandProperty, value); }
		}

		public MelmevoCommand UnSelectCommand
		{
			get { return (MelmevoCommand)GetValue(UnSelectCommandProperty); }
			set { SetValue(UnSelectCommandProperty, value); }
		}

		/// <summary>
		/// Dashboards the data types callback.
		/// </summary>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <param name="dependencyPropertyChangedEventArgs">The <see cref="System.Windows.DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void DashBoardDataTypesCallback(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			// While the static flag is set, a newly bound collection gets no CollectionChanged
			// handler and no shells.
			if (suppressLayoutBuild)
			{
				return;
			}
			DashboardPanel dash = (DashboardPanel)dependencyObject;
			if (dependencyPropertyChangedEventArgs.OldValue != null)
			{
				ObservableCollection<DashboardDataType> dashBoardData =
					(ObservableCollection<DashboardDataType>)dependencyPropertyChangedEventArgs.OldValue;

				// Unhooked so changes to a collection no longer bound can't add or remove shells
				// here.
				dashBoardData.CollectionChanged -= dash.DashbordDataTypes_CollectionChanged;
			}

			if (dependencyPropertyChangedEventArgs.NewValue != null)
			{
				ObservableCollection<DashboardDataType> dashBoardData =
					(ObservableCollection<DashboardDataType>)dependencyPropertyChangedEventArgs.NewValue;

				dashBoardData.CollectionChanged += dash.DashbordDataTypes_CollectionChanged;
				if (dashBoardData.Count != 0)
				{
					// The whole collection is sent as Replace with an empty OldItems. This adds a
					// shell for every existing item and removes none.
					dash.DashbordDataTypes_CollectionChanged(null,
						new NotifyCollectionChangedEventArgs(
						NotifyCollectionChangedAction.Replace,
						dashBoardData, new ObservableCollection<DashboardDataType>()));
				}
			}
		}

		/// <summary>
		/// Called when [layout property changed].
		/// </summary>
		/// <param name="dependencyObject">The dependency object.</param>
		/// <param name="dependencyPropertyChangedEventArgs">The <see cref="DependencyPropertyChangedEventArgs"/> instance containing the event data.</param>
		private static void LayOutChanged(DependencyObject dependencyObject,
			DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
		{
			DashboardPanel dashboardPanel = (DashboardPanel)dependencyObject;
			if (!dashboardPanel.selfChangingLayout && !suppressLayoutBuild)
			{
				dashboardPanel.SetLayout();
			}
		}

		/// <summary>
		/// Builds the data for the layout.
		/// </summary>
		private void BuildLayout()
		{
			if (suppressLayoutBuild)
			{
				return;
			}
			// Until the canvas has a size and a collection is bound, Layout keeps its previous
			// value and LayoutChanged is not raised.
			if (myCanvas.ActualHeight == 0 || myCanvas.ActualWidth == 0 || DashBoardDataTypes == null)
			{
				return;
			}

			string layoutString = string.Empty;

			if (myCanvas.Children != null)
			{
				foreach (UIElement element in myCanvas.Children)
				{
					DashboardControlShell shell = element as DashboardControlShell;
					if (shell != null)
					{
						IDashboardControl control = shell.DashboardControl as IDashboardControl;
						if (control != null)
						{
							// Stored positions and sizes are canvas units times ScaleFactor.
							// InitialiseSize divides them back. Example: left 50 at ScaleFactor 2
							// is stored as 100.
							control.DataType.AbsoluteLeft = Canvas.GetLeft(shell) * ScaleFactor;
							control.DataType.AbsoluteTop = Canvas.GetTop(shell) * ScaleFactor;
							// if the control is selected, both actual width/height are 0
							// avoid this.
							if (shell.ActualHeight != 0 && shell.ActualWidth != 0)
							{
								control.DataType.AbsoluteHeight = shell.ActualHeight * ScaleFactor;
								control.DataType.AbsoluteWidth = shell.ActualWidth * ScaleFactor;
							}

							// The known types must match the list in SetLayout, or brushes and
							// transforms written here can't be read back.
							DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(DashboardDataType), new List<Type> { typeof(SolidColorBrush), typeof(MatrixTransform) });
							StringWriter writer = new StringWriter();
							using (XmlWriter xmlWriter = XmlWriter.Create(writer))
							{
								try
								{
									dataContractSerializer.WriteObject(xmlWriter, control.DataType);
								}
								catch (ArgumentException)
								{
									// A gauge whose data throws ArgumentException on writing is
									// left out of the layout string, so the next SetLayout won't
									// recreate it.
									continue;
								}
							}

							// Each gauge's XML is followed by the separator, so two gauges give
							// "xml1" + sep + "xml2" + sep. SetLayout drops the empty trailing
							// entry when it splits.
							layoutString += writer + LayoutControlSeperator;
						}
					}
				}
			}

			// While this flag is set, LayOutChanged ignores the change. Otherwise SetLayout would
			// clear the canvas and rebuild every shell from the string just written. The finally
			// clears the flag even if the setter throws.
			selfChangingLayout = true;
			try
			{
				Layout = layoutString;
			}
			finally
			{
				selfChangingLayout = false;
			}

			// Raise event
			if (LayoutChanged != null)
			{
				LayoutChanged(this, null);
			}
		}

		/// <summary>
		/// Refreshes the units.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private bool CanRefreshUnits(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Sends the data to the required data types.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private bool CanSendData(object parameter)
		{
			return true;
		}

		private bool CanUnselect(object param)
		{
			return true;
		}

		/// <summary>
		/// Handles the Loaded event of the DashboardPanel control.
		/// Also the container window.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void DashboardPanel_Loaded(object sender, RoutedEventArgs e)
		{
			// Commands are made once. Loaded can fire again after Unloaded, and the window
			// handlers are re-added each time.
			if (!panelLoaded)
			{
				// Commands
				UnSelectCommand = new Melmevo.Core.Win.MelmevoCommand(UnSelect, CanUnselect);
				SendDashBoardDataCommand = new Melmevo.Core.Win.MelmevoCommand(SendData, CanSendData);
				CheckDisplayedGaugesValidityCommand = new Melmevo.Core.Win.MelmevoCommand(CheckDisplayedGaugesValidity, CanCheckDisplayedGaugesValidity);
				RefreshUnitsCommand = new Melmevo.Core.Win.MelmevoCommand(RefreshUnits, CanRefreshUnits);
				BuildLayOutCommand = new Melmevo.Core.Win.MelmevoCommand(BuildLayoutOnDemand, CanBuildLayoutOnDemand);
			}

			panelLoaded = true;
			if (setLayoutPending)
			{
				setLayoutPending = false;
				SetLayout();
			}

			parentWindow = Window.GetWindow(this);
			if (parentWindow != null)
			{
				// Get the window and wire in a handler for SizeChanged
				parentWindow.SizeChanged += wnd_SizeChanged;
				parentWindow.LocationChanged += wnd_LocationChanged;
			}
		}

		private void DashboardPanel_Unloaded(object sender, RoutedEventArgs e)
		{
			if (parentWindow != null)
			{
				// Paired with the Loaded wiring so a reloaded panel doesn't get the window events
				// twice.
				parentWindow.SizeChanged -= wnd_SizeChanged;
				parentWindow.LocationChanged -= wnd_LocationChanged;
				parentWindow = null;
			}
		}

		/// <summary>
		/// Checks the displayed gauges validity.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void CheckDisplayedGaugesValidity(object parameter)
		{
			// This can be called using a simple list of strings - the keys to use when checking
			// or it can be called with a list of tuples - containing the key, channel group and list of valid units.
			System.Collections.Generic.List<string> keyList = parameter as System.Collections.Generic.List<string>;
			// The parameter must be either a List<string> or the tuple list; any other type fails
			// the cast below.
			if (keyList != null)
			{
				// First pass - just check using a list of keys.
				foreach (UIElement element in myCanvas.Children)
				{
					if (element is DashboardControlShell)
					{
						DashboardDataType dt = ((DashboardControlShell)element).DataType;
						((DashboardControlShell)element).Valid = keyList.Contains(dt.Key);
					}
				}
			}
			else
			{
				// This version includes channel groups and units.
				// We don't really need the units as the refresh caption does that.
				System.Collections.Generic.List<(string, int, string, ParameterUnitType)> keyGroupUnitList =
					(System.Collections.Generic.List<(string, int, string, ParameterUnitType)>)parameter;
				foreach (UIElement element in myCanvas.Children)
				{
					if (element is DashboardControlShell)
					{
						DashboardDataType dt = ((DashboardControlShell)element).DataType;

						// The match must allow for a key and a group - or just the key.
						(string, int, string, ParameterUnitType) match = keyGroupUnitList.Find(c =>
						{
							// Group 0 on either side acts as a wildcard. Example: list group 0
							// matches any gauge group, but list group 2 doesn't match gauge group
							// 3.
							return c.Item1 == dt.Key &&
								(c.Item2 == 0 || dt.GroupId == 0 || c.Item2 == dt.GroupId);
						});

						((DashboardControlShell)element).Valid = !string.IsNullOrEmpty(match.Item1);
						if (!string.IsNullOrEmpty(match.Item1))
						{
							// Use the units in the match
							dt.RefreshCaption(match.Item3, match.Item4);
						}
					}
				}
			}
		}

		/// <summary>
		/// Determines whether this instance [can check displayed gauges validity] the specified parameter.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		/// <returns>
		///   <c>true</c> if this instance [can check displayed gauges validity] the specified parameter; otherwise, <c>false</c>.
		/// </returns>
		private bool CanCheckDisplayedGaugesValidity(object parameter)
		{
			return true;
		}

		private void wnd_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			windowSizeChanged = true;
		}

		private void wnd_LocationChanged(object sender, EventArgs e)
		{
			windowSizeChanged = true;
		}

		/// <summary>
		/// Dashboards the data types_ collection changed.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.Collections.Specialized.NotifyCollectionChangedEventArgs"/> instance containing the event data.</param>
		private void DashbordDataTypes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// If a gauge has been removed - remove the shell from the containing canvas.
			if (e.OldItems != null)
			{
				// Walks backwards so removing by index doesn't skip the next child. The handlers
				// are unhooked so a removed shell can't change SelectedGauge.
				foreach (DashboardDataType dataType in e.OldItems)
				{
					for (int i = myCanvas.Children.Count - 1; i >= 0; i--)
					{
						DashboardControlShell shell = myCanvas.Children[i] as DashboardControlShell;

						if (shell != null && ((IDashboardControl)shell.DashboardControl).DataType == dataType)
						{
							shell.Selected -= shell_Selected;
							shell.UnSelected -= shell_UnSelected;
							myCanvas.Children.Remove(myCanvas.Children[i]);
							if (SelectedGauge == dataType)
							{
								SetValue(SelectedGaugeProperty, null);
							}
						}
					}
				}
			}

			// If a gauge has been added - add the appropriate control
			if (e.NewItems != null)
			{
				foreach (DashboardDataType dataType in e.NewItems)
				{
					DashboardControlShell dashboardControlShell = new DashboardControlShell(dataType);

					dashboardControlShell.ModeChanged += ShellOnModeChanged;

					// A height of 0 means no saved size. The new gauge copies the largest shell of
					// the same Mode. If there is none, it uses the control's defaults. If the
					// canvas has no size yet, both values stay 0.
					if (dataType.AbsoluteHeight == 0.0)
					{
						// need to work out a size to update the absolute height and width

						// We'll get all the curretn shells and find the biggest. Then they'll all be the same size.
						// If there's none found, we'll use the default sizes defined in the controls themselves.
						double maxHeight = 0;
						double maxWidth = 0;

						// Not loaded yet, so won't have valid shells to look at.
						if (myCanvas.ActualHeight != 0)
						{
							foreach (UIElement element in myCanvas.Children)
							{
								if (element is DashboardControlShell && ((DashboardControlShell)element).DataType.Mode == dataType.Mode)
								{
									if (((UserControl)element).ActualHeight > maxHeight)
									{
										maxHeight = ((UserControl)element).ActualHeight;
									}

									if (((UserControl)element).ActualWidth > maxWidth)
									{
										maxWidth = ((UserControl)element).ActualWidth;
									}
								}
							}
						}
						if (maxHeight != 0 && maxWidth != 0)
						{
							// Measured sizes are canvas units, so they are scaled to the stored
							// form. Example: 120 px at ScaleFactor 1.5 is stored as 180.
							dataType.AbsoluteHeight = maxHeight * ScaleFactor;
							dataType.AbsoluteWidth = maxWidth * ScaleFactor;
						}
						else
						{
							// Possibly not loaded yet.
							if (myCanvas.ActualHeight != 0)
							{
								dataType.AbsoluteHeight = ((IDashboardControl)dashboardControlShell.DashboardControl).DefaultHeight;
								dataType.AbsoluteWidth = ((IDashboardControl)dashboardControlShell.DashboardControl).DefaultWidth;
							}
						}
					}

					InitialiseSize(dashboardControlShell);

					// Loaded fires once the shell is laid out, and BuildLayout then records its
					// real position.
					dashboardControlShell.Loaded += dashboardControlShell_Loaded;
					dashboardControlShell.Selected += shell_Selected;
					dashboardControlShell.UnSelected += shell_UnSelected;
					myCanvas.Children.Add(dashboardControlShell);
					// If we've copied and pasted a gauge the uniqueKey and keys are the same, so get the last known data.
					// This is why we need to generate a uniquekey.
					if (lastReceivedData.ContainsKey(dashboardControlShell.DataType.UniqueKey))
					{
						DashBoardDataEventArgs args = lastReceivedData[dashboardControlShell.DataType.UniqueKey];
						dashboardControlShell.SetValue(isOnline, args, args.Values);
					}
					if (dashboardControlShell.DataType.MultiChannelSelection != null)
					{
						// If there are multiple channels, again get the last data.
						foreach (GaugeChannelSelection gc in dashboardControlShell.DataType.MultiChannelSelection)
						{
							if (lastReceivedData.ContainsKey(gc.UniqueKey))
							{
								DashBoardDataEventArgs args = lastReceivedData[gc.UniqueKey];
								dashboardControlShell.SetValue(isOnline, args, args.Values);
							}
						}
					}
				}
			}
			BuildLayout();
		}

		/// <summary>
		/// Shells_s the un selected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void shell_UnSelected(object sender, EventArgs e)
		{
			if (SelectedGauge == ((DashboardControlShell)sender).DataType)
			{
				SetValue(SelectedGaugeProperty, null);
			}
		}

		/// <summary>
		/// Shells_s the selected.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void shell_Selected(object sender, EventArgs e)
		{
			SetValue(SelectedGaugeProperty, ((DashboardControlShell)sender).DataType);
		}

		/// <summary>
		/// Handles the MouseDown event of the MyCanvas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void MyCanvas_OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Gives this panel keyboard focus, so key input after a click reaches it.
			Keyboard.Focus(this);
			Point mousePoint = e.StylusDevice != null ?
				e.StylusDevice.GetPosition((Canvas)sender) : e.GetPosition((Canvas)sender);

			elementHit = null;
			if (myCanvas.Children != null)
			{
				itemToMove = null;
				// MyHitTestResult sets elementHit. A hit on a ToggleButton leaves it null, so
				// button clicks never select or drag.
				VisualTreeHelper.HitTest((Canvas)sender, null, MyHitTestResult, new PointHitTestParameters(mousePoint));

				// Needs to select the last object added to the collection in case there are overlaping items			
				foreach (UIElement element in myCanvas.Children)
				{
					DashboardControlShell control = element as DashboardControlShell;
					if (control != null)
					{
						// At most one shell is selected: the one hit, and only the first time
						// round. All boundaries show whenever any shell was hit.
						control.IsSelected = elementHit == control && itemToMove == null;
						control.ShowBoundary = elementHit != null;
						// The selected shell is raised above the rest so a drag shows on top.
						Panel.SetZIndex(control, control.IsSelected ? 1 : 0);
						if (itemToMove == null && control.IsSelected)
						{
							itemToMove = control;
							startPoint = mousePoint;
							// The grab offset keeps the same point of the gauge under the cursor
							// during a move. Example: cursor (130,70) on a gauge at (100,50) gives
							// (30,20).
							startOffsetToMovingControl = new Point(mousePoint.X - Canvas.GetLeft(itemToMove), mousePoint.Y - Canvas.GetTop(itemToMove));
							//Setting this variable to the control's point so that at MyCanvas_OnMouseUp we can check if the control actually moved or no
							mousedowntPoint = startPoint;
						}
					}
				}
			}
			// Capture keeps move and up events coming to the canvas during a drag. MouseUp
			// releases it.
			Mouse.Capture((Canvas)sender);
		}
		private void MyCanvas_OnMouseLeave(object sender, MouseEventArgs e)
		{
			// Release button - User moved the mouse so far that it's no longer over us
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				// With null args, a plain move is not snapped because there is no position. A
				// resize is still snapped.
				MyCanvas_OnMouseUp(sender, null);
			}
		}


		/// <summary>
		/// Handles the MouseMove event of the MyCanvas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseEventArgs"/> instance containing the event data.</param>
		private void MyCanvas_OnMouseMove(object sender, MouseEventArgs e)
		{
			double GetXValueWithinLimits(double val)
			{
				//minimize on left and bottom only
				if (val < 0)
				{
					return 0;
				}
				//maximize on right and top
				else if (val > myCanvas.ActualWidth - MinimumControlWidth / 2)
				{
					// Left is capped at ActualWidth - 20. Since gauges are at least 40 wide, at
					// least 20 px stay on the canvas.
					return myCanvas.ActualWidth - MinimumControlWidth / 2;
				}
				// unchanged only in case of valid position
				return val;
			}
			double GetYValueWithinLimits(DashboardControlShell shell, double val)
			{
				//minimize on left and bottom only
				//special case that the line graph must leave the header to the left
				if (shell.Mode == DashboardDataMode.LineGraph)
				{
					// Line graphs may go up to their caption height above the canvas, so the
					// caption can be pushed off the top edge.
					if (val < -shell.Caption.ActualHeight)
					{
						return -shell.Caption.ActualHeight;
					}
				}
				else if (val < 0)
				{
					return 0;
				}
				//maximize on right and top
				if (val > myCanvas.ActualHeight - MinimumControlHeight / 2)
				{
					// Same cap vertically: top never exceeds ActualHeight - 20.
					return myCanvas.ActualHeight - MinimumControlHeight / 2;
				}
				// unchanged only in case of valid position
				return val;
			}

			if (itemToMove != null)
			{
				Point p = (Point)(e.StylusDevice != null ?
								e.StylusDevice.GetPosition((Canvas)sender) : e.GetPosition((Canvas)sender));
				// diffX/diffY is the movement since the last event, because startPoint is reset at
				// the end. fullDiffX/fullDiffY is the cursor's offset from the gauge's top-left,
				// later shifted to the edge being dragged.
				double diffX = p.X - startPoint.X;
				double diffY = p.Y - startPoint.Y;
				double fullDiffX = p.X - Canvas.GetLeft(itemToMove);
				double fullDiffY = p.Y - Canvas.GetTop(itemToMove);

				// Cursor feedback
				if (itemToMove.CurrentResizeMode != null)
				{
					if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomLeft ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.TopRight)
					{
						Cursor = Cursors.SizeNESW;
					}
					else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomRight ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.TopLeft)
					{
						Cursor = Cursors.SizeNWSE;
					}
					else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Left ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Right)
					{
						Cursor = Cursors.SizeWE;
					}
					else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Top ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Bottom)
					{
						Cursor = Cursors.SizeNS;
					}
				}
				else
				{
					Cursor = Cursors.SizeAll;
				}
				// In the case of a resize, take the distance from the limit.
				if (itemToMove.CurrentResizeMode != null)
				{
					// By default the Bottom and Right so use these values

					if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomLeft ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomRight ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Bottom)
					{
						// Measured from the bottom edge instead. Example: top 100, height 80,
						// cursor y 190 gives 90 - 80 = 10, so the sign is positive and the gauge
						// grows.
						fullDiffY -= itemToMove.ActualHeight;
					}
					else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Left ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Right)
					{
						// Width only
						fullDiffY = 0;
					}

					if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.TopRight ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomRight ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Right)
					{
						fullDiffX -= itemToMove.ActualWidth;
					}
					else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Top ||
						itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Bottom)
					{
						// Height only
						fullDiffX = 0;
					}

					// If the mouse is right at the edge, don't count it.
					if (Math.Abs(fullDiffX) == 1)
					{
						fullDiffX = 0;
					}
					if (Math.Abs(fullDiffY) == 1)
					{
						fullDiffY = 0;
					}

					// Magnitudes only; the direction of every change comes from the sign of
					// fullDiffX/fullDiffY.
					diffX = Math.Abs(diffX);
					diffY = Math.Abs(diffY);
				}

				if (itemToMove.CurrentResizeMode == null)
				{
					Canvas.SetLeft(itemToMove, GetXValueWithinLimits(p.X - startOffsetToMovingControl.X));
					Canvas.SetTop(itemToMove, GetYValueWithinLimits(itemToMove, p.Y - startOffsetToMovingControl.Y));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomLeft)
				{
					// Example: height 80, moved 5 px with the cursor below the bottom edge, gives
					// 80 + 5 * 1 = 85.
					double h = itemToMove.Height + diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width - diffX * Math.Sign(fullDiffX);
					// Whichever axis the cursor is further from the edge on drives the aspect
					// ratio in SetHeightWidth.
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
					// Left moves by the same signed amount the width changes, so the right edge
					// stays fixed.
					Canvas.SetLeft(itemToMove, GetXValueWithinLimits(Canvas.GetLeft(itemToMove) + diffX * Math.Sign(fullDiffX)));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.BottomRight)
				{
					double h = itemToMove.Height + diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width + diffX * Math.Sign(fullDiffX);
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.TopRight)
				{
					double h = itemToMove.Height - diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width + diffX * Math.Sign(fullDiffX);
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
					Canvas.SetTop(itemToMove, GetYValueWithinLimits(itemToMove, Canvas.GetTop(itemToMove) + diffY * Math.Sign(fullDiffY)));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.TopLeft)
				{
					double h = itemToMove.Height - diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width - diffX * Math.Sign(fullDiffX);
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
					Canvas.SetLeft(itemToMove, GetXValueWithinLimits(Canvas.GetLeft(itemToMove) + diffX * Math.Sign(fullDiffX)));
					Canvas.SetTop(itemToMove, GetYValueWithinLimits(itemToMove, Canvas.GetTop(itemToMove) + diffY * Math.Sign(fullDiffY)));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Bottom)
				{
					double h = itemToMove.Height + diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width;
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Right)
				{
					double h = itemToMove.Height;
					double w = itemToMove.Width + diffX * Math.Sign(fullDiffX);
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Top)
				{
					double h = itemToMove.Height - diffY * Math.Sign(fullDiffY);
					double w = itemToMove.Width;
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
					Canvas.SetTop(itemToMove, GetYValueWithinLimits(itemToMove, Canvas.GetTop(itemToMove) + diffY * Math.Sign(fullDiffY)));
				}
				else if (itemToMove.CurrentResizeMode.Value == DashboardControlShell.ResizeMode.Left)
				{
					double h = itemToMove.Height;
					double w = itemToMove.Width - diffX * Math.Sign(fullDiffX);
					SetHeightWidth(itemToMove, w, h, Math.Abs(fullDiffX) > Math.Abs(fullDiffY));
					Canvas.SetLeft(itemToMove, GetXValueWithinLimits(Canvas.GetLeft(itemToMove) + diffX * Math.Sign(fullDiffX)));

				}

				// Reset so the next event measures only its own movement.
				startPoint = p;
			}
		}

		/// <summary>
		/// Each side is first raised to at least 40. For gauges that keep an aspect ratio, the
		/// dominant axis then sets the other side, with the caption height kept outside the ratio.
		/// </summary>
		private void SetHeightWidth(DashboardControlShell cntl, double desiredwidth, double desiredheight, bool changedMainlyByWidth)
		{
			if (desiredheight < MinimumControlHeight)
			{
				desiredheight = MinimumControlHeight;
			}
			if (desiredwidth < MinimumControlWidth)
			{
				desiredwidth = MinimumControlWidth;
			}
			// If the gauge must preserve the aspect ratio - e.g. a speed gauge - it must stay a certain size for the controls to display correctly.
			// We therefore take, as the driver, the one with the greater movement and use that instead of the other.
			// If a height decreases, the width might be smaller than the calculated width, so it must be limited to the height.
			// This might mean that the mouse then goes away from the corner of shell.
			if (((IDashboardControl)cntl.DashboardControl).PreserveAspectRatio)
			{
				IDashboardControl myrControl = (IDashboardControl)cntl.DashboardControl;
				if (changedMainlyByWidth)
				{
					// Example: DefaultHeight 100, DefaultConstantWidth 200 and width 300 give a
					// body height of 150, before the caption is added.
					desiredheight = desiredwidth * myrControl.DefaultHeight / myrControl.DefaultConstantWidth;//apply our aspect ratio
																											   //identify the effect of caption in height in the end result. we don't want that.
																											   //to this purpose we know how height is computed from caption height:
					double newFontsize = (double)new HeightRatioToFontSizeConverter().Convert(desiredheight, null, null, null);
					// The caption is measured bold in the panel's font at the size the converter
					// gives for this height, at 1 pixel per DIP.
					double wantedcaption = new FormattedText(myrControl.DataType.Caption, System.Globalization.CultureInfo.CurrentCulture,
																FlowDirection.LeftToRight,
																new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch),
																 newFontsize, Brushes.Black, 1).Height;
					desiredheight += wantedcaption;
				}
				else
				{
					double newFontsize = (double)new HeightRatioToFontSizeConverter().Convert(desiredheight, null, null, null);
					double wantedcaption = new FormattedText(myrControl.DataType.Caption, System.Globalization.CultureInfo.CurrentCulture,
																FlowDirection.LeftToRight,
																new Typeface(FontFamily, FontStyle, FontWeights.Bold, FontStretch),
																 newFontsize, Brushes.Black, 1).Height;
					// The caption height is taken off before applying the ratio, so only the body
					// sets the width.
					desiredwidth = (desiredheight - wantedcaption) * myrControl.DefaultConstantWidth / myrControl.DefaultHeight;//apply our aspect ratio
				}
			}
			cntl.Width = desiredwidth;
			cntl.Height = desiredheight;
		}

		/// <summary>
		/// Handles the MouseUp event of the MyCanvas control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs"/> instance containing the event data.</param>
		private void MyCanvas_OnMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (itemToMove != null)
			{
				if (itemToMove.CurrentResizeMode == null)
				{
					if (e != null)
					{
						Point p = e.StylusDevice != null ? e.StylusDevice.GetPosition((Canvas)sender) : e.GetPosition((Canvas)sender);
						// Snaps only if the cursor moved since mouse down, so a plain click
						// doesn't shift an unaligned gauge.
						if (p.X != mousedowntPoint.X || p.Y != mousedowntPoint.Y)
							SnapTopLeftToGrid(itemToMove);
					}
				}
				else
				{
					SnapToGridInResizingDirection(itemToMove);
				}

				// Resize mode is cleared before BuildLayout, and itemToMove after it, so the drag
				// ends with the final position recorded.
				itemToMove.CurrentResizeMode = null;
				BuildLayout();
				itemToMove = null;
				Cursor = Cursors.Arrow;
			}
			Mouse.Capture(null);
		}

		/// <summary>
		/// Scales the size of the canvas resize.
		/// </summary>
		private void MyCanvas_OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			lock (locker)
			{
				if (e.NewSize.Height != 0 && e.NewSize.Width != 0)
				{
					// On the first non-zero size, shells are placed from their stored values.
					// Later resizes rewrite Layout, except right after the window moved or
					// resized.
					if (justLoaded)
					{
						justLoaded = false;
						// Needs to run when the canvas has a height and width.
						if (myCanvas.Children != null)
						{
							foreach (UIElement element in myCanvas.Children)
							{
								DashboardControlShell control = element as DashboardControlShell;
								if (control != null)
								{
									InitialiseSize(control);
								}
							}
						}
					}
					else if (myCanvas.Children != null && !windowSizeChanged)
					{
						BuildLayout();
					}
				}
			}
			// Cleared after every canvas size change, even a zero one, so each window move or
			// resize holds back only the next rebuild.
			windowSizeChanged = false;
		}

		/// <summary>
		/// Myapphittestresults the specified result.
		/// </summary>
		/// <param name="result">The result.</param>
		/// <returns></returns>
		private HitTestResultBehavior MyHitTestResult(HitTestResult result)
		{
			ToggleButton button = result.VisualHit.FindVisualParent<ToggleButton>();
			if (button != null)
			{
				elementHit = null;
				return HitTestResultBehavior.Stop;
			}

			DashboardControlShell control = result.VisualHit.FindVisualParent<DashboardControlShell>();
			if (control != null)
			{
				elementHit = control;
				return HitTestResultBehavior.Stop;
			}

			// Continue passes on to the next visual under the point until a shell or button is
			// found.
			return HitTestResultBehavior.Continue;
		}

		/// <summary>
		/// Builds the lay out on demand.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private bool CanBuildLayoutOnDemand(object parameter)
		{
			return true;
		}

		private void BuildLayoutOnDemand(object parameter)
		{
			BuildLayout();
		}

		/// <summary>
		/// Refreshes the units.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void RefreshUnits(object parameter)
		{
			if (DashBoardDataTypes != null)
			{
				// Refresh the text of all gauges to pin up to date information.
				foreach (DashboardDataType dataType in DashBoardDataTypes)
				{
					dataType.RefreshCaption();
				}
				// or the control can refresh its own unit information.
				if (myCanvas.Children != null)
				{
					foreach (UIElement element in myCanvas.Children)
					{
						DashboardControlShell control = element as DashboardControlShell;
						if (control != null)
						{
							IDashboardControl ctrl = control.DashboardControl as IDashboardControl;
							if (ctrl != null)
							{
								ctrl.UnitChanged();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Initialises the size.
		/// </summary>
		private void InitialiseSize(DashboardControlShell control)
		{
			// Nothing is placed until the canvas size is a number and the shell holds a control.
			if (!double.IsNaN(myCanvas.ActualWidth) && !double.IsNaN(myCanvas.ActualHeight) && control.DashboardControl != null)
			{
				// If we are a phone, the screen may be (is) very small
				// A standard top line doesn't work. We use the size until we've been through first
				// once we've initialised height and widths, don't do it again as then initial... no longer correct - change system to flag.
				// Minimum width and height of canvas being 100. If less than this, the boxes can be seen to flow into each other.

				double maxWidth = Math.Max(myCanvas.ActualWidth, 100);
				double maxHeight = Math.Max(myCanvas.ActualHeight, 100);

				DashboardDataType dataType = ((IDashboardControl)control.DashboardControl).DataType;

				if (dataType != null)
				{
					// A non-zero initial ratio is turned into a stored value once, then zeroed so
					// later calls use the stored value. Example: ratio 0.25, canvas 600,
					// additional width 200 gives 0.25 * 800 = 200.
					if (dataType.InitialLeftRatio != 0)
					{
						dataType.AbsoluteLeft = dataType.InitialLeftRatio * (maxWidth + AdditionalSizeOfDashboard.Width);
						dataType.InitialLeftRatio = 0;
					}
					if (dataType.InitialTopRatio != 0)
					{
						dataType.AbsoluteTop = dataType.InitialTopRatio * (maxHeight + AdditionalSizeOfDashboard.Height);
						dataType.InitialTopRatio = 0;
					}

					// Stored values are divided by ScaleFactor. Example: 200 at ScaleFactor 2
					// places the gauge at 100.
					double actualLeft = dataType.AbsoluteLeft / ScaleFactor;
					double actualTop = dataType.AbsoluteTop / ScaleFactor;

					Canvas.SetLeft(control, actualLeft);
					Canvas.SetTop(control, actualTop);

					if (dataType.InitialHeightRatio != 0)
					{
						dataType.AbsoluteHeight = (maxHeight + AdditionalSizeOfDashboard.Height) * dataType.InitialHeightRatio;
						dataType.InitialHeightRatio = 0;
					}
					if (dataType.InitialWidthRatio != 0)
					{
						dataType.AbsoluteWidth = (maxWidth + AdditionalSizeOfDashboard.Width) * dataType.InitialWidthRatio;
						dataType.InitialWidthRatio = 0;
					}

					// Convert back to canvas scale
					double actualHeight = dataType.AbsoluteHeight / ScaleFactor;
					double actualWidth = dataType.AbsoluteWidth / ScaleFactor;

					double left = Canvas.GetLeft(control);
					// A negative stored position is pulled back to 0 here, line graphs included.
					if (left < 0)
					{
						left = 0;
					}
					double top = Canvas.GetTop(control);
					if (top < 0)
					{
						top = 0;
					}

					Canvas.SetLeft(control, left);
					Canvas.SetTop(control, top);
					// Width drives the aspect ratio when restoring.
					SetHeightWidth(control, actualWidth, actualHeight, true);
				}
			}
		}

		/// <summary>
		/// Sends the data.
		/// </summary>
		/// <param name="parameter">The parameter.</param>
		private void SendData(object parameter)
		{
			void PassToCorrectGauge(DashboardControlShell dashboardControlShell, IDashboardControl control, DashBoardDataEventArgs args)
			{
				// This caused a problem when we've copied an existing gauge, as the type is the same for both gauges and it renders on both.
				if (control.DataType != null)
				{
					// A key matches when either group id is 1 or less, or both groups are equal.
					// The validity check uses 0 as its wildcard, not 1. A line graph also matches
					// through any MultiChannelSelection entry with the same key and group rule.
					if (((control.DataType.Key == args.Key) && ((control.DataType.GroupId <= 1) || (args.GroupId <= 1) || (control.DataType.GroupId == args.GroupId)))
						|| (((control.DataType.Mode == DashboardDataMode.LineGraph) &&
						(control.DataType.MultiChannelSelection != null) &&
						(control.DataType.MultiChannelSelection.Any(n => n.ChannelKey == args.Key &&
						((n.GroupId <= 1) || (args.GroupId <= 1) || (n.GroupId == args.GroupId))))
						)))
					{
						dashboardControlShell.SetValue(isOnline, args, args.Values);
					}
				}
			}
			// Accepts a list of items or a single item; anything else is ignored.
			List<IDashboardData> datas = parameter as List<IDashboardData>;

			// multiple or single?
			if (datas == null)
			{
				IDashboardData data = parameter as IDashboardData;

				if (data != null)
				{
					datas = new List<IDashboardData>();
					datas.Add(data);
				}
			}
			if (datas != null)
			{
				// Get the gauges to temporarily store data.
				bool ignoreStreamed = true;
				bool isMulti = false;
				for (int dataToPass = 0; dataToPass < datas.Count; dataToPass++)
				{
					DashBoardDataEventArgsCollection argsCollection = datas[dataToPass] as DashBoardDataEventArgsCollection;
					isMulti = argsCollection != null;
					if (!isMulti)
					{
						// A list item that is neither a collection nor DashBoardDataEventArgs
						// becomes a null entry in this one-item collection.
						argsCollection = new DashBoardDataEventArgsCollection() { datas[dataToPass] as DashBoardDataEventArgs };
					}

					// There can be multiple sets of information e.g. if we switch between two or more channel groups.
					for (int toPass = 0; toPass < argsCollection.Count; toPass++)
					{
						DashBoardDataEventArgs args = argsCollection[toPass];

						// Only the newest args per UniqueKey are kept. They refill shells added
						// later or switched mode. Nothing in this class removes entries.
						if (lastReceivedData.ContainsKey(args.UniqueKey))
						{
							lastReceivedData[args.UniqueKey] = args;
						}
						else
						{
							lastReceivedData.Add(args.UniqueKey, args);
						}

						// There can be a problem that we are getting too much data for line graphs.
						// Line graphs need to receive every bit.
						// Line graphs have in the key the channels selected in them, so we need a special check for line graphs.
						// Other gauge types won't include an in their key e.g. speed gauge would come in as Key.g and key.group - one of these would never match.
						// We will ignore streaming for now where we are passing multiple bits.

						if (myCanvas.Children != null)
						{
							foreach (UIElement element in myCanvas.Children)
							{
								DashboardControlShell shell = element as DashboardControlShell;
								if (shell != null)
								{
									IDashboardControl control = shell.DashboardControl as IDashboardControl;
									if (control != null)
									{
										if (control.DataType.Mode == DashboardDataMode.LineGraph || control.DataType.Mode == DashboardDataMode.Location)
										{
											PassToCorrectGauge(shell, control, args);
										}
										else
										{
											if (!isMulti | ignoreStreamed)
											{
												PassToCorrectGauge(shell, control, args);
											}
										}
									}
								}
							}
						}
					}
					if (isMulti)
					{
						ignoreStreamed = false;
					}
				}
			}
		}

		private void SnapTopLeftToGrid(DashboardControlShell shell)
		{
			double currentLeft = Canvas.GetLeft(shell);
			// If the gauge overhangs the right edge by less than a grid step, its right edge is
			// aligned to the canvas instead. Example: canvas 505, width 100, left 410: right 510 >
			// 505 and 410 - 10 + 100 + 1 = 501 < 505, so left becomes 405.
			double snappedToRightLeft = Math.Round(myCanvas.ActualWidth - shell.ActualWidth);
			double left;
			// this snapping to right edge is to prevent a problem when a control was placed so close to the right edge
			//but not on it and seemed to disappear
			if (currentLeft != snappedToRightLeft && Math.Round(currentLeft + shell.ActualWidth) > Math.Round(myCanvas.ActualWidth) &&
				Math.Round(currentLeft - GridUnitWidth + shell.ActualWidth) + 1 < Math.Round(myCanvas.ActualWidth))

			{
				left = snappedToRightLeft;
			}
			else
			{
				// Math.Round rounds halves to even, so left 25 snaps to 20 and 35 to 40.
				left = Math.Round(currentLeft / GridUnitWidth) * GridUnitWidth;
			}

			double currentTop = Canvas.GetTop(shell);
			double snappedToBottomTop = Math.Round(myCanvas.ActualHeight - shell.ActualHeight);
			double top;
			// this snapping to bottom edge is to prevent a problem when a control was placed so close to the bottom edge
			//but not on it and seemed to disappear
			if (currentTop != snappedToBottomTop && Math.Round(currentTop + shell.ActualHeight) > Math.Round(myCanvas.ActualHeight)
													&& Math.Round(currentTop - GridUnitHeight + shell.ActualHeight) + 1 < Math.Round(myCanvas.ActualHeight))
			{
				top = snappedToBottomTop;
			}
			else
			{
				// Same rounding as left; top 43 snaps to 40.
				top = Math.Round(currentTop / GridUnitHeight) * GridUnitHeight;
			}

			Canvas.SetLeft(shell, left);
			Canvas.SetTop(shell, top);
		}

		private void SnapToGridInResizingDirection(DashboardControlShell shell)
		{
			if (shell.CurrentResizeMode == DashboardControlShell.ResizeMode.Left ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.BottomLeft ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.TopLeft)
			{
				double left = Math.Round(Canvas.GetLeft(shell) / GridUnitWidth) * GridUnitWidth;
				Canvas.SetLeft(shell, left);
			}

			if (shell.CurrentResizeMode == DashboardControlShell.ResizeMode.Top ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.TopRight ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.TopLeft)
			{
				double top = Math.Round(Canvas.GetTop(shell) / GridUnitHeight) * GridUnitHeight;
				Canvas.SetTop(shell, top);
			}

			if (shell.CurrentResizeMode == DashboardControlShell.ResizeMode.Right ||
			shell.CurrentResizeMode == DashboardControlShell.ResizeMode.TopRight ||
			shell.CurrentResizeMode == DashboardControlShell.ResizeMode.BottomRight)
			{
				// Right edges snap to grid lines at multiples of 10 plus 1. Example: left 20,
				// width 93 gives round(11.2) * 10 + 1 = 111, so the width becomes 91.
				double desiredRight = Math.Round((Canvas.GetLeft(shell) + shell.ActualWidth - 1) / GridUnitWidth) * GridUnitWidth + 1;
				//the extra rule to snap to last line of canvas has been added to make snap to grid work in a better way
				if (desiredRight > myCanvas.ActualWidth && (desiredRight - GridUnitWidth) < myCanvas.ActualWidth)
				{
					// An edge past the canvas by less than a grid step goes to the canvas edge.
					// Example: canvas 505, left 400, width 108 gives 511, which becomes 505.
					desiredRight = myCanvas.ActualWidth;
				}
				double desiredWidth = desiredRight - Canvas.GetLeft(shell);
				// Width drives aspect-ratio gauges here; the bottom snap below lets height drive.
				SetHeightWidth(shell, desiredWidth, shell.ActualHeight, true);
			}

			if (shell.CurrentResizeMode == DashboardControlShell.ResizeMode.Bottom ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.BottomRight ||
				shell.CurrentResizeMode == DashboardControlShell.ResizeMode.BottomLeft)
			{
				// Same grid-plus-one rule as the right edge, but with no canvas-edge exception.
				double desiredBottom = Math.Round((Canvas.GetTop(shell) + shell.ActualHeight - 1) / GridUnitHeight) * GridUnitHeight + 1;
				double desiredHeight = desiredBottom - Canvas.GetTop(shell);
				SetHeightWidth(shell, shell.ActualWidth, desiredHeight, false);
			}
			// Raised once, after every snapped side has been set.
			shell.GaugeSizeChangeFinished();
		}

		/// <summary>
		/// Sets the layout.
		/// </summary>
		void SetLayout()
		{
			// Before Loaded, the parse is deferred. The Loaded handler runs it once panelLoaded is
			// true.
			if (!panelLoaded)
			{
				setLayoutPending = true;
				return;
			}
			// Old shells are removed directly here, because binding the new collection only sends
			// added items.
			myCanvas.Children.Clear();
			ObservableCollection<DashboardDataType> layoutDataTypes = new ObservableCollection<DashboardDataType>();
			if (!string.IsNullOrEmpty(Layout))
			{
				string[] entries = Layout.Split(new string[] { LayoutControlSeperator }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string entry in entries)
				{
					DataContractSerializer dataContractSerializer = new DataContractSerializer(typeof(DashboardDataType),
						new List<Type> { typeof(SolidColorBrush), typeof(MatrixTransform) });
					using (XmlReader reader = XmlReader.Create(new StringReader(entry)))
					{
						DashboardDataType dataType = dataContractSerializer.ReadObject(reader) as DashboardDataType;
						layoutDataTypes.Add(dataType);
					}
				}
			}
			// Don't need to add them if we're already on the list
			DashBoardDataTypes = layoutDataTypes;
		}

		private void ShellOnModeChanged(object sender, EventArgs eventArgs)
		{
			DashboardControlShell shell = (DashboardControlShell)sender;

			InitialiseSize(shell);

			if (((IDashboardControl)shell.DashboardControl).PreserveAspectRatio)
			{
				SetHeightWidth(shell, shell.ActualWidth, shell.ActualHeight, true);
			}

			// Stored sizes are zeroed on a real mode change. BuildLayout below writes the measured
			// size back if the shell has one.
			if (eventArgs != null)
			{
				shell.DataType.AbsoluteHeight = 0;
				shell.DataType.AbsoluteWidth = 0;
			}
			// Last data is replayed only if the gauge's own key has data. Multi-channel keys are
			// only checked inside that case.
			if (lastReceivedData.ContainsKey(shell.DataType.UniqueKey))
			{
				DashBoardDataEventArgs args = lastReceivedData[shell.DataType.UniqueKey];
				shell.SetValue(isOnline, args, args.Values);

				if (shell.DataType.MultiChannelSelection != null)
				{
					foreach (GaugeChannelSelection gc in shell.DataType.MultiChannelSelection)
					{
						if (lastReceivedData.ContainsKey(gc.UniqueKey))
						{
							args = lastReceivedData[gc.UniqueKey];
							shell.SetValue(isOnline, args, args.Values);
						}
					}
				}
			}
			BuildLayout();
		}

		/// <summary>
		/// Uns the select.
		/// </summary>
		/// <param name="param">The param.</param>
		private void UnSelect(object param)
		{
			// Don't unselect or remove any gauge selection if a mouse event happens on/inside the canvas. Mainly for gauge removal, but it's also in-keeping
			// with normal selection operations.
			if (param is MouseEventArgs && this.HitTest((MouseEventArgs)param))
			{
				return;
			}

			// Ends any drag in progress so later mouse moves don't move a gauge.
			itemToMove = null;
			if (myCanvas.Children != null)
			{
				foreach (UIElement element in myCanvas.Children)
				{
					DashboardControlShell control = element as DashboardControlShell;
					if (control != null)
					{
						control.IsSelected = false;
						control.ShowBoundary = false;
					}
				}
			}
		}

		private void dashboardControlShell_Loaded(object sender, RoutedEventArgs e)
		{
			// The controls aren't properly laid out at the point we add them to the parent canvas / earlier.
			// So they may get added in the wrong place. The recalculation of layout puts them into the correct place.
			((DashboardControlShell)sender).Loaded -= dashboardControlShell_Loaded;
			BuildLayout();
		}
	}
}
