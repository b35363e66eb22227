/*
 * Keeps the signposts for the setup UI as geodetic points, with their SensorSettings, and moves
 * them to and from the EEPROM form, which stores each signpost as an ENUpoint_t offset from a
 * reference point. Initialize converts stored offsets to latitude, longitude and altitude and
 * keeps the raw offsets aside; UpdateEeprom converts back, choosing a reference when the device
 * has none. UpdateOldSettings snapshots the list and the sensor so HasChanged can tell whether
 * anything needs writing. The survey-mode command requests an IMU integration check over the MVVM
 * Light messenger and then sends the live list.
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
using System.Windows.Forms;
using System.Windows.Input;
using MelmevoCommand = Melmevo.Core.Win.MelmevoCommand;

namespace Melmevo.VBox.Setup
{
    using Maths = Melmevo.Core.Maths;
    public class SignPostSettings : BasePropertyChanged
    {
        /// <summary>
        /// Sent together with the list when survey mode starts.
        /// </summary>
        public static int MaximumSignPostsAllowed { get; } = 99;
        public static int NumberOfSignPostsInChannels { get; } = 5;

        //Old Settings
        private VBoxGeodeticWithHeading[] OldSignPosts;
        /// <summary>
        /// Created by Initialize if still null, and given the current signpost count so its load
        /// and save rules follow the list.
        /// </summary>
        private SensorSettings sensor;
        /// <summary>
        /// Raw offsets as loaded, added in step with SignPosts so that, at load time, index i in
        /// both refers to the same signpost; UpdateEeprom relies on this to reuse the exact stored
        /// offset of an unmoved signpost.
        /// </summary>
        private List<ENUpoint_t> OriginalSignPosts = new List<ENUpoint_t>();

        /// <summary>
        /// Geodetic form of each valid stored signpost; whatever this collection holds at save time
        /// is what UpdateEeprom writes.
        /// </summary>
        public ObservableCollection<VBoxGeodeticWithHeading> SignPosts { get; set; } = new ObservableCollection<VBoxGeodeticWithHeading>();

        /// <summary>
        /// Loads the data first, then runs the parameterless Initialize, which creates
        /// SetSurveyMode and hooks the collection handler.
        /// </summary>
        public SignPostSettings(GEODETICpoint_t reference, SignpostSettings_t signpostSettings, ENUpoint_t[] signposts)
        {
            Initialize(reference, signpostSettings, signposts);
            Initialize();
        }

        /// <summary>
        /// Never assigned, so it always reads false; only its change notification is raised, by the
        /// collection handler.
        /// </summary>
        public bool ForceUpdate { get; }

        public SensorSettings Sensor
        {
            get
            {
                return sensor;
            }

            set
            {
                sensor = value;
                RaisePropertyChanged(nameof(Sensor));
            }
        }

        public ICommand SetSurveyMode { get; private set; }

        /// <summary>
        /// Empty when there are no signposts; otherwise the singular or plural resource string
        /// formatted with the count, so 3 signposts give the plural string filled with 3.
        /// </summary>
        public string Summary
        {
            get
            {
                return SignPosts.Count == 0 ? "" : string.Format(SignPosts.Count == 1 ? BaseModulesResources.Adas_SignPost : BaseModulesResources.Adas_SignPosts, SignPosts.Count);
            }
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
        /// Copies the reference field by field, then rebuilds both lists. The handler is unhooked
        /// while SignPosts is cleared and refilled so it does not run per item, then rehooked and
        /// called once with null arguments, which it ignores. Points failing
        /// AdasHelper.IsPointValid are dropped from both lists, so indexes can shift against the
        /// stored array: if stored slot 1 of 3 is invalid, stored slot 2 becomes SignPosts[1].
        /// </summary>
        public void Initialize(GEODETICpoint_t reference, SignpostSettings_t signpostSettings, ENUpoint_t[] signposts)
        {
            OriginalReference = new GEODETICpoint_t
            {
                Alt = reference.Alt,
                LatRad = reference.LatRad,
                LngRad = reference.LngRad
            };

            OriginalSignPosts.Clear();
            SignPosts.CollectionChanged -= SignPosts_CollectionChanged;
            SignPosts.Clear();

            for (int i = 0; i < signposts.Length; i++)
            {
                if (AdasHelper.IsPointValid(signposts[i], double.MaxValue, true))
                {
                    OriginalSignPosts.Add(new ENUpoint_t
                    {
                        yLat = signposts[i].yLat,
                        xLng = signposts[i].xLng,
                        zUp = signposts[i].zUp,
                        Heading = signposts[i].Heading
                    });
                    // The offset is taken to ECEF through the original reference and then to
                    // latitude, longitude and altitude.
                    LocalTangentPlane ltp = signposts[i].ToLocalTangentPlane();
                    Geodetic point = ltp.ToEcef(OriginalReference.ToGeodetic()).ToGeodetic();
                    SignPosts.Add(new VBoxGeodeticWithHeading(point.Altitude, point.Latitude, point.Longitude, label: null));
                }
            }
            SignPosts.CollectionChanged += SignPosts_CollectionChanged;
            SignPosts_CollectionChanged(null, null);
            RaisePropertyChanged(nameof(SignPosts));
            if (sensor == null)
            {
                sensor = new SensorSettings();
            }
            // Runs after the list is built so the sensor sees the count of valid signposts; zero
            // gives it its defaults.
            sensor.Initialize(signpostSettings, SignPosts.Count);
        }

        internal void Destroy()
        {
            SignPosts.CollectionChanged -= SignPosts_CollectionChanged;
        }


        /// <summary>
        /// The sensor is checked first, and the signposts only when it is unchanged. A different
        /// count is a change; otherwise each signpost is compared with its snapshot at a tolerance
        /// of 1e-11, which in radians is well under a millimetre on the ground. OldSignPosts is
        /// assigned only by UpdateOldSettings, so that must run before this is read.
        /// </summary>
        internal bool HasChanged
        {
            get
            {
                bool hasChanged = Sensor.HasChanged(SignPosts.Count);
                if (!hasChanged)
                {
                    if (SignPosts.Count == OldSignPosts.Length)
                    {
                        for (int i = 0; i < SignPosts.Count; i++)
                        {
                            if
                            (
                                Maths.Compare(SignPosts[i].LatitudeRadians.Value, OldSignPosts[i].LatitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(SignPosts[i].LongitudeRadians.Value, OldSignPosts[i].LongitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(SignPosts[i].LatitudeRadians.Value, OldSignPosts[i].LatitudeRadians.Value, 1e-11) != ValueIs.Same ||
                                Maths.Compare(SignPosts[i].AltitudeMetres.Value, OldSignPosts[i].AltitudeMetres.Value, 1e-11) != ValueIs.Same
                            )
                            {
                                hasChanged = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        hasChanged = true;
                    }
                }
                return hasChanged;
            }
        }

        #region Internal Methods
        /// <summary>
        /// The sensor record is written first. Each EEPROM slot is then filled from the signpost
        /// with the same index; slots with no signpost, or whose position is not set, become
        /// PointNotSet. When the reference still equals the original and HasChanged is false, a
        /// slot keeps what the caller passed in. HasChanged is evaluated again for every slot.
        /// </summary>
        internal void UpdateEeprom(ref GEODETICpoint_t adasReference, GEODETICpoint_t localDatum, ref SignpostSettings_t signpostSettings, ref ENUpoint_t[] signposts)
        {
            Sensor.UpdateEeprom(ref signpostSettings, SignPosts.Count);
            Geodetic adasReferenceGeodetic = new Geodetic();
            for (int i = 0; i < signposts.Length; i++)
            {
                bool originalSignPointRequired = false;
                if (i < SignPosts.Count && SignPosts[i].PositionSet)
                {
                    // Only at slot 0, and only when the device has no reference: the local datum
                    // is used if set, otherwise the first signpost's own position becomes the
                    // origin.
                    if (i == 0 & adasReference.Equals(GEODETICpoint_t.PointNotSet))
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
                                Alt = SignPosts[0].AltitudeMetres.Value,
                                LatRad = SignPosts[0].LatitudeRadians.Value,
                                LngRad = SignPosts[0].LongitudeRadians.Value
                            };
                    }

                    if (!adasReference.Equals(OriginalReference) || HasChanged)
                    {
                        // The geodetic reference is built at slot 0 and reused for every later
                        // slot.
                        if (i == 0)
                        {
                            adasReferenceGeodetic = new Geodetic(adasReference.LatRad, adasReference.LngRad, adasReference.Alt);
                        }

                        //Check Original SignPost same as adas point, and if it is, use that point rather than converting back and forth.
                        if (i < OriginalSignPosts.Count)
                        {
                            var orginalPoint = OriginalSignPosts[i];
                            var ltp = orginalPoint.ToLocalTangentPlane();
                            var point = ltp.ToEcef(OriginalReference.ToGeodetic()).ToGeodetic();
                            // Equality means the signpost has not moved since it was loaded.
                            if (point.Equals((Geodetic)SignPosts[i]))
                            {
                                originalSignPointRequired = true;
                                orginalPoint = OriginalSignPosts[i];
                                // Re-expresses the stored offset against the new reference,
                                // keeping the stored heading.
                                var movedPoint = AdasHelper.MovePoint(orginalPoint.ToLocalTangentPlane(), OriginalReference.ToGeodetic(), adasReferenceGeodetic);
                                signposts[i] = new ENUpoint_t
                                {
                                    xLng = Convert.ToSingle(movedPoint.East),
                                    yLat = Convert.ToSingle(movedPoint.North),
                                    zUp = Convert.ToSingle(movedPoint.Down),
                                    Heading = OriginalSignPosts[i].Heading
                                };
                            }
                        }
                        // New or moved signposts are converted from geodetic position to NED
                        // against the reference; they carry no heading, so the PointNotSet heading
                        // is written.
                        if (!originalSignPointRequired)
                        {
                            var point = new Geodetic(SignPosts[i].LatitudeRadians.Value, SignPosts[i].LongitudeRadians.Value, SignPosts[i].AltitudeMetres.Value);
                            var local = point.ToNed(adasReferenceGeodetic);
                            signposts[i] = new ENUpoint_t
                            {
                                xLng = Convert.ToSingle(local.East),
                                yLat = Convert.ToSingle(local.North),
                                zUp = Convert.ToSingle(local.Down),
                                Heading = ENUpoint_t.PointNotSet.Heading
                            };
                        }
                    }
                }
                else
                {
                    signposts[i] = ENUpoint_t.PointNotSet;
                }
            }
        }

        /// <summary>
        /// Snapshots the sensor and the list for HasChanged, building a new VBoxGeodeticWithHeading
        /// per signpost from its current altitude, latitude and longitude.
        /// </summary>
        internal void UpdateOldSettings()
        {
            Sensor.UpdateOldSettings(SignPosts.Count);
            OldSignPosts = new VBoxGeodeticWithHeading[SignPosts.Count];
            for (int i = 0; i < SignPosts.Count; i++)
            {
                OldSignPosts[i] = new VBoxGeodeticWithHeading(SignPosts[i].AltitudeMetres, SignPosts[i].LatitudeRadians, SignPosts[i].LongitudeRadians, label: null);
            }
        }
        #endregion

        #region Private Methods

        private void Initialize()
        {
            // CanSetSurveyMode returns true, so the command is always enabled.
            SetSurveyMode = new MelmevoCommand(ExecuteSetSurveyMode, CanSetSurveyMode);
            SignPosts.CollectionChanged += SignPosts_CollectionChanged;
        }

        private bool CanSetSurveyMode(object param)
        {
            return true;
        }

        private void ExecuteSetSurveyMode(object param)
        {
            // Sends OnImuIntegrationStatusChecked itself as the message under the
            // "IsImuIntegrationEnabled" token; it runs only if a recipient invokes it.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<Action<DialogResult>>(OnImuIntegrationStatusChecked, "IsImuIntegrationEnabled");
        }

        private void OnImuIntegrationStatusChecked(DialogResult result)
        {
            // Any result but Abort continues. The live SignPosts collection is sent rather than a
            // copy, so additions or removals made by the recipient raise
            // SignPosts_CollectionChanged.
            if (result != DialogResult.Abort)
            {
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send<(SurveyModeType, object)>((SurveyModeType.SignPost, (MaximumSignPostsAllowed, SignPosts)));
            }
        }

        /// <summary>
        /// Ignores both arguments, which lets Initialize call it with nulls. Every item's index is
        /// refreshed because an insert or removal shifts the items after it.
        /// </summary>
        private void SignPosts_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(SignPosts));
            foreach (VBoxGeodeticWithHeading signPost in SignPosts)
            {
                signPost.ForceUpdateItemIndex();
            }
            RaisePropertyChanged(nameof(ForceUpdate));
            RaisePropertyChanged(nameof(Summary));
        }
        #endregion
    }
}
