/*
 * Pairs an aggregate kind with the text shown for it and an optional line key, kept as a data
 * contract. For every kind except Value, the given caption is replaced by the kind's localised
 * string. That string is refreshed whenever a culture-change message arrives, so ToString follows
 * the current UI or report language.
 */
using CommunityToolkit.Mvvm.Messaging;
using Melmevo.Core;
using Melmevo.VBOXTestSuite.PluginBase.Messages;

namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Runtime.Serialization;

[DataContract]
public class AggregateMode
{
    [DataMember]
    private eAggregateMode mode;
    [DataMember]
    private string description;
    [DataMember]
    private string lineKey;

    public AggregateMode(eAggregateMode mode, string caption, string linekey = null)
    {
        this.mode = mode;
        description = caption;
        lineKey = linekey;
        Initialise();
    }

    /// <summary>
    /// Deserialisation skips the constructor, so the text and the messenger registrations are set
    /// up again here.
    /// </summary>
    [OnDeserialized]
    private void OnDataContractDeserialized(StreamingContext context)
    {
        Initialise();
    }

    private void Initialise()
    {
        void culturechanged(object o, UICultureChangedMessage message)
        {
            description = mode.LocalisedString();
        }
        if (mode != eAggregateMode.Value)
        {
            description = mode.LocalisedString();
            WeakReferenceMessenger.Default.Register<UICultureChangedMessage>(this, culturechanged);
            WeakReferenceMessenger.Default.Register<CultureChangedForReportMessage>(this, culturechanged);
        }
    }

    public eAggregateMode Mode => mode;

    public string Description => description;

    public string LineKey => lineKey;

    public override string ToString()
    {
        return description;
    }
}
