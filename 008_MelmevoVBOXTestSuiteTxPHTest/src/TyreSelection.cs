/*
 * Bindable model for one tyre in a selection list. It raises PropertyChanged only when brand,
 * caption, rim diameter, the selected state or TkPH actually changes. TxPH is derived from TkPH,
 * so both notifications go out together. Removal is handed to the owning TxPHSessionData through a
 * command built on first use.
 */
using System;
using System.ComponentModel;
using Melmevo.Core;
using Melmevo.Utilities;

namespace Melmevo.VBOXTestSuite.TxPHTest
{
    public class TyreSelection : INotifyPropertyChanged
    {
        private string brand;

        private string caption;

        /// <summary>
        /// Owning session that receives remove requests; it must be non-null by the time the
        /// command runs.
        /// </summary>
        private TxPHSessionData parent;

        private MelmevoCommand removeTyreCommand;

        private uint rimDiameter;

        private bool selected;

        private double tkPH;

        public TyreSelection(TxPHSessionData parent)
        {
            this.parent = parent;
        }

        public string Brand
        {
            get
            {
                return brand;
            }
            set
            {
                // Each setter skips equal values, so a write that changes nothing sends no
                // notification.
                if (brand != value)
                {
                    brand = value;
                    PropertyChanged.Raise(this, nameof(Brand));
                }
            }
        }

        public string Caption
        {
            get
            {
                return caption;
            }
            set
            {
                if (caption != value)
                {
                    caption = value;
                    PropertyChanged.Raise(this, nameof(Caption));
                }
            }
        }

        /// <summary>
        /// Created on first read and then reused, so later reads return the same command instance.
        /// </summary>
        public MelmevoCommand RemoveTyreCommand
        {
            get
            {
                if (removeTyreCommand == null)
                {
                    removeTyreCommand = new Melmevo.Core.Win.MelmevoCommand(OnRemoveTyre, CanRemoveTyre);
                }

                return removeTyreCommand;
            }
        }

        public uint RimDiameter
        {
            get
            {
                return rimDiameter;
            }
            set
            {
                if (value != rimDiameter)
                {
                    rimDiameter = value;
                    PropertyChanged.Raise(this, nameof(RimDiameter));
                }
            }
        }

        public bool Selected
        {
            get
            {
                return selected;
            }

            set
            {
                if (selected != value)
                {
                    selected = value;
                    PropertyChanged.Raise(this, nameof(Selected));
                }
            }
        }

        public double TkPH
        {
            get
            {
                return tkPH;
            }
            set
            {
                if (value != tkPH)
                {
                    tkPH = value;
                    PropertyChanged.Raise(this, nameof(TkPH));
                    // TxPH depends on TkPH and has no setter, so its change is announced here.
                    PropertyChanged.Raise(this, nameof(TxPH));
                }
            }
        }

        /// <summary>
        /// Rounds TkPH, dividing by 1.459 first when imperial units are active. Example: TkPH 100
        /// gives 69 in imperial (68.54 rounded) or 100 in metric. Math.Round rounds halves to even,
        /// so 2.5 gives 2. The unit flag is read on each get, and a change to it raises nothing
        /// from this class.
        /// </summary>
        public double TxPH
        {
            get
            {
                if (TxPHTestViewModel.HasImperialUnit)
                {
                    return Math.Round(tkPH / 1.459);
                }

                return Math.Round(tkPH);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Removal is always allowed.
        /// </summary>
        private bool CanRemoveTyre(object parameter)
        {
            return true;
        }

        private void OnRemoveTyre(object parameter)
        {
            parent.OnRemoveTyre(this);
        }
    }
}
