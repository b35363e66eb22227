using Melmevo.LabSat.UserControls;
using System;
using Melmevo.Libraries.Nmea;
using System.Collections.ObjectModel;
using Caliburn.Micro;
using NLog;
using System.Linq;

namespace Melmevo.LabSat.Plugins.GpsMonitor {
    /// <summary>
    /// Holds the latest receiver fix for display. Update refreshes it from each GpsSample, and
    /// Coldstart resets it.
    /// </summary>
    public class GpsData : PropertyChangedBase, IGpsData {
        #region Logger
        private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        #endregion

        private int satsInView;
        private int satsInFix;
        private DateTime time;
        private double speed;
        private double heading;
        private int latitudeDegs;
        private int longitudeDegs;
        private double latitudeMins;
        private double longitudeMins;
        private string latitudeHemisphere;
        private string longitudeHemisphere;
        private double altitude;
        private ObservableCollection<SpaceVehicle> svInfos = new ObservableCollection<SpaceVehicle>();

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsData"/> class.
        /// </summary>
        public GpsData() {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GpsData"/> class.
        /// </summary>
        /// <param name="sample">The sample.</param>
        public GpsData(GpsSample sample) {
            // Delegates to Update, so a null sample leaves the same state as the parameterless
            // constructor.
            this.Update(sample);
        }

        /// <summary>
        /// Gets or sets the sats in view.
        /// </summary>
        /// <value>
        /// The sats in view.
        /// </value>
        public int SatsInView {
            get { return this.satsInView; }
            set {
                this.satsInView = value;
                this.NotifyOfPropertyChange(() => this.SatsInView);
            }
        }

        /// <summary>
        /// Gets or sets the sats in fix.
        /// </summary>
        /// <value>
        /// The sats in fix.
        /// </value>
        public int SatsInFix {
            get { return this.satsInFix; }
            set {
                this.satsInFix = value;
                this.NotifyOfPropertyChange(() => this.SatsInFix);
            }
        }

        /// <summary>
        /// Gets or sets the time.
        /// </summary>
        /// <value>
        /// The time.
        /// </value>
        public DateTime Time {
            get { return this.time; }
            set {
                this.time = value;
                this.NotifyOfPropertyChange(() => this.Time);
            }
        }

        /// <summary>
        /// Gets or sets the speed.
        /// </summary>
        /// <value>
        /// The speed.
        /// </value>
        public double Speed {
            get { return this.speed; }
            set {
                this.speed = value;
                this.NotifyOfPropertyChange(() => this.Speed);
            }
        }

        /// <summary>
        /// Gets or sets the heading.
        /// </summary>
        /// <value>
        /// The heading.
        /// </value>
        public double Heading {
            get { return this.heading; }
            set {
                this.heading = value;
                this.NotifyOfPropertyChange(() => this.Heading);
            }
        }

        /// <summary>
        /// Gets or sets the latitude degs.
        /// </summary>
        /// <value>
        /// The latitude degs.
        /// </value>
        public int LatitudeDegs {
            get { return this.latitudeDegs; }
            set {
                this.latitudeDegs = value;
                this.NotifyOfPropertyChange(() => this.LatitudeDegs);
            }
        }

        /// <summary>
        /// Gets or sets the longitude degs.
        /// </summary>
        /// <value>
        /// The longitude degs.
        /// </value>
        public int LongitudeDegs {
            get { return this.longitudeDegs; }
            set {
                this.longitudeDegs = value;
                this.NotifyOfPropertyChange(() => this.LongitudeDegs);
            }
        }

        /// <summary>
        /// Gets or sets the latitude mins.
        /// </summary>
        /// <value>
        /// The latitude mins.
        /// </value>
        public double LatitudeMins {
            get { return this.latitudeMins; }
            set {
                this.latitudeMins = value;
                this.NotifyOfPropertyChange(() => this.LatitudeMins);
            }
        }

        /// <summary>
        /// Gets or sets the longitude mins.
        /// </summary>
        /// <value>
        /// The longitude mins.
        /// </value>
        public double LongitudeMins {
            get { return this.longitudeMins; }
            set {
                this.longitudeMins = value;
                this.NotifyOfPropertyChange(() => this.LongitudeMins);
            }
        }

        /// <summary>
        /// Gets or sets the latitude hemisphere.
        /// </summary>
        /// <value>
        /// The latitude hemisphere.
        /// </value>
        public string LatitudeHemisphere {
            get { return this.latitudeHemisphere; }
            set {
                this.latitudeHemisphere = value;
                this.NotifyOfPropertyChange(() => this.LatitudeHemisphere);
            }
        }

        /// <summary>
        /// Gets or sets the longitude hemisphere.
        /// </summary>
        /// <value>
        /// The longitude hemisphere.
        /// </value>
        public string LongitudeHemisphere {
            get { return this.longitudeHemisphere; }
            set {
                this.longitudeHemisphere = value;
                this.NotifyOfPropertyChange(() => this.LongitudeHemisphere);
            }
        }

        /// <summary>
        /// Gets or sets the altitude.
        /// </summary>
        /// <value>
        /// The altitude.
        /// </value>
        public double Altitude {
            get { return this.altitude; }
            set {
                this.altitude = value;
                this.NotifyOfPropertyChange(() => this.Altitude);
            }
        }

        /// <summary>
        /// Gets or sets the sv informations.
        /// </summary>
        /// <value>
        /// The sv informations.
        /// </value>
        public ObservableCollection<SpaceVehicle> SvInfos {
            get { return this.svInfos; }
            set {
                this.svInfos = value;
                this.NotifyOfPropertyChange(() => this.SvInfos);
            }
        }

        /// <summary>
        /// Gets the date.
        /// </summary>
        /// <value>
        /// The date.
        /// </value>
        public string Date {
            get {
                // Empty when Time holds DateTime.MinValue, as it does after Coldstart. Otherwise
                // this is the short date in the current culture.
                return this.Time.Date > DateTime.MinValue.Date ? Time.ToString("d") : string.Empty;
            }
        }

        /// <summary>
        /// Empty override. The property setters route their notifications here, so this class
        /// raises no PropertyChanged events, while SvInfos still raises its own collection events.
        /// </summary>
        public override void NotifyOfPropertyChange(string propertyName) {
        }

        public void Update(GpsSample sample) {
            // A null sample leaves every value unchanged.
            if (sample == null) return;

            this.SatsInView = sample.SatellitesInView;
            this.SatsInFix = sample.Satellites;
            try {
                // If combining the date and time throws, Time keeps its previous value and the
                // rest of the update still runs.
                this.Time = sample.Date + sample.Time;
            } catch (Exception ex) {
                Logger.TraceException("Exception parsing date and time", ex);
            }
            this.Speed = sample.Speed;
            this.Heading = sample.Heading;
            this.LatitudeDegs = sample.Latitude.Degrees;
            // Seconds are folded into decimal minutes, so 28' 30" gives 28.5.
            this.LatitudeMins = sample.Latitude.Minutes + sample.Latitude.Seconds / 60;
            // The hemisphere follows the sign, and exactly zero counts as N here and as E for
            // longitude.
            this.LatitudeHemisphere = sample.Latitude.DecimalDegrees < 0 ? "S" : "N";
            this.LongitudeDegs = sample.Longitude.Degrees;
            this.LongitudeMins = sample.Longitude.Minutes + sample.Longitude.Seconds / 60;
            this.LongitudeHemisphere = sample.Longitude.DecimalDegrees < 0 ? "W" : "E";
            this.Altitude = sample.Height;

            // With no SV list in the sample, the shown satellites are left as they were. SvInfos
            // is changed on the calling thread here, while Coldstart marshals its Clear to the UI
            // thread.
            if (sample.SVs != null) {
                //Add or update sats
                foreach (Sv sv in sample.SVs) {
                    // Satellites are matched by PRN and existing entries are updated in place, so
                    // bound items keep their identity. A PRN repeated within one sample updates
                    // the same entry twice, and the last values win.
                    var existingSv = this.SvInfos.FirstOrDefault(s => s.Prn == sv.Prn);
                    if (existingSv == null) {
                        this.SvInfos.Add(new SpaceVehicle() {
                            Prn = sv.Prn,
                            Elevation = sv.Elevation,
                            Azimuth = sv.Azimuth,
                            Snr = sv.Snr,
                            UsedInSolution = sv.UsedInSolution
                        });
                    } else {
                        existingSv.Elevation = sv.Elevation;
                        existingSv.Azimuth = sv.Azimuth;
                        existingSv.Snr = sv.Snr;
                        existingSv.UsedInSolution = sv.UsedInSolution;
                    }
                }

                // This is a lazy query, evaluated again against sample.SVs on each Contains call
                // below.
                var existingSvPrns = sample.SVs.Select(sv => sv.Prn);

                // The loop walks backwards so that RemoveAt does not shift entries not yet
                // visited. It drops satellites that are absent from this sample.
                for (int i = this.SvInfos.Count - 1; i >= 0; i--) {
                    if (!existingSvPrns.Contains(this.SvInfos[i].Prn)) {
                        this.SvInfos.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Used to clear stored values when a coldstart occurs
        /// </summary>
        public void Coldstart() {
            // Numbers go to zero and Time to MinValue, which makes Date empty. The hemispheres are
            // set to N and W directly rather than derived.
            this.SatsInView = 0;
            this.SatsInFix = 0;
            this.Time = DateTime.MinValue;
            this.Speed = 0;
            this.Heading = 0;
            this.LatitudeDegs = 0;
            this.LongitudeDegs = 0;
            this.LatitudeMins = 0;
            this.LongitudeMins = 0;
            this.LatitudeHemisphere = "N";
            this.LongitudeHemisphere = "W";
            this.Altitude = 0;
            // Cleared on the UI thread through Caliburn's Execute, because a WPF-bound
            // ObservableCollection must change on its dispatcher thread.
            Execute.OnUIThread(() =>
                this.SvInfos.Clear()
            );
        }
    }
}
