using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.DataSource;
using Melmevo.DataSource.Win;
using Melmevo.DataTypes;
using Melmevo.Geodetics;
using Melmevo.SessionManager;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.PluginBase.MultipleRunsTest;
using Melmevo.VBOXTestSuite.PluginBase.Properties;
using Melmevo.WPF.Controls;
using static Melmevo.WPF.Controls.DrawingBoard;
using Melmevo.WPF.Controls;
using static Melmevo.Core.Extensions;
using static Melmevo.WPF.Utilities.Extensions;
using MelmevoCommand = Melmevo.Core.MelmevoCommand;
using LocalTangentPlane = Melmevo.Geodetics.LocalTangentPlane;
// the format options of the data source (Melmevo.DataTypes.FormatOptions is an enum of formats)
using FormatOptions = Melmevo.DataSource.FormatOptions;

namespace Melmevo.VBOXTestSuite.PluginBase.Settings
{
	[DataContract]
	public abstract partial class SettingsBase : BasePropertyChanged
	{
		/// <summary>
		/// Defaults to true. The setter copies this flag onto each line condition's InColumn, and
		/// Initialise and the line-condition handler apply it to existing and newly added items.
		/// </summary>
		[DataMember]
		private bool isLineConditionInColumn = true;
		/// <summary>
		/// Key of the default gate that GatesToBeCapturedMain always appends. A gate whose key
		/// equals a GateInfo key, or starts with that key plus an underscore, is matched to that
		/// GateInfo.
		/// </summary>
		protected internal const string GateKey = "Gate";
		protected const double DefaultGateWidth = 20d;
		/// <summary>
		/// Cached validity: null means not yet computed. IsConfigurationInValid fills it and
		/// RefreshConfigurationValidity clears it.
		/// </summary>
		private bool? isConfigurationInValid = null;
		/// <summary>
		/// True only while Restore runs, so LineConditions_CollectionChanged leaves restored line
		/// conditions untouched.
		/// </summary>
		private bool restoringAfterCancellation = false;

		/// <summary>
		/// Initialise creates this empty when it is absent. The Gates property is marked
		/// NoSnapShot, so gate edits are neither captured nor rolled back by the snapshot cycle.
		/// </summary>
		[DataMember]
		ObservableCollection<GateSettings> gates = null;
		[NoSnapShotAttribute]
		public ObservableCollection<GateSettings> Gates => gates;

		/// <summary>
		/// Can stay null until AddArea creates it, so readers check for null. It is excluded from
		/// the snapshot like Gates.
		/// </summary>
		[DataMember]
		List<AreaSettings> areas = null;
		[NoSnapShotAttribute]
		public List<AreaSettings> Areas => areas;

		[DataMember]
		private ObservableCollection<LineCondition> lineConditions = null;

		[DataMember]
		private ObservableCollection<FrequencyDistributionSetting> frequencyDistributions = null;

		[DataMember]
		private ObservableCollection<PassCondition> preEntryPassConditions = null;

		[DataMember]
		private ObservableCollection<PassCondition> preEntryToleranceConditions = null;

		[DataMember]
		private ObservableCollection<PassCondition> passConditions = null;

		[DataMember]
		private ObservableCollection<PassCondition> toleranceConditions = null;

		/// <summary>
		/// Null means no distribution is selected, matching the empty first entry of
		/// AvailableFrequencyDistributionTypes.
		/// </summary>
		[DataMember]
		private eFrequencyDistributionType? frequencyDistributionType = null;

		/// <summary>
		/// Kept in base units; FrequencyDistributionStep converts it for distance intervals.
		/// </summary>
		[DataMember]
		private double frequencyDistributionStep = 0;

		/// <summary>
		/// Last time event reported through TimeEventAddedOrRemoved. It drives
		/// IsTimeEventNeedRefreshing and its message until ClearPreviouslyUsedTimeEvents resets it.
		/// </summary>
		private TimeEvent lastTimeEventAddedOrRemoved = null;

		[DataMember]
		eCentrelineHeadingReferenceMode centrelineHeadingReferenceMode = eCentrelineHeadingReferenceMode.Manual;

		[DataMember]
		double manualReferenceHeading = 0;

		/// <summary>
		/// Set by RemoveArea and cleared by AreasCommited. It keeps IsAreaNeedRefreshing true even
		/// when no remaining area is dirty.
		/// </summary>
		private bool areaRemoved;
		/// <summary>
		/// Gates removed since the last GatesCommited. Every Initialise call recreates it empty,
		/// and IsGateNeedRefreshing checks whether any of these gates was in use.
		/// </summary>
		private List<GateSettings> gatesRemoved;
		/// <summary>
		/// Maps UI section keys to their expanded state. Initialise creates it when it is missing,
		/// so the two accessors below assume it is not null.
		/// </summary>
		[DataMember]
		private Dictionary<string, bool> expandedStates = null;


		/// <summary>
		/// Provides a header info that will be used as a title for tests results when saving tests results.
		/// </summary>
		protected internal abstract HeadingTitle HeadingWithParameters { get; }

		/// <summary>
		/// Returns null for a key that was never stored, so the caller can apply its own default.
		/// </summary>
		internal bool? GetExpandedState(string key)
		{
			if (expandedStates.ContainsKey(key))
			{
				return expandedStates[key];
			}
			return null;
		}

		/// <summary>
		/// Adds the key or overwrites it, so repeated calls for one key keep only the last value.
		/// </summary>
		internal void SetExpandedState(string key, bool expanded)
		{
			if (expandedStates.ContainsKey(key))
			{
				expandedStates[key] = expanded;
			}
			else
			{
				expandedStates.Add(key, expanded);
			}
		}

		/// <summary>
		/// Stores the initial value of all non-constant properties. This will be used to restore the old value in the case of a cancellation by the user.
		/// </summary>
		Dictionary<string, object> propertyValuesBeforeEdit;

