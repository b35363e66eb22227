/*
 * Builds a settings window for one dashboard control at run time, as a two-column grid of caption
 * and editor rows. Each editor is bound two-way to a property of that control, so edits reach the
 * control while the dialog is open. BuildControls first snapshots the control's DataType editables
 * and each setting parameter. Cancel rolls those snapshots back, and OK commits them before
 * calling SettingsCommited. Rows for the DataType come first (smoothing, decimal places, alerts),
 * then one row per setting parameter, with the editor chosen by the parameter's property type. The
 * window height is estimated as rows are added, from margins, measured caption text and fixed
 * amounts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interactivity;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Utilities;
using Melmevo.WPF.Utilities;
using MessageBox = System.Windows.MessageBox;
using ListBox = System.Windows.Controls.ListBox;
using Color = System.Windows.Media.Color;
using Button = System.Windows.Controls.Button;
using ColorDialog = System.Windows.Forms.ColorDialog;
using Image = System.Windows.Controls.Image;
using System.Windows.Media.Imaging;

namespace Melmevo.WPF.Controls
{
    public partial class SettingDialog : Window
    {
        /// <summary>
        /// Every binding in the dialog uses this as its Source, and the OK and Cancel handlers
        /// commit or roll back through it and its DataType.
        /// </summary>
        private readonly IDashboardControl control;
        /// <summary>
        /// Read once from control.SettingParameters in the constructor and may be null, in which
        /// case no parameter rows are built and OK and Cancel skip the per-parameter commit and
        /// rollback.
        /// </summary>
        private readonly List<SettingParameter> parameters;

        /// <summary>
        /// These editor fields are set only when their rows are built, so they stay null when the
        /// DataType is null or its conditions skip that row.
        /// </summary>
        private ComboBox alertConditions;
        private NumericSpinner alertValue;
        private NumericSpinner alertValue2;
        private NumericSpinner smoothLevel;
        private NumericSpinner decimalPlacesCtl;

        /// <summary>
        /// Chains NullOrEmptyToBoolConverter into BoolToVisibilityConverter, so the visibility of
        /// the second alert value row follows whether AlertValue2Caption is null or empty.
        /// </summary>
        private ValueConverterGroup nullOrEmptyToVisibilityConverter;

        public SettingDialog(IDashboardControl control)
        {
            this.control = control;
            this.parameters = control.SettingParameters;
            // The converter group is filled before BuildControls runs because the second alert row
            // binds through it.
            this.nullOrEmptyToVisibilityConverter = new ValueConverterGroup();
            this.nullOrEmptyToVisibilityConverter.Converters.Add(new NullOrEmptyToBoolConverter());
            this.nullOrEmptyToVisibilityConverter.Converters.Add(new BoolToVisibilityConverter());
            // InitializeComponent creates editGrid from the XAML, so it must run before
            // BuildControls adds rows and columns to that grid.
            InitializeComponent();
            BuildControls();
        }

        /// <summary>
        /// Each row adds an Auto-height RowDefinition, a caption StackPanel in column 0 and an
        /// editor in column 1. rowCount holds the index of the next row to fill, and totalHeight
        /// collects an estimate that becomes the window Height at the end.
        /// </summary>
        private void BuildControls()
        {
            // The height estimate starts from the grid's own top and bottom margins.
            var totalHeight = editGrid.Margin.Top + editGrid.Margin.Bottom;
            // Both columns are Auto-sized, so the caption column takes the width of its widest
            // caption and the editor column the width of its widest editor.
            editGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            totalHeight += 26; //Standard button height
            totalHeight += 20; //Button top and bottom margins
            editGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var rowCount = 0;

            #region Initialise Base control

            // With no DataType, only the setting parameter rows are built, and OK and Cancel skip
            // the DataType commit and rollback.
            if (control.DataType != null)
            {
                #region Clone Original Values

                // The snapshot is taken before any two-way binding exists, so RollBack in Cancel
                // can restore the values as they were when the dialog opened.
                control.DataType.TakeSnapShotOfEditables();

                #endregion

                #region Smoothing

                // The smoothing row appears only when the data type reports that smoothing can be
                // applied.
                if (control.DataType.CanApplySmoothing)
                {
                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var nameTextBlock = new TextBlock
                    {
                        Text = Properties.Resources.SmoothingLevel,
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    nameStackPanel.Children.Add(nameTextBlock);
                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    // Precision 0 and Minimum 0 limit input to whole numbers from zero upward. No
                    // Maximum is set here.
                    smoothLevel = new NumericSpinner()
                    {
                        Precision = 0,
                        Minimum = 0,
                        Margin = new Thickness(10, 5, 5, 5),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    // With LostFocus, the value is written to DataType.SmoothLevel only when the
                    // spinner loses focus. ValidatesOnDataErrors surfaces the source's data-error
                    // messages on the spinner.
                    var smoothLevelBinding = new Binding("DataType.SmoothLevel")
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    smoothLevel.SetBinding(NumericSpinner.ValueProperty, smoothLevelBinding);
                    Grid.SetColumn(smoothLevel, 1);
                    Grid.SetRow(smoothLevel, rowCount);

                    editGrid.Children.Add(nameStackPanel);
                    editGrid.Children.Add(smoothLevel);

                    rowCount++;

                    // The row's share of the height is the caption's 5+5 margin, plus the
                    // caption's measured text height in its own font and culture, plus 10. For
                    // example, a caption 16 high adds 10 + 16 + 10 = 36.
                    totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                    totalHeight +=
                        new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface(
                                nameTextBlock.FontFamily,
                                nameTextBlock.FontStyle,
                                nameTextBlock.FontWeight,
                                nameTextBlock.FontStretch),
                            nameTextBlock.FontSize,
                            nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;

                    // This 10 matches the editor's top and bottom margins of 5 each from its
                    // Thickness(10, 5, 5, 5).
                    totalHeight += 10;
                }

                #endregion

                #region DecimalPlaces

                // The decimal places row appears only for values that are not whole numbers and
                // are shown in DisplayValue mode.
                if (!control.DataType.IsWholeNumber && control.DataType.Mode == DashboardDataMode.DisplayValue)
                {
                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var nameTextBlock = new TextBlock
                    {
                        Text = Properties.Resources.DecimalPlaces,
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    nameStackPanel.Children.Add(nameTextBlock);
                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    // This spinner is limited to whole numbers from 0 to 10.
                    decimalPlacesCtl = new NumericSpinner()
                    {
                        Precision = 0,
                        Minimum = 0,
                        Maximum = 10,
                        Margin = new Thickness(10, 5, 5, 5),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    var decimalPlacesBinding = new Binding("DataType.DecimalPlaces")
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    decimalPlacesCtl.SetBinding(NumericSpinner.ValueProperty, decimalPlacesBinding);
                    Grid.SetColumn(decimalPlacesCtl, 1);
                    Grid.SetRow(decimalPlacesCtl, rowCount);

                    editGrid.Children.Add(nameStackPanel);
                    editGrid.Children.Add(decimalPlacesCtl);

                    rowCount++;

                    totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                    totalHeight +=
                        new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface(
                                nameTextBlock.FontFamily,
                                nameTextBlock.FontStyle,
                                nameTextBlock.FontWeight,
                                nameTextBlock.FontStretch),
                            nameTextBlock.FontSize,
                            nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;

                    totalHeight += 10;
                }

                #endregion

                #region Alerts

                // Builds three rows (condition, first value, second value), except for data types
                // that hold a UTC time or a location.
                if (!control.DataType.IsUtcTime && !control.DataType.IsLocation)
                {
                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var nameTextBlock = new TextBlock
                    {
                        Text = Properties.Resources.AlertCondition,
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    nameStackPanel.Children.Add(nameTextBlock);
                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    // ItemsSource maps each AlertCondition value to its localised text.
                    // DisplayMemberPath "Value" shows that text, and SelectedValuePath "Key" makes
                    // SelectedValue the enum value itself, which is what the binding writes to
                    // DataType.AlertCondition.
                    alertConditions = new ComboBox
                    {
                        DisplayMemberPath = "Value",
                        SelectedValuePath = "Key",
                        ItemsSource = Enum.GetValues(typeof(AlertCondition)).Cast<AlertCondition>().ToDictionary(c => c, d => d.LocalisedString(false))
                    };
                    var alertConditionBinding = new Binding("DataType.AlertCondition")
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    // The binding goes to SelectedValue, not SelectedItem, so the source receives
                    // an AlertCondition rather than a dictionary entry.
                    alertConditions.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedValueProperty, alertConditionBinding);
                    alertConditions.Margin = new Thickness(10, 5, 5, 5);
                    alertConditions.VerticalAlignment = VerticalAlignment.Center;
                    Grid.SetColumn(alertConditions, 1);
                    Grid.SetRow(alertConditions, rowCount);
                    editGrid.Children.Add(nameStackPanel);
                    editGrid.Children.Add(alertConditions);

                    rowCount++;

                    totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                    totalHeight +=
                        new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface(
                                nameTextBlock.FontFamily,
                                nameTextBlock.FontStyle,
                                nameTextBlock.FontWeight,
                                nameTextBlock.FontStretch),
                            nameTextBlock.FontSize,
                            nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;

                    totalHeight += 10;


                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    // No Text is set here because the caption is bound to
                    // DataType.AlertValueCaption just below.
                    nameTextBlock = new TextBlock
                    {
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;

                    // The binding is OneWay, so the caption follows whatever the DataType reports
                    // and is never written back.
                    var resultTextBinding = new Binding("DataType.AlertValueCaption")
                    {
                        Source = control,
                        Mode = BindingMode.OneWay
                    };
                    nameTextBlock.SetBinding(TextBlock.TextProperty, resultTextBinding);

                    nameStackPanel.Children.Add(nameTextBlock);
                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    // No Precision, Minimum or Maximum is set on either alert spinner, so the
                    // NumericSpinner defaults apply.
                    alertValue = new NumericSpinner
                    {
                        Margin = new Thickness(10, 5, 5, 5),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    var alertValueBinding = new Binding("DataType.AlertValue")
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    alertValue.SetBinding(NumericSpinner.ValueProperty, alertValueBinding);

                    Grid.SetColumn(alertValue, 1);
                    Grid.SetRow(alertValue, rowCount);
                    editGrid.Children.Add(nameStackPanel);
                    editGrid.Children.Add(alertValue);

                    rowCount++;

                    // The height is measured from the caption's text as it stands when this line
                    // runs.
                    totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                    totalHeight +=
                        new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface(
                                nameTextBlock.FontFamily,
                                nameTextBlock.FontStyle,
                                nameTextBlock.FontWeight,
                                nameTextBlock.FontStretch),
                            nameTextBlock.FontSize,
                            nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;

                    totalHeight += 10;

                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    nameTextBlock = new TextBlock
                    {
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    var result2TextBinding = new Binding("DataType.AlertValue2Caption")
                    {
                        Source = control,
                        Mode = BindingMode.OneWay
                    };
                    nameTextBlock.SetBinding(TextBlock.TextProperty, result2TextBinding);
                    // The caption and the second spinner share this one binding instance, so they
                    // are shown or hidden together, based on the same AlertValue2Caption value.
                    var result2TextVisibilityBinding = new Binding("DataType.AlertValue2Caption")
                    {
                        Source = control,
                        Mode = BindingMode.OneWay,
                        Converter = nullOrEmptyToVisibilityConverter
                    };
                    nameTextBlock.SetBinding(VisibilityProperty, result2TextVisibilityBinding);

                    nameStackPanel.Children.Add(nameTextBlock);
                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    alertValue2 = new NumericSpinner
                    {
                        Margin = new Thickness(10, 5, 5, 5),
                        VerticalAlignment = VerticalAlignment.Center
                    };
                    var alertValue2Binding = new Binding("DataType.AlertValue2")
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true,
                        UpdateSourceTrigger = UpdateSourceTrigger.LostFocus
                    };
                    alertValue2.SetBinding(NumericSpinner.ValueProperty, alertValue2Binding);
                    alertValue2.SetBinding(VisibilityProperty, result2TextVisibilityBinding);

                    Grid.SetColumn(alertValue2, 1);
                    Grid.SetRow(alertValue2, rowCount);
                    editGrid.Children.Add(nameStackPanel);
                    editGrid.Children.Add(alertValue2);

                    rowCount++;

                    // This row's height is added to the estimate whether or not the row ends up
                    // hidden.
                    totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                    totalHeight +=
                        new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                            new Typeface(
                                nameTextBlock.FontFamily,
                                nameTextBlock.FontStyle,
                                nameTextBlock.FontWeight,
                                nameTextBlock.FontStretch),
                            nameTextBlock.FontSize,
                            nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;

                    totalHeight += 10;
                }

                #endregion
            }

            #endregion

            #region Initialise Settable Parameters

            // Parameter rows are built after any DataType rows, continuing from the current
            // rowCount.
            if (parameters != null)
            {
                #region Clone Original Values

                // Every parameter is snapshotted against the control before any binding to it is
                // created, so each one's RollBack in Cancel restores the value it had on entry.
                foreach (SettingParameter parameter in parameters)
                {
                    parameter.TakeSnapShot(control);
                }

                #endregion

                #region Iterate Settable Parameters

                foreach (var settingParameter in parameters)
                {
                    // The RowDefinition is added before it is known whether the type gets an
                    // editor. When none is made, rowCount does not advance, so the next parameter
                    // reuses this row index and the extra Auto row stays empty.
                    editGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var nameStackPanel = new StackPanel { Orientation = Orientation.Horizontal };
                    var nameTextBlock = new TextBlock
                    {
                        Text = settingParameter.Caption,
                        FontWeight = FontWeights.Bold
                    };
                    nameTextBlock.Margin = new Thickness(5);
                    nameTextBlock.Foreground = SystemColors.InfoTextBrush;
                    nameTextBlock.VerticalAlignment = VerticalAlignment.Center;
                    nameStackPanel.Children.Add(nameTextBlock);

                    // A 16x16 info icon, taken from an assembly resource by relative pack URI, is
                    // added beside the caption only when there is help text, and it shows that
                    // text as its tooltip.
                    if (!string.IsNullOrEmpty(settingParameter.HelpMessage))
                    {
                        var image = new Image
                        {
                            Source =
                                new BitmapImage(new Uri("/Melmevo.WPF.Controls;component/DashboardPanel/Info24.png",
                                    UriKind.Relative))
                        };
                        image.ToolTip = settingParameter.HelpMessage;
                        image.Height = 16;
                        image.Width = 16;
                        image.Margin = new Thickness(2, 0, 0, 0);
                        nameStackPanel.Children.Add(image);
                    }

                    Grid.SetColumn(nameStackPanel, 0);
                    Grid.SetRow(nameStackPanel, rowCount);

                    FrameworkElement editControl = null;

                    // The path is the parameter's PropertyName relative to the control. Only the
                    // numeric branch changes the update trigger to LostFocus, so the other editors
                    // keep their target property's default trigger.
                    var parameterBinding = new Binding(settingParameter.PropertyName)
                    {
                        Source = control,
                        Mode = BindingMode.TwoWay,
                        ValidatesOnDataErrors = true
                    };

                    // This test comes before the plain string case, so a string parameter with a
                    // command gets a disabled, 150-wide text box plus a button running that
                    // command, and its value can't be typed in directly.
                    if (settingParameter.AttachedCommand != null && settingParameter.PropertyType == typeof(string))
                    {
                        var panel = new StackPanel
                        {
                            Orientation = Orientation.Horizontal
                        };

                        var textbox = new TextBox {IsEnabled = false};
                        textbox.Width = 150;
                        textbox.SetBinding(TextBox.TextProperty, parameterBinding);
                        var button = new Button {Margin = new Thickness(5, 0, 0, 0)};
                        button.Content = settingParameter.AttachedCommandCaption;
                        button.Command = settingParameter.AttachedCommand;
                        panel.Children.Add(textbox);
                        panel.Children.Add(button);
                        editControl = panel;
                    }
                    else if (settingParameter.PropertyType == typeof(System.Windows.Media.Brush))
                    {
                        // A brush parameter is shown as a non-focusable 16x16 swatch whose
                        // Background is bound two-way; clicking it opens the colour picker in
                        // bt_Click.
                        var button = new Button
                        {
                            Width = 16,
                            Height = 16,
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Focusable = false
                        };
                        button.SetBinding(BackgroundProperty, parameterBinding);
                        button.Click += bt_Click;
                        editControl = button;
                    }
                    else if (settingParameter.PropertyType == typeof(double) ||
                             settingParameter.PropertyType == typeof(decimal) || settingParameter.PropertyType == typeof(int))
                    {
                        // Double, decimal and int parameters share one NumericSpinner editor. Only
                        // these rows add an extra 10 to the height estimate.
                        editControl = new NumericSpinner();
                        parameterBinding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
                        ((NumericSpinner)editControl).SetBinding(NumericSpinner.ValueProperty, parameterBinding);
                        totalHeight += 10;

                        // A fixed MinValue takes precedence. Only when it is absent does
                        // MinValuePropertyName bind the minimum to another property of the
                        // control, so the limit can follow that property.
                        if (settingParameter.MinValue.HasValue)
                        {
                            ((NumericSpinner)editControl).Minimum = settingParameter.MinValue.Value;
                        }
                        else if (!string.IsNullOrEmpty(settingParameter.MinValuePropertyName))
                        {
                            var minValueBinding = new Binding(settingParameter.MinValuePropertyName) { Source = control };
                            editControl.SetBinding(NumericSpinner.MinimumProperty, minValueBinding);
                        }
                        // The validation messages are applied independently of how the limits were
                        // set.
                        if (!string.IsNullOrEmpty(settingParameter.MinValueValidationMessage))
                        {
                            ((NumericSpinner) editControl).MinimumValueValidationMessage =
                                settingParameter.MinValueValidationMessage;
                        }
                        // The maximum follows the same order: a fixed MaxValue first, then a
                        // binding to MaxValuePropertyName.
                        if (settingParameter.MaxValue.HasValue)
                        {
                            ((NumericSpinner)editControl).Maximum = settingParameter.MaxValue.Value;
                        }
                        else if (!string.IsNullOrEmpty(settingParameter.MaxValuePropertyName))
                        {
                            var maxValueBinding = new Binding(settingParameter.MaxValuePropertyName) { Source = control };
                            editControl.SetBinding(NumericSpinner.MaximumProperty, maxValueBinding);
                        }
                        if (!string.IsNullOrEmpty(settingParameter.MaxValueValidationMessage))
                        {
                            ((NumericSpinner)editControl).MaximumValueValidationMessage =
                                settingParameter.MaxValueValidationMessage;
                        }
                    }
                    else if (settingParameter.PropertyType == typeof(string))
                    {
                        // A plain string parameter gets an editable ValidatableEditableTextBlock,
                        // bound through EditableTextBlock.TextProperty.
                        editControl = new ValidatableEditableTextBlock();
                        ((ValidatableEditableTextBlock)editControl).IsEditable = true;
                        editControl.SetBinding(EditableTextBlock.TextProperty, parameterBinding);
                    }
                    else if (settingParameter.PropertyType == typeof(bool))
                    {
                        // A bool parameter gets a CheckBox bound to IsChecked.
                        editControl = new CheckBox();
                        editControl.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, parameterBinding);
                    }

                    // The enabled state can follow another property of the control. When
                    // IsEnableReversed is set, NegatingConverter inverts it, so the editor is
                    // enabled while that property is false.
                    if (!string.IsNullOrEmpty(settingParameter.IsEnabledPropertyName) && editControl != null)
                    {
                        var isEnabledBinding = new Binding(settingParameter.IsEnabledPropertyName) { Source = control };
                        if (settingParameter.IsEnableReversed)
                        {
                            isEnabledBinding.Converter = new NegatingConverter();
                        }
                        editControl.SetBinding(FrameworkElement.IsEnabledProperty, isEnabledBinding);
                    }

                    // Types with no matching branch leave editControl null, so neither the caption
                    // nor an editor is placed and nothing is added to the height.
                    if (editControl != null)
                    {
                        editControl.Margin = new Thickness(10, 5, 5, 5);
                        editControl.VerticalAlignment = VerticalAlignment.Center;
                        Grid.SetColumn(editControl, 1);
                        Grid.SetRow(editControl, rowCount);
                        editGrid.Children.Add(nameStackPanel);
                        editGrid.Children.Add(editControl);

                        // Unlike the DataType rows, these rows add no fixed 10 for editor margins;
                        // only numeric rows received one earlier.
                        totalHeight += (nameTextBlock.Margin.Top + nameTextBlock.Margin.Bottom);
                        totalHeight +=
                            new FormattedText(nameTextBlock.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                                new Typeface(
                                    nameTextBlock.FontFamily,
                                    nameTextBlock.FontStyle,
                                    nameTextBlock.FontWeight,
                                    nameTextBlock.FontStretch),
                                nameTextBlock.FontSize,
                                nameTextBlock.Foreground, DpiHelper.PixelsPerDip).Height;
                        rowCount++;
                    }
                }

                #endregion
            }

            #endregion

            // Adding 40 completes the estimate. Assigning Height here, after InitializeComponent,
            // replaces any height given in the XAML.
            totalHeight += 40;
            Height = totalHeight;
        }

        /// <summary>
        /// Shows a colour picker seeded with the swatch's current colour and, on OK, gives the
        /// button a new SolidColorBrush, which reaches the bound property through the TwoWay
        /// binding. It expects the bound brush to be a SolidColorBrush; the cast throws otherwise.
        /// </summary>
        private void bt_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            var brush = (SolidColorBrush)button.Background;
            var color = brush.Color;
            // The picker works with System.Drawing colours, so the WPF colour's A, R, G and B
            // bytes are copied across and copied back the same way.
            var drawingColor = System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
            var dialog = new ColorDialog { Color = drawingColor };
            // Only OK in the picker changes the swatch. Cancelling it leaves the background and
            // the bound value as they were.
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                button.Background = new SolidColorBrush(Color.FromArgb(dialog.Color.A, dialog.Color.R, dialog.Color.G, dialog.Color.B));
            }
        }

        /// <summary>
        /// The bindings have already written edits into the control, so Cancel restores the
        /// snapshots from BuildControls, the DataType first and then each parameter, before
        /// closing.
        /// </summary>
        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            if (control.DataType != null)
            {
                control.DataType.RollBack();
            }
            if (parameters != null)
            {
                foreach (SettingParameter parameter in parameters)
                {
                    parameter.RollBack(control);
                }
            }

            Close();
        }

        /// <summary>
        /// Commits the DataType and then each parameter. It then stores the parameter list on the
        /// DataType and notifies the control through SettingsCommited, so that call runs after all
        /// values are committed.
        /// </summary>
        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            if (control.DataType != null)
            {
                control.DataType.Commit();
            }
            if (parameters != null)
            {
                foreach (SettingParameter parameter in parameters)
                {
                    parameter.Commit(control);
                }
            }
            if (control.DataType != null)
            {
                // The same list the dialog edited, read from control.SettingParameters, is
                // assigned to the DataType's SettingParameters.
                control.DataType.SettingParameters = parameters;
            }

            control.SettingsCommited();
            Close();
        }
    }
}
