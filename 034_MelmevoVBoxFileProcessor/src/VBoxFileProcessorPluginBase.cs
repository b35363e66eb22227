using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.Core.Updater;
using Melmevo.DataSource;
using Melmevo.FileRoutines;
using Melmevo.Libraries.Adas;
using Melmevo.Licensing;
using Melmevo.VBoxFileProcessor.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using MelmevoDataFile = Melmevo.FileRoutines.MelmevoDataFile.File;
using Details = Melmevo.FileRoutines.MelmevoDataFile.File.Details;
using Resources = Melmevo.VBoxFileProcessor.Properties.Resources;

namespace Melmevo.VBoxFileProcessor
{
    [DataContract]
    [CLSCompliant(false)]
    public abstract class VBoxFileProcessorPluginBase : LicensedPlugin, System.ComponentModel.IDataErrorInfo, IUpdaterCompatiblePlugin
    {
        #region Constants

        /// <summary>
        /// Separates alternatives inside one required CAN channel's Name and Units.
        /// CheckIncomingDataIsValid counts the channel as present when any one alternative is
        /// found, so a name such as "SpeedA_OR_SpeedB" accepts either channel.
        /// </summary>
        protected const string RequiredCanChannelOrSeperator = "_OR_";

        protected internal const string NonDisplayedError = "NonDisplayedError";

        /// <summary>
        /// Passed as the product key to SoftwareUsageLogger in LogPluginActivation.
        /// </summary>
        public const string SoftwareRegistrationCode = "VBOX File Processor";

        #endregion

        #region Fields

        /// <summary>
        /// Holds every declared VBoxChannel value, including None and any combined values, and is
        /// read once for the type. CheckIncomingDataIsValid tests each value against the masks with
        /// (mask &amp; channel) == channel, so a combined value only matches when all of its bits
        /// are set.
        /// </summary>
        private readonly static VBoxChannel[] StandardChannels = (VBoxChannel[])Enum.GetValues(typeof(VBoxChannel));

        private readonly Dispatcher uidispatcher = UiDispatcher();

