/*
 * Tracks haul cycles one sample at a time as a state machine over MiningStatus flags. An empty
 * truck that stays stopped in a load site until the load timer expires is marked loading, and its
 * move-off is kept as a pending start line; leaving the site makes that the current cycle and
 * marks the truck loaded. A loaded truck that stays stopped in a dump site until the dump timer
 * expires is marked dumping, and its move-off is kept as a pending dump line, which becomes the
 * cycle's dump line once the truck leaves the site. A cycle is reported only when the next pending
 * start line is made current. GetCycles reads the speed, time, day and distance that
 * GetDistanceAndSpeed sets, so that must run first for each sample, and the returned flags must be
 * passed back in on the next call.
 */
using Melmevo.TestConditions.Mining;
using System;
using Melmevo.DataSource;

namespace Melmevo.TestConditions.Mining
{
    /// <summary>
    /// First Load to Last Dump strategy for applying a TKPH cycle.
    /// </summary>
    /// <seealso cref="Melmevo.TestConditions.Mining.TxPHCycleIdentification" />
    public class TxPHFirstLoadToLastDump : TxPHCycleIdentification
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TxPHFirstLoadToLastDump"/> class.
        /// </summary>
        /// <param name="log">Whether to log data.</param>
        public TxPHFirstLoadToLastDump(bool log) : base(log)
        {
        }

        internal override MiningStatus GetCycles(MiningStatus cycleStatus)
        {
            // The cycle maximum is reset to 0 in SetLoaded, so it covers only samples since the
            // current start line was made current.
            MaximumCycleSpeedKmh = Math.Max(MaximumCycleSpeedKmh, CurrentSpeedKmh);

            // The IsLoaded flag alone picks the branch; after SetDumped clears it, the truck is
            // handled as empty even while it is still in the dump site.
            if ((cycleStatus & MiningStatus.IsLoaded) == MiningStatus.IsLoaded)
            {
                MaximumLoadedSpeedKmh = Math.Max(MaximumLoadedSpeedKmh, CurrentSpeedKmh);
                LoadedCycleSpeed += CurrentSpeedKmh;
                LoadedCycleSpeedCount++;
                // CheckForDumpSite decides dumping for this sample from the flags as they stand on
                // entry.
                cycleStatus = CheckForDumpSite(cycleStatus);
            }
            else
            {
                // These sums are reset to a single sample by SetDumped, so they cover the run from
                // the dump move-off to the current sample.
                TempEmptyCycleSpeed += CurrentSpeedKmh;
                TempEmptyCycleSpeedCount++;
                cycleStatus = CheckForLoadSite(cycleStatus);
            }

            return cycleStatus;
        }

        private MiningStatus CheckForDumping(MiningStatus cycleStatus)
        {
            // If we've started dumping and have started moving again then we can assume that we've finished dumping.
            if ((cycleStatus & MiningStatus.IsDumping) == MiningStatus.IsDumping)
            {
                // Only the first moving sample after a stationary one ends the dump, so a truck
                // that crawls while dumping keeps the IsDumping flag set.
                if (!WasMoving && IsMoving)
                {
                    cycleStatus = SetDumped(cycleStatus);
                }
            }
            return cycleStatus;
        }

