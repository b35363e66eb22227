/*
 * Keeps the static targets for the setup UI as geodetic points with a heading, and moves them to
 * and from the EEPROM form, which stores each target as an ENUpoint_t offset plus heading relative
 * to a reference point. It follows the same load, snapshot, compare and write sequence as the
 * signpost settings, but has no sensor record, compares and writes headings, and rebuilds its list
 * on a UI dispatcher. The allowed number of static targets shrinks as VBox targets are put in use.
 * The survey-mode command requests an IMU integration check over the MVVM Light messenger before
 * sending the live list.
 */
using Melmevo.Core;
using Melmevo.Core.Win;
using Melmevo.Geodetics;
using Melmevo.Utilities.Win;
using Melmevo.VBox.Setup.DataTypes;
using Melmevo.VBox.Setup.Eeprom;
using Melmevo.VBox.Setup.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Threading;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    using Maths = Melmevo.Core.Maths;
    public class StaticTargetSettings : BasePropertyChanged
    {
        public static string ChannelNamePrefix => "st";
        public static int TotalNumberOfStaticTargetsAllowed => 3;
        /// <summary>
        /// Snapshot from UpdateOldSettings; HasChanged needs it assigned.
        /// </summary>
        private VBoxGeodeticWithHeading[] OldTargets;
        private int numberOfVboxTargetsInUse;
        /// <summary>
        /// Targets is rebuilt only inside this dispatcher's Invoke during loading.
        /// </summary>
        private readonly Dispatcher UiDispatcher;
        /// <summary>
        /// Raw offsets as loaded, added in step with Targets so index i in both refers to the same
        /// target at load time.
        /// </summary>
        private List<ENUpoint_t> OriginalTargets = new List<ENUpoint_t>();

        public ObservableCollection<VBoxGeodeticWithHeading> Targets { get; set; } = new ObservableCollection<VBoxGeodeticWithHeading>();


        /// <summary>
        /// The dispatcher is stored first because the data-loading Initialize calls Invoke on it.
        /// </summary>
        public StaticTargetSettings(GEODETICpoint_t reference, ENUpoint_t[] targets, Dispatcher uiDispatcher)
        {
            UiDispatcher = uiDispatcher;
            Initialize(reference, targets);
            Initialize();
        }

        /// <summary>
        /// A different count is a change; otherwise each target is compared with its snapshot at a
        /// tolerance of 1e-11, on position and on heading reference. OldTargets must be assigned by
        /// UpdateOldSettings before this is read.
        /// </summary>
        internal bool HasChanged
        {
            get
            {
                bool hasChaged = false;
                if (Targets.Count == OldTargets.Length)
                {
                    for (int i = 0; i < Targets.Count; i++)
                    {
                        if
                            (
                                Maths.Compare(Targets[i].LatitudeRadians.Value, OldTargets[i].LatitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(Targets[i].LongitudeRadians.Value, OldTargets[i].LongitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(Targets[i].LatitudeRadians.Value, OldTargets[i].LatitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(Targets[i].AltitudeMetres.Value, OldTargets[i].AltitudeMetres.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(Targets[i].HeadingReference.Value, OldTargets[i].HeadingReference.Value, 1e-11) != ValueIs.Same
                            )
                        {
                            hasChaged = true;
                            break;
                        }
                    }
                }
                else
                {
                    hasChaged = true;
                }
                return hasChaged;
            }
        }

        /// <summary>
        /// Never assigned, so it reads false; the collection handler raises its change
        /// notification.
        /// </summary>
        public bool ForceUpdate { get; }

        public ICommand SetSurveyMode { get; private set; }

        /// <summary>
        /// Both notifications are raised because MaximumStaticTargetsAllowed is derived from this
        /// value, and InvalidateRequerySuggested asks WPF to re-query the CanExecute state of
        /// commands.
        /// </summary>
        public int NumberOfVboxTargetsInUse
        {
            get { return numberOfVboxTargetsInUse; }
            set
            {
                numberOfVboxTargetsInUse = value;
                RaisePropertyChanged(nameof(NumberOfVboxTargetsInUse));
                RaisePropertyChanged(nameof(MaximumStaticTargetsAllowed));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// The lesser of the slots left under the combined VBox-and-static limit and the static
        /// limit of 3. With a combined limit of 5 and 4 VBox targets in use, Math.Min(1, 3) gives
        /// 1; with none in use the result is 3 whenever the combined limit is at least 3.
        /// </summary>
        public int MaximumStaticTargetsAllowed
        {
            get
            {
                return Math.Min(Adas.TotalNumberOfVboxAndStaticTargetsAllowed - NumberOfVboxTargetsInUse, TotalNumberOfStaticTargetsAllowed);
            }
        }

        public string Summary
        {
            // Empty with no targets; otherwise the singular or plural resource string formatted
            // with the count.
            get { return Targets.Count == 0 ? "" : string.Format(Targets.Count == 1 ? BaseModulesResources.Adas_StaticTarget : BaseModulesResources.Adas_StaticTargets, Targets.Count); }
        }

        private GEODETICpoint_t OriginalReference { get; set; }

        /// <summary>
        /// Replaces the reference that UpdateEeprom compares against and uses to convert the stored
        /// offsets.
        /// </summary>
        public void SetOriginalReference(GEODETICpoint_t value)
        {
            OriginalReference = value;
        }

        /// <summary>
        /// Copies the reference field by field and clears OriginalTargets on the calling thread;
        /// the Targets rebuild runs through Invoke, which waits for the dispatcher thread to finish
        /// it. The handler stays hooked, so once the parameterless Initialize has hooked it, later
        /// calls raise it for the clear and for each add. Invalid points are dropped from both
        /// lists, so a stored slot can move to a lower index.
        /// </summary>
        public void Initialize(GEODETICpoint_t reference, ENUpoint_t[] targets)
        {
            OriginalReference = new GEODETICpoint_t
            {
                Alt = reference.Alt,
                LatRad = reference.LatRad,
                LngRad = reference.LngRad
            };
            OriginalTargets.Clear();
            UiDispatcher.Invoke(() =>
            {
                Targets.Clear();
                for (int i = 0; i < targets.Length; i++)
                {
                    if (AdasHelper.IsPointValid(targets[i], double.MaxValue, true))
                    {
                        OriginalTargets.Add(new ENUpoint_t
                        {
                            yLat = targets[i].yLat,
                            xLng = targets[i].xLng,
                            zUp = targets[i].zUp,
                            Heading = targets[i].Heading
                        });

                        LocalTangentPlane ltp = targets[i].ToLocalTangentPlane();
                        Geodetic point = ltp.ToEcef(OriginalReference.ToGeodetic()).ToGeodetic();
                        // The stored heading is kept as headingReference so HasChanged compares it
                        // and UpdateEeprom writes it.
                        Targets.Add(new VBoxGeodeticWithHeading(point.Altitude, point.Latitude, point.Longitude, headingReference: (float)targets[i].Heading, label: null));
                    }
                }
            });
        }

        /// <summary>
        /// Unhooks the collection handler added by the parameterless Initialize.
        /// </summary>
        internal void Destroy()
        {
            Targets.CollectionChanged -= Targets_CollectionChanged;
        }

        #region Internal Methods
        /// <summary>
        /// Writes one slot per stored position. A slot is filled only when its target has
        /// HeadingSet; other slots, and slots past the end of Targets, are cleared to PointNotSet.
        /// When the reference still equals the original and HasChanged is false, a slot keeps what
        /// the caller passed in.
        /// </summary>
        internal void UpdateEeprom(ref GEODETICpoint_t adasReference, GEODETICpoint_t localDatum, ref ENUpoint_t[] staticTarget)
        {
            Geodetic adasReferenceGeodetic = new Geodetic();
            for (int i = 0; i < staticTarget.Length; i++)
            {
                bool originalTargetRequired = false;
                if (i < Targets.Count && Targets[i].HeadingSet)
                {
                    // If the device has no reference yet, the local datum is used. Without a
                    // datum, the first target becomes the reference. This is decided at the first
                    // slot written.
                    if (adasReference.Equals(GEODETICpoint_t.PointNotSet))
                    {
                        adasReference = localDatum != GEODETICpoint_t.PointNotSet ?
                            new GEODETICpoint_t
                            {
                                Alt = localDatum.Alt,
                                LatRad = localDatum.LatRad,
                                LngRad = localDatum.LngRad
                            }
                            : new GEODETICpoint_t
                            {
                                Alt = Targets[0].AltitudeMetres.Value,
                                LatRad = Targets[0].LatitudeRadians.Value,
                                LngRad = Targets[0].LongitudeRadians.Value
                            };
                    }

                    if (!adasReference.Equals(OriginalReference) || HasChanged)
                    {
                        // The geodetic reference is built at the first slot written. Later slots
                        // use that value.
                        if (adasReferenceGeodetic.Equals(default(Geodetic)))
                        {
                            adasReferenceGeodetic = new Geodetic(adasReference.LatRad, adasReference.LngRad, adasReference.Alt);
                        }

                        //Check Original Target same as adas point, and if it is, use that point rather than converting back and forth.
                        if (i < OriginalTargets.Count)
                        {
                            ENUpoint_t orginalPoint = OriginalTargets[i];
                            LocalTangentPlane ltp = orginalPoint.ToLocalTangentPlane();
                            Geodetic point = ltp.ToEcef(OriginalReference.ToGeodetic()).ToGeodetic();
                            // Equality means the target has not moved since loading, so the stored
                            // offset is moved onto the new reference with AdasHelper.MovePoint and
                            // the stored heading is written.
                            if (point.Equals((Geodetic)Targets[i]))
                            {
                                originalTargetRequired = true;
                                orginalPoint = OriginalTargets[i];
                                LocalTangentPlane movedPoint = AdasHelper.MovePoint(orginalPoint.ToLocalTangentPlane(), OriginalReference.ToGeodetic(), adasReferenceGeodetic);
                                staticTarget[i] = new ENUpoint_t
                                {
                                    xLng = Convert.ToSingle(movedPoint.East),
                                    yLat = Convert.ToSingle(movedPoint.North),
                                    zUp = Convert.ToSingle(movedPoint.Down),
                                    Heading = OriginalTargets[i].Heading
                                };
                            }
                        }
                        // Otherwise the geodetic position is converted to NED against the
                        // reference, and the heading comes from HeadingReference, narrowed to
                        // float.
                        if (!originalTargetRequired)
                        {
                            Geodetic point = new Geodetic(Targets[i].LatitudeRadians.Value, Targets[i].LongitudeRadians.Value, Targets[i].AltitudeMetres.Value);
                            LocalTangentPlane local = point.ToNed(adasReferenceGeodetic);
                            staticTarget[i] = new ENUpoint_t
                            {
                                xLng = Convert.ToSingle(local.East),
                                yLat = Convert.ToSingle(local.North),
                                zUp = Convert.ToSingle(local.Down),
                                Heading = Convert.ToSingle(Targets[i].HeadingReference.Value)
                            };
                        }
                    }
                }
                else
                {
                    // Only these four fields of the existing slot are reset.
                    staticTarget[i].xLng = ENUpoint_t.PointNotSet.xLng;
                    staticTarget[i].yLat = ENUpoint_t.PointNotSet.yLat;
                    staticTarget[i].zUp = ENUpoint_t.PointNotSet.zUp;
                    staticTarget[i].Heading = ENUpoint_t.PointNotSet.Heading;
                }

            }
        }

        /// <summary>
        /// Snapshots position and heading reference of each target for HasChanged.
        /// </summary>
        internal void UpdateOldSettings()
        {
            OldTargets = new VBoxGeodeticWithHeading[Targets.Count];
            for (int i = 0; i < Targets.Count; i++)
            {
                OldTargets[i] = new VBoxGeodeticWithHeading(Targets[i].AltitudeMetres, Targets[i].LatitudeRadians, Targets[i].LongitudeRadians, headingReference: Targets[i].HeadingReference, label: null);
            }
        }
        #endregion

        #region Private Methods
        private bool CanSetSurveyMode(object param)
        {
            return true;
        }

        private void ExecuteSetSurveyMode(object param)
        {
            // Sends OnImuIntegrationStatusChecked itself under the "IsImuIntegrationEnabled"
            // token; it runs only if a recipient invokes it.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<Action<DialogResult>>(OnImuIntegrationStatusChecked, "IsImuIntegrationEnabled");
        }

        private void OnImuIntegrationStatusChecked(DialogResult result)
        {
            // Any result but Abort continues, sending the StaticTarget mode with the VBox-target
            // count and the live Targets collection, so changes by the recipient raise
            // Targets_CollectionChanged.
            if (result != DialogResult.Abort)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<(SurveyModeType, object)>((SurveyModeType.StaticTarget, (NumberOfVboxTargetsInUse, Targets)));
            }
        }

        private void Initialize()
        {
            // CanSetSurveyMode returns true, so the command is always enabled.
            SetSurveyMode = new MelmevoCommand(ExecuteSetSurveyMode, CanSetSurveyMode);
            Targets.CollectionChanged += Targets_CollectionChanged;
        }

        /// <summary>
        /// Refreshes every item's index, since an insert or removal shifts the items after it, then
        /// raises ForceUpdate and Summary so listeners read them again.
        /// </summary>
        private void Targets_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(Targets));
            foreach (VBoxGeodeticWithHeading target in Targets)
            {
                target.ForceUpdateItemIndex();
            }
            RaisePropertyChanged(nameof(ForceUpdate));
            RaisePropertyChanged(nameof(Summary));
        }
        #endregion
    }
}