        /// <summary>
        /// Application lives in PresentationFramework; where that assembly or the class is missing (under Mono)
        /// there is no Application either, and the constructing thread's dispatcher is taken.
        /// </summary>
        private static Dispatcher UiDispatcher()
        {
            try
            {
                return ApplicationDispatcher();
            }
            catch (Exception e) when (e is System.IO.FileNotFoundException || e is TypeLoadException)
            {
                return Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Keeping the Application reference in its own non-inlined method means a missing
        /// PresentationFramework fails when this method is compiled at its call. That call sits
        /// inside UiDispatcher's try, so the catch there can handle the failure.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static Dispatcher ApplicationDispatcher() => Application.Current != null
                                                      ? Application.Current.Dispatcher
                                                      : Dispatcher.CurrentDispatcher;

        private string category = Resources.Default;

        private string baseLevelValidationMessage;

        /// <summary>
        /// Initialize replaces this on construction and again after deserialization, so it
        /// identifies the live instance. AddAdditionalFileInfo uses its string form as
        /// SourcePluginID.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2006:UseSafeHandleToEncapsulateNativeResources", Justification = "Field be serialized")]
        private Guid uniqueID;

        /// <summary>
        /// Set from the attribute's ProductIdentifier; both ID and PluginID return it.
        /// </summary>
        private string id;

        /// <summary>
        /// Starts true. CheckIncomingData sets it false for an unavailable plugin, which makes the
        /// indexer return null, and sets it true again once the plugin is available.
        /// </summary>
        private bool isValidationRequired = true;

        /// <summary>
        /// Created lazily by UpdateRequiredData; only its AvailableChannels is filled, with the
        /// flags that must not be present.
        /// </summary>
        private Details notRequiredData;

        /// <summary>
        /// Rebuilt by UpdateRequiredData on each available CheckIncomingData call from
        /// RequiredStandardChannel, RequiredCalculatedChannels and RequiredCanChannels.
        /// </summary>
        private Details requiredData;

        private string title;

        private bool visible = true;

        /// <summary>
        /// Static, so every plugin shares it; it is filled on the first LogPluginActivation made
        /// while an Application exists.
        /// </summary>
        private static Version applicationVersion = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Initialize is virtual, so a derived override runs before the derived constructor body.
        /// The call throws when the concrete type lacks a VBoxFileProcessorPluginAttribute.
        /// </summary>
        protected VBoxFileProcessorPluginBase()
        {
            Initialize();
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Static, so one subscription hears every plugin; the raising plugin is passed as sender.
        /// OutgoingDataChanged raises it, and it stays silent for plugins used internally by
        /// another plugin.
        /// </summary>
        public static event EventHandler PluginOutgoingDataChanged;

        #endregion

        #region Public Properties

        public abstract string Description { get; }

        public AssemblyInfo AssemblyInformation { get; protected set; }

        /// <summary>
        /// CheckIncomingData writes this. Change notification fires only when the text differs, and
        /// any non-empty text makes HasError true.
        /// </summary>
        public string BaseLevelValidationMessage
        {
            get
            {
                return baseLevelValidationMessage;
            }

            set
            {
                if (baseLevelValidationMessage != value)
                {
                    baseLevelValidationMessage = value;
                    this.OnPropertyChanged("BaseLevelValidationMessage", false);
                }
            }
        }

        public virtual Category Category
        {
            get { return Category.Default; }
        }

        public Guid UniqueID
        {
            get { return uniqueID; }
        }

        /// <summary>
        /// The object-level IDataErrorInfo error is always null; per-property errors come from the
        /// indexer instead.
        /// </summary>
        public string Error
        {
            get
            {
                return null;
            }
        }

        public virtual List<string> FileTypesSupported
        {
            get { return null; }
        }

        public virtual List<Sample> SecondaryFileDataForOutput
        {
            get { return null; }
        }

        public virtual ReferencePosition VbcReferencePosition
        {
            get { return default(ReferencePosition); }
        }

        public virtual bool VbcNoSmoothing
        {
            get { return false; }
        }

        /// <summary>
        /// True as soon as one source reports a problem, checked in this order: the base message,
        /// Validate(string.Empty) and ReportsProblem. Unlike the indexer, this ignores
        /// IsValidationRequired, so a disabled plugin still counts as in error through its
        /// "Disabled" base message.
        /// </summary>
        public bool HasError
        {
            get
            {

                return !string.IsNullOrEmpty(this.BaseLevelValidationMessage) ||
                       !string.IsNullOrEmpty(this.Validate(string.Empty)) ||
                       this.ReportsProblem;
            }
        }

        public string ID
        {
            get { return id; }
        }

        /// <summary>
        /// Returns the same id as ID.
        /// </summary>
        public override string PluginID
        {
            get { return this.id;  }
        }

        public string GroupID { get; }

        public string GroupTitle { get; }

        /// <summary>
        /// Availability changes what this plugin passes downstream, so PluginOutgoingDataChanged is
        /// raised after the base class has handled the change.
        /// </summary>
        protected override void OnAvailabilityChanged()
        {
            base.OnAvailabilityChanged();
            OutgoingDataChanged();
        }

        public virtual bool IsFirstPlugin
        {
            get { return false; }
        }

        public virtual bool IsLastPlugin
        {
            get { return false; }
        }

        /// <summary>
        /// Only the indexer reads this; HasError does not.
        /// </summary>
        public bool IsValidationRequired
        {
            get { return isValidationRequired; }
            set { isValidationRequired = value; }
        }

        /// <summary>
        /// This flag and the next two are consulted by CheckIncomingData only when filecount is not
        /// 0.
        /// </summary>
        public virtual bool MultipleInputFilesNeedToHaveOverlappingTimeRange
        {
            get
            {
                return false;
            }
        }

        public virtual bool MultipleInputFilesNeedToHaveSameChannels
        {
            get
            {
                return false;
            }
        }

        public virtual bool MultipleInputFilesNeedToHaveSameLogRate
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Flags that must be absent from the incoming data; any present ones are listed in
        /// NotRequiredChannels. None rejects nothing.
        /// </summary>
        public virtual VBoxChannel NotRequiredStandardChannel
        {
            get { return VBoxChannel.None; }
        }

        /// <summary>
        /// null means nothing is required. The list is copied into requiredData on each check and
        /// matched by case-insensitive name, plus units when units are given.
        /// </summary>
        public virtual Collection<MelmevoDataFile.CanChannel> RequiredCalculatedChannels
        {
            get { return null; }
        }

        /// <summary>
        /// Names and units may hold several alternatives joined by RequiredCanChannelOrSeperator;
        /// null means no CAN channel is required.
        /// </summary>
        public virtual Collection<MelmevoDataFile.CanChannel> RequiredCanChannels
        {
            get { return null; }
        }

        public virtual VBoxChannel RequiredStandardChannel
        {
            get { return VBoxChannel.None; }
        }

        public virtual bool RequiresToReadWholeDataToProcess
        {
            get
            {
                return false;
            }
        }

        public override string Title
        {
            get { return this.title; }
        }

        public void LogPluginActivation()
        {
            if (Application.Current == null)
            {
                return;
            }

            if (applicationVersion == null)
            {
                applicationVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly()?.Location ?? string.Empty).ProductVersion.Replace("*", "0")  );
            }

            Melmevo.Licensing.SoftwareUsageLogger.Instance.Log(SoftwareRegistrationCode, Title, this.Version.ToString() + " / " + applicationVersion?.ToString());
        }

        private Version assemblyVersion;

        public Version Version
        {
            get
            {
                if (assemblyVersion == null)
                {
                    assemblyVersion = new Version("0.0.0.0");

                    Assembly assembly = this.GetType().Assembly;
                    if (assembly.Location != null)
                    {
                        assemblyVersion = new Version(FileVersionInfo.GetVersionInfo(assembly.Location).ProductVersion.Replace("*", "0"   ));
                    }
                }

                return assemblyVersion;
            }
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged. OnDataContractDeserialized sets
        /// it back to true.
        /// </summary>
        public bool Visible
        {
            get { return this.visible; }

            set
            {
                this.visible = value;
                this.OnPropertyChanged("Visible", false);
            }
        }

        #endregion

        public virtual bool RunCompatibilityChecks
        {
            get
            {
                return this.Compatibility != null;
            }
        }

        public virtual bool ExpectsMultipleFiles
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Feeds HasError; it is false while Compatibility is null.
        /// </summary>
        public virtual bool ReportsProblem
        {
            get
            {
                return this.Compatibility != null && this.Compatibility.ReportsProblem;
            }
        }

        #region Internal Properties

        /// <summary>
        /// When true, OutgoingDataChanged raises nothing for this instance.
        /// </summary>
        internal bool UsedInternallyByAnotherPlugin { get; set; }

        /// <summary>
        /// Supplied from inside the assembly; GetAnotherPlugin calls it with the requested type and
        /// incoming Details.
        /// </summary>
        internal Func<Type, Details, VBoxFileProcessorPluginBase> GetOtherPlugin; 

        #endregion

        #region Protected properties

        /// <summary>
        /// Newline-terminated list of required channels that are absent, as returned by
        /// CheckIncomingDataIsValid. It is empty for a disabled plugin.
        /// </summary>
        protected string MissingChannels { get; private set; }

        /// <summary>
        /// Newline-terminated list of not-required channels that are present. The disabled branch
        /// of CheckIncomingData leaves it unchanged.
        /// </summary>
        protected string NotRequiredChannels { get; private set; }

        #endregion

        #region Public Indexers

        /// <summary>
        /// Validate runs first in every case, so it is evaluated even when IsValidationRequired is
        /// false; its result is then dropped and null is returned.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                string errorMessage = Validate(columnName);

                if (!isValidationRequired)
                {
                    return null;
                }

                return errorMessage;
            }
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Does nothing without an Application. Otherwise it posts asynchronously to the UI
        /// dispatcher, so callers on worker threads do not wait, and sends an InformationMessage
        /// under the "PluginInfo" token. A null time keeps the message's own timeout.
        /// </summary>
        public static void UpdateSlidingInfo(string message, string title, double? time = 7)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                var information = new InformationMessage(message, title);
                if (time != null)
                {
                    information.Timeout = time.Value;
                }
                Messenger.Default.Send(information, "PluginInfo");
            }));
        }

        /// <summary>
        /// Same dispatch as UpdateSlidingInfo, but sends a MessageBoxMessage under the
        /// "PluginMessage" token. callBackHandler goes to the message's constructor, and null
        /// captions are passed on unchanged.
        /// </summary>
        public static void UpdateSlidingMessage(string message, string title, double? time = 7, MessageBoxButton buttons = MessageBoxButton.OK, string okButtonCaption = null, string cancelButtonCaption = null, string yesButtonCaption = null, string noButtonCaption = null, System.Action<MessageBoxResult> callBackHandler = null)
        {
            if (Application.Current == null)
            {
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                MessageBoxMessage msgBoxMessage = new MessageBoxMessage(callBackHandler);
                msgBoxMessage.Title = title;
                msgBoxMessage.Text = message;
                msgBoxMessage.Buttons = buttons;
                msgBoxMessage.OKButtonContent = okButtonCaption;
                msgBoxMessage.CancelButtonContent = cancelButtonCaption;
                msgBoxMessage.YesButtonContent = yesButtonCaption;
                msgBoxMessage.NoButtonContent = noButtonCaption;
                if (time != null)
                {
                    msgBoxMessage.Timeout = (double)time;
                }
                Messenger.Default.Send(msgBoxMessage, "PluginMessage");
            }));
        }

        /// <summary>
        /// Passes a filecount of 0, which skips every multi-file check.
        /// </summary>
        public Melmevo.FileRoutines.MelmevoDataFile.File.Details CheckIncomingData(Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData, bool changedBySelf)
        {
            return this.CheckIncomingData(incomingData, changedBySelf, 0);
        }

        /// <summary>
        /// Used to make plugins available without checking incomning data. 
        /// For using when file is loaded without plugins/before processing anything.
        /// </summary>
        public void MakePluginAvailable()
        {
            base.IsAvailable = true;                
        }

        /// <summary>
        /// filecount above 0 turns on the multi-file checks, and above 1 it also updates the
        /// additional-channel union. Both branches end in the MultipleFileInfo union step below.
        /// </summary>
        public Details CheckIncomingData(Details incomingData, bool changedBySelf, int filecount)
        {
            Details details;
            // A disabled plugin passes incomingData through unchanged without calling
            // UpdateOutgoingData, shows the Disabled message and switches off indexer validation.
            if (!base.IsAvailable)
            {
                this.BaseLevelValidationMessage = Resources.Disabled;
                this.MissingChannels = string.Empty;
                this.IsValidationRequired = false; //DAP-25 Don't run error checking for disabled plugins.
                details = incomingData;
            }
            else
            {
                // The virtual requirement properties are re-read on each call, so changes to a
                // plugin's settings take effect on the next check.
                this.UpdateRequiredData();
                string notRequiredChannelString;
                this.MissingChannels = this.CheckIncomingDataIsValid(incomingData, this.requiredData, this.notRequiredData, out notRequiredChannelString);
                this.NotRequiredChannels  = notRequiredChannelString;
                this.IsValidationRequired = true;
                string baseLevelValidationMessage = string.Empty;
                // When LogRateHz is 0 no message is composed, so BaseLevelValidationMessage is
                // cleared even though MissingChannels may list channels.
                if (incomingData.LogRateHz != 0)
                {
                    if (!string.IsNullOrEmpty(this.MissingChannels))
                    {
                        // Each line ends in Environment.NewLine, which becomes ", ": "A", "B" give
                        // "A, B, ", and the trim of trailing commas and spaces leaves "A, B".
                        string channelNames = this.MissingChannels.Replace(Environment.NewLine, ", ").TrimEnd(',', ' ');
                        baseLevelValidationMessage = string.Format(CultureInfo.CurrentCulture, Resources.MissingChannelsMessage, channelNames);
                    }

                    if (!string.IsNullOrEmpty(this.NotRequiredChannels))
                    {
                        // Each further part goes on its own line after a "\r\n".
                        if (!string.IsNullOrEmpty(baseLevelValidationMessage))
                        {
                            baseLevelValidationMessage += "\r\n";
                        }

                        string channelNames = this.NotRequiredChannels.Replace(Environment.NewLine, ", ").TrimEnd(',', ' ');
                        baseLevelValidationMessage += string.Format(CultureInfo.CurrentCulture, Resources.NotRequiredChannelsMessage, channelNames);
                    }

                    if (filecount != 0 && this.MultipleInputFilesNeedToHaveOverlappingTimeRange)
                    {
                        // In multi-file mode, an incoming start or end time that is null is
                        // reported as incompatible time ranges.
                        if (incomingData.StartUtcTime == null || incomingData.EndUtcTime == null)
                        {
                            if (!string.IsNullOrEmpty(baseLevelValidationMessage))
                            {
                                baseLevelValidationMessage += "\r\n";
                            }

                            baseLevelValidationMessage += Resources.IncompatibleTimeRange;
                        }
                    }

                    if (filecount != 0 && this.MultipleInputFilesNeedToHaveSameLogRate)
                    {
                        // In multi-file mode a LogRateHz of -1 is reported as files with different
                        // log rates; LogRateHz 0 never reaches this check.
                        if (incomingData.LogRateHz == -1)
                        {
                            if (!string.IsNullOrEmpty(baseLevelValidationMessage))
                            {
                                baseLevelValidationMessage += "\r\n";
                            }

                            baseLevelValidationMessage += Resources.IncompatibleMultipleFilesWithDiffLogRate;
                        }
                    }

                    if (filecount != 0 && this.MultipleInputFilesNeedToHaveSameChannels)
                    {
                        var multipleFileList = incomingData.CustomObject as MultipleFileInfo;

                        if (multipleFileList != null)
                        {
                            // Every standard flag and every additional channel in the unions must
                            // be present in this file. For example, a union of Speed|Heading with
                            // incoming Speed gives Speed & union = Speed, which differs from the
                            // union, so the result is false.
                            bool sameChannels = (multipleFileList.StandardChannelsUnion & incomingData.AvailableChannels) == multipleFileList.StandardChannelsUnion;
                            sameChannels &= multipleFileList.AdditionalChannelsUnion.Intersect(incomingData.AvailableCanChannels).Count() == multipleFileList.AdditionalChannelsUnion.Count();

                            if (!sameChannels)
                            {
                                if (!string.IsNullOrEmpty(baseLevelValidationMessage))
                                {
                                    baseLevelValidationMessage += "\r\n";
                                }

                                baseLevelValidationMessage += Resources.IncompatibleMultipleFilesWithDiffChannels;
                            }
                        }
                    }
                }

                this.BaseLevelValidationMessage = baseLevelValidationMessage;

                // The derived class decides what is passed on; this runs even when the message
                // above is not empty.
                details = this.UpdateOutgoingData(incomingData, changedBySelf);
            }

            // Whichever branch produced details, a MultipleFileInfo on the outgoing data takes in
            // this step's standard and CAN channels. UpdateUnionAdditionalChannels runs only when
            // more than one file is involved.
            MultipleFileInfo outgoingMultipleFileInfo = details.CustomObject as MultipleFileInfo;

            if (outgoingMultipleFileInfo != null)
            {             
                outgoingMultipleFileInfo.UnionStandardChannels(details.AvailableChannels);
                outgoingMultipleFileInfo.UnionAdditionalChannels(details.AvailableCanChannels);

                if (filecount > 1)
                {
                    outgoingMultipleFileInfo.UpdateUnionAdditionalChannels(details.AvailableCanChannels);
                }
            }

            return details;
        }

        protected internal virtual void OnBeforeDoWork()
        {
           
        }

        public abstract IEnumerable<Sample> DoWork(Details details, IEnumerable<Sample> data, AdditionalFileInformations additionalFilesUsed);
        /// <summary>
        /// HasError calls this with string.Empty to get an object-wide error, while the indexer
        /// passes a property name.
        /// </summary>
        public abstract string Validate(string propertyName);

        public virtual FileCompatibility Compatibility { get; set; }

        #endregion

        #region Protected Methods

        /// <summary>
        /// The supplied plugin is forced available before it is returned. The cast through object
        /// throws when the plugin is not a T, and the method returns the null cast when no delegate
        /// has been set.
        /// </summary>
        protected T GetAnotherPlugin<T>(Melmevo.FileRoutines.MelmevoDataFile.File.Details incomingData = null)
        {
            if (GetOtherPlugin != null)
            {
                var otherPlugin = GetOtherPlugin.Invoke(typeof(T), incomingData);
                otherPlugin.IsAvailable = true;
                return (T) (object) otherPlugin;
            }

            return (T) (object) null;
        }

        /// <summary>
        /// Called only from CheckIncomingData and only for an available plugin. It receives the
        /// incoming Details and returns the Details handed to the next step.
        /// </summary>
        protected abstract Details UpdateOutgoingData(Details incomingData, bool changedBySelf);

        /// <summary>
        /// DataContractSerializer creates the object without running constructors or field
        /// initializers. Initialize is therefore called here to set the id, title, UniqueID and
        /// AssemblyInformation, and Visible is restored to true because its initializer did not
        /// run.
        /// </summary>
        [OnDeserializedAttribute]
        private void OnDataContractDeserialized(StreamingContext context)
        {
            Initialize();
            this.Visible = true;
            this.OnDeserialized(context);
        }
 
        /// <summary>
        /// Derived hook that runs after Initialize and the Visible reset.
        /// </summary>
        protected virtual void OnDeserialized(StreamingContext context)
        {

        }

        protected void OutgoingDataChanged()
        {
            if (UsedInternallyByAnotherPlugin)
            {
                return;
            }

            if (PluginOutgoingDataChanged != null)
            {
                PluginOutgoingDataChanged.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Adds an entry only when no existing entry has the same FileName, compared
        /// case-sensitively, and the same SourcePluginID from this instance. A repeated call for
        /// one file is therefore a no-op.
        /// </summary>
        protected void AddAdditionalFileInfo(ref AdditionalFileInformations existingList, string FileName)
        {
            if (!existingList.Any(c => c.FileName == FileName && c.SourcePluginID == uniqueID.ToString()))
            {
                existingList.Add(new AdditionalFileInformation() { FileName = FileName, SourcePluginID = UniqueID.ToString() });
            }
        }

        #endregion

        #region Private Methods

        private void RaisePropertyChangedOnUi(string propertyName)
        {
            if (this.uidispatcher != null && Thread.CurrentThread != this.uidispatcher.Thread)
            {
                this.uidispatcher.BeginInvoke(new System.Action<string>(this.RaisePropertyChangedOnUi), new object[] { propertyName });
            }
            else if (this.uidispatcher != null)
            {
                this.OnPropertyChanged(propertyName, false);
            }
        }

        /// <summary>
        /// Returns the missing required channels, one per line, and outputs the present
        /// not-required ones the same way. A null incomingData becomes an empty Details, so every
        /// requirement is reported missing. Any exception inside is replaced by a
        /// VBoxFileProcessorPluginException of type IncomingDataNotDefined.
        /// </summary>
        private string CheckIncomingDataIsValid(
            Details incomingData,
            Details requireddata,
            Details notRequireddata,
            out string notRequiredChannelString)
        {
            StringBuilder ret = new StringBuilder();
            StringBuilder notRequiredData = new StringBuilder();
            try
            {
                if (incomingData == null)
                {
                    incomingData = new Details();
                    incomingData.AvailableChannels = VBoxChannel.None;
                    incomingData.AvailableCalculatedChannels = new List<MelmevoDataFile.CanChannel>();
                    incomingData.AvailableCanChannels = new List<MelmevoDataFile.CanChannel>();
                }

                MultipleFileInfo incomingMultipleFileInfo = incomingData.CustomObject as MultipleFileInfo;
                // The multi-file union is used only for the not-required check; the required check
                // below uses this file's own AvailableChannels.
                VBoxChannel incomingDataAvailableChannels = incomingMultipleFileInfo != null ? incomingMultipleFileInfo.StandardChannelsUnion : incomingData.AvailableChannels;

                foreach (VBoxChannel channel in StandardChannels)
                {
                    // None (0) never appears as missing, because (incoming & 0) != 0 is always
                    // false.
                    if ((requireddata.AvailableChannels & channel) == channel &&
                        (incomingData.AvailableChannels & channel) != channel)
                    {
                        ret.AppendLine(channel.LocalisedString());
                    }
                    
                    // None is excluded explicitly here, since (mask & 0) == 0 holds for any mask
                    // and would otherwise always be listed.
                    if (channel != VBoxChannel.None && (notRequireddata.AvailableChannels & channel) == channel &&
                         (incomingDataAvailableChannels & channel) == channel)
                    {
                        notRequiredData.AppendLine(channel.LocalisedString());
                    }
                }

                foreach (MelmevoDataFile.CanChannel data in requireddata.AvailableCalculatedChannels)
                {
                    // Names match case-insensitively through invariant upper-casing, and an empty
                    // required unit matches any units. For example, a required "Speed" with no
                    // units accepts an incoming "SPEED" in "km/h".
                    if (
                        !incomingData.AvailableCalculatedChannels.Where(i => i.Name.ToUpper(CultureInfo.InvariantCulture) == data.Name.ToUpper(CultureInfo.InvariantCulture)
                            && (string.IsNullOrEmpty(data.Units) || i.Units.ToUpper(CultureInfo.InvariantCulture) == data.Units.ToUpper(CultureInfo.InvariantCulture))
                            )
                            .Any())
                    {
                        ret.AppendLine(data.Name);
                    }
                }

                foreach (MelmevoDataFile.CanChannel data in requireddata.AvailableCanChannels)
                {
                    // Names drop empty pieces, but units keep them so positions stay aligned. For
                    // example, "A_OR_B" with units "km/h_OR_" gives units ["km/h", ""], so B
                    // matches any units; a name with no unit of its own uses the first one.
                    string[] names = data.Name.Split(new string[] { RequiredCanChannelOrSeperator }, StringSplitOptions.RemoveEmptyEntries);
                    if (data.Units == null)
                    {
                        // CanChannel is a class here, since its Units can be set through the
                        // foreach variable. The write therefore reaches the instances held by
                        // RequiredCanChannels, because the requiredData list copies only
                        // references.
                        data.Units = string.Empty;
                    }

                    string[] unitnames = data.Units.Split(new string[] { RequiredCanChannelOrSeperator }, StringSplitOptions.None);
                    string matchingChannel = string.Empty;

                    for (int index = 0; index < names.Length; index++)
                    {
                        string cnChannelunit;
                        string cnChannelname = names[index];
                        
                        if (unitnames.Length > index)
                        {
                            cnChannelunit = unitnames[index];
                        }
                        else
                        {
                            cnChannelunit = unitnames[0];
                        }

                        // Names not found are gathered as "A or B". Finding any alternative clears
                        // the text and stops the loop, so the channel is reported only when every
                        // alternative is absent.
                        if (!incomingData.AvailableCanChannels.Where(i => i.Name.ToUpper(CultureInfo.InvariantCulture) == cnChannelname.ToUpper(CultureInfo.InvariantCulture)
                && (string.IsNullOrEmpty(cnChannelunit) || i.Units.ToUpper(CultureInfo.InvariantCulture) == cnChannelunit.ToUpper(CultureInfo.InvariantCulture))).Any())
                        {
                            if (string.IsNullOrEmpty(matchingChannel))
                            {
                                matchingChannel = cnChannelname;
                            }
                            else
                            {
                                matchingChannel += " or " + cnChannelname;
                            }
                        }
                        else
                        {
                            matchingChannel = string.Empty;
                            break;
                        }
                    }

                    if (!string.IsNullOrEmpty(matchingChannel))
                    {
                        ret.AppendLine(matchingChannel);
                    }
                }
            }
            catch
            {
                throw new VBoxFileProcessorPluginException(VBoxFileProcessorPluginExceptionType.IncomingDataNotDefined);
            }

            notRequiredChannelString = notRequiredData.ToString();
            return ret.ToString();
        }

        /// <summary>
        /// The first VBoxFileProcessorPluginAttribute, inherited ones included, supplies the id,
        /// title and registration flag. RefreshAvailability runs after RequiresRegistration has
        /// been set, and the method throws when no such attribute exists.
        /// </summary>
        protected virtual void Initialize()
        {
            this.uniqueID = Guid.NewGuid();

            object[] customAttributes = this.GetType().GetCustomAttributes(true);
            bool found = false;
            foreach (object attribute in customAttributes.Where(a => a is VBoxFileProcessorPluginAttribute))
            {
                found = true;
                VBoxFileProcessorPluginAttribute pluginAttribute = (VBoxFileProcessorPluginAttribute)attribute;
                this.id = pluginAttribute.ProductIdentifier;
                this.title = pluginAttribute.ProductName;
                this.RequiresRegistration = pluginAttribute.RequiresRegistration;
                this.RefreshAvailability();
                break;
            }
            if (!found)
            {
                throw new VBoxFileProcessorPluginException(
                    VBoxFileProcessorPluginExceptionType.PluginAttributeNotImplemented);
            }

            Assembly assembly = this.GetType().Assembly;
            this.AssemblyInformation = new AssemblyInfo(assembly);
        }

        internal protected virtual void CancelledInMiddle() { }
        
        [SuppressMessage(
             "Microsoft.Usage",
             "CA2214:DoNotCallOverridableMethodsInConstructors",
             Justification = "Needs to be virtual for derived classes")]
        private void UpdateRequiredData()
        {
            if (this.requiredData == null)
            {
                this.requiredData = new Details
                {
                    AvailableChannels = this.RequiredStandardChannel,
                    AvailableCalculatedChannels =
                        this.RequiredCalculatedChannels == null
                            ? new List<MelmevoDataFile.CanChannel>()
                            : new List<MelmevoDataFile.CanChannel>(this.RequiredCalculatedChannels),
                    AvailableCanChannels =
                        this.RequiredCanChannels == null
                            ? new List<MelmevoDataFile.CanChannel>()
                            : new List<MelmevoDataFile.CanChannel>(this.RequiredCanChannels)
                };
            }
            else
            {
                this.requiredData.AvailableChannels = this.RequiredStandardChannel;
                this.requiredData.AvailableCalculatedChannels =
                    this.RequiredCalculatedChannels == null
                        ? new List<MelmevoDataFile.CanChannel>()
                        : new List<MelmevoDataFile.CanChannel>(this.RequiredCalculatedChannels);
                this.requiredData.AvailableCanChannels =
                    this.RequiredCanChannels == null
                        ? new List<MelmevoDataFile.CanChannel>()
                        : new List<MelmevoDataFile.CanChannel>(this.RequiredCanChannels);
            }

            if (this.notRequiredData == null)
            {
                this.notRequiredData = new Details
                {
                    AvailableChannels = this.NotRequiredStandardChannel,                 
                };
            }
            else
            {
                this.notRequiredData.AvailableChannels = this.NotRequiredStandardChannel;
            }
        }

        #endregion
    }
}