		/// <summary>
		/// Clears the previous snapshot first, so each call starts a new edit session. Read-write
		/// properties are stored as their current value, which for reference types is the same
		/// object. Readable list properties get a list of freshly constructed items whose
		/// read-write properties are copied one by one.
		/// </summary>
		internal void TakeSnapShot()
		{
			propertyValuesBeforeEdit.Clear();
			foreach (PropertyInfo pi in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				if (pi.GetCustomAttribute(typeof(NoSnapShotAttribute)) == null)
				{
					if (pi.CanWrite && pi.CanRead)
					{
						object valToCopy = pi.GetValue(this, null);
						// Only Dictionary<string, bool> values get a new instance here. Other
						// reference values are stored as the live object, so changing them in
						// place also changes the snapshot.
						propertyValuesBeforeEdit.Add(pi.Name, DeepCopyIfNecessary(valToCopy));
					}
					else if (pi.CanRead && typeof(IList).IsAssignableFrom(pi.PropertyType))
					{
						List<object> lst = new List<object>();
						IList childObjects = pi.GetValue(this, null) as IList;
						if (childObjects != null)
						{
							foreach (var childObject in childObjects)
							{
								// Each child type needs a public parameterless constructor,
								// because Activator.CreateInstance builds the copy.
								var copyChildObject = Activator.CreateInstance(childObject.GetType());
								// Copied pass conditions point back to these settings, as the live
								// ones do through Initialise and PassConditions_CollectionChanged.
								if (copyChildObject is PassCondition)
								{
									((PassCondition)copyChildObject).Parent = this;
								}
								foreach (PropertyInfo childProperty in childObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
								{
									if (childProperty.GetCustomAttribute(typeof(NoSnapShotAttribute)) == null)
									{
										if (childProperty.CanRead && childProperty.CanWrite)
										{
											// At this level values are copied without
											// DeepCopyIfNecessary, unlike inside nested lists.
											childProperty.SetValue(copyChildObject, childProperty.GetValue(childObject));
										}
										else if (childProperty.CanRead && typeof(IList).IsAssignableFrom(childProperty.PropertyType))
										{
											// Nested list properties are copied recursively into
											// the list that the new copy created for itself.
											TakeSnapShotOfChildListObject(copyChildObject, childProperty, childProperty.GetValue(childObject) as IList);
										}
									}
								}
								lst.Add(copyChildObject);
							}
						}
						// An empty list is stored when the live list is null or empty.
						propertyValuesBeforeEdit.Add(pi.Name, lst);
					}
				}
			}
		}

		/// <summary>
		/// Gives dictionary values such as ExpandedStates their own copy, so later edits to the
		/// live dictionary do not alter the snapshot. Everything else is returned as it is.
		/// </summary>
		private object DeepCopyIfNecessary(object valToCopy)
		{
			var dictionaryToCopy = valToCopy as Dictionary<string, bool>;
			if (dictionaryToCopy != null)
			{
				return dictionaryToCopy.ToDictionary(c => c.Key, c => c.Value);
			}
			return valToCopy;
		}

		/// <summary>
		/// Fills a list property of a freshly created copy. It reads the list the copy's
		/// constructor created, clears it and adds one new copy per source item, recursing for
		/// deeper list properties, so the copy ends up with its own items instead of the originals.
		/// </summary>
		private void TakeSnapShotOfChildListObject(object ParentItemToPreserve, PropertyInfo ChildListPropertyInfo, IList childObjects)
		{
			//Get a copy of the original IList property refereing to original childObjects for each property
			IList origChildObjects = ChildListPropertyInfo.GetValue(ParentItemToPreserve) as IList;
			//Get the original IList property and clear it to replace with a copy of the original childObject
			origChildObjects.Clear();
			//Save the values for the child IList property inside child parent object
			if (childObjects != null && origChildObjects != null)
			{
				foreach (var childObject in childObjects)
				{
					var copyChildObject = Activator.CreateInstance(childObject.GetType());

					foreach (PropertyInfo pi in childObject.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
					{
						if (pi.GetCustomAttribute(typeof(NoSnapShotAttribute)) == null)
						{
							if (pi.CanRead && pi.CanWrite)
							{
								var valToCopy = pi.GetValue(childObject);
								pi.SetValue(copyChildObject, DeepCopyIfNecessary(valToCopy));
							}
							else if (pi.CanRead && typeof(IList).IsAssignableFrom(pi.PropertyType))
							{
								TakeSnapShotOfChildListObject(copyChildObject, pi, pi.GetValue(childObject) as IList);
							}
						}
					}
					//maintaining the orginal parent list for each child property
					origChildObjects.Add(copyChildObject);
				}
			}
		}


		/// <summary>
		/// Walks the snapshot keys, skips properties marked NoRescan, and stops at the first
		/// difference. A list counts as changed when exactly one side is null, the counts differ,
		/// or the elements at some index fail Object.Equals. Snapshot elements are new copies, so
		/// the element type's Equals override decides whether an item counts as unchanged.
		/// </summary>
		internal bool HasChanged()
		{
			bool changed = false;
			foreach (string propName in propertyValuesBeforeEdit.Keys)
			{
				// Only properties captured by TakeSnapShot are visited, so this must follow a
				// snapshot. With an empty snapshot it returns false.
				PropertyInfo pi = GetType().GetProperty(propName);
				if (!pi.IsDefined(typeof(NoRescanAttribute)))
				{
					object val = pi.GetValue(this);
					object takenSnapShot = propertyValuesBeforeEdit[propName];
					// Both sides null counts as unchanged, and the property is skipped.
					if (val != null || takenSnapShot != null)
					{
						if (typeof(IList).IsAssignableFrom(pi.PropertyType))
						{
							changed = ((val == null && takenSnapShot != null) || (val != null && takenSnapShot == null));
							if (!changed)
							{
								changed = (((IList)val).Count != ((IList)takenSnapShot).Count);
								if (!changed)
								{
									for (int i = 0; i < ((IList)val).Count; i++)
									{
										object currentObject = ((IList)val)[i];
										object takenSnapShotObject = ((IList)takenSnapShot)[i];
										if (!Object.Equals(currentObject, takenSnapShotObject))
										{
											changed = true;
											if (currentObject is LineCondition lineCondition)
											{
												// If we're changing the line condition slection, clear the column setting.
												lineCondition.ResultColumnsList?.Clear();
											}
											// The loop stops at the first mismatching index, so
											// only that line condition has its result columns
											// cleared.
											break;
										}
									}
								}
							}

						}
						else
						{
							// Non-list values use Object.Equals, so boxed values compare by value
							// and other objects by their Equals override or by reference.
							changed = !Object.Equals(takenSnapShot, val);
						}
						if (changed)
						{
							break;
						}
					}
				}
			}
			return changed;
		}

		/// <summary>
		/// Removes pass, pre-entry, tolerance and pre-entry tolerance conditions whose channel is
		/// null or empty, so rows left blank are not kept. Each loop queries the list again after
		/// every removal until no such row remains.
		/// </summary>
		internal void Commit()
		{
			if (passConditions != null)
			{
				PassCondition pc = this.passConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				while (pc != null)
				{
					passConditions.Remove(pc);
					pc = this.passConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				}
			}

			if (preEntryPassConditions != null)
			{
				PassCondition pc = this.preEntryPassConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				while (pc != null)
				{
					preEntryPassConditions.Remove(pc);
					pc = this.preEntryPassConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				}
			}

			if (toleranceConditions != null)
			{
				PassCondition pc = this.toleranceConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				while (pc != null)
				{
					toleranceConditions.Remove(pc);
					pc = this.toleranceConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				}
			}
			if (preEntryToleranceConditions != null)
			{
				PassCondition pc = this.preEntryToleranceConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				while (pc != null)
				{
					preEntryToleranceConditions.Remove(pc);
					pc = this.preEntryToleranceConditions.FirstOrDefault(c => c.Channel == null || c.Channel.IsEmpty);
				}
			}
		}


		/// <summary>
		/// Writes the snapshot back. Writable properties get the stored value, and read-only list
		/// properties are cleared and refilled with the stored copies, so bound collections keep
		/// their identity. The flag set here is reset in finally even if a setter throws.
		/// </summary>
		internal void Restore()
		{
			restoringAfterCancellation = true;
			try
			{
				foreach (string propName in propertyValuesBeforeEdit.Keys)
				{
					PropertyInfo pi = GetType().GetProperty(propName);
					if (pi.CanWrite)
					{
						pi.SetValue(this, propertyValuesBeforeEdit[propName], null);
					}
					else if (pi.CanRead && typeof(IList).IsAssignableFrom(pi.PropertyType))
					{
						IList tobeSetwithcopy = pi.GetValue(this) as IList;
						if (tobeSetwithcopy != null)
						{
							// Clearing and re-adding raise collection events. Pass conditions
							// regain their parent through PassConditions_CollectionChanged, while
							// the line-condition handler returns early because the restoring flag
							// is set.
							tobeSetwithcopy.Clear();
							IList childObjects = propertyValuesBeforeEdit[propName] as IList;
							if (childObjects != null)
							{
								foreach (var childObject in childObjects)
								{
									tobeSetwithcopy.Add(childObject);
								}
							}
						}
					}
				}
			}
			finally
			{
				restoringAfterCancellation = false;
			}
		}

		/// <summary>
		/// Default value of 1.0 that derived settings may override.
		/// </summary>
		protected internal virtual double MinimumTimeBetweenStartAndResetConditionWhenBrakeTriggerInvolved()
		{
			return 1.0;
		}

		/// <summary>
		/// The base behaviour points each line condition's Parent at these settings; an override
		/// that skips the base call leaves that step undone.
		/// </summary>
		protected virtual void OnConfigurationChanged()
		{
			if (LineConditions != null)
			{
				foreach (LineCondition LineCondition in LineConditions)
				{
					LineCondition.Parent = this;
				}
			}
		}

		internal void OnConfigurationChangedMain()
		{
			OnConfigurationChanged();
		}

		internal void RefreshConfigurationValidity()
		{
			isConfigurationInValid = null;
		}

		/// <summary>
		/// Computed on the first read after a reset. Any non-empty message from
		/// ValidateOnConfigurationChange means invalid, and the result is cached until
		/// RefreshConfigurationValidity is called.
		/// </summary>
		internal bool IsConfigurationInValid
		{
			get
			{
				if (!isConfigurationInValid.HasValue)
				{
					isConfigurationInValid = !string.IsNullOrEmpty(ValidateOnConfigurationChange());
				}
				return isConfigurationInValid.Value;
			}
		}

		/// <summary>
		/// Excluded from the snapshot; only derived classes can assign it.
		/// </summary>
		[NoSnapShotAttribute]
		public List<string> GatesToExcludeAtRunLevel { get; protected set; }

		/// <summary>
		/// Creates the snapshot store, then calls Initialise to create the collections and hook
		/// their handlers.
		/// </summary>
		public SettingsBase()
		{
			propertyValuesBeforeEdit = new Dictionary<string, object>();
			Initialise();
		}

		/// <summary>
		/// Walks this object's public properties recursively. For each non-empty ChannelInfo it
		/// finds, it stores the session key together with the session channel that the session
		/// resolves for that channel and the parent. It only descends into objects whose type
		/// namespace contains the Melmevo.VBOXTestSuite prefix, and it skips primitive and
		/// PluginViewModelBase-typed properties, so it does not climb into the parent view model.
		/// Collections have System namespaces and are therefore not entered.
		/// </summary>
		internal void SetSessionChannels(SessionBase session)
		{
			void SetChannels(object obj)
			{
				Type objType = obj.GetType();
				if (objType.Namespace.Contains(nameof(Melmevo) + "." + nameof(VBOXTestSuite)))
				{
					foreach (PropertyInfo pi in objType.GetProperties(BindingFlags.Instance | BindingFlags.Public))
					{
						if (pi.PropertyType.IsPrimitive == false && pi.PropertyType != typeof(PluginViewModelBase) && pi.PropertyType.IsSubclassOf(typeof(PluginViewModelBase)) == false)
						{
							object val = pi.GetValue(obj);
							if (val != null)
							{
								if (pi.PropertyType == typeof(ChannelInfo))
								{
									var channel = val as ChannelInfo;
									if (!channel.IsEmpty)
									{
										channel.CurrentSessionChannel = (session.SessionKey, session.GetSessionChannelInfo(channel.Channel, parent));
									}
								}
								else
								{
									SetChannels(val);
								}
							}
						}
					}
				}
			}
			SetChannels(this);
		}

		/// <summary>
		/// A DataContract serializer does not run the constructor, so this repeats the
		/// constructor's work: the snapshot store is recreated and Initialise rebuilds defaults and
		/// event hooks. Empty gates are dropped, and then the remaining gates, pass conditions and
		/// line conditions each get their own OnDeserialized call.
		/// </summary>
		protected internal virtual void OnDeserialized(StreamingContext context)
		{
			//this is a must restore and do defaulting as base. Do not remove!!
			propertyValuesBeforeEdit = new Dictionary<string, object>();
			Initialise();

			if (Gates != null)
			{
				// Empty gates are removed one at a time. Each removal goes through
				// Gates_CollectionChanged, which unhooks the handler that Initialise has just
				// attached.
				GateSettings GateSetting = Gates.FirstOrDefault(c => c.IsEmpty);
				while (GateSetting != null)
				{
					Gates.Remove(GateSetting);
					GateSetting = Gates.FirstOrDefault(c => c.IsEmpty);
				}

				foreach (GateSettings gate in Gates)
				{
					gate.OnDeserialized(context);
				}
			}

			if (passConditions != null)
			{
				foreach (PassCondition passConidition in passConditions)
				{
					passConidition.OnDeserialized(context);
				}
			}

			if (LineConditions != null)
			{
				foreach (var lineCondition in LineConditions)
				{
					lineCondition.OnDeserialized(context);
				}
			}
		}

		/// <summary>
		/// Changing the flag pushes the new value onto every existing line condition; new ones pick
		/// it up in LineConditions_CollectionChanged.
		/// </summary>
		public bool IsLineConditionInColumn
		{
			get
			{
				return isLineConditionInColumn;
			}
			set
			{
				if (isLineConditionInColumn != value)
				{
					isLineConditionInColumn = value;
					RaisePropertyChanged("IsLineConditionInColumn");
					if (LineConditions != null)
					{
						foreach (LineCondition lineCondition in LineConditions)
						{
							lineCondition.InColumn = value;
						}
					}
				}
			}
		}

		public ObservableCollection<LineCondition> LineConditions
		{
			get
			{
				return lineConditions;
			}

		}

		/// <summary>
		/// Also raises notifications for the step-applicability flag and the description, since
		/// both depend on the type. The stored step is not converted when the type changes.
		/// </summary>
		public eFrequencyDistributionType? FrequencyDistributionType
		{
			get
			{
				return frequencyDistributionType;
			}
			set
			{
				if (frequencyDistributionType != value)
				{
					frequencyDistributionType = value;
					RaisePropertyChanged("FrequencyDistributionType");
					RaisePropertyChanged("FrequencyDistributionStepApplicable");
					RaisePropertyChanged("FrequencyDistributionTypeDescription");
				}
			}
		}

		/// <summary>
		/// Builds the label for the distribution results. The two interval types insert the
		/// base-unit step, formatted with time or distance units, into their resource text. Returns
		/// null when no type is selected or the value matches no case.
		/// </summary>
		public string FrequencyDistributionTypeDescription
		{
			get
			{
				if (FrequencyDistributionType.HasValue)
				{
					switch (FrequencyDistributionType.Value)
					{
						case eFrequencyDistributionType.TimeSpent:
							return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.TotalTimeSpentDesc + ":";
						case eFrequencyDistributionType.DistanceTravelled:
							return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.TotalDistanceTravelledDesc + ":";
						case eFrequencyDistributionType.Count:
							return Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.CountOfSamplesDesc + ":";
						case eFrequencyDistributionType.AtTimeInterval:
							return String.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.CountAtTimeIntervalDesc, CommonFunctions.Instance.GetFormattedValueWithUnits(FrequencyDistributionStepInBaseUnit, ParameterUnitType.Time)) + ":";
						case eFrequencyDistributionType.AtDistanceInterval:
							return String.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.CountAtDistanceIntervalDesc, CommonFunctions.Instance.GetFormattedValueWithUnits(FrequencyDistributionStepInBaseUnit, ParameterUnitType.Distance)) + ":";
					}
				}
				return null;
			}
		}

