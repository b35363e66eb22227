/*
 * Models one named region of test-session data that plots on graphs, with its time and distance
 * bounds, display colour, selection state and the graph series attached to it. Changes are
 * reported in two ways: PropertyChanged for bindings, and WeakReferenceMessenger messages for
 * other listeners, such as colour changes, selection changes and culture changes that refresh the
 * caption. Equality and hashing use the id, while sorting uses the order. The detailed-legend
 * flags are read from the attached series list, and one of them also inspects the other regions in
 * the parent session.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using Melmevo.VBOXTestSuite.PluginBase.Graph;
using Melmevo.VBOXTestSuite.PluginBase.Messages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media;

namespace Melmevo.VBOXTestSuite.PluginBase;
public partial class Region : INotifyPropertyChanged, IComparable<Region>, IGraphResult
{
    private Guid id;
    private TimeSeconds? startUtcTime;
    private TimeSeconds? endUtcTime;
    private string caption;
    private Color color;
    private Color colorForRegion;
    private Brush brush;
    private Brush brushForRegion;
    private bool isSelected;
    private int order;
    private string category;
    private bool customColour;
    private string sessionName;
    private DistanceMetres? startDistance;
    private DistanceMetres? endDistance;
    private RegionAggregate? aggregateMode;
    private List<GraphDataSeries> graphDataSeriesList;
    private bool pluginDefinedFixedColour;
    private ResourceMapper captionMapper;
    private PluginLevelSessionInfo pluginSession;
    private bool atleastOneGraphDataSeriesHasSameColourAsThis;
    private Melmevo.Core.MelmevoCommand changeColourCommand;

    /// <summary>
    /// Leaves colorForRegion and brushForRegion unset, so ColourForRegion and BrushForRegion stay
    /// at their defaults until Colour is assigned a different value.
    /// </summary>
    public Region(Guid id, int order, ResourceMapper caption, Color color, RegionAggregate aggregateMode, string category, string sessionName, PluginLevelSessionInfo pluginSession)
    {
        this.id = id;
        this.order = order;
        this.caption = caption?.Text;
        this.color = color;
        this.category = category;
        this.sessionName = sessionName;
        brush = new SolidColorBrush(color);
        isSelected = true;
        this.aggregateMode = aggregateMode;
        captionMapper = caption;
        this.pluginSession = pluginSession;
        // Only a translatable caption subscribes to culture changes. The messenger holds the
        // region weakly, so the subscription alone does not keep it alive.
        if (caption is not null)
        {
            if (!caption.FixedText)
            {
                WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, CultureManager_UICultureChanged);
            }
        }
    }

    /// <summary>
    /// Has no text of its own to update, because Caption reads captionMapper.Text on demand;
    /// raising the change makes bindings read it again.
    /// </summary>
    private void CultureManager_UICultureChanged(object o, UICultureChangedMessage message)
    {
        PropertyChanged.Raise(this, "Caption"); // Need update on captionMapper.Text.
    }

    public Region(Guid id, int order, ResourceMapper caption, TimeSeconds? startUtcTime, TimeSeconds? endUtcTime, DistanceMetres? startDistance, DistanceMetres? endDistance, Color color,bool pluginDefinedFixedColour, string category, string sessionName,PluginViewModelBase plugin,PluginLevelSessionInfo pluginSession)
    {
        this.id = id;
        this.order = order;
        isSelected = true;
        captionMapper = caption;
        this.category = category;
        this.startUtcTime = startUtcTime;
        this.endUtcTime = endUtcTime;
        this.startDistance = startDistance;
        this.endDistance = endDistance;
        this.color = color;
        this.sessionName = sessionName;
        brush = new SolidColorBrush(color);
        this.pluginDefinedFixedColour = pluginDefinedFixedColour;
        PluginContentId = plugin.ContentID;
        this.pluginSession = pluginSession;
        // The empty id keeps the colour exactly as given. Every other id gets the same RGB with
        // alpha 0x4C for the region fill.
        if (id == Guid.Empty)
        {
            colorForRegion = this.color;
        }
        else
        {
            colorForRegion = new()
            {
                A = 0x4C,
                R = color.R,
                B = color.B,
                G = color.G
            };
        }
        brushForRegion = new SolidColorBrush(colorForRegion);
        if (caption is not null)
        {
            if (!caption.FixedText)
            {
                WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, CultureManager_UICultureChanged);
            }
        }
    }

    public Guid Id => id;
    public int Order => order;
    public string SessionName => sessionName;
    public string PluginContentId { get; private set; }
    internal ResourceMapper CaptionMapper { get => captionMapper; }
    /// <summary>
    /// Returns null when the region was built without a ResourceMapper.
    /// </summary>
    public string Caption => captionMapper?.Text;
    public string Category => category;
    public bool PluginDefinedFixedColour => pluginDefinedFixedColour;
    public TimeSeconds? StartUtcTime => startUtcTime;
    public DistanceMetres? StartDistance => startDistance;
    public DistanceMetres? EndDistance => endDistance;
    public TimeSeconds? EndUtcTime => endUtcTime;
    public bool IsAggregateRegion => aggregateMode is not null;
    public RegionAggregate? AggregateMode => aggregateMode;

    public Color Colour
    {
        get => color;
        set
        {
            // The event args are built before any field changes, so they carry the previous colour
            // and the previous customColour flag. The first custom change therefore reports false.
            if (color != value)
            {
                ColourChangedEventArgs colourChangedEventArgs = new(color, value, customColour, Id.ToString(), false);
                color = value;
                customColour = true;
                brush = new SolidColorBrush(color);
                // Here the 0x4C alpha is applied whatever the id, unlike in the constructor.
                colorForRegion = new()
                {
                    A = 0x4C,
                    R = color.R,
                    B = color.B,
                    G = color.G
                };
                brushForRegion = new SolidColorBrush(colorForRegion);
                // The message is sent only after the colour and brush fields are updated, so a
                // receiver that reads this region sees the new values.
                WeakReferenceMessenger.Default.Send(new RegionColourChangedMessage() { Sender = this, EventArgs = colourChangedEventArgs });
                PropertyChanged.Raise(this);
                PropertyChanged.Raise(this, "Brush");
                PropertyChanged.Raise(this, "ColourForRegion");
                PropertyChanged.Raise(this, "BrushForRegion");
            }
        }
    }
    public Color ColourForRegion => colorForRegion;
    public Brush Brush => brush;
    public Brush BrushForRegion => brushForRegion;
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Assigning the current value does nothing, which prevents repeated notifications and
            // messages.
            if (isSelected != value)
            {
                isSelected = value;
                PropertyChanged.Raise(this);
                PropertyChanged.Raise(this, "CanShowChildDataSeriesInDetailedLegend");
                WeakReferenceMessenger.Default.Send(new RegionSelectionChangedMessage() { Sender = this });
            }
        }
    }

    /// <summary>
    /// Both hashing and equality use only id, so two instances with the same id count as one region
    /// in sets and dictionaries.
    /// </summary>
    public override int GetHashCode()
    {
        return id.GetHashCode();
    }

    public override bool Equals(object obj)
    {
        return (obj is Region) && id.Equals(((Region)obj).id);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Orders by order alone. Regions with equal order compare as 0 even when their ids differ and
    /// Equals returns false. A null other throws.
    /// </summary>
    public int CompareTo(Region other)
    {
        return order.CompareTo(other.order);
    }

    public List<GraphDataSeries> GraphDataSeriesList
    {
        get => graphDataSeriesList;
        set
        {
            // The check compares references, so adding to or removing from the same list raises
            // nothing. Callers use RefreshDetailedLegendVisibilities after changing the contents.
            if (graphDataSeriesList != value)
            {
                graphDataSeriesList = value;
                PropertyChanged.Raise(this);
                PropertyChanged.Raise(this, "CanShowThisItemInDetailedLegend");
                PropertyChanged.Raise(this, "CanShowChildDataSeriesInDetailedLegend");
            }
        }
    }

    public void RefreshDetailedLegendVisibilities()
    {
        PropertyChanged.Raise(this, "CanShowChildDataSeriesInDetailedLegend");
        PropertyChanged.Raise(this, "CanShowThisItemInDetailedLegend");
    }
    public bool CanShowThisItemInDetailedLegend
    {
        get
        {
            // A null or empty list gives false. Otherwise the result is true as soon as one series
            // has non-empty LegendText.
            if (graphDataSeriesList is not null)
            {
                if (graphDataSeriesList.Count > 0)
                {
                    return graphDataSeriesList.Any(g => !string.IsNullOrEmpty(g.LegendText));
                }
            }
            return false;
        }
    }

    public bool CanShowChildDataSeriesInDetailedLegend
    {
        get
        {
            if(graphDataSeriesList is not null)
            {
                // With two or more series the result is always true. With exactly one, it is true
                // only if some other region in any session under the same parent has more than one
                // series. For example, counts of 1 here and 3 elsewhere give true, while 1 here
                // and 1 elsewhere give false. A null parent, session list or region list gives
                // false.
                if (graphDataSeriesList.Count > 1)
                {
                    return true;
                }
                else if(graphDataSeriesList.Count == 1)
                {
                    if (pluginSession.Parent?.SessionInfoList?.Any(pls => pls.Regions?.Any(c => c != this && c.GraphDataSeriesList is not null && c.GraphDataSeriesList.Count > 1) == true)==true)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    public bool AtleastOneGraphDataSeriesHasSameColourAsThis
    {
        get => atleastOneGraphDataSeriesHasSameColourAsThis; set
        {
            // Like the other setters, it raises only on a real change.
            if (atleastOneGraphDataSeriesHasSameColourAsThis != value)
            {
                atleastOneGraphDataSeriesHasSameColourAsThis = value;
                PropertyChanged.Raise(this);
            }
        }
    }

    public Melmevo.Core.MelmevoCommand ChangeColourCommand
    {
        get
        {
            // The command is created on first access and reused afterwards, so every binding
            // shares one instance.
            if (changeColourCommand is null)
            {
                changeColourCommand = new Melmevo.Core.Win.MelmevoCommand(ChangeColour, CanChangeColour);
            }
            return changeColourCommand;
        }
    }

    private bool CanChangeColour(object parameter)
    {
        return true;
    }

    /// <summary>
    /// Shows a modal Windows Forms colour dialog that starts on the current colour. It converts
    /// between System.Drawing and WPF colour types channel by channel.
    /// </summary>
    private void ChangeColour(object parameter)
    {
        ColorDialog colorDialog = new();
        colorDialog.Color = System.Drawing.Color.FromArgb(Colour.A, Colour.R, Colour.G, Colour.B);
        if (colorDialog.ShowDialog() == DialogResult.OK)
        {
            // Assigning through Colour runs the full setter path: custom flag, brushes, message
            // and notifications. Cancelling the dialog leaves everything unchanged.
            Colour = Color.FromArgb(colorDialog.Color.A, colorDialog.Color.R, colorDialog.Color.G, colorDialog.Color.B);
        }
    }
}
