/*
 * Defines the plugin's view model: a data-contract serialized multiple-runs test that supplies its
 * title, description, category and default gauges. It also exposes several protected base-class
 * operations to the test service as internal methods. The start/end trigger fields and pass
 * conditions are stored as data members and exposed read-only, so the service can move them into
 * an ADASGeneralSettings object when a test loads without one. Live behaviour, such as the extra
 * result line, reads from MySetting instead.
 */
using System;
using System.Collections.Generic;
using Melmevo.DataSource;
using Melmevo.VBOXTestSuite.PluginBase;
using Melmevo.FileRoutines;
using Melmevo.Utilities;
using System.Windows.Controls;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using System.Windows;
using Melmevo.VBOXTestSuite.PluginBase.Settings;
using Melmevo.WPF.Controls;
using Melmevo.Charts;
using Melmevo.WPF.Controls.Editors.SteppboxPicker;
using Melmevo.Core;
using Melmevo.FileRoutines.ChannelProcessors;
using System.Linq.Expressions;
using System.Runtime.Serialization;
using MapChannelNames = Melmevo.FileRoutines.MapChannelNames;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using Melmevo.VBOXTestSuite.PluginBase.DashBoard;
using Melmevo.VBOXTestSuite.ADASGeneralTest.Properties;

namespace Melmevo.VBOXTestSuite.ADASGeneralTest
{
    [DataContract]
    [PluginViewModel(ProductIdentifier = "BAD")]
    public class ADASGeneralTestViewModel : MultipleRunsTestViewModel<ADASTestResult, ADASLineTestResult>
    {
        private Guid lastLoadedTestID = Guid.Empty;

        /// <summary>
        /// These trigger and pass-condition fields are filled by data-contract deserialization and,
        /// in this class, are only read through the getters at the end.
        /// </summary>
        [DataMember]
        private ChannelInfo startConditionTriggerChannel;
        [DataMember]
        private double startConditionTriggerValue;
        /// <summary>
        /// Field initializers apply only to instances built with the constructor; the data-contract
        /// serializer does not run them, so a loaded object takes the stored value or the type's
        /// default.
        /// </summary>
        [DataMember]
        private bool startConditionIncreasingTriggerMode = true;
        [DataMember]
        private bool startConditionDecreasingTriggerMode;
        [DataMember]
        private ChannelInfo endConditionTriggerChannel;
        [DataMember]
        private double endConditionTriggerValue;
        [DataMember]
        private bool endConditionIncreasingTriggerMode;
        [DataMember]
        private bool endConditionDecreasingTriggerMode = true;
        [DataMember]
        private double endConditionDelay;
        [DataMember]
        private ObservableCollection<PassCondition> passConditions;

        /// <summary>
        /// Unlike the other trigger properties, this one has an internal setter.
        /// </summary>
        public double EndConditionDelay { get { return endConditionDelay; } internal set { endConditionDelay = value; } }

        public ADASGeneralTestViewModel()
        {
        }

        /// <summary>
        /// Yields a single column-mode line, with no source channel and the resource description,
        /// only when settings exist and their EndConditionDelay is non-zero; otherwise the sequence
        /// is empty.
        /// </summary>
        protected override IEnumerable<LineInfo> LinesAsColumnModeInTestResult
        {
            get
            {
                if (MySetting != null)
                {
                    if (((ADASGeneralSettings)MySetting).EndConditionDelay != 0)
                    {
                        yield return new LineInfo(null, Resources.LineResultDescription);
                    }
                }
            }
        }

        /// <summary>
        /// Exposes the inherited RemoveChannelFromYAxis to the test service in this assembly.
        /// </summary>
        internal void RemoveChannelFromYAxisMain(ChannelInfo channel)
        {
            RemoveChannelFromYAxis(channel);
        }
        protected override OnlineTestRunsCheckingMode OnlineTestRunsCheckingMode
        {
            get { return OnlineTestRunsCheckingMode.NotNeeded; } //Workaround for a very slow seek process: disables comparing or removing of old test results when running this plugin online.
        }

        public override string Description
        {
            get { return Resources.ADASGeneralTestDesc; }
        }

        /// <summary>
        /// Exposes the inherited column-adding call to the test service, which uses it when a
        /// pass-condition channel has no grid column yet.
        /// </summary>
        internal void AddColumnToResultGrid(ChannelInfo channel, eAggregateMode defaultMode)
        {
            base.AddColumnToResultGrid(channel, defaultMode);
        }

        public override Category PluginCategory
        {
            get { return Category.ADAS; }
        }
        public override string Title
        {
            get { return Resources.ADASGeneralTestTitle; }
        }
        public override IEnumerable<DefaultGaugeLayout> DefaultGaugeLayouts
        {
            get
            {
                // Two default gauges, both in display-value mode: speed at point (0.1, 0.3) and
                // the YourMessage channel at point (0.6, 0.3).
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel.Speed), new Point(.1, .3), DashboardDataMode.DisplayValue);
                yield return new DefaultGaugeLayout(new MelmevoChannel(string.Empty, 0, VBoxChannel2.YourMessage), new Point(.6, .3), DashboardDataMode.DisplayValue);
            }
        }

        /// <summary>
        /// Read-only accessors used by the test service's OnDeserialized to copy these values into
        /// a new settings object.
        /// </summary>
        public ChannelInfo StartConditionTriggerChannel { get { return startConditionTriggerChannel; } }
        public double StartConditionTriggerValue { get { return startConditionTriggerValue; } }
        public bool StartConditionIncreasingTriggerMode { get { return startConditionIncreasingTriggerMode; } }
        public bool StartConditionDecreasingTriggerMode { get { return startConditionDecreasingTriggerMode; } }
        public ChannelInfo EndConditionTriggerChannel { get { return endConditionTriggerChannel; } }
        public double EndConditionTriggerValue { get { return endConditionTriggerValue; } }
        public bool EndConditionIncreasingTriggerMode { get { return endConditionIncreasingTriggerMode; } }
        public bool EndConditionDecreasingTriggerMode { get { return endConditionDecreasingTriggerMode; } }
        public ObservableCollection<PassCondition> PassConditions { get { return passConditions; } }
    }
}
