/*
 * Builds WPF data templates in code for rows of TestRunResultBase items and sorts those rows.
 * GridFirstColumnTemplateSelector lays out the leading cell by row kind. For an ordinary run that
 * is a checkbox, a heading arrow, the run label and a colour button. For footer rows it is a bold
 * heading with fewer controls. GridColumnTemplateSelector shows the property named by its
 * GridColumnInfo as centred text with "--" for null. RunComparer orders rows by the value
 * GetPropertyValue returns for a GridColumnInfo and keeps aggregate rows after ordinary runs. Each
 * SelectTemplate call builds a new template; nothing is cached between calls.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    /// <summary>
    /// Picks the leading-cell template from the item's footer flags. It tests the average footer
    /// first, then max, min, standard deviation and accuracy, then any other TestRunResultBase.
    /// Items of other types get null.
    /// </summary>
    public class GridFirstColumnTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The order of the checks matters: an item flagged as both average and max footer gets the
        /// average layout, because that test runs first.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Check if the item is null to prevent null reference
            if (item == null)
                return null;

            // The average footer row gets a checkbox, a bold heading and a colour button, but no
            // heading arrow. Its checkbox has no IsSelectable binding, so it stays enabled
            // whatever that property holds.
            if (item is TestRunResultBase && ((TestRunResultBase)item).IsAverageFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
                FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
                FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));

                // CheckBox bindings
                checkBox.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 2, 2, 2));
                // The CheckBox is centred vertically, and its left margin of 5 indents it from the
                // cell edge.
                checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                // TwoWay with PropertyChanged writes IsSelected back to the item as soon as the
                // box is ticked, not when focus leaves it.
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                button.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 0, 0));
                button.SetValue(UIElement.FocusableProperty, false);
                button.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                button.SetBinding(Control.BackgroundProperty, new Binding("LineColor")); // Set button color dynamically
                button.SetBinding(ButtonBase.CommandProperty, new Binding("ChangeColourCommand")); // Bind command
                // Width and height of 10 make the colour button a small square swatch filled with
                // the LineColor brush.
                button.SetValue(FrameworkElement.WidthProperty, 10.0);
                button.SetValue(FrameworkElement.HeightProperty, 10.0);
                button.SetValue(UIElement.VisibilityProperty, new Binding("IsSelected")
                {
                    Converter = new BoolToVisibilityConverter(),
                    ConverterParameter = Visibility.Hidden
                });

                // The heading text comes from HeaderTextForAggregateRow on the row item, in bold,
                // so footer rows stand apart from ordinary run labels.
                textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                textBlockFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 5, 0));
                textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding("HeaderTextForAggregateRow"));

                // Create a Style for the button
                Style buttonStyle = new Style(typeof(Button));

                // Set the control template to remove the focus rectangle
                ControlTemplate buttonTemplate = new ControlTemplate(typeof(Button));
                // The control template is a single Border, so the button draws only a black-edged
                // box filled with its own Background. The default button chrome, including the
                // focus visual, is not used.
                FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
                borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Black);
                // BorderThickness and Opacity are read from the templated Button, not set on the
                // Border. That lets the style triggers below, which set those properties on the
                // button, show through on the Border.
                borderFactory.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                borderFactory.SetBinding(Border.OpacityProperty, new Binding("Opacity")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                // Background also comes from the Button, and the Button's Background is bound to
                // the row's LineColor. That chain is how the swatch shows the line colour.
                borderFactory.SetBinding(Border.BackgroundProperty, new Binding("Background")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                // The Border is the whole visual tree of the button; it has no ContentPresenter,
                // so any content set on the button would not be shown.
                buttonTemplate.VisualTree = borderFactory;

                // Set the control template
                Setter templateSetter = new Setter(Control.TemplateProperty, buttonTemplate);
                // The Template setter goes into the style rather than straight onto the factory,
                // so the style's triggers and the template travel together on the button.
                buttonStyle.Setters.Add(templateSetter);

                // Add triggers for mouse over
                Trigger mouseOverTrigger = new Trigger
                {
                    Property = UIElement.IsMouseOverProperty,
                    Value = true
                };
                // On hover the swatch gets a 2-unit black border and drops to 70% opacity as
                // visual feedback.
                mouseOverTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(2)));
                mouseOverTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.7));

                // Add triggers for mouse leave
                Trigger mouseLeaveTrigger = new Trigger
                {
                    Property = UIElement.IsMouseOverProperty,
                    Value = false
                };
                mouseLeaveTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0))); // Reset to initial border thickness
                // Leaving the swatch restores full opacity, matching the zero-thickness reset
                // above.
                mouseLeaveTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 1.0));

                // Add triggers to the style
                buttonStyle.Triggers.Add(mouseOverTrigger);
                // Both triggers watch IsMouseOver with opposite values, so exactly one of them
                // applies at any time.
                buttonStyle.Triggers.Add(mouseLeaveTrigger);

                // Apply the style to the button
                button.SetValue(FrameworkElement.StyleProperty, buttonStyle);

                // Children are laid out left to right in the order they are appended below:
                // checkbox, heading, swatch.
                stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                // Append children to the stack panel
                stackPanel.AppendChild(checkBox);
                // The heading is appended second, between the checkbox and the swatch.
                stackPanel.AppendChild(textBlockFactory);
                stackPanel.AppendChild(button);

                // Add some spacing between columns
                stackPanel.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 5, 1));

                // Set the visual tree of the data template
                averageItemTemplate.VisualTree = stackPanel;

                return averageItemTemplate;
            }

            // Max, min, standard deviation and accuracy rows get only a bold heading, with no
            // checkbox or swatch. These rows therefore cannot be selected or recoloured from this
            // cell.
            if (item is TestRunResultBase && (((TestRunResultBase)item).IsMaxFooterRow ||
                                              ((TestRunResultBase)item).IsMinFooterRow ||
                                              ((TestRunResultBase)item).IsStdDevFooterRow ||
                                              ((TestRunResultBase)item).IsAccuracyFooterRow)) //Max, min, stddev and accuracy rows require a slightly different layout than the average row
            {
                DataTemplate averageItemTemplate = new DataTemplate();

                // The TextBlock alone is the template's visual tree, with no StackPanel around it.
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding("HeaderTextForAggregateRow"));
                averageTextFactory.SetValue(TextBlock.FontWeightProperty, FontWeights.Bold);
                // A left margin of 25 indents the heading, since these rows have no checkbox in
                // front of it.
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(25, 2, 5, 2));

                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }


            // Any other TestRunResultBase is treated as an ordinary run row. It gets the full
            // control set, including the heading arrow and an enabled state driven by
            // IsSelectable.
            if (item is TestRunResultBase)
            {
                DataTemplate itemTemplate = new DataTemplate();
                FrameworkElementFactory stackPanel = new FrameworkElementFactory(typeof(StackPanel));
                FrameworkElementFactory checkBox = new FrameworkElementFactory(typeof(CheckBox));
                FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
                FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
                FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));

                // CheckBox bindings
                checkBox.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 2, 2, 2));
                checkBox.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                checkBox.SetBinding(ToggleButton.IsCheckedProperty, new Binding("IsSelected")
                {
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
                // OneWay from IsSelectable greys the checkbox out when the item reports false.
                // IsSelected is still bound two-way, so code can still change it.
                checkBox.SetBinding(UIElement.IsEnabledProperty, new Binding("IsSelectable")
                {
                    Mode = BindingMode.OneWay
                });

                // Combined converter for Image visibility
                ValueConverterGroup converterGroup = new ValueConverterGroup();
                converterGroup.Converters.Add(new NullOrEmptyToBoolConverter());
                converterGroup.Converters.Add(new BoolToVisibilityConverter());

                // Image bindings
                BitmapImage bitmapImage = new BitmapImage(new Uri(@"..\Images\ArrowUp16.png", UriKind.Relative));
                image.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 0, 0));
                image.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                image.SetValue(FrameworkElement.WidthProperty, 10.0);
                image.SetValue(FrameworkElement.HeightProperty, 10.0);
                // Binding with an explicit Source and no path hands the bitmap itself to
                // Image.Source.
                image.SetBinding(Image.SourceProperty, new Binding { Source = bitmapImage });
                image.SetBinding(UIElement.VisibilityProperty, new Binding("Heading")
                {
                    Converter = converterGroup,
                    ConverterParameter = Visibility.Hidden
                });

                // Set render transform for image rotation
                RotateTransform rotateTransform = new RotateTransform { CenterX = 5, CenterY = 5 };
                // Angle follows Heading in degrees, clockwise in WPF. For example, a Heading of 90
                // turns the up arrow to point right, and 180 turns it to point down.
                BindingOperations.SetBinding(rotateTransform, RotateTransform.AngleProperty, new Binding("Heading"));
                image.SetValue(UIElement.RenderTransformProperty, rotateTransform);

                // TextBlock bindings
                textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 0, 0));
                // MinWidth 20 reserves room for short run labels, so the swatch after the label
                // does not shift left on rows with one-digit runs.
                textBlockFactory.SetValue(FrameworkElement.MinWidthProperty, 20.0);
                textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                // The run label shows the item's Run property, with no converter or format.
                textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding("Run"));

                // This swatch is configured exactly like the one in the average footer row. A
                // change to one is not applied to the other.
                button.SetValue(FrameworkElement.MarginProperty, new Thickness(5, 0, 0, 0));
                button.SetValue(UIElement.FocusableProperty, false);
                button.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                button.SetBinding(Control.BackgroundProperty, new Binding("LineColor")); // Set button color dynamically
                button.SetBinding(ButtonBase.CommandProperty, new Binding("ChangeColourCommand")); // Bind command
                button.SetValue(FrameworkElement.WidthProperty, 10.0);
                button.SetValue(FrameworkElement.HeightProperty, 10.0);
                button.SetValue(UIElement.VisibilityProperty, new Binding("IsSelected")
                {
                    Converter = new BoolToVisibilityConverter(),
                    ConverterParameter = Visibility.Hidden
                });

                // Create a Style for the button
                Style buttonStyle = new Style(typeof(Button));

                // Set the control template to remove the focus rectangle
                ControlTemplate buttonTemplate = new ControlTemplate(typeof(Button));
                // This is the same borderless button template as in the average footer branch,
                // again driven by the button's own BorderThickness, Opacity and Background.
                FrameworkElementFactory borderFactory = new FrameworkElementFactory(typeof(Border));
                borderFactory.SetValue(Border.BorderBrushProperty, Brushes.Black);
                borderFactory.SetBinding(Border.BorderThicknessProperty, new Binding("BorderThickness")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                borderFactory.SetBinding(Border.OpacityProperty, new Binding("Opacity")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                borderFactory.SetBinding(Border.BackgroundProperty, new Binding("Background")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
                });
                buttonTemplate.VisualTree = borderFactory;

                // Set the control template
                Setter templateSetter = new Setter(Control.TemplateProperty, buttonTemplate);
                buttonStyle.Setters.Add(templateSetter);

                // Add triggers for mouse over
                Trigger mouseOverTrigger = new Trigger
                {
                    Property = UIElement.IsMouseOverProperty,
                    Value = true
                };
                // Hover feedback matches the average footer row: a 2-unit border and 70% opacity.
                mouseOverTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(2)));
                mouseOverTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.7));

                // Add triggers for mouse leave
                Trigger mouseLeaveTrigger = new Trigger
                {
                    Property = UIElement.IsMouseOverProperty,
                    Value = false
                };
                mouseLeaveTrigger.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0))); // Reset to initial border thickness
                // Opacity returns to full when the pointer leaves, as in the average footer
                // branch.
                mouseLeaveTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 1.0));

                // Add triggers to the style
                buttonStyle.Triggers.Add(mouseOverTrigger);
                // These triggers belong to a style object built for this template only; each
                // SelectTemplate call creates a fresh style.
                buttonStyle.Triggers.Add(mouseLeaveTrigger);

                // Apply the style to the button
                button.SetValue(FrameworkElement.StyleProperty, buttonStyle);

                // Configure stack panel
                stackPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

                // Append children to the stack panel
                stackPanel.AppendChild(checkBox);
                // The heading arrow sits between the checkbox and the run label, which makes
                // ordinary rows one element wider than the average footer row.
                stackPanel.AppendChild(image);
                stackPanel.AppendChild(textBlockFactory);
                // The swatch is appended last, so it sits at the right end after the label's
                // reserved minimum width.
                stackPanel.AppendChild(button);

                // Add some spacing between columns
                stackPanel.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 5, 1));

                // Set the visual tree of the data template
                itemTemplate.VisualTree = stackPanel;

                return itemTemplate;

            }
            // Items that are not TestRunResultBase get no template from this selector.
            return null;
        }
    }

    /// <summary>
    /// Each instance serves one column and shows the property whose path is
    /// columnInfo.BindingPropertyName. All five footer branches and the final branch build
    /// identical TextBlock templates. Editing one branch therefore changes the look of that row
    /// kind only.
    /// </summary>
    public class GridColumnTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// This field is set once in the constructor. A null value here makes every SelectTemplate
        /// call on a non-null item throw when it reads BindingPropertyName.
        /// </summary>
        private GridColumnInfo columnInfo;

        public GridColumnTemplateSelector(GridColumnInfo columnInfo)
        {
            this.columnInfo = columnInfo;
        }

        /// <summary>
        /// The final branch has no type test, so any non-null item, whatever its type, gets the
        /// text template bound to the column's property.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Check if the item is null to prevent null reference
            if (item == null)
                return null;

            if (item is TestRunResultBase && ((TestRunResultBase)item).IsAverageFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

                // The path is resolved against the row item. TargetNullValue shows "--" when the
                // property value is null, for example a statistic with nothing to compute.
                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }

            if (item is TestRunResultBase && ((TestRunResultBase)item).IsMaxFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }

            if (item is TestRunResultBase && ((TestRunResultBase)item).IsMinFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }

            if (item is TestRunResultBase && ((TestRunResultBase)item).IsStdDevFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }

            if (item is TestRunResultBase && ((TestRunResultBase)item).IsAccuracyFooterRow)
            {
                DataTemplate averageItemTemplate = new DataTemplate();
                FrameworkElementFactory averageTextFactory = new FrameworkElementFactory(typeof(TextBlock));
                averageTextFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
                averageTextFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

                averageTextFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
                averageItemTemplate.VisualTree = averageTextFactory;

                return averageItemTemplate;
            }

            // Ordinary runs get centred text with 2 units of side margin, laid out the same as the
            // footer rows.
            DataTemplate itemTemplate = new DataTemplate();
            FrameworkElementFactory textBlockFactory = new FrameworkElementFactory(typeof(TextBlock));
            textBlockFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            textBlockFactory.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            textBlockFactory.SetValue(FrameworkElement.MarginProperty, new Thickness(2, 0, 2, 0));

            // The binding is as in the footer branches: the column's property, with "--" for a
            // null value.
            textBlockFactory.SetBinding(TextBlock.TextProperty, new Binding(columnInfo.BindingPropertyName) { TargetNullValue = "--" });
            itemTemplate.VisualTree = textBlockFactory;

            return itemTemplate;
        }

    }

    /// <summary>
    /// Sorts row items by one column in the direction given at construction. Footer rows are kept
    /// after ordinary rows in both directions.
    /// </summary>
    public class RunComparer : IComparer
    {
        /// <summary>
        /// This column and direction are fixed for the comparer's lifetime; a new sort needs a new
        /// RunComparer.
        /// </summary>
        private GridColumnInfo column;
        private ListSortDirection sortDirection;
        public RunComparer(GridColumnInfo column, ListSortDirection sortDirection)
        {
            this.column = column;
            this.sortDirection = sortDirection;
        }
        /// <summary>
        /// Returns negative, zero or positive per IComparer. Aggregate rows are checked before the
        /// direction is applied, which keeps them at the end whether sorting goes up or down.
        /// </summary>
        public int Compare(object x, object y)
        {
            TestRunResultBase testRunResultBase1 = x as TestRunResultBase;
            TestRunResultBase testRunResultBase2 = y as TestRunResultBase;

            if (testRunResultBase1 != null && testRunResultBase2 != null)
            {
                // Worked case: x is a footer and y is a run, so the method returns 1 and x sorts
                // after y. With the arguments swapped it returns -1, again placing the run first.
                if (testRunResultBase1.IsAggregateRow && !testRunResultBase2.IsAggregateRow)
                    return 1;
                else if (!testRunResultBase1.IsAggregateRow && testRunResultBase2.IsAggregateRow)
                    return -1;
                else if (testRunResultBase1.IsAggregateRow && testRunResultBase2.IsAggregateRow)
                    return 0;

                // GetPropertyValue's result is used only if it implements IComparable; otherwise
                // the cast yields null and the pair falls through to 0.
                IComparable comparable1 = testRunResultBase1.GetPropertyValue(column) as IComparable;
                IComparable comparable2 = testRunResultBase2.GetPropertyValue(column) as IComparable;

                // If either value is null or not comparable, the method returns 0 and treats the
                // two rows as equal.
                if (comparable1 != null && comparable2 != null)
                {
                    // Descending swaps the operands instead of negating the result, which avoids
                    // overflow if CompareTo returns int.MinValue. For example, 3 and 5 give a
                    // negative result ascending and 5.CompareTo(3), a positive one, descending.
                    if (sortDirection == ListSortDirection.Ascending)
                        return comparable1.CompareTo(comparable2);
                    else
                        return comparable2.CompareTo(comparable1);
                }
            }
            // Returns 0 when either argument is null or not a TestRunResultBase, and also for
            // incomparable values, so such items rank equal to everything.
            return 0;
        }
    }
}