        private MiningStatus CheckForDumpSite(MiningStatus cycleStatus)
        {
            // If we're in the DumpSite and sitting stationary then we need to run the timer.
            if ((((cycleStatus & MiningStatus.IsLoaded) == MiningStatus.IsLoaded) || ((cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)) && InSite(DumpSites))
            {
                if (IsMoving)
                {
                    // Between the IsMoving threshold and MinimumMoveFromDumpSpeed the timer keeps
                    // running, so a brief creep does not restart the wait.
                    if (TimerConfiguration.DumpTimer.IsRunning && CurrentSpeedKmh > MinimumSpeedConfig.MinimumMoveFromDumpSpeed)
                    {
                        TimerConfiguration.DumpTimer.Stop();
                    }

                    // If we've started dumping and have started moving again then we can assume that we've finished dumping.
                    cycleStatus = CheckForDumping(cycleStatus);
                }
                else
                {
                    if (TimerConfiguration.DumpTimer.IsRunning)
                    {
                        // The clock is UTC seconds plus DayCount whole days, scaled to ms and cast
                        // to uint, so that expiry is measured against the same clock that was
                        // passed to Start.
                        if (TimerConfiguration.DumpTimer.HasExpired((uint)((CurrentUtcTime + (DayCount * Constants.SecondsPerDay)) * 1000)))
                        {
                            // We dump because we've stopped in the dump site.
                            cycleStatus |= MiningStatus.IsDumping;
                        }
                    }
                    else
                    {
                        // After a dump, the timer is not restarted; a new stop counts as dumping
                        // only if it is in the same site as the pending dump line.
                        if ((cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)
                        {
                            if ((TempDumpLine != null) && (GetSiteId(DumpSites) == TempDumpLine.Value.Description))
                            {
                                cycleStatus |= MiningStatus.IsDumping;
                            }
                        }
                        else
                        {
                            // The timer starts on the first stationary sample, and IsDumping is
                            // cleared so that an earlier flag cannot carry over into this stop.
                            TimerConfiguration.DumpTimer.Start((uint)((CurrentUtcTime + (DayCount * Constants.SecondsPerDay)) * 1000), TimerConfiguration.DumpTimerIntervalmS);
                            cycleStatus &= ~MiningStatus.IsDumping;
                        }
                    }
                }
            }
            else
            {
                cycleStatus &= ~MiningStatus.IsDumping;
                if (TimerConfiguration.DumpTimer.IsRunning)
                {
                    TimerConfiguration.DumpTimer.Stop();
                }
                // Leaving the site fixes the last pending dump as the cycle's dump line and moves
                // the empty-run sums across. GetDistanceAndSpeed then keeps adding to those sums
                // on every sample.
                if (TempDumpLine != null)
                {
                    CurrentDumpLine = new LineResult(TempDumpLine.Value);
                    EmptyCycleSpeed = TempEmptyCycleSpeed;
                    EmptyCycleSpeedCount = TempEmptyCycleSpeedCount;
                    TempDumpLine = null;
                }
            }

            return cycleStatus;
        }

        private MiningStatus CheckForLoading(MiningStatus cycleStatus)
        {
            if ((cycleStatus & MiningStatus.IsLoading) == MiningStatus.IsLoading)
            {
                // If we've started loading and have started moving again then we can start our cycle.
                if (!WasMoving && IsMoving)
                {
                    // These values are overwritten on each move-off while the IsLoading flag
                    // holds, so the latest move-off before SetLoaded is the one that counts.
                    LoadSiteIdentifier = GetSiteId(LoadSites);
                    TempStartDistance = CurrentDistance;
                    TestStartSpeed = CurrentSpeedKmh;
                    TempStartLine = new LineResult(CurrentUtcTime + (DayCount * Constants.SecondsPerDay), CurrentUtcTime + (DayCount * Constants.SecondsPerDay), CurrentUtcTime + (DayCount * Constants.SecondsPerDay), 0, 0, TestStartSpeed, 0, LoadSiteIdentifier);
                    // The running sums are reset to this sample alone, which drops everything
                    // before the move-off, including the amount that GetDistanceAndSpeed has
                    // already added for this same sample.
                    TempAverageCycleSpeed = TestStartSpeed;
                    TempAverageCycleSpeedCount = 1;
                }
            }

            // Because this runs for an empty truck too, a truck with HasDumped set can still
            // re-dump or close its pending dump line.
            return CheckForDumpSite(cycleStatus);
        }

        private MiningStatus CheckForLoadSite(MiningStatus cycleStatus)
        {
            // If we're in the LoadSite and sitting stationary then we need to run the timer.
            if (InSite(LoadSites))
            {
                if (LoadSiteUtcTime == null)
                {
                    // Kept from the first sample inside the load site until SetLoaded clears it.
                    // LogCycle runs before that, so the reported cycle carries the arrival time at
                    // the next load site.
                    LoadSiteUtcTime = CurrentUtcTime + (DayCount * Constants.SecondsPerDay);
                }

                if (IsMoving)
                {
                    if (TimerConfiguration.LoadTimer.IsRunning && CurrentSpeedKmh > MinimumSpeedConfig.MinimumMoveFromLoadSpeed)
                    {
                        TimerConfiguration.LoadTimer.Stop();
                    }

                    cycleStatus = CheckForLoading(cycleStatus);
                }
                else
                {
                    if (TimerConfiguration.LoadTimer.IsRunning)
                    {
                        if (TimerConfiguration.LoadTimer.HasExpired((uint)((CurrentUtcTime + (DayCount * Constants.SecondsPerDay)) * 1000)))
                        {
                            // We load because we've stopped in the load site.
                            cycleStatus |= MiningStatus.IsLoading;
                        }
                    }
                    else
                    {
                        TimerConfiguration.LoadTimer.Start((uint)((CurrentUtcTime + (DayCount * Constants.SecondsPerDay)) * 1000), TimerConfiguration.LoadTimerIntervalmS);
                    }
                }
            }
            else
            {
                if (TimerConfiguration.LoadTimer.IsRunning)
                {
                    TimerConfiguration.LoadTimer.Stop();
                }

                if (TempStartLine != null)
                {
                    // A move-off made earlier in the site is made current first, so the
                    // CheckForLoading call below cannot overwrite it.
                    cycleStatus = SetLoaded(cycleStatus);
                }

                // We may have left a load site before having fully stopped.
                // In that case we may start a previous cycle here, so make sure if we've had a star line we set up the cycle first.
                cycleStatus = CheckForLoading(cycleStatus);
                // This covers a truck whose move-off and exit from the site fall on the same
                // sample.
                if (TempStartLine != null)
                {
                    cycleStatus = SetLoaded(cycleStatus);
                }
                // A load never lasts past the edge of the site, so the truck must stop again in a
                // load site for the next one.
                cycleStatus &= ~MiningStatus.IsLoading;
            }

            return cycleStatus;
        }

        private MiningStatus SetDumped(MiningStatus cycleStatus)
        {
            cycleStatus &= ~MiningStatus.IsLoaded;
            cycleStatus &= ~MiningStatus.IsDumping;
            cycleStatus |= MiningStatus.HasDumped;
            DumpUtcTime = CurrentUtcTime + (DayCount * Constants.SecondsPerDay);
            // The distance is measured from the cycle's start line. For example, with
            // TestStartDistance at 1200 m and CurrentDistance at 5400 m, this gives 4200 m.
            DumpDistance = CurrentDistance - TestStartDistance;
            DumpSpeed = CurrentSpeedKmh;
            string siteId = GetSiteId(DumpSites);
            // When the truck is not in a listed region, the previous dump site identifier is kept.
            if (!String.IsNullOrEmpty(siteId))
            {
                DumpSiteIdentifier = siteId;
            }
            TempDumpLine = new LineResult(DumpUtcTime, TestStartTime, TestStartTime, DumpDistance, 0, DumpSpeed, TestStartSpeed, DumpSiteIdentifier);
            // The empty-run sums are seeded with the dump move-off sample, and CheckForDumpSite
            // copies them into EmptyCycleSpeed when the truck leaves the site.
            TempEmptyCycleSpeedCount = 1;
            TempEmptyCycleSpeed = CurrentSpeedKmh;
            return cycleStatus;
        }

        private MiningStatus SetLoaded(MiningStatus cycleStatus)
        {
            if (((cycleStatus & MiningStatus.IsLoading) == MiningStatus.IsLoading) && (TempStartLine != null))
            {
                // The previous cycle is logged here, before the fields below change. LogCycle
                // takes the Temp sums from the cycle totals and uses TempStartLine, so those must
                // still hold the new move-off.
                if ((cycleStatus & MiningStatus.HasDumped) == MiningStatus.HasDumped)
                {
                    cycleStatus &= ~MiningStatus.HasDumped;
                    LogCycle(LogTxPhCalculationsPermission);
                }

                cycleStatus &= ~MiningStatus.IsLoading;
                cycleStatus |= MiningStatus.IsLoaded;

                // From here on, the pending start line and its sums become the new cycle, and the
                // previous dump line is cleared.
                MaximumCycleSpeedKmh = 0;
                MaximumLoadedSpeedKmh = 0;
                TestStartDistance = TempStartDistance;
                TestStartTime = TempStartLine.Value.UtcTimeIncludingDayCount;
                TestStartSpeed = TempStartLine.Value.SpeedKmh;
                CurrentStartLine = new LineResult(TempStartLine.Value);
                TempStartLine = null;
                CurrentDumpLine = null;
                LoadSiteUtcTime = null;

                AverageCycleSpeed = TempAverageCycleSpeed;
                AverageCycleSpeedCount = TempAverageCycleSpeedCount;
            }
            return cycleStatus;
        }
    }
}
