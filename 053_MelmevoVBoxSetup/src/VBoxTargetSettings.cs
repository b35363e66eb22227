/*
 * Manages up to three remote VBox targets plus three shared settings: data control at the target,
 * target logging control from the subject, and a test direction heading reference. It loads them
 * from an ADAS_EEprom_t structure and writes them back with UpdateEeprom. The constructor fills
 * the targets on the UI dispatcher, then creates the commands and hooks the collection and
 * messenger handlers, which Destroy detaches again. Survey mode is requested over the MVVM Light
 * messenger with a callback that writes the surveyed points or heading back here.
 * UpdateOldSettings snapshots state so HasChanged can report edits since the last save.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core.Win;
using static Melmevo.FileRoutines.VBoxConfigurationFiles;
using Melmevo.Libraries.Adas;
using Melmevo.Utilities;
using Melmevo.Utilities.Win;
using ENUpoint_t = Melmevo.VBox.Setup.ENUpoint_t;

namespace Melmevo.VBox.Setup
{
    public class VBoxTargetSettings : BasePropertyChanged
    {
        public VBoxTargetSettings(ADAS_EEprom_t adasSettings, Dispatcher uiDispatcher)
        {
            // The dispatcher must be stored first, because Initialize(adasSettings) runs its
            // target loading through it.
            UiDispatcher = uiDispatcher;
            Initialize(adasSettings);
            Initialize();
        }

        public ObservableCollection<VBoxTarget> Targets { get; set; } = new ObservableCollection<VBoxTarget>();

        public bool HasChanged => OldControlDataAtTarget != ControlDataAtTarget || OldControlTargetLoggingFromSubject != ControlTargetLoggingFromSubject || OldTestDirectionHeadingReference != TestDirectionHeadingReference || TargetsHaveChanged;

        private bool TargetsHaveChanged
        {
            get
            {
                // A different target count alone counts as a change. Only when the counts match
                // are the targets checked one by one, stopping at the first changed target.
                bool hasChanged = OldTargetCount != Targets.Count;

                if (!hasChanged)
                {
                    foreach (var target in Targets)
                    {
                        if (target.HasChanged)
                        {
                            hasChanged = true;
                            break;
                        }
                    }
                }

                return hasChanged;
            }
        }

        public VBoxTarget SelectedTarget { get; set; }

        public ICommand AddItem { get; private set; }

        public ICommand ClearTestDirectionHeadingReference { get; set; }

        /// <summary>
        /// Re-raises every flag derived from Targets.Count so bound views re-read them after the
        /// count changes.
        /// </summary>
        public void CheckIfCanControlTargetLoggingFromSubject()
        {
            RaisePropertyChanged(nameof(CanControlDataAtTarget));
            RaisePropertyChanged(nameof(ControlDataAtTarget));
            RaisePropertyChanged(nameof(ControlTargetLoggingFromSubject));
            RaisePropertyChanged(nameof(ForceControlDataAtTarget));
        }

        /// <summary>
        /// Three targets force data control on. One or three targets (an odd count) allow it, and
        /// zero or two targets rule it out.
        /// </summary>
        public bool ForceControlDataAtTarget => Targets.Count == 3;
        
        public bool CanControlDataAtTarget => Targets.Count % 2 == 1;

        public bool ControlDataAtTarget
        {
            // Worked cases: with 2 targets this reads false even if the stored flag is true, with
            // 1 target it returns the stored flag, and with 3 targets it is always true.
            get => ForceControlDataAtTarget || CanControlDataAtTarget && controlDataAtTarget;

            set
            {
                controlDataAtTarget = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(ControlTargetLoggingFromSubject));
            }
        }

        public bool ControlTargetLoggingFromSubject
        {
            // Example: with 1 target and both stored flags true this is true. With 3 targets it is
            // false even though data control is forced on.
            get => !ForceControlDataAtTarget && ControlDataAtTarget && Targets.Count > 0 && controlTargetLoggingFromSubject;

            set
            {
                controlTargetLoggingFromSubject = value;
                RaisePropertyChanged();
            }
        }

        public ICommand SetSurveyMode { get; private set; }

        public int NumberOfStaticTargetsInUse
        {
            get => numberOfStaticTargetsInUse;

            // Static targets share a combined limit with VBox targets. Changing their count
            // therefore re-raises MaximumVboxTargetsAllowed and asks WPF to requery command
            // availability, including AddItem.
            set
            {
                numberOfStaticTargetsInUse = value;
                RaisePropertyChanged(nameof(MaximumVboxTargetsAllowed));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// With a combined limit of 4 and 2 static targets in use, this gives min(4 - 2, 3) = 2
        /// VBox targets.
        /// </summary>
        public int MaximumVboxTargetsAllowed => Math.Min(Adas.TotalNumberOfVboxAndStaticTargetsAllowed - NumberOfStaticTargetsInUse, TotalNumberOfVboxTargetsAllowed);

        public static int TotalNumberOfVboxTargetsAllowed { get; private set; } = 3;

        /// <summary>
        /// Empty when there are no targets. Otherwise the singular or plural resource string is
        /// formatted with the count.
        /// </summary>
        public string Summary => Targets.Count > 0
                    ? string.Format(Targets.Count == 1
                        ? Properties.BaseModulesResources.Adas_VboxTarget
                        : Properties.BaseModulesResources.Adas_VboxTargets, Targets.Count)
                    : "";

        public float TestDirectionHeadingReference
        {
            get => testDirectionHeadingReference;

            set
            {
                testDirectionHeadingReference = value;
                RaisePropertyChanged();
                // The requery lets ClearTestDirectionHeadingReference enable or disable as the
                // heading becomes nonzero or zero.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public void Initialize(ADAS_EEprom_t adasSettings)
        {
            // Targets is cleared and refilled on the UI dispatcher, because it is an
            // ObservableCollection whose change events reach bound views.
            UiDispatcher.Invoke(() =>
            {
                Targets.Clear();

                void AddTarget(ENUpoint_t[] vehiclePoints, ENUpoint_t linePoint)
                {
                    // A slot becomes a target only if at least one of its shape points passes
                    // AdasHelper.IsPointValid, and empty slots are skipped. For example, valid
                    // Target1 and Target3 shapes with an empty Target2 give two targets, and
                    // Target3 becomes Targets[1].
                    var totalNumberOfValidTargetPoints = vehiclePoints.Where(p => AdasHelper.IsPointValid(p, AdasHelper.VehiclePointMaxDistance, true)).Count();

                    if (totalNumberOfValidTargetPoints > 0)
                    {
                        Targets.Add(new VBoxTarget());

                        foreach (var vp in vehiclePoints.Where(vp => AdasHelper.IsPointValid(vp, AdasHelper.VehiclePointMaxDistance, true)))
                        {
                            Targets.Last().VehiclePoints.Add(new AdasPoint(vp.xLng, vp.yLat, vp.zUp));
                        }

                        if (AdasHelper.IsPointValid(linePoint, AdasHelper.VehiclePointMaxDistance, true))
                        {
                            Targets.Last().LineReferencePoints.Add(new AdasPoint(linePoint.xLng, linePoint.yLat, linePoint.zUp));
                        }

                        // Snapshots the freshly loaded points so the target does not report a
                        // change straight after loading.
                        Targets.Last().UpdateOldPoints();
                    }
                }

                AddTarget(adasSettings.Target1VehicleShape, adasSettings.Target1ContactPoint);
                AddTarget(adasSettings.Target2VehicleShape, adasSettings.Target2ContactPoint);
                AddTarget(adasSettings.Target3VehicleShape, adasSettings.Target3ContactPoint);
            });

            // These assign backing fields directly, so no notifications are raised. Any nonzero
            // EEPROM flag is read as true.
            testDirectionHeadingReference = (float)adasSettings.RefLaneHeading;
            controlDataAtTarget = adasSettings.TargetRxData != 0;
            controlTargetLoggingFromSubject = adasSettings.TargetLogControl != 0;
        }

        internal void Destroy()
        {
            Targets.CollectionChanged -= Targets_CollectionChanged;
            Messenger.Default.Unregister<(VBoxTarget target, bool selected)>(this);
        }

        internal void UpdateEeprom(ref ADAS_EEprom_t adasSettings, int lineCount)
        {
            // Writes every vehicle point slot of the EEPROM array plus the contact point. A null
            // target writes AdasPoint.PointNotSet into all of them, clearing that slot.
            void SetEepromData(ref ENUpoint_t[] vehiclePoints, ref ENUpoint_t linePoint, VBoxTarget target)
            {
                for (int i = 0; i < vehiclePoints.Length; i++)
                {
                    var vehiclePoint = target != null ? target.VehiclePoints.GetVehiclePoint(i) : AdasPoint.PointNotSet;
                    vehiclePoint.SetPoint(ref vehiclePoints[i]);
                }

                var lineReferencePoint = target != null ? target.LineReferencePoints.GetLineReferencePoint(0, lineCount) : AdasPoint.PointNotSet;
                lineReferencePoint.SetPoint(ref linePoint);
            }

            // Targets map to the three EEPROM slots by position. Missing targets clear their
            // slots, so after removing a target the later ones shift down one slot.
            SetEepromData(ref adasSettings.Target1VehicleShape, ref adasSettings.Target1ContactPoint, Targets.Count > 0 ? Targets[0] : null);
            SetEepromData(ref adasSettings.Target2VehicleShape, ref adasSettings.Target2ContactPoint, Targets.Count > 1 ? Targets[1] : null);
            SetEepromData(ref adasSettings.Target3VehicleShape, ref adasSettings.Target3ContactPoint, Targets.Count > 2 ? Targets[2] : null);

            adasSettings.RefLaneHeading = TestDirectionHeadingReference;
            // True is stored as -1 and false as 0, and Initialize reads any nonzero value back as
            // true. The getters are used, so forced or suppressed flags are written as they
            // currently read.
            adasSettings.TargetRxData = ControlDataAtTarget ? -1 : 0;
            adasSettings.TargetLogControl = ControlTargetLoggingFromSubject ? -1 : 0;
        }

        internal void UpdateOldSettings()
        {
            // Uses the same effective getter values that HasChanged compares, so a flag forced by
            // the target count does not look like an edit.
            OldControlDataAtTarget = ControlDataAtTarget;
            OldControlTargetLoggingFromSubject = ControlTargetLoggingFromSubject;
            OldTestDirectionHeadingReference = TestDirectionHeadingReference;
            OldTargetCount = Targets.Count;
            Targets.ForEach(tg => tg.UpdateOldPoints());
        }

        /// <summary>
        /// Adding is refused once the count reaches MaximumVboxTargetsAllowed. With a parameter,
        /// only the last target in the list qualifies, and only once it has at least one vehicle
        /// point, so the list grows one surveyed target at a time. Without a parameter, any count
        /// below the limit is accepted.
        /// </summary>
        private bool CanAddItem(object param)
        {
            if (Targets.Count < MaximumVboxTargetsAllowed)
            {
                if (param != null)
                {
                    return param is VBoxTarget target
                        && Targets.IndexOf(target) == Targets.Count - 1
                        && target.VehiclePoints.Count > 0;
                }

                return true;
            }

            return false;
        }

        private bool CanClearTestDirectionHeadingReference(object param)
        {
            return TestDirectionHeadingReference != 0;
        }

        /// <summary>
        /// Survey mode is available for a specific target, or for the heading reference once any
        /// VBox or static target exists.
        /// </summary>
        private bool CanSetSurveyMode(object param) => param is VBoxTarget || Targets.Count > 0 || NumberOfStaticTargetsInUse > 0;

        private void ExecuteAddItem(object param)
        {
            // The new target is sent straight into survey mode, then the count-derived flags are
            // re-raised so bindings see the new count.
            Targets.Add(new VBoxTarget());
            ExecuteSetSurveyMode(Targets.Last());
            RaisePropertyChanged(nameof(CanControlDataAtTarget));
            RaisePropertyChanged(nameof(ControlTargetLoggingFromSubject));
            RaisePropertyChanged(nameof(ForceControlDataAtTarget));
        }

        private void ExecuteClearTestDirectionHeadingReference(object param)
        {
            TestDirectionHeadingReference = 0;
        }

        /// <summary>
        /// Maps a target's position to its configuration structure. A target missing from the list
        /// throws ArgumentException, and a position beyond 2 throws ArgumentOutOfRangeException.
        /// </summary>
        private VbcStructureType GetVbcStructureType(VBoxTarget target, IList<VBoxTarget> targets)
        {
            if (targets.Contains(target))
            {
                return targets.IndexOf(target) switch
                {
                    0 => VbcStructureType.ContactPointsTarget1,
                    1 => VbcStructureType.ContactPointsTarget2,
                    2 => VbcStructureType.ContactPointsTarget3,
                    _ => throw new ArgumentOutOfRangeException("VBoxTargetSettings.GetVbcStructureType targets can only contain thress items.")
                };
            }

            throw new ArgumentException("VBoxTargetSettings.GetVbcStructureType targets does not contain target.");
        }

        private void ExecuteSetSurveyMode(object param)
        {
            if (param is VBoxTarget target)
            {
                // Sends one nested tuple holding the target Id, its structure type, the point
                // limits (24 vehicle, 1 line), its current point lists, and SetVehiclePointsData
                // as the callback that receives the surveyed points.
                Messenger.Default.Send<(SurveyModeType, object)>((SurveyModeType.RemoteVBox, (((IVehicle)target).Id, GetVbcStructureType(target, Targets), (VBoxTarget.MaximumVehiclePointsAllowed, VBoxTarget.MaximumLinePointsAllowed), (target.VehiclePoints, target.LineReferencePoints), (Action<(Guid, IList<AdasPoint>, IList<AdasPoint>)>)SetVehiclePointsData)));
            }
            else
            {
                // Without a target, the heading reference is surveyed instead. First a message
                // keyed "IsImuIntegrationEnabled" is sent, carrying OnImuIntegrationStatusChecked
                // as the callback for its answer.
                Messenger.Default.Send((Action<DialogResult>)OnImuIntegrationStatusChecked, "IsImuIntegrationEnabled");
            }
        }

        void OnImuIntegrationStatusChecked(DialogResult result)
        {
            // Any result other than Abort goes on to survey the heading reference, and the
            // surveyed value comes back through SetTrackHeadingReference.
            if (result != DialogResult.Abort)
            {
                Messenger.Default.Send<(SurveyModeType, object)>((SurveyModeType.RemoteVBoxHeadingReference, (Action<float>)SetTrackHeadingReference));
            }
        }

        void SetTrackHeadingReference(float newValue)
        {
            TestDirectionHeadingReference = newValue;
        }

        private void SetVehiclePointsData((Guid targetId, IList<AdasPoint> vehicleShape, IList<AdasPoint> lineReferencePoint) data)
        {
            // First throws InvalidOperationException when no target carries the returned Id.
            int targetNum = Targets.IndexOf(Targets.First(t => ((IVehicle)t).Id == data.targetId));

            // Both lists are cleared before refilling, so a null list in the result leaves that
            // list empty. Each point is copied into a new AdasPoint, and each change raises the
            // target's own notifications.
            Targets[targetNum].VehiclePoints.Clear();
            Targets[targetNum].LineReferencePoints.Clear();

            data.vehicleShape?.ForEach(p => Targets[targetNum].VehiclePoints.Add(new AdasPoint(p.X, p.Y, p.Z)));
            data.lineReferencePoint?.ForEach(p => Targets[targetNum].LineReferencePoints.Add(new AdasPoint(p.X, p.Y, p.Z)));
        }

        private readonly Dispatcher UiDispatcher;
        private bool controlDataAtTarget;
        private bool controlTargetLoggingFromSubject;
        private int numberOfStaticTargetsInUse;
        private float testDirectionHeadingReference;
        private bool OldControlDataAtTarget;
        private bool OldControlTargetLoggingFromSubject;
        private float OldTestDirectionHeadingReference;
        private int OldTargetCount;
        private Guid Guid = System.Guid.NewGuid();

        private void Initialize()
        {
            AddItem = new MelmevoCommand(ExecuteAddItem, CanAddItem);
            ClearTestDirectionHeadingReference = new MelmevoCommand(ExecuteClearTestDirectionHeadingReference, CanClearTestDirectionHeadingReference);
            SetSurveyMode = new MelmevoCommand(ExecuteSetSurveyMode, CanSetSurveyMode);

            // These hooks stay in place until Destroy removes them, so Destroy must run to release
            // this instance from the default Messenger.
            Targets.CollectionChanged += Targets_CollectionChanged;
            Messenger.Default.Register<(VBoxTarget target, bool selected)>(this, SetSelectedTarget);
        }

        private void Targets_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Targets));

            // Every target re-raises UpdateItemIndex after any add, remove, replace or move, so
            // item views bound to it re-evaluate.
            foreach (var target in Targets)
            {
                target.ForceUpdateItemIndex();
            }

            RaisePropertyChanged(nameof(Summary));
        }

        private void SetSelectedTarget((VBoxTarget target, bool selected) param)
        {
            // Messages about targets outside this list are ignored. A deselect message clears
            // SelectedTarget even when a different target is currently selected.
            if (Targets.Contains(param.target))
            {
                SelectedTarget = param.selected ? param.target : null;
            }
        }
    }
}