		/// <summary>
		/// First yields a null entry with an empty caption so the user can choose no distribution,
		/// then each enum value with its localised name. Distance intervals get the current user
		/// distance unit as a suffix, and time intervals get seconds.
		/// </summary>
		public IEnumerable<KeyValuePair<eFrequencyDistributionType?, string>> AvailableFrequencyDistributionTypes
		{
			get
			{
				yield return new KeyValuePair<eFrequencyDistributionType?, string>(null, string.Empty);
				foreach (eFrequencyDistributionType item in typeof(eFrequencyDistributionType).GetEnumValues())
				{
					string suffix;
					switch (item)
					{
						case eFrequencyDistributionType.AtDistanceInterval:
							suffix = " (" + FormatOptions.Instance.Distance.Units.LocalisedString() + ")";
							break;
						case eFrequencyDistributionType.AtTimeInterval:
							suffix = " (s)";
							break;
						default:
							suffix = string.Empty;
							break;
					}
					yield return new KeyValuePair<eFrequencyDistributionType?, string>(item, item.LocalisedString() + suffix);
				}
			}
		}

		/// <summary>
		/// True only when a type is selected, that type is TimeSpent, DistanceTravelled or Count or
		/// the step is non-zero, and at least one distribution setting reports IsReady. An interval
		/// type with a zero step therefore yields false.
		/// </summary>
		internal bool HasFrequencyDistrubution
		{
			get
			{
				if (frequencyDistributionType.HasValue && (frequencyDistributionType.Value == eFrequencyDistributionType.TimeSpent || frequencyDistributionType.Value == eFrequencyDistributionType.DistanceTravelled || frequencyDistributionType.Value == eFrequencyDistributionType.Count || frequencyDistributionStep != 0))
				{
					if (FrequencyDistributions != null)
					{
						return FrequencyDistributions.Count(c => c.IsReady == true) > 0;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// The field stays in base units. For distance intervals the getter converts it to the user
		/// unit and the setter converts back; time and other types pass straight through. The
		/// setter raises its notifications even when the value is unchanged.
		/// </summary>
		public double FrequencyDistributionStep
		{
			get
			{
				if (frequencyDistributionType == eFrequencyDistributionType.AtDistanceInterval)
				{
					return CommonFunctions.Instance.ConvertToUserUnit(frequencyDistributionStep, ParameterUnitType.Distance, false);
				}
				return frequencyDistributionStep;
			}
			set
			{
				if (frequencyDistributionType == eFrequencyDistributionType.AtDistanceInterval)
				{
					frequencyDistributionStep = CommonFunctions.Instance.ConvertToBaseUnit(value, ParameterUnitType.Distance);
				}
				else
				{
					frequencyDistributionStep = value;
				}
				RaisePropertyChanged("FrequencyDistributionStep");
				RaisePropertyChanged("FrequencyDistributionTypeDescription");
			}
		}

		/// <summary>
		/// Raw base-unit step for calculations and for the description text, without the user-unit
		/// conversion.
		/// </summary>
		internal double FrequencyDistributionStepInBaseUnit
		{
			get
			{
				return frequencyDistributionStep;
			}
		}

		/// <summary>
		/// True only for the two interval types, the only ones that use a step.
		/// </summary>
		public bool FrequencyDistributionStepApplicable
		{
			get
			{
				return frequencyDistributionType == eFrequencyDistributionType.AtDistanceInterval || frequencyDistributionType == eFrequencyDistributionType.AtTimeInterval;
			}
		}

		public ObservableCollection<FrequencyDistributionSetting> FrequencyDistributions
		{
			get
			{
				return frequencyDistributions;
			}
		}

		public ObservableCollection<PassCondition> PassConditions
		{
			get
			{
				return passConditions;
			}
		}

		/// <summary>
		/// True after any area removal until AreasCommited runs, or while any remaining area
		/// reports IsDirty.
		/// </summary>
		public bool IsAreaNeedRefreshing
		{
			get
			{
				if (areaRemoved)
				{
					return true;
				}
				if (Areas != null)
				{
					return Areas.Any(c => c.IsDirty);
				}
				return false;
			}
		}

		/// <summary>
		/// Applies only once the parent has sessions. It is true when a removed gate, or a dirty
		/// remaining gate, is referenced by a pass condition, a multiple-runs grid column, a
		/// derived test condition or a line condition. Gates that nothing uses can change without
		/// forcing a refresh.
		/// </summary>
		public bool IsGateNeedRefreshing
		{
			get
			{
				if (Parent?.HasSessions == true)
				{
					if (gatesRemoved != null && (gatesRemoved.Any(c => IsGateUsedInColumnOrPassCondition(c)) || gatesRemoved.Any(c => IsGateUsedInTestCondition(c)) || gatesRemoved.Any(c => IsGateUsedInGeneralLineCondition(c))))
					{
						return true;
					}
					if (Gates != null)
					{
						return Gates.Any(c => c.IsDirty && (IsGateUsedInColumnOrPassCondition(c) || IsGateUsedInTestCondition(c) || IsGateUsedInGeneralLineCondition(c)));
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Keeps only the latest event, replacing any earlier one, and notifies both properties
		/// that depend on it.
		/// </summary>
		internal void TimeEventAddedOrRemoved(TimeEvent timeEvent)
		{
			lastTimeEventAddedOrRemoved = timeEvent;
			RaisePropertyChanged("IsTimeEventNeedRefreshing");
			RaisePropertyChanged("TimeEventNeedRefreshingMessage");
		}

		/// <summary>
		/// True only when the parent has sessions and the remembered event is used by a grid
		/// column, a derived test condition or a line condition's gate key.
		/// </summary>
		public bool IsTimeEventNeedRefreshing
		{
			get
			{
				if (Parent?.HasSessions == true && lastTimeEventAddedOrRemoved != null)
				{
					if (IsTimeEventUsedInColumnOrPassCondition(lastTimeEventAddedOrRemoved) || IsTimeEventOrEventTypeUsedInTestCondition(lastTimeEventAddedOrRemoved) || IsTimeEventUsedInGeneralLineCondition(lastTimeEventAddedOrRemoved))
					{
						return true;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Looks up the remembered event's type among the parent's time event types. Returns null
		/// when there is no event, no parent or no matching type; otherwise returns the refresh
		/// message with that type's caption.
		/// </summary>
		public string TimeEventNeedRefreshingMessage
		{
			get
			{
				TimeEventType tmType = lastTimeEventAddedOrRemoved != null ? Parent?.TimeEventTypes?.Find(c => c.TimeEventTypeId == lastTimeEventAddedOrRemoved.EventTypeId) : null;
				if (tmType == null)
				{
					return null;
				}
				return String.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.TimeEventRefreshMessage, tmType?.TimeEventTypeCaption ?? string.Empty);
			}
		}

		/// <summary>
		/// The setter replaces the dictionary without raising a notification. Because this property
		/// is read-write, TakeSnapShot captures a copy through DeepCopyIfNecessary and Restore puts
		/// it back.
		/// </summary>
		public Dictionary<string, bool> ExpandedStates
		{
			get
			{
				return expandedStates;
			}

			set
			{
				expandedStates = value;
			}
		}

		public ObservableCollection<PassCondition> ToleranceConditions
		{
			get
			{
				return toleranceConditions;
			}
		}

		public ObservableCollection<PassCondition> PreEntryPassConditions
		{
			get
			{
				return preEntryPassConditions;
			}
		}

		public ObservableCollection<PassCondition> PreEntryToleranceConditions
		{
			get
			{
				return preEntryToleranceConditions;
			}
		}

		/// <summary>
		/// Unhooks the area's change handler before removing it, then sets areaRemoved so the
		/// refresh flag stays set after the list no longer holds the area. Unknown keys are
		/// ignored.
		/// </summary>
		internal void RemoveArea(Guid areaKey)
		{
			AreaSettings area = Areas.FirstOrDefault(c => c.AreaKey.Equals(areaKey));
			if (area != null)
			{
				area.PropertyChanged -= AreaSetting_PropertyChanged;
				Areas.Remove(area);
				areaRemoved = true;
				OnPropertyChanged("IsAreaNeedRefreshing");
			}
		}

		/// <summary>
		/// Removes from the end by index so the remaining indices stay valid. Each removal is
		/// recorded in gatesRemoved and unhooked by Gates_CollectionChanged. GateRemoved then runs
		/// for every entry in gatesRemoved, which also includes gates removed earlier and not yet
		/// committed.
		/// </summary>
		internal void RemoveAllGates()
		{
			for (int i = gates.Count - 1; i >= 0; i--)
			{
				GateSettings item = gates[i];
				Gates.RemoveAt(i);
				gatesRemoved.Add(item);
			}
			OnPropertyChanged("IsGateNeedRefreshing");
			Parent.RefreshDataValidationMessage();
			gatesRemoved.ForEach(c => GateRemoved(c.Key));
		}

		/// <summary>
		/// A null gate is ignored. The parent's data validation message is refreshed before the
		/// GateRemoved hook runs, so Parent must be set here.
		/// </summary>
		internal void RemoveGate(GateSettings gateSetting)
		{
			if (gateSetting != null)
			{
				Gates.Remove(gateSetting);
				gatesRemoved.Add(gateSetting);
				OnPropertyChanged("IsGateNeedRefreshing");
				Parent.RefreshDataValidationMessage();
				GateRemoved(gateSetting.Key);
			}
		}

		/// <summary>
		/// Clears the removal flag and commits each area, then notifies so bindings re-read
		/// IsAreaNeedRefreshing.
		/// </summary>
		internal void AreasCommited()
		{
			areaRemoved = false;
			if (Areas != null)
			{
				Areas.ForEach(c => c.Commit());
			}
			OnPropertyChanged("IsAreaNeedRefreshing");
		}

		/// <summary>
		/// Forgets removed gates and commits each remaining gate; it is the counterpart of
		/// RemoveGate and RemoveAllGates for the refresh flag.
		/// </summary>
		internal void GatesCommited()
		{
			if (gatesRemoved != null)
			{
				gatesRemoved.Clear();
			}
			if (Gates != null)
			{
				foreach (GateSettings gateSetting in Gates)
				{
					gateSetting.Commit();
				}
			}
			OnPropertyChanged("IsGateNeedRefreshing");
		}

		internal void ClearPreviouslyUsedTimeEvents()
		{
			lastTimeEventAddedOrRemoved = null;
			RaisePropertyChanged("IsTimeEventNeedRefreshing");
			RaisePropertyChanged("TimeEventNeedRefreshingMessage");
		}

		/// <summary>
		/// Builds a new area from a reference point and local-plane points and gives it the
		/// category of the first entry in AreasToBeCaptured, which must therefore be non-null and
		/// non-empty. It subscribes to the area so its changes update IsAreaNeedRefreshing.
		/// </summary>
		internal AreaSettings AddArea(Geodetic reference, List<LocalTangentPlane> points)
		{
			if (areas == null)
			{
				areas = new List<AreaSettings>();
			}
			AreaSettings area = new AreaSettings(reference, points, this);
			area.CategoryKey = AreasToBeCaptured.First().CategoryKey;
			areas.Add(area);
			area.PropertyChanged += AreaSetting_PropertyChanged;
			OnPropertyChanged("IsAreaNeedRefreshing");
			return area;
		}
		/// <summary>
		/// Ignores an area whose AreaKey is already present. Otherwise it marks the area dirty so
		/// IsAreaNeedRefreshing reports it, then adds it and subscribes.
		/// </summary>
		internal void AddArea(AreaSettings area)
		{
			if (areas == null)
			{
				areas = new List<AreaSettings>();
			}
			if (areas.Any(a => a.AreaKey.Equals(area.AreaKey)))
			{
				return;
			}
			area.MakeDirty();
			areas.Add(area);
			area.PropertyChanged += AreaSetting_PropertyChanged;
			OnPropertyChanged("IsAreaNeedRefreshing");
		}

		/// <summary>
		/// Any area property change raises the refresh flag again; reading the flag re-checks
		/// IsDirty.
		/// </summary>
		private void AreaSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnPropertyChanged("IsAreaNeedRefreshing");
		}

		protected internal virtual bool HideLineResultGrid()
		{
			return false;
		}

		/// <summary>
		/// Derived classes return a non-empty message to mark the configuration invalid, as
		/// IsConfigurationInValid reads it.
		/// </summary>
		protected internal virtual string ValidateOnConfigurationChange()
		{
			return string.Empty;
		}

		/// <summary>
		/// Hook for derived tests that reference gates in their own conditions;
		/// IsGateNeedRefreshing counts it.
		/// </summary>
		protected virtual bool IsGateUsedInTestCondition(GateSettings gateSetting)
		{
			return false;
		}

		protected internal virtual bool IsTimeEventOrEventTypeUsedInTestCondition(TimeEvent timeEvent)
		{
			return false;
		}

		/// <summary>
		/// Matches pass conditions set at a gate with this gate's key and, in a multiple-runs test,
		/// grid columns whose aggregate LineKey equals that key.
		/// </summary>
		private bool IsGateUsedInColumnOrPassCondition(GateSettings gatesetting)
		{
			bool result = passConditions.Any(c => c.Mode != null && c.Mode.AtGate && c.Mode.GateKey == gatesetting.Key);
			bool columnResult = false;

			if (Parent is MultipleRunsTestViewModel mVm && mVm.GridColumns != null)
			{
				columnResult = mVm.GridColumns.Any(c => c.AggregateMode != null && c.AggregateMode.LineKey == gatesetting.Key);
			}

			return result || columnResult;
		}

		/// <summary>
		/// Checks only grid columns in a multiple-runs test, comparing their aggregate LineKey with
		/// the remembered time event's key.
		/// </summary>
		private bool IsTimeEventUsedInColumnOrPassCondition(TimeEvent tmEvt)
		{
			bool result = false;
			bool columnResult = false;

			if (Parent is MultipleRunsTestViewModel mVm && mVm.GridColumns != null)
			{
				columnResult = mVm.GridColumns.Any(c => c.AggregateMode != null && c.AggregateMode.LineKey == lastTimeEventAddedOrRemoved.Key);
			}

			return result || columnResult;
		}

		/// <summary>
		/// Compares the gate key with the gate behind each line condition's channel; a null channel
		/// or gate never matches.
		/// </summary>
		private bool IsGateUsedInGeneralLineCondition(GateSettings gateSetting)
		{
			if (LineConditions == null)
			{
				return false;
			}
			return LineConditions.Any(c => c.ConditionChannel?.Gate?.Key == gateSetting.Key);
		}

		/// <summary>
		/// Matches time events through the same Gate key of the condition channel that is used for
		/// gates.
		/// </summary>
		private bool IsTimeEventUsedInGeneralLineCondition(TimeEvent timevent)
		{
			if (LineConditions == null)
			{
				return false;
			}
			return LineConditions.Any(c => c.ConditionChannel?.Gate?.Key == timevent.Key);
		}

		protected internal virtual string WarningsOnConfigurationChange()
		{
			return string.Empty;
		}

		/// <summary>
		/// Runs from the constructor and again from OnDeserialized. It creates any missing
		/// collection, resets gatesRemoved, hooks collection and item handlers, sets parent links
		/// and InColumn on existing conditions, and copies presentation settings from the matching
		/// GateInfo onto each gate.
		/// </summary>
		protected virtual void Initialise()
		{
			if (expandedStates == null)
			{
				expandedStates = new Dictionary<string, bool>();
			}

			if (gates == null)
			{
				gates = new ObservableCollection<GateSettings>();
			}
			// Reset on each call, so removals not yet committed are forgotten after
			// deserialisation.
			gatesRemoved = new List<GateSettings>();
			foreach (GateSettings gateSetting in gates)
			{
				gateSetting.PropertyChanged += Gate_PropertyChanged;
			}
			gates.CollectionChanged += Gates_CollectionChanged;

			if (areas != null)
			{
				foreach (AreaSettings area in areas)
				{
					area.Initialise(this);
					area.PropertyChanged += AreaSetting_PropertyChanged;
				}
			}
			if (lineConditions == null)
			{
				lineConditions = new ObservableCollection<LineCondition>();
			}
			if (frequencyDistributions == null)
			{
				frequencyDistributions = new ObservableCollection<FrequencyDistributionSetting>();
			}

			if (preEntryPassConditions == null)
			{
				preEntryPassConditions = new ObservableCollection<PassCondition>();
			}

			if (preEntryToleranceConditions == null)
			{
				preEntryToleranceConditions = new ObservableCollection<PassCondition>();
			}
			if (toleranceConditions == null)
			{
				toleranceConditions = new ObservableCollection<PassCondition>();
			}
			if (passConditions == null)
			{
				passConditions = new ObservableCollection<PassCondition>();
			}
			// passConditions is non-null at this point, so this block always runs. The handler
			// then keeps Parent links in step with later additions and removals.
			if (passConditions != null)
			{
				passConditions.CollectionChanged += PassConditions_CollectionChanged;
				foreach (PassCondition passConidition in passConditions)
				{
					passConidition.Parent = this;
				}
			}
			if (lineConditions != null)
			{
				lineConditions.CollectionChanged += LineConditions_CollectionChanged;
				foreach (LineCondition lineCondition in lineConditions)
				{
					lineCondition.Parent = this;
					lineCondition.InColumn = IsLineConditionInColumn;
				}
			}

			// A gate matches a GateInfo when the keys are equal or the gate key is the GateInfo
			// key followed by an underscore; for example, a gate keyed Gate_2 picks up the info
			// for Gate. The caption is filled only when it is empty and the info does not describe
			// multiple gates, while colour and hide flags are refreshed every time.
			foreach (var gate in Gates)
			{
				var gateInfo = GatesToBeCapturedMain?.FirstOrDefault(c => c.Key == gate.Key || gate.Key.StartsWith(c.Key + "_"));
				if (gateInfo != null)
				{
					if (string.IsNullOrEmpty(gate.Caption))
					{
						if (!gateInfo.MultipleGates)
						{
							gate.Caption = gateInfo.GetGateCaption();
						}
					}
					gate.GateColor = gateInfo.GateBrush;
					gate.HideGateFromPassCondition = gateInfo.HideGateFromPassCondition;
					gate.HideGateFromResultColumn = gateInfo.HideGateFromResultColumn;
				}
			}
		}

		/// <summary>
		/// Skipped during Restore. Each new line condition gets its parent and InColumn and, unless
		/// it is first, copies the ConditionMode of the item before it; for example, a condition
		/// inserted at index 3 takes the mode of index 2. Removed conditions lose their parent.
		/// </summary>
		private void LineConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (restoringAfterCancellation)
			{
				return;
			}
			if (e.NewItems != null)
			{
				foreach (LineCondition lineCondition in e.NewItems)
				{
					lineCondition.Parent = this;
					lineCondition.InColumn = IsLineConditionInColumn;

					int index = LineConditions.IndexOf(lineCondition);
					if (index > 0)
					{
						lineCondition.ConditionMode = LineConditions[index - 1].ConditionMode;
					}
				}
			}
			if (e.OldItems != null)
			{
				foreach (LineCondition lineCondition in e.OldItems)
				{
					lineCondition.Parent = null;
				}
			}
		}

		/// <summary>
		/// Keeps each pass condition's Parent pointing at these settings while it is in the list
		/// and clears it on removal. Unlike the line-condition handler, it also runs during
		/// Restore.
		/// </summary>
		private void PassConditions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
			{
				foreach (PassCondition passcondition in e.NewItems)
				{
					passcondition.Parent = this;
				}
			}
			if (e.OldItems != null)
			{
				foreach (PassCondition passcondition in e.OldItems)
				{
					passcondition.Parent = null;
				}
			}
		}

		/// <summary>
		/// Moves the property-changed subscription along with gate membership, so only gates in the
		/// list can trigger GateRenamed.
		/// </summary>
		private void Gates_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (GateSettings advancedGateSetting in e.OldItems)
				{
					advancedGateSetting.PropertyChanged -= Gate_PropertyChanged;
				}
			}
			if (e.NewItems != null)
			{
				foreach (GateSettings advancedGateSetting in e.NewItems)
				{
					advancedGateSetting.PropertyChanged += Gate_PropertyChanged;
				}
			}
		}

		/// <summary>
		/// Only caption changes matter; they are passed to GateRenamed with the gate's key.
		/// </summary>
		private void Gate_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(GateSettings.Caption))
			{
				GateRenamed(((GateSettings)sender).Key);
			}
		}

		/// <summary>
		/// Runs its checks in a fixed order and returns the first non-empty message: gates, areas,
		/// target log rate, VBB file access errors, UTC time jumps in VBB data, and finally the
		/// derived ValidateData. The outputs start as null or false. A command and caption come
		/// only from the gate or area checks, and highPriority is set only for gate problems in
		/// online mode. Requires Parent to be set.
		/// </summary>
		internal string ValidateDataAndSettingsNotEnteredThruSettingsDialog(List<MelmevoChannel> availableChannelsFromData, out MelmevoCommand commandAction, out string commandCaption, out bool highPriority)
		{
			commandAction = null;
			commandCaption = null;
			highPriority = false;
			string result = ValidateGates(out commandAction, out commandCaption);
			if (!string.IsNullOrEmpty(result))
			{
				if (Parent.IsInOnlineMode)
				{
					highPriority = true;
				}
				return result;
			}
			result = ValidateAreas(out commandAction, out commandCaption);
			if (!string.IsNullOrEmpty(result))
			{
				return result;
			}
			// With a target log rate, online mode needs the live rate to equal it exactly. Offline
			// mode rejects any session below it first, then any session above it. The parent's
			// custom messages are used when present.
			if (Parent.TargetLogRate.HasValue)
			{
				if (Parent.IsInOnlineMode)
				{
					if (Parent.LogRate != Parent.TargetLogRate.Value)
					{
						if (!string.IsNullOrEmpty(parent.TargetLogRateCustomValidationMessageInOnlineMode))
						{
							return parent.TargetLogRateCustomValidationMessageInOnlineMode;
						}
						else
						{
							return String.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.LogRateDataValidationOnline, Parent.TargetLogRate.Value);
						}
					}
				}
				else
				{
					if (Parent.SessionInfoList.Any(c => c.Session.LogRate < Parent.TargetLogRate.Value))
					{
						if (!string.IsNullOrEmpty(parent.TargetLogRateCustomValidationMessageInOfflineMode))
						{
							return parent.TargetLogRateCustomValidationMessageInOfflineMode;
						}
						else
						{
							return String.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.LogRateDataValidationOffline, Parent.TargetLogRate.Value);
						}
					}
					else if (Parent.SessionInfoList.Any(c => c.Session.LogRate > Parent.TargetLogRate.Value))
					{
						if (!string.IsNullOrEmpty(parent.TargetLogRateCustomValidationMessageInOfflineModeWhenSessionAlreadyExists))
						{
							return parent.TargetLogRateCustomValidationMessageInOfflineModeWhenSessionAlreadyExists;
						}
						else
						{
							// Collects the names of files logged faster than the target, separated
							// by commas, with the trailing comma removed. Two files give
							// a.vbo,b.vbo and select the multiple-files message; one file selects
							// the single-file message.
							String sessionFileNames = string.Empty;
							foreach (PluginLevelSessionInfo session in parent.SessionInfoList)
							{
								if (session.Session.LogRate > parent.TargetLogRate.Value)
								{
									sessionFileNames += Path.GetFileName(session.Session.CurrentFileName) + ",";
								}
							}
							if (!string.IsNullOrEmpty(sessionFileNames))
							{
								sessionFileNames = sessionFileNames.Substring(0, sessionFileNames.Length - 1);
							}
							if (!string.IsNullOrEmpty(sessionFileNames))
							{
								if (!sessionFileNames.Contains(","))
								{
									return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.LogRateDataValidationOfflineFromPersistanceSingleFile, sessionFileNames, Parent.TargetLogRate.Value);
								}
								else
								{
									return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.LogRateDataValidationOfflineFromPersistanceMultipleFiles, sessionFileNames, Parent.TargetLogRate.Value);
								}
							}
						}
					}
				}
			}

			// Takes the first loaded VBB session whose file access reported errors and joins those
			// errors with CRLF.
			var vbbSession = SessionsMaster.Instance.GetSessions(parent?.HostId).Where(f => f.IsLoaded).FirstOrDefault(c => c is VbbSession d && d.VbbFileAccess?.Errors != null && d.VbbFileAccess?.Errors.Count != 0) as VbbSession;
			if (vbbSession != null)
			{
				result = vbbSession.VbbFileAccess.Errors.Aggregate(string.Empty, (accumulated, item) => accumulated += item + "\r\n");
				// The trailing CRLF is cut off. A single empty error string leaves only the
				// two-character separator, so validation continues instead.
				if (result.Length > 2)
				{
					result = result.Substring(0, result.Length - 2);
					return result;
				}
			}

			int totalErrorFiles;
			// Counts loaded VBB sessions with at least one erroneous-data entry whose StartIndex
			// is above zero; a count above one adds file names to the messages.
			int erroneousVbbSessionCount = SessionsMaster.Instance.GetSessions(parent?.HostId).Where(f => f.IsLoaded).Count(c => c is VbbSession d && d.ErroneousData.Any(d => d.Value.StartIndex > 0));
			if (erroneousVbbSessionCount > 0)
			{
				totalErrorFiles = erroneousVbbSessionCount;

				result =
					SessionsMaster.Instance.GetSessions(parent?.HostId)
					.Where(f => f.IsLoaded && f is VbbSession).Cast<VbbSession>()
					.Aggregate(string.Empty, (accumulated, item) =>
					{
						// For each session, only the first qualifying entry by key produces text,
						// because once the accumulator is non-empty later entries return it
						// unchanged. Keys other than 1 add a group id.
						string temp = item.ErroneousData.Where(e => e.Value.StartIndex > 0).OrderBy(y => y.Key).Aggregate(string.Empty, (fileMessage, erItem) =>
							{
								if (!string.IsNullOrEmpty(fileMessage))
								{
									return fileMessage;
								}
								string utcFromDisplay = ((TimeSeconds)erItem.Value.Item2.Value).ToString();
								string utcToDisplay = ((TimeSeconds)erItem.Value.Item3.Value).ToString();
								if (erItem.Key != 1)
								{
									utcToDisplay = utcToDisplay + " (Group Id:" + erItem.Key.ToString() + ")";
								}
								if (totalErrorFiles > 1)
								{
									utcToDisplay = utcToDisplay + " in " + Path.GetFileName(item.CurrentFileName);
								}

								return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.VbbFileUtcTimeJumpErrorMessage, utcFromDisplay, utcToDisplay);
							});

						if (string.IsNullOrEmpty(temp))
						{
							return accumulated;
						}
						else
						{
							// Messages from different files are joined with single spaces.
							return accumulated + (!string.IsNullOrEmpty(accumulated) ? " " : string.Empty) + temp;
						}
					});

				// An empty result here returns without reaching ValidateData.
				if (string.IsNullOrEmpty(result))
				{
					return string.Empty;
				}
				else
				{
					return result + " " + Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.VbbFileUtcTimeJumpErrorMessage2;
				}
			}

