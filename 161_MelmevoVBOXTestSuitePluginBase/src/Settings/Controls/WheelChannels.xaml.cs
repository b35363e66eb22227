/*
 * A WPF control that holds a ChannelInfo and an include flag for each of four wheels (FL, FR, RL,
 * RR) as dependency properties. When a wheel's channel changes, its static callback raises
 * PropertyChanged for that wheel's computed NotEmpty property, then clears the wheel's include
 * flag if the channel is null or empty. DrivenApplicable drives FWheelDriven and RWheelDriven:
 * each change sets both to its negation. HaveIncludeCheckBox is a plain flag with no callback
 * here.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings.Controls;

/// <summary>
/// Interaction logic for WheelChannels.xaml
/// </summary>
public partial class WheelChannels : INotifyPropertyChanged
{

    public WheelChannels()
    {
        // Loads the control's XAML; the dependency property defaults apply before this, with no
        // channel assigned.
        InitializeComponent();
    }
    public bool FWheelDriven
    {
        get { return (bool)GetValue(FWheelDrivenProperty); }
        set { SetValue(FWheelDrivenProperty, value); }
    }

    public static readonly DependencyProperty FWheelDrivenProperty =
           DependencyProperty.Register("FWheelDriven", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    public bool RWheelDriven
    {
        get { return (bool)GetValue(RWheelDrivenProperty); }
        set { SetValue(RWheelDrivenProperty, value); }
    }

    public static readonly DependencyProperty RWheelDrivenProperty =
           DependencyProperty.Register("RWheelDriven", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    /// <summary>
    /// Runs whenever FLWheelChannel changes value. The NotEmpty property is computed rather than a
    /// dependency property, so bindings see its new value only through this explicit notification.
    /// </summary>
    private static void FLWheelChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WheelChannels wheelChannels = (WheelChannels)d;
        // Notifies bindings through the Raise helper from Melmevo.Utilities, with this control as
        // sender.
        wheelChannels.PropertyChanged.Raise(wheelChannels, nameof(FLWheelChannelNotEmpty));
        // This only ever turns the flag off. A non-empty channel leaves IncludeFLWheel as it was,
        // so choosing a channel never includes the wheel by itself.
        if (!wheelChannels.FLWheelChannelNotEmpty)
        {
            wheelChannels.IncludeFLWheel = false;
        }
    }

    public ChannelInfo FLWheelChannel
    {
        get { return (ChannelInfo)GetValue(FLWheelChannelProperty); }
        set
        {
            SetValue(FLWheelChannelProperty, value);
        }

    }

    /// <summary>
    /// The default is null, so FLWheelChannelNotEmpty starts false and IncludeFLWheel starts false,
    /// which matches the rule the callback keeps.
    /// </summary>
    public static readonly DependencyProperty FLWheelChannelProperty =
           DependencyProperty.Register("FLWheelChannel", typeof(ChannelInfo), typeof(WheelChannels),
            new PropertyMetadata(null, new PropertyChangedCallback(FLWheelChannelChanged)));

    /// <summary>
    /// Recomputed on every read. A binding learns of a change only when FLWheelChannel itself is
    /// reassigned and the callback raises PropertyChanged.
    /// </summary>
    public bool FLWheelChannelNotEmpty
    {
        get => FLWheelChannel != null && !FLWheelChannel.IsEmpty;
    }

    public bool IncludeFLWheel
    {
        get { return (bool)GetValue(IncludeFLWheelProperty); }
        set { SetValue(IncludeFLWheelProperty, value); }
    }

    public static readonly DependencyProperty IncludeFLWheelProperty =
           DependencyProperty.Register("IncludeFLWheel", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    /// <summary>
    /// Same steps as the FL callback, applied to the front-right channel and IncludeFRWheel.
    /// </summary>
    private static void FRWheelChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WheelChannels wheelChannels = (WheelChannels)d;
        wheelChannels.PropertyChanged.Raise(wheelChannels, nameof(FRWheelChannelNotEmpty));
        if (!wheelChannels.FRWheelChannelNotEmpty)
        {
            wheelChannels.IncludeFRWheel = false;
        }
    }

    public ChannelInfo FRWheelChannel
    {
        get { return (ChannelInfo)GetValue(FRWheelChannelProperty); }
        set
        {
            SetValue(FRWheelChannelProperty, value);
        }

    }

    public static readonly DependencyProperty FRWheelChannelProperty =
           DependencyProperty.Register("FRWheelChannel", typeof(ChannelInfo), typeof(WheelChannels),
            new PropertyMetadata(null, new PropertyChangedCallback(FRWheelChannelChanged)));

    /// <summary>
    /// False for a null channel or one whose IsEmpty is true; refreshed for bindings by
    /// FRWheelChannelChanged.
    /// </summary>
    public bool FRWheelChannelNotEmpty
    {
        get => FRWheelChannel != null && !FRWheelChannel.IsEmpty;
    }

    public bool IncludeFRWheel
    {
        get { return (bool)GetValue(IncludeFRWheelProperty); }
        set { SetValue(IncludeFRWheelProperty, value); }
    }

    public static readonly DependencyProperty IncludeFRWheelProperty =
           DependencyProperty.Register("IncludeFRWheel", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    /// <summary>
    /// Same steps as the FL callback, applied to the rear-left channel and IncludeRLWheel.
    /// </summary>
    private static void RLWheelChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WheelChannels wheelChannels = (WheelChannels)d;
        wheelChannels.PropertyChanged.Raise(wheelChannels, nameof(RLWheelChannelNotEmpty));
        if (!wheelChannels.RLWheelChannelNotEmpty)
        {
            wheelChannels.IncludeRLWheel = false;
        }
    }

    public ChannelInfo RLWheelChannel
    {
        get { return (ChannelInfo)GetValue(RLWheelChannelProperty); }
        set
        {
            SetValue(RLWheelChannelProperty, value);
        }

    }

    public static readonly DependencyProperty RLWheelChannelProperty =
           DependencyProperty.Register("RLWheelChannel", typeof(ChannelInfo), typeof(WheelChannels),
            new PropertyMetadata(null, new PropertyChangedCallback(RLWheelChannelChanged)));

    public bool RLWheelChannelNotEmpty
    {
        get => RLWheelChannel != null && !RLWheelChannel.IsEmpty;
    }

    public bool IncludeRLWheel
    {
        get { return (bool)GetValue(IncludeRLWheelProperty); }
        set { SetValue(IncludeRLWheelProperty, value); }
    }

    public static readonly DependencyProperty IncludeRLWheelProperty =
           DependencyProperty.Register("IncludeRLWheel", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    /// <summary>
    /// Same steps as the FL callback, applied to the rear-right channel and IncludeRRWheel.
    /// </summary>
    private static void RRWheelChannelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WheelChannels wheelChannels = (WheelChannels)d;
        wheelChannels.PropertyChanged.Raise(wheelChannels, nameof(RRWheelChannelNotEmpty));
        if (!wheelChannels.RRWheelChannelNotEmpty)
        {
            wheelChannels.IncludeRRWheel = false;
        }
    }

    public ChannelInfo RRWheelChannel
    {
        get { return (ChannelInfo)GetValue(RRWheelChannelProperty); }
        set
        {
            SetValue(RRWheelChannelProperty, value);
        }

    }

    public static readonly DependencyProperty RRWheelChannelProperty =
           DependencyProperty.Register("RRWheelChannel", typeof(ChannelInfo), typeof(WheelChannels),
            new PropertyMetadata(null, new PropertyChangedCallback(RRWheelChannelChanged)));

    public bool RRWheelChannelNotEmpty
    {
        get => RRWheelChannel != null && !RRWheelChannel.IsEmpty;
    }

    public bool IncludeRRWheel
    {
        get { return (bool)GetValue(IncludeRRWheelProperty); }
        set { SetValue(IncludeRRWheelProperty, value); }
    }

    public static readonly DependencyProperty IncludeRRWheelProperty =
           DependencyProperty.Register("IncludeRRWheel", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(false));

    /// <summary>
    /// Both driven flags always take the opposite of the new value. For example, setting
    /// DrivenApplicable to false makes FWheelDriven and RWheelDriven true. Setting it back to true
    /// makes both false again.
    /// </summary>
    private static void DrivenApplicableChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        WheelChannels wheelChannels = (WheelChannels)d;
        // Any value set on FWheelDriven by other code is overwritten whenever DrivenApplicable
        // changes.
        wheelChannels.FWheelDriven = !(bool)e.NewValue;
        wheelChannels.RWheelDriven = !(bool)e.NewValue;
    }

    public bool DrivenApplicable
    {
        get { return (bool)GetValue(DrivenApplicableProperty); }
        set { SetValue(DrivenApplicableProperty, value); }
    }

    /// <summary>
    /// The default is true, and WPF does not run the callback for a default value. The driven flags
    /// therefore keep their own false defaults, which already equal the negation, until
    /// DrivenApplicable is first changed.
    /// </summary>
    public static readonly DependencyProperty DrivenApplicableProperty =
           DependencyProperty.Register("DrivenApplicable", typeof(bool), typeof(WheelChannels),
            new PropertyMetadata(true, new PropertyChangedCallback(DrivenApplicableChanged)));

    #region Events

    /// <summary>
    /// Raised only by the four channel callbacks, each time for one NotEmpty property.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region Dependency Properies

    /// <summary>
    /// Registered without a callback, so changing it has no effect within this class. It defaults
    /// to false.
    /// </summary>
    public static readonly DependencyProperty HaveIncludeCheckBoxProperty =
       DependencyProperty.Register("HaveIncludeCheckBox", typeof(bool), typeof(WheelChannels),
        new PropertyMetadata(false));

    public bool HaveIncludeCheckBox
    {
        get { return (bool)GetValue(HaveIncludeCheckBoxProperty); }
        set { SetValue(HaveIncludeCheckBoxProperty, value); }
    }
    #endregion
}
