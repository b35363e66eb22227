/*
 * Holds the DGPS mode and optional baud rate chosen for a unit, along with the choices offered.
 * The values given at construction are kept in _mode and _baudRate, so ModeChanged and
 * BaudRateChanged report edits against them. Every Mode or BaudRate assignment raises
 * notifications, even when the value is unchanged, and rebuilds the Summary text.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Text;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.Core;
using Melmevo.DataSource;
using Melmevo.Utilities;
using Melmevo.VBox.Setup.Properties;
using Melmevo.WPF.Utilities;

namespace Melmevo.VBox.Setup
{
	public class Dgps : BasePropertyChanged, ISummary
	{
		/// <summary>
		/// This constructor leaves AvailableBaudRates and BaudRate null, so BaudRateChanged stays
		/// false.
		/// </summary>
		public Dgps(DgpsMode[] availableModes, DgpsMode mode)
		{
			this.AvailableModes = new ReadOnlyCollection<DgpsMode>(availableModes);
			this.mode = mode;
			this._mode = mode;
			this.Summary = new Summary(BaseModulesResources.Dgps, this.GetSummary(), null);
		}

		public Dgps(DgpsMode[] availableModes, DgpsMode mode, DgpsBaudRate baudRate, List<DgpsBaudRate> availableBaudRates)
		{
			// A null mode list leaves AvailableModes null, while a null baud-rate list becomes an
			// empty collection.
			if (availableModes != null)
			{
				this.AvailableModes = new ReadOnlyCollection<DgpsMode>(availableModes);
			}
			this.AvailableBaudRates = ((availableBaudRates != null) ? new ObservableCollection<DgpsBaudRate>(availableBaudRates) : new ObservableCollection<DgpsBaudRate>());
			this.mode = mode;
			this._mode = mode;
			this.baudRate = new DgpsBaudRate?(baudRate);
			this._baudRate = new DgpsBaudRate?(baudRate);
			this.Summary = new Summary(BaseModulesResources.Dgps, this.GetSummary(), null);
		}

		public ObservableCollection<DgpsBaudRate> AvailableBaudRates { get; private set; }


		public ReadOnlyCollection<DgpsMode> AvailableModes { get; private set; }


		public void UpdateAvailableModes(IList<DgpsMode> availableModes)
		{
			this.AvailableModes = new ReadOnlyCollection<DgpsMode>(availableModes);
			base.RaisePropertyChanged("AvailableModes");
		}

		public DgpsBaudRate? BaudRate
		{
			get
			{
				return this.baudRate;
			}
			set
			{
				this.baudRate = value;
				base.RaisePropertyChanged("BaudRate");
				this.Summary.Content = this.GetSummary();
			}
		}


		public bool BaudRateChanged
		{
			get
			{
				// Reports a change only when both the current and the original rate exist and
				// differ; if either is null the result is false.
				DgpsBaudRate? dgpsBaudRate = this.BaudRate;
				if (dgpsBaudRate != null)
				{
					DgpsBaudRate? dgpsBaudRate2 = this._baudRate;
					if (dgpsBaudRate2 != null)
					{
						return !(dgpsBaudRate.GetValueOrDefault() == dgpsBaudRate2.GetValueOrDefault());
					}
				}
				return false;
			}
		}


		public DgpsMode Mode
		{
			get
			{
				return this.mode;
			}
			set
			{
				this.mode = value;
				base.RaisePropertyChanged("Mode");
				// BaudRate is announced as well, so bound views re-read it whenever the mode
				// changes.
				base.RaisePropertyChanged("BaudRate");
				this.Summary.Content = this.GetSummary();
			}
		}


		public bool ModeChanged
		{
			get
			{
				return this._mode != this.Mode;
			}
		}


		public Summary Summary { get; private set; }


		internal DgpsBaudRate? _baudRate { get; set; }


		internal DgpsMode _mode { get; set; }


		/// <summary>
		/// Builds the localised mode name with its first letter capitalised. It then adds ", " and
		/// the localised baud rate unless the mode is None or no rate is set, and ends with a
		/// period.
		/// </summary>
		private string GetSummary()
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append(this.mode.LocalisedString(false).FirstLetterToUpperCase());
			if (this.mode != DgpsMode.None && this.BaudRate != null)
			{
				stringBuilder.Append(", ");
				stringBuilder.Append(this.BaudRate.Value.LocalisedString(false));
			}
			stringBuilder.Append(".");
			return stringBuilder.ToString();
		}

		private DgpsBaudRate? baudRate;

		private DgpsMode mode;
	}
}
