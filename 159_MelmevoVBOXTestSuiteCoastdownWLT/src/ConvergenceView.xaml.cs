/*
 * Runs a convergence check over grouped coastdown results inside a dialog. It repeatedly drops the
 * pair of opposite-direction groups whose exclusion shifts the fitted speed–force curve the most,
 * and stops once no pair shifts it beyond a tolerance. ConvergenceViewModel.Converge fits a
 * reference curve from all groups through the service, refits with each candidate pair left out,
 * and compares the forces speed by speed. Progress properties and Converging are updated
 * throughout for binding, and Converging also blocks CloseCommand during a run. At the end the
 * remaining groups' runs are selected through the service and a pass or fail message is set.
 */
using Melmevo.Core.Win;
using Melmevo.Utilities;
using Melmevo.VBOXTestSuite.CoastdownWLTPTest.Properties;
using Melmevo.WPF.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Melmevo.VBOXTestSuite.CoastdownWLTPTest
{
    /// <summary>
    /// Interaction logic for ConvergenceView.xaml
    /// </summary>
    public partial class ConvergenceView : Window
    {
        public ConvergenceView()
        {
            InitializeComponent();
        }
    }

    /// <summary>
    /// The attribute names ConvergenceView as the dialog window for this view model.
    /// </summary>
    [DialogView(typeof(ConvergenceView))]
    public class ConvergenceViewModel : INotifyPropertyChanged
    {
        #region Declarations
        string progressMessage;
        int progValue;
        int progMax;
        MelmevoCommand closeCommand;
        /// <summary>
        /// Passed into the failure message; the floor of 10 groups checked in Converge is twice
        /// this value.
        /// </summary>
        internal const int MinimumNumberOfPairs = 5;
        /// <summary>
        /// True while Converge runs; CanClose reads this field directly.
        /// </summary>
        private bool converging;
        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public string ProgressMessage
        {
            get { return progressMessage; }
            set
            {
                if (progressMessage != value)
                {
                    progressMessage = value;
                    PropertyChanged.Raise(this, "ProgressMessage");
                }
            }
        }

        public int ProgValue
        {
            get { return progValue; }
            set
            {
                if (progValue != value)
                {
                    progValue = value;
                    PropertyChanged.Raise(this, "ProgValue");
                }
            }
        }

        public int ProgMax
        {
            get { return progMax; }
            set
            {
                if (progMax != value)
                {
                    progMax = value;
                    PropertyChanged.Raise(this, "ProgMax");
                }
            }
        }

        public bool Converging
        {
            get { return converging; }
            set
            {
                if (converging != value)
                {
                    converging = value;
                    PropertyChanged.Raise(this, "Converging");
                }
            }
        }

        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public MelmevoCommand CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new MelmevoCommand(OnClose, CanClose);
                }
                return closeCommand;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refuses to close while a convergence run is in progress.
        /// </summary>
        bool CanClose(object parameter)
        {
            return !this.converging;
        }

        void OnClose(object parameter)
        {
            // Closes this view model's dialog with a true result.
            WPF.Utilities.DialogService.MyInstance.CloseDialog(this, true);
        }

        /// <summary>
        /// Changes groupedResults in place, so after the call the list holds only the groups that
        /// were kept.
        /// </summary>
        public void Converge(CoastDownWLTPService service, CoastdownWLTPTestViewModel plugin, List<List<CoastdownWLTPTestResult>> groupedResults)
        {
            this.Converging = true;
            try
            {
                bool nonConverging = false;
                bool converged = false;
                bool doneitnow = false;
                // The speed range runs from the first condition's start speed to the last
                // condition's end speed.
                double endSpeed = ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.Last().EndSpeed;
                double startSpeed = ((CoastDownWLTPSettings)plugin.MySetting).CoastDownConditions.First().StartSpeed;
                double speedInterval = ((CoastDownWLTPSettings)plugin.MySetting).ReportSpeedInterval;
                // Kept so the final message can count how many groups were removed.
                int originalresults = groupedResults.Count;
                (int Index1, int Index2, double Diff)? indexesToRecalculate = null;
                // The first pass always runs; each later pass runs only when the previous pass
                // flagged a pair to remove.
                for (int i = 0; i == 0 || indexesToRecalculate.HasValue; i++)
                {
                    // Gives one progress step per candidate pair, roughly half the number of
                    // groups.
                    this.ProgMax = (groupedResults.Count / 2);
                    this.ProgValue = 0;
                    this.ProgressMessage = string.Format(Resources.ConvergenceProgressMessage, i + 1, 0);
                    if (indexesToRecalculate.HasValue)
                    {
                        // Removal stops once fewer than 10 groups remain; with 9 groups, for
                        // example, the flagged pair is kept and the run is marked non-converging.
                        if (groupedResults.Count < 10)
                        {
                            nonConverging = true;
                            break;
                        }
                        else
                        {
                            doneitnow = true;
                            // Index2 is found by searching after Index1, so it is the higher
                            // index; removing it first keeps Index1 pointing at the same group.
                            groupedResults.RemoveAt(indexesToRecalculate.Value.Index2);
                            groupedResults.RemoveAt(indexesToRecalculate.Value.Index1);
                        }
                    }
                    // Cleared so this pass records only its own worst pair.
                    indexesToRecalculate = null;
                    // The tolerance on relative force difference shrinks as groups are added: 10
                    // groups gives 0.03/3 = 0.01, i.e. 1%.
                    double maxdifference = 0.03 / Math.Sqrt((groupedResults.Count - 1));
                    //calc reference
                    service.CalculateCoefficientsInUserUnit(plugin, groupedResults, 
                        out double C0ref, out double C1ref, out double C2ref, 
                        out double _, out double trcref, out double _, out double _);
                    // Reference curve built from every current group; each leave-pair-out fit is
                    // compared against it.
                    var speedforceRef = service.CalculateSpeedForce(endSpeed, startSpeed, speedInterval, C0ref, C1ref, trcref);
                    
                    int lastIndexIgnored = -1;
                    // The first group starts the pairing, and its partner is the first later group
                    // whose first result has the opposite Direction.
                    var itemToIgnore = groupedResults.Where((c, Index) => Index > lastIndexIgnored).FirstOrDefault();
                    List<CoastdownWLTPTestResult> pairedItemToIgnore = null;
                    if (itemToIgnore != null)
                    {
                        //Without
                        lastIndexIgnored = groupedResults.IndexOf(itemToIgnore);
                        pairedItemToIgnore = groupedResults.Where((c, Index) => Index > lastIndexIgnored && c[0].Direction != itemToIgnore[0].Direction).FirstOrDefault();
                    }

                    // Ends when there is no further same-direction group, or when that group has
                    // no opposite-direction partner after it.
                    for (int j = 0; itemToIgnore != null && pairedItemToIgnore != null; j++)
                    {
                        this.ProgValue = j + 1;
                        this.ProgressMessage = string.Format(Resources.ConvergenceProgressMessage, i + 1, j + 1);

                        // Reference comparison leaves out exactly the two candidate groups.
                        var groupedResultsWithoutIgnored = groupedResults.Where(c => c != itemToIgnore && c != pairedItemToIgnore).ToList();
                        service.CalculateCoefficientsInUserUnit(plugin, groupedResultsWithoutIgnored,
                            out double C0, out double C1, out double C2,
                            out double _, out double trc, out double _, out double _);
                        var speedforce = service.CalculateSpeedForce(endSpeed, startSpeed, speedInterval, 
                            C0, C1, trc);
                        
                        //compare with reference
                        foreach (var tSpeedForce in speedforceRef)
                        {
                            var corresp = speedforce.Find(c => c.Speed == tSpeedForce.Speed);
                            // A point with a Speed of zero is treated as having no matching speed
                            // in the refit and is skipped.
                            if (corresp.Speed != 0)
                            {
                                // Relative difference from the reference: a reference of 400 and a
                                // refit of 404 give 0.01.
                                double thisdiff = Math.Abs(tSpeedForce.Force - corresp.Force) / tSpeedForce.Force;
                                if (thisdiff > maxdifference)
                                {
                                    int idx2 = groupedResults.IndexOf(pairedItemToIgnore);
                                    // Only the largest exceedance across all pairs and speeds of
                                    // this pass is kept, and converged records that an exceedance
                                    // was seen in some pass.
                                    if (!indexesToRecalculate.HasValue || thisdiff > indexesToRecalculate.Value.Diff)
                                    {
                                        indexesToRecalculate = (lastIndexIgnored, idx2, thisdiff);
                                        converged = true;
                                    }
                                }
                            }
                        }

                        // The next candidate is the next later group with the same Direction as
                        // the current one, so every pair starts from the first group's direction.
                        itemToIgnore = groupedResults.Where((c, Index) => Index > lastIndexIgnored && c[0].Direction == itemToIgnore[0].Direction).FirstOrDefault();
                        if (itemToIgnore != null)
                        {
                            //Without
                            lastIndexIgnored = groupedResults.IndexOf(itemToIgnore);
                            pairedItemToIgnore = groupedResults.Where((c, Index) => Index > lastIndexIgnored && c[0].Direction != itemToIgnore[0].Direction).FirstOrDefault();
                        }
                    }
                }

                // Collects the run numbers of every remaining group.
                List<int> runsToSelect = groupedResults.SelectMany(c => c.Select(g => g.Run)).ToList();
                if (runsToSelect.Count > 0)
                    service.SelectTheseRuns(plugin, runsToSelect);

                // With no exceedance the run passes with 0. Failure is reported only when at least
                // one pair was removed and the 10-group floor was then reached. Otherwise it
                // passes with the removed count: removed groups times the first group's result
                // count, halved, so 14 down to 10 groups of 2 results gives 4.
                if (!converged)
                    this.ProgressMessage = string.Format(Resources.ConvergencePassed, 0);
                else if (doneitnow && nonConverging)
                    this.ProgressMessage = string.Format(Resources.ConvergenceFailed, (originalresults - groupedResults.Count) * groupedResults[0].Count / 2, MinimumNumberOfPairs);
                else
                    this.ProgressMessage = string.Format(Resources.ConvergencePassed, (originalresults - groupedResults.Count) * groupedResults[0].Count / 2);
            }
            finally
            {
                // Cleared in finally, so the dialog can still close if a service call throws.
                this.Converging = false;
                // Asks WPF on the application dispatcher to re-query command CanExecute states, so
                // the close command can pick up the cleared flag.
                Helper.ApplicationCurrentDispatcher.Invoke(() =>
                {
                    System.Windows.Input.CommandManager.InvalidateRequerySuggested();
                });
            }
        }
        #endregion
    }
}
