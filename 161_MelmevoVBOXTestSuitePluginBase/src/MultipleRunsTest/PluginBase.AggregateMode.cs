/*
 * AggregateMode is an immutable descriptor of how a channel is summarised across runs: the
 * aggregate kind, display text and flags for bold run data, line results and test state.
 * GridColumnInfo stores one per channel column, uses Mode and LineKey in binding names and
 * Description in captions.
 */
namespace Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest
{
    using System.Windows.Controls;
    using Melmevo.Core;
    using System.ComponentModel;
    using System.Runtime.Serialization;
    using System.Windows;
    using Melmevo.DataSource;
    using Melmevo.Utilities;
    using Melmevo.VBOXTestSuite.PluginBase.Properties;
    using Melmevo.WPF.Controls;
    using Melmevo.WPF.Utilities;
    using Melmevo.Charts;
    using Microsoft.Win32;
    using Melmevo.Core.Win;
    using System.Windows.Controls.Primitives;
    using System.Windows.Threading;
    using Melmevo.MathsChannel;
    using Melmevo.Maths;
    using CommunityToolkit.Mvvm.Messaging;
    using Melmevo.VBOXTestSuite.PluginBase.Messages;
    using Melmevo.VBOXTestSuite.PluginBase.UserControls;

    /// <summary>
    /// Persisted with the grid columns that reference it. The private setters are filled by the
    /// serializer as well as the constructor.
    /// </summary>
    [DataContract]
    public class AggregateMode
    {
        /// <summary>
        /// Shortcut for a plain mode that is not bold, not a line result, not a default and has no
        /// test state.
        /// </summary>
        public AggregateMode(eAggregateMode mode, string description)
            : this(mode, description, false, false, null, false)
        {
        }

        public AggregateMode(eAggregateMode mode, string description, bool makeRunDataBold, bool isLineResult, TestState? testState)
            : this(mode, description, makeRunDataBold, isLineResult, testState, false)
        {
        }

        /// <summary>
        /// The only constructor that assigns values. The others forward here, with isDefault false
        /// unless given.
        /// </summary>
        public AggregateMode(eAggregateMode mode, string description, bool makeRunDataBold, bool isLineResult, TestState? testState, bool isDefault)
        {
            Mode = mode;
            Description = description;
            MakeRunDataBold = makeRunDataBold;
            IsLineResult = isLineResult;
            TestState = testState;
            IsDefault = isDefault;
        }

        [DataMember]
        public eAggregateMode Mode
        {
            get;
            private set;
        }

        [DataMember]
        public string Description
        {
            get;
            private set;
        }

        [DataMember]
        public bool MakeRunDataBold
        {
            get;
            private set;
        }

        [DataMember]
        public bool IsLineResult
        {
            get;
            private set;
        }

        [DataMember]
        public TestState? TestState
        {
            get;
            private set;
        }

        [DataMember]
        public bool IsDefault
        {
            get;
            private set;
        }

        /// <summary>
        /// Goes into BindingPropertyName. An empty key is written there as a single space.
        /// </summary>
        [DataMember]
        public string LineKey
        {
            get;
            internal set;
        }

        /// <summary>
        /// A null value is left out of the serialized form.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public string ValidationRegionKey
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue=false)]
        public string ValidationRegionDescription
        {
            get;
            set;
        }

        /// <summary>
        /// The only way to mark an existing mode as default, since IsDefault has a private setter.
        /// </summary>
        internal void SetDefault()
        {
            IsDefault = true;
        }
    }
}