			return ValidateData(availableChannelsFromData);
		}

		/// <summary>
		/// Online with a gate chosen for capturing, only that gate is checked for being empty.
		/// Online without one, and offline, the first mandatory GateInfo that has no matching gate,
		/// or only an empty one, produces the message. Matching uses the same
		/// exact-or-underscore-prefix rule as Initialise.
		/// </summary>
		protected virtual string ValidateGates(out MelmevoCommand commandAction, out string commandCaption)
		{
			commandAction = null;
			commandCaption = null;
			if (GatesToBeCapturedMain != null && Parent != null)
			{
				if (Parent.IsInOnlineMode)
				{
					if (Parent.GateForOnlineCapturing != null && Parent.GateForOnlineCapturing.IsEmpty)
					{
						return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.GateWarning2OnlineMode, Parent.GateForOnlineCapturing.Caption);
					}
					else if (Parent.GateForOnlineCapturing == null)
					{
						foreach (GateInfo gateInfo in GatesToBeCapturedMain)
						{
							GateSettings gate = gates.FirstOrDefault(c => c.Key == gateInfo.Key || c.Key.StartsWith(gateInfo.Key + "_"));
							if (gate == null || gate.IsEmpty)
							{
								if (gateInfo.Mandatory)
								{
									return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.GateWarning1OnlineMode, gateInfo.GetGateCaption(gates));
								}
							}
						}
					}
				}
				else
				{
					foreach (var mandatoryGateInfo in GatesToBeCapturedMain.Where(c => c.Mandatory))
					{
						GateSettings gate = gates.FirstOrDefault(c => c.Key == mandatoryGateInfo.Key || c.Key.StartsWith(mandatoryGateInfo.Key + "_"));
						if (gate == null || gate.IsEmpty)
						{
							return string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.NotDefined, mandatoryGateInfo.GetGateCaption(gates));
						}
					}
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// Lists each mandatory area category that has no area, quoted and comma-separated; two
		/// missing categories A and B give 'A', 'B' inside AreaMandatoryMessage. When anything is
		/// missing, it also returns a command that opens the map in rectangle-drawing mode.
		/// </summary>
		protected virtual string ValidateAreas(out MelmevoCommand commandAction, out string commandCaption)
		{
			commandAction = null;
			commandCaption = null;
			string result = string.Empty;
			if (AreasToBeCaptured != null)
			{
				foreach (AreaCategoryInfo areaInfo in AreasToBeCaptured)
				{
					if (areaInfo.Mandatory)
					{
						if (Areas == null || Areas.Count(c => c.CategoryKey == areaInfo.CategoryKey) == 0)
						{
							if (!string.IsNullOrEmpty(result))
							{
								result += ", ";
							}
							result += "'" + areaInfo.CategoryCaption + "'";
						}
					}
				}

				if (!string.IsNullOrEmpty(result))
				{
					result = string.Format(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.AreaMandatoryMessage, result);
				}
			}
			if (!string.IsNullOrEmpty(result))
			{
				commandCaption = Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.AddRegion;
				commandAction = new Melmevo.Core.Win.MelmevoCommand(MarkOnMap, CanMarkOnMap);
			}
			return result;
		}

