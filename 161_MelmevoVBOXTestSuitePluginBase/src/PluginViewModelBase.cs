using System.ComponentModel;
using Melmevo.Core;
using Melmevo.Core.Updater;
using Melmevo.Licensing;

namespace Melmevo.VBOXTestSuite.PluginBase
{
    /// <summary>
    /// Main ViewModel for Test Suite plugins.
    /// </summary>
    public abstract partial class PluginViewModelBase : LicensedPlugin, IDataErrorInfo, IUpdaterCompatiblePlugin
    {
        /// <summary>
        /// Categories of plugin.
        /// </summary>
        public enum Category
        {
            /// <summary>
            /// General.
            /// </summary>
            [LocalizableDescription("Category_General", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Gear32.png")]
            General,
            /// <summary>
            /// Performance Test.
            /// </summary>
            [LocalizableDescription("Category_PerformanceTest", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/PerformanceTest32.png", "/Melmevo.VBOXTestSuite.PluginBase;component/Images/PerformanceTest16.png")]
            PerformanceTests,
            /// <summary>
            /// ADAS.
            /// </summary>
            [LocalizableDescription("Category_ADASTest", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/ADAS32.png")]
            ADAS,
            /// <summary>
            /// Tyre Test
            /// </summary>
            [LocalizableDescription("Category_Tyre", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Tyre32.png", "/Melmevo.VBOXTestSuite.PluginBase;component/Images/Tyre16.png")]
            Tyre,
            /// <summary>
            /// Coast Down.
            /// </summary>
            [LocalizableDescription("Category_CoastDown", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Coasting32.png", "/Melmevo.VBOXTestSuite.PluginBase;component/Images/Coasting16.png")]
            CoastDown,
            /// <summary>
            /// Brake Test.
            /// </summary>
            [LocalizableDescription("Category_BrakeTest", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/BrakeTest32.png")]
            BrakeTest,
            /// <summary>
            /// Mining.
            /// </summary>
            [LocalizableDescription("Category_Mining", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/Mining32.png")]
            Mining,
            /// <summary>
            /// Drive By Noise.
            /// </summary>
            [LocalizableDescription("Category_DriveByNoise", typeof(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources))]
            [CategoryDetails("/Melmevo.VBOXTestSuite.PluginBase;component/Images/DriveByNoise32.png", "/Melmevo.VBOXTestSuite.PluginBase;component/Images/DriveByNoise16.png")]
            DriveByNoise,
            /// <summary>
            /// No category: the host gives such a plug-in a button of its own.
            /// </summary>
            [CategoryDetails("")]
            None
        }
    }

    /// <summary>
    /// Describes a validation message with a command.
    /// </summary>
    public class ValidationMessage
    {
        #region Variables
        /// <summary>
        /// Higher priority.
        /// </summary>
        private bool higherpriority;

        /// <summary>
        /// Text of message.
        /// </summary>
        private string text;

        /// <summary>
        /// The command to execute to resolve an issue.
        /// </summary>
        private MelmevoCommand command;

        /// <summary>
        /// The command text to execute to resolve an issue.
        /// </summary>
        private string commandtext;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationMessage"/> class.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="higherPriority">Higher priority.</param>
        /// <param name="command">The command to execute.</param>
        /// <param name="commandtext">The command text.</param>
        public ValidationMessage(string text, bool higherPriority, MelmevoCommand command, string commandtext)
        {
            // Fields are assigned only here and every property is get-only, so a message never
            // changes after construction; to alter its text, priority or command, build a new
            // instance instead.
            this.text = text;
            this.higherpriority = higherPriority;
            this.command = command;
            // The constructor stores all four arguments as given, with no null or empty checks, so
            // a message without a resolving action keeps a null command and whatever command text
            // was passed; callers and bindings must handle that case themselves.
            this.commandtext = commandtext;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the text.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get { return text; }
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a higher priority.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is higher priority; otherwise, <c>false</c>.
        /// </value>
        public bool Higherpriority
        {
            // The member keeps its lower-case "priority" spelling; any binding or code that reads
            // it by name has to match that spelling exactly, so renaming it means updating those
            // references too.
            get { return higherpriority; }
        }

        /// <summary>
        /// Gets the command to execute.
        /// </summary>
        /// <value>The command.</value>
        public MelmevoCommand Command
        {
            // The command and its text are stored separately and never checked against each other,
            // so a message may carry command text with no command, or a command with no text.
            get { return command; }
        }

        /// <summary>
        /// Gets the command text.
        /// </summary>
        /// <value>The command text.</value>
        public string CommandText
        {
            get { return commandtext; }
        }
        #endregion

    }

}
