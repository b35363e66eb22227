/*
 * Captures a survey datum and a track-direction point from the live position, or loads both from a
 * configuration file, and publishes them through the messenger. Mode tracks progress: capturing
 * one point moves to capturing the other, and capturing both reaches Done. If OK is pressed with
 * only a datum, the mode first becomes EarlyCompletion, and a second OK sends the datum with a
 * null heading. Cancel from EarlyCompletion returns to SetTrackDirection instead of leaving the
 * survey.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Comms.Serial;
using Melmevo.Core.Win;
using Melmevo.FileRoutines;
using Melmevo.Geodetics;

namespace Melmevo.VBox.Setup {

	public enum AbdPedestrianSubjectSurveyMode {
		NotSet,
		SetDatum,
		SetTrackDirection,
		EarlyCompletion,
		Done
	}

	public class AbdPedestrianSubjectSurvey : SurveyBase {

		private AbdPedestrianSubjectSurveyMode mode;

		public AbdPedestrianSubjectSurvey(Action cancelSurveyMode, ComPort port, IVBoxApi api) : base("", cancelSurveyMode, port, api) {
			SetDatum = new MelmevoCommand(ExecuteSetDatum, CanSetDatum);
			SetMode = new MelmevoCommand(ExecuteSetMode, CanSetMode);
			SetTrackDirection = new MelmevoCommand(ExecuteSetTrackDirection, CanSetTrackDirection);

			IsRtkSupported = true;
			IsLoadSupported = true;
			IsSaveSupported = true;
			IsImuIntegrationSupported = true;

			StartCommsRunning();
		}

		/// <summary>
		/// Overridden so that every datum change also refreshes SetHeadingHelpRequired, which is
		/// derived from it.
		/// </summary>
		public override Geodetic? Datum {
			get => base.Datum;
			protected set {
				base.Datum = value;
				RaisePropertyChanged(nameof(SetHeadingHelpRequired));
			}
		}

		/// <summary>
		/// Refreshes SetHeadingHelpRequired for the same reason as Datum.
		/// </summary>
		public override Geodetic? ReferenceHeading {
			get => base.ReferenceHeading;
			protected set {
				base.ReferenceHeading = value;
				RaisePropertyChanged(nameof(SetHeadingHelpRequired));
			}
		}

		public AbdPedestrianSubjectSurveyMode Mode {
			get => mode;
			set {
				mode = value;
				RaisePropertyChanged();
			}
		}

		public ICommand SetDatum { get; private set; }
		public ICommand SetMode { get; private set; }
		public ICommand SetTrackDirection { get; private set; }

		/// <summary>
		/// True only in the gap after a datum is set and before a heading is set.
		/// </summary>
		public bool SetHeadingHelpRequired => Datum.HasValue && !ReferenceHeading.HasValue;

		protected internal override bool CanSaveSettings(object param) => Datum.HasValue && ReferenceHeading.HasValue;

		protected internal override bool CanExecuteOk(object param) => Datum.HasValue;

		protected internal override bool CanLoadSettings(object param) => true;

		/// <summary>
		/// Cancel during EarlyCompletion only backs out of that confirmation step and keeps the
		/// survey open.
		/// </summary>
		protected internal override void ExecuteCancel(object param) {
			if (Mode == AbdPedestrianSubjectSurveyMode.EarlyCompletion) {
				Mode = AbdPedestrianSubjectSurveyMode.SetTrackDirection;
			} else {
				base.ExecuteCancel(param);
			}
		}

		protected internal override void ExecuteLoadSettings(object param) {
			if (CanLoadSettings(param)) {
				Melmevo.FileRoutines.Win.VBoxConfigurationFiles.Load(args => {
					if (File.Exists(args.TheFile?.FullName)) {
						if (args.Lanes?.Length > 0) {
							// Only a reference-heading lane with exactly one raw point is
							// accepted: its Reference becomes the datum and that point becomes the
							// heading. Any other count reports invalid data, and a missing file
							// does nothing.
							var lane = args.Lanes.FirstOrDefault(l => l.StructureID == VBoxConfigurationFiles.VbcStructureType.ReferenceHeading);
							if (lane.RawPoints?.Count == 1) {
								Datum = new Geodetic(lane.Reference.Latitude, lane.Reference.Longitude, lane.Reference.Altitude);
								ReferenceHeading = new Geodetic(lane.RawPoints[0].Latitude, lane.RawPoints[0].Longitude, lane.RawPoints[0].Altitude);
								Mode = AbdPedestrianSubjectSurveyMode.Done;
								CommandManager.InvalidateRequerySuggested();
							} else {
								FileDidNotContainAnyValidData();
							}
						} else {
							FileDidNotContainAnyValidData();
						}
					}
				}, null);
			}
		}

		protected internal override void ExecuteOk(object param) {
			if (CanExecuteOk(param)) {
				// Mode is set to Done before ExecuteCancel is called. Otherwise a second OK from
				// EarlyCompletion would only step back to SetTrackDirection instead of closing.
				// The message carries the datum, a heading that may be null, and this survey's
				// type.
				if (ReferenceHeading.HasValue || Mode == AbdPedestrianSubjectSurveyMode.EarlyCompletion) {
					Messenger.Default.Send((Datum.Value, ReferenceHeading, GetType()));
					Mode = AbdPedestrianSubjectSurveyMode.Done;
					ExecuteCancel(param);
				} else {
					Mode = AbdPedestrianSubjectSurveyMode.EarlyCompletion;
				}
			}
		}

		protected internal override void ExecuteSaveSettings(object param) {
			if (CanSaveSettings(param)) {
				string filePath = SaveFile.GetSaveFileName(Melmevo.FileRoutines.Resources.VbcFilter);
				// An empty or blank path means the save dialog returned no file, so nothing is
				// written.
				if (!string.IsNullOrWhiteSpace(filePath)) {
					VBoxConfigurationFiles.SaveReferenceHeading(filePath, Datum.Value, ReferenceHeading.Value);
				}
			}
		}

		private bool CanSetDatum(object param) => IsSatellitesCountOk;

		/// <summary>
		/// Disabled for any parameter that is not a mode, and for the mode already active.
		/// </summary>
		private bool CanSetMode(object param) => param is AbdPedestrianSubjectSurveyMode mode && mode != Mode;

		private bool CanSetTrackDirection(object param) => IsSatellitesCountOk;

		private void ExecuteSetDatum(object param) {
			if (CanSetDatum(param)) {
				// The current position becomes the datum. When a heading already exists, both
				// points are set and the survey is Done.
				Datum = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
				Mode = ReferenceHeading.HasValue ? AbdPedestrianSubjectSurveyMode.Done : AbdPedestrianSubjectSurveyMode.SetTrackDirection;
			}
		}

		private void ExecuteSetMode(object param) => Mode = param is AbdPedestrianSubjectSurveyMode mode ? mode : Mode;

		private void ExecuteSetTrackDirection(object param) {
			if (CanSetTrackDirection(param)) {
				// The heading is stored as a second position, not as an angle.
				ReferenceHeading = new Geodetic(CurrentPosition.Latitude, CurrentPosition.Longitude, CurrentPosition.Altitude);
				Mode = Datum.HasValue ? AbdPedestrianSubjectSurveyMode.Done : AbdPedestrianSubjectSurveyMode.SetDatum;
			}
		}
	}
}