		/// <summary>
		/// Does nothing unless the parent has a visible map layout, the same test CanMarkOnMap uses
		/// to enable the command.
		/// </summary>
		private void MarkOnMap(object prm)
		{
			if (Parent != null && Parent.HasMap && Parent.IsMapLayoutVisible)
			{
				Parent.CurrentContext = LayoutContext.Map;
				Parent.MapVM.MouseLeftButtonModeCommand.Execute(Melmevo.WPF.Controls.DrawingBoard.eLeftMouseMode.DrawRectangle);
			}
		}

		private bool CanMarkOnMap(object prm)
		{
			return Parent != null && Parent.HasMap && Parent.IsMapLayoutVisible;
		}

		protected virtual string ValidateData(List<MelmevoChannel> availableChannelsFromData)
		{
			return string.Empty;
		}

		/// <summary>
		/// Null means the plugin defines no gates of its own.
		/// </summary>
		protected internal virtual IEnumerable<GateInfo> GatesToBeCaptured => null;

		/// <summary>
		/// Yields the plugin's gates first, then always the default Gate entry. That default is
		/// hidden from the ribbon whenever the plugin returned a non-null sequence, even an empty
		/// one. Evaluation is lazy, so GatesToBeCaptured is read again on each enumeration.
		/// </summary>
		internal IEnumerable<GateInfo> GatesToBeCapturedMain
		{
			get
			{
				bool hasPluginDefinedGates = false;
				if (GatesToBeCaptured != null)
				{
					hasPluginDefinedGates = true;
					foreach (GateInfo gate in GatesToBeCaptured)
					{
						yield return gate;
					}
				}
				yield return new GateInfo(GateKey, Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.GateCaption, true, Colors.Green, false, GateInfo.GateType.NormalLine, DefaultGateWidth, Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.GateCaption + " ", true, null, "00", false, false)
				{
					HideInRibbon = hasPluginDefinedGates
				};
			}
		}

