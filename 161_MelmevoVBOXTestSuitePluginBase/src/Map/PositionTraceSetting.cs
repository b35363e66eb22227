/*
 * Describes how one vehicle's position trace is drawn in the vehicle style dialog: its type, an
 * optional own colour that falls back to the session colour, the line style and the thickness.
 * Caption derives a display label from the vehicle type and whether the session is a target
 * session. Notifications are chained so bindings stay current: a colour change raises Brush, and a
 * style change also raises ThicknessApplicable.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.Properties;

namespace Melmevo.VBOXTestSuite.PluginBase.Map;

public class PositionTraceSetting : INotifyPropertyChanged
{
    #region Private Fields

    private bool isSessionIsTarget;

    /// <summary>
    /// Vehicle type string that marks the main vehicle; compared by exact string equality.
    /// </summary>
    internal const string MainVehicleType = "main";

    private string vehicleType;

    /// <summary>
    /// Null means no colour of the vehicle's own, so DisplayColour uses sessionColour.
    /// </summary>
    private Color? vehicleColour;

    private Color sessionColour;
    private PositionTraceStyleItem selectedStyle;
    private VehicleStyleDialogViewModel parent;
    private int thickness;
    #endregion Private Fields

    #region Constructors

    public PositionTraceSetting(string vehicleType, Color? vehcolour, Color sessionColour, PositionTraceStyleItem selectedStyle, int thickness, bool isSessionIsTarget, VehicleStyleDialogViewModel parent)
    {
        this.vehicleType = vehicleType;
        this.vehicleColour = vehcolour;
        this.sessionColour = sessionColour;
        this.selectedStyle = selectedStyle;
        this.isSessionIsTarget = isSessionIsTarget;
        this.parent = parent;
        // Thickness is set through its property while every other value is written straight to its
        // field; no handler can be attached yet inside the constructor.
        this.Thickness = thickness;
    }

    #endregion Constructors

    #region Public Properties

    public VehicleStyleDialogViewModel Parent
    {
        get
        {
            return parent;
        }
    }

    public bool IsMainVehicle
    {
        get
        {
            return vehicleType == MainVehicleType;
        }
    }

    /// <summary>
    /// Gets the type of the vehicle.
    /// </summary>
    /// <value>
    /// The type of the vehicle.
    /// </value>
    public string VehicleType
    {
        get
        {
            return vehicleType;
        }
    }

    public string Caption
    {
        get
        {
            // In a non-target session, "main" gives Subject and a type such as "tg2" gives Target
            // formatted with "2" plus " (tg2)"; any other type falls through to an empty caption.
            if (!isSessionIsTarget)
            {
                if (vehicleType == MainVehicleType)
                {
                    return Resources.Subject;
                }
                else if (vehicleType.StartsWith("tg"))
                {
                    return String.Format(Resources.Target, vehicleType.Replace("tg", string.Empty)) + " (" + vehicleType + ")";
                }
            }
            else
            {
                // In a target session every type other than "main" is labelled Subject.
                if (vehicleType == MainVehicleType)
                {
                    return Resources.Main;
                }
                else
                {
                    return Resources.Subject;
                }
            }
            return String.Empty;
        }
    }

    public Color? VehicleColour
    {
        get
        {
            return vehicleColour;
        }
        set
        {
            if (vehicleColour != value)
            {
                vehicleColour = value;
                // Only "Brush" is raised here, not "VehicleColour", since the brush is what is
                // shown and it is derived from this value.
                PropertyChanged.Raise(this, "Brush");
            }
        }
    }
    public bool ThicknessApplicable
    {
        get
        {
            // Thickness matters only for solid or dashed styles; with no style selected it is
            // false.
            return selectedStyle != null && (selectedStyle.IsSolid || selectedStyle.IsDashed);
        }
    }
    /// <summary>
    /// Gets or sets the thickness of the line.
    /// </summary>
    /// <value>
    /// The thickness.
    /// </value>
    public int Thickness
    {
        get
        {
            return thickness;
        }
        set
        {
            if (thickness != value)
            {
                thickness = value;
                PropertyChanged.Raise(this, "Thickness");
            }
        }
    }

    internal Color DisplayColour
    {
        get
        {
            // Uses the vehicle's own colour when it has one, otherwise the session colour.
            return (VehicleColour == null) ? this.sessionColour : VehicleColour.GetValueOrDefault();
        }
    }

    public Brush Brush
    {
        get
        {
            // A new brush from DisplayColour is built on every read, so it follows VehicleColour
            // after the "Brush" notification.
            return new SolidColorBrush(this.DisplayColour);
        }
    }

    public PositionTraceStyleItem SelectedStyle
    {
        get
        {
            return selectedStyle;
        }
        set
        {
            if (selectedStyle != value)
            {
                selectedStyle = value;
                PropertyChanged.Raise(this, "SelectedStyle");
                // ThicknessApplicable depends on the selected style, so it is raised alongside it.
                PropertyChanged.Raise(this, "ThicknessApplicable");
            }
        }
    }

    #endregion Public Properties

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events
}
