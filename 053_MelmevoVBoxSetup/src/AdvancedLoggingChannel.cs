using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;

namespace Melmevo.VBox.Setup;

/// <summary>
/// A class that represents an individual advanced logging channel condition.
/// </summary>
/// <seealso cref="BasePropertyChanged" />
public class AdvancedLoggingChannel : BasePropertyChanged
{
    #region Fields

    private AvailableChannel channel;
    private AdvancedLogCondition condition;
    private IStandardChannels standardChannels;
    private float value;

    #endregion Fields

    #region Constructor

    public AdvancedLoggingChannel(AvailableChannel channel, AdvancedLogCondition condition, float value, IStandardChannels standardChannels)
    {
        // Assigned before Channel is set so the field is already in place while the property
        // setters run.
        this.standardChannels = standardChannels;

        Channel = channel;
        Condition = condition;
        //Speed needs converting between km/h and knots
        if (Channel is not null && Channel.Channel != null && Channel.Channel is StandardChannel
            && ((StandardChannel)Channel.Channel).Name == BaseModulesResources.Speed)
        {
            // A speed value is divided by the km/h-to-knots factor before being stored; for
            // example, with a factor of 0.54, 54 becomes 100. Other channels keep the given value.
            value /= (float)SpeedConstants.KilometresPerHourToKnots;
        }
        Value = value;
    }

    #endregion Constructor

    #region Public Properties

    /// <summary>
    /// Gets or sets the channel.
    /// </summary>
    /// <value>The channel.</value>
    public AvailableChannel Channel
    {
        get { return this.channel; }
        set
        {
            // A null channel is ignored, so Channel never becomes null once set; setting the same
            // instance again neither changes OldChannel nor raises a notification.
            if (!ReferenceEquals(this.channel, value) && value is not null)
            {
                // The previous channel is kept before it is replaced; after the constructor's
                // first assignment, OldChannel is null.
                this.OldChannel = this.channel;
                this.channel = value;
                this.RaisePropertyChanged("Channel");
            }
        }
    }

    /// <summary>
    /// Gets or sets the condition.
    /// </summary>
    /// <value>The condition.</value>
    public AdvancedLogCondition Condition
    {
        get { return this.condition; }
        set
        {
            if (this.condition != value)
            {
                this.condition = value;
                this.RaisePropertyChanged("Condition");
            }
        }
    }

    /// <summary>
    /// Gets or sets the value.
    /// </summary>
    /// <value>The value.</value>
    public float Value
    {
        get { return this.value; }
        set
        {
            // Exact float comparison: any change, however small, raises a notification, and
            // setting the same value raises none.
            if (this.value != value)
            {
                this.value = value;
                this.RaisePropertyChanged("Value");
            }
        }
    }

    /// <summary>
    /// Gets the old channel.
    /// </summary>
    /// <value>The old channel.</value>
    public AvailableChannel OldChannel
    {
        get;
        private set;
    }

    #endregion Public Properties
}