		protected internal virtual IEnumerable<AreaCategoryInfo> AreasToBeCaptured => null;

		/// <summary>
		/// Default hook that allows every gate to be marked.
		/// </summary>
		protected internal virtual bool CanMarkGate(string GateKey)
		{
			return true;
		}

		/// <summary>
		/// The base behaviour only raises the gate refresh notification again.
		/// </summary>
		protected internal virtual void GateMarked(string GateKey)
		{
			OnPropertyChanged("IsGateNeedRefreshing");
		}

		internal void GateWidthUpdated()
		{
			OnPropertyChanged("IsGateNeedRefreshing");
		}

		/// <summary>
		/// Runs when a listed gate's caption changes. If another gate already has that caption, the
		/// user is told and the gate's old caption is restored. The parent's gate data source is
		/// refreshed either way, and nothing happens without a parent.
		/// </summary>
		protected internal virtual void GateRenamed(string GateKey)
		{
			if (Parent != null)
			{
				GateSettings renamedGate = gates.FirstOrDefault(c => c.Key == GateKey);

				if (gates.Any(c => c != renamedGate && c.Caption == renamedGate.Caption))
				{
					MessageBoxHelper.ShowMessage(Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.GateAlreadyExist, Melmevo.VBOXTestSuite.PluginBase.Properties.Resources.Rename, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
					renamedGate.RestoreOldCaption();
				}
				Parent.RefreshGatesDataSource();
			}
		}

		protected internal virtual void TimeEventsModified()
		{
		}

		protected internal virtual void OnGateChanged()
		{
		}

		/// <summary>
		/// Lets each pass condition refresh its modes, then removes every condition that is left
		/// without a mode.
		/// </summary>
		internal void RefreshPassConditionModes()
		{
			if (passConditions != null)
			{
				foreach (PassCondition passcondition in passConditions)
				{
					passcondition.RefreshPassConditionModes();
				}
				PassCondition pc = passConditions.FirstOrDefault(c => c.Mode == null);
				while (pc != null)
				{
					passConditions.Remove(pc);
					pc = passConditions.FirstOrDefault(c => c.Mode == null);
				}
			}
		}

		protected virtual void GateRemoved(string GateKey)
		{
		}

		/// <summary>
		/// Refreshes displayed units for line and pass conditions after unit settings change;
		/// tolerance and pre-entry lists are not visited here.
		/// </summary>
		protected internal virtual void OnRefreshUnits()
		{
			if (LineConditions != null)
			{
				foreach (LineCondition lineCondidtion in LineConditions)
				{
					lineCondidtion.RefreshUnit();
				}
			}
			if (passConditions != null)
			{
				foreach (PassCondition passCondition in passConditions)
				{
					passCondition.RefreshUnit();
				}
			}
		}

		/// <summary>
		/// Converts once, then multiplies by the conversion of one unit for each degree above 1,
		/// for squared or higher-power quantities. With a factor k, value v and degree 2, the
		/// result is v·k·k. Degree 1 or lower converts once.
		/// </summary>
		protected double ConvertToBaseUnit(double valueInUserUnit, ChannelInfo channel, int degree = 1)
		{
			double result = CommonFunctions.Instance.ConvertToBaseUnit(valueInUserUnit, channel);

			for (int i = 2; i <= degree; i++)
			{
				result *= CommonFunctions.Instance.ConvertToBaseUnit(1, channel);
			}

			return result;
		}

		/// <summary>
		/// Uses the same power scheme as the channel overload, keyed by unit type instead.
		/// </summary>
		protected double ConvertToBaseUnit(double valueInUserUnit, ParameterUnitType unitType, int degree = 1)
		{
			double result = CommonFunctions.Instance.ConvertToBaseUnit(valueInUserUnit, unitType);

			for (int i = 2; i <= degree; i++)
			{
				result *= CommonFunctions.Instance.ConvertToBaseUnit(1, unitType);
			}

			return result;
		}

		/// <summary>
		/// Uses the same power scheme towards user units, then rounds once according to the user's
		/// unit settings for the channel; intermediate values are not rounded.
		/// </summary>
		protected double ConvertToUserUnit(double valueInBaseUnit, ChannelInfo channel, int degree = 1)
		{
			double result = CommonFunctions.Instance.ConvertToUserUnit(valueInBaseUnit, channel);

			for (int i = 2; i <= degree; i++)
			{
				result *= CommonFunctions.Instance.ConvertToUserUnit(1, channel);
			}

			return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(result, channel);
		}

		/// <summary>
		/// Unit-type counterpart of the channel overload, also rounding once at the end.
		/// </summary>
		protected double ConvertToUserUnit(double valueInBaseUnit, ParameterUnitType unitType, int degree = 1)
		{
			double result = CommonFunctions.Instance.ConvertToUserUnit(valueInBaseUnit, unitType);

			for (int i = 2; i <= degree; i++)
			{
				result *= CommonFunctions.Instance.ConvertToUserUnit(1, unitType);
			}

			return CommonFunctions.Instance.RoundValueBasedOnUserUnitSettings(result, unitType);
		}

		/// <summary>
		/// Returns the start reference unchanged when there is no usable second gate. Otherwise it
		/// joins them with the trimmed, lower-cased or-word; Start, " OR " and a gate captioned
		/// Gate 2 give "Start or Gate 2".
		/// </summary>
		protected static string AppendSecondStartGate(string startReference, GateSettings secondStartGate, string orText)
		{
			if (secondStartGate == null || secondStartGate.IsEmpty)
			{
				return startReference;
			}
			return $"{startReference} {orText.Trim().ToLowerInvariant()} {secondStartGate.Caption}";
		}

		protected internal virtual bool IncludeCentreLineDeviationChannelInTestRegion
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Creates a new channel object on each read, so callers should not rely on reference
		/// equality between reads.
		/// </summary>
		public MelmevoChannel CentreLineDeviationChannel
		{
			get
			{
				return new MelmevoChannel("Centre Line Deviation", 0, "m");
			}
		}

		/// <summary>
		/// Changing the mode also notifies IsManualHeadingReference, which is derived from it.
		/// </summary>
		public eCentrelineHeadingReferenceMode CentrelineHeadingReferenceMode
		{
			get
			{
				return centrelineHeadingReferenceMode;
			}
			set
			{
				if (centrelineHeadingReferenceMode != value)
				{
					centrelineHeadingReferenceMode = value;
					OnPropertyChanged("CentrelineHeadingReferenceMode");
					OnPropertyChanged("IsManualHeadingReference");
				}
			}
		}

		/// <summary>
		/// Derived and read-only, so excluded from the snapshot.
		/// </summary>
		[NoSnapShotAttribute]
		public bool IsManualHeadingReference
		{
			get
			{
				return CentrelineHeadingReferenceMode == eCentrelineHeadingReferenceMode.Manual;
			}
		}

		public double ManualReferenceHeading
		{
			get
			{
				return manualReferenceHeading;
			}
			set
			{
				if (manualReferenceHeading != value)
				{
					manualReferenceHeading = value;
					OnPropertyChanged("ManualReferenceHeading");
				}
			}
		}

		[NoSnapShotAttribute]
		public IEnumerable<KeyValuePair<eCentrelineHeadingReferenceMode, string>> AvailableCentrelineHeadingReferenceModes
		{
			get
			{
				foreach (eCentrelineHeadingReferenceMode item in typeof(eCentrelineHeadingReferenceMode).GetEnumValues())
				{
					yield return new KeyValuePair<eCentrelineHeadingReferenceMode, string>(item, item.LocalisedString());
				}
			}
		}

		/// <summary>
		/// Pass-through to the parent view model that is null without a parent. NoSnapShot keeps
		/// these lookup lists out of the edit snapshot.
		/// </summary>
		[NoSnapShotAttribute]
		public List<TimeEvent> AvailableTimeEvents
		{
			get
			{
				return Parent?.AvailableTimeEvents;
			}
		}

		[NoSnapShotAttribute]
		public List<ChannelInfo> AvailableCommonChannels
		{
			get
			{
				return Parent?.AvailableCommonChannels;
			}
		}

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> AvailableCommonChannelsIncludingBrakeTrigger
		{
			get
			{
				// Builds a new list on each read by casting the parent's items to the drop-down
				// interface.
				return Parent?.AvailableCommonChannelsIncludingBrakeTrigger.Cast<IChannelDropDownItem>().ToList();
			}
		}

		[NoSnapShotAttribute]
		public List<ChannelInfo> AvailableCommonChannelsExcludingPluginDefinedChannels
		{
			get
			{
				return Parent?.AvailableCommonChannelsExcludingPluginDefinedChannels;
			}
		}

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> AvailableTriggerChannelsAndGates
		{
			get
			{
				return parent?.AvailableTriggerChannelsAndGates?.Cast<IChannelDropDownItem>().ToList();
			}
		}

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> AvailableTriggerChannels
		{
			get
			{
				return parent?.AvailableTriggerChannels?.Cast<IChannelDropDownItem>().ToList();
			}
		}
		/// <summary>
		/// Cache for AvailableUnCategorisedChannels, cleared by RefreshAvailableChannels.
		/// </summary>
		List<IChannelDropDownItem> availableUnCategorisedChannels = null;

		/// <summary>
		/// Built once per refresh from the parent's additional channels, leaving out calculated
		/// channels. It stays null until a parent is set.
		/// </summary>
		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> AvailableUnCategorisedChannels
		{
			get
			{
				if (availableUnCategorisedChannels == null && Parent != null)
				{
					availableUnCategorisedChannels = Parent.AvailableCommonAdditionalChannelsExcludingPluginDefinedChannels.Where(d => !d.Channel.IsCalculatedChannel()).Cast<IChannelDropDownItem>().ToList();
				}
				return availableUnCategorisedChannels;
			}
		}

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> AvailableLineConditionChannels
		{
			get
			{
				return parent?.AvailableLineConditionChannels;
			}
		}
		/// <summary>
		/// Returns the first line-condition channel matching the user-visible name, or null when
		/// none matches or no list is available.
		/// </summary>
		public IChannelDropDownItem FindLineConditionChannel(string userVisibleName)
		{
			return AvailableLineConditionChannels?.FirstOrDefault(c => c.MatchesUserVisibleName(userVisibleName));
		}

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> PassConditionChannels
		{
			get
			{
				return Parent?.PassConditionChannels;
			}
		}

		/// <summary>
		/// Lets derived classes skip their own collection reactions while Restore is running.
		/// </summary>
		protected bool RestoringAfterCancellation => restoringAfterCancellation;

		[NoSnapShotAttribute]
		public List<IChannelDropDownItem> ToleranceConditionChannels
		{
			get
			{
				return Parent?.ToleranceConditionChannels;
			}
		}


		/// <summary>
		/// Owning plugin view model. Several members read Parent without a null check, so they
		/// require it to be set.
		/// </summary>
		PluginViewModelBase parent;
		public PluginViewModelBase Parent
		{
			get
			{
				return parent;
			}
			// ParentChanged runs only when a different instance is assigned.
			set
			{
				if (parent != value)
				{
					parent = value;
					ParentChanged();
				}
			}
		}

		protected virtual void ParentChanged()
		{
		}

		/// <summary>
		/// Drops the cached uncategorised list and raises a notification for each channel list so
		/// bindings re-read them from the parent, then calls the derived hook.
		/// </summary>
		internal void RefreshAvailableChannels()
		{
			availableUnCategorisedChannels = null;
			OnPropertyChanged("AvailableCommonChannels");
            OnPropertyChanged("AvailableCommonChannelsIncludingBrakeTrigger");
            OnPropertyChanged("AvailableCommonChannelsExcludingPluginDefinedChannels");
			OnPropertyChanged("AvailableTriggerChannelsAndGates");
            OnPropertyChanged("AvailableTriggerChannels");
            OnPropertyChanged("AvailableUnCategorisedChannels");
            OnPropertyChanged("AvailableLineConditionChannels");
			OnPropertyChanged("PassConditionChannels");
            OnPropertyChanged("ToleranceConditionChannels");
			OnChannelsRefreshed();
		}

		protected virtual void OnChannelsRefreshed()
		{
		}
	}
}
