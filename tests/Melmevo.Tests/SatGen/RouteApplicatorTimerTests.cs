// The program is referenced under an alias, so that its copies of the shared polyfills stay out of the tests' scope.
extern alias satgen;

using System;
using System.Collections.Generic;
using System.Threading;
using Xunit;
using CoefficientTimer = satgen::CoefficientTimer;

namespace Melmevo.Tests.SatGen
{
    /// <summary>
    /// The SatGen program's route applicator (148's CoefficientTimer, as ScenarioRouteViewModel2 builds it): a
    /// scheduled route regeneration prepares, runs and completes in that order; a run whose token is cancelled
    /// (CancelRouteUpdate) skips completion and runs the failure step; a burst of delayed requests gives one run.
    /// </summary>
    public class RouteApplicatorTimerTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

        private static CoefficientTimer NewApplicator(List<string> steps, ManualResetEventSlim finished, Action<CancellationTokenSource> main)
        {
            void Step(string name)
            {
                lock (steps)
                {
                    steps.Add(name);
                }
            }

            return new CoefficientTimer(
                "RouteApplicator",
                1280 / 128,
                new CoefficientTimer.TimedAction(source => { Step("main"); main(source); }),
                new CoefficientTimer.TimedAction(source => Step("prepare")),
                new CoefficientTimer.TimedAction(source => { Step("complete"); finished.Set(); }),
                new CoefficientTimer.TimedAction(source => { Step("failure"); finished.Set(); }));
        }

        [Fact]
        public void AScheduledRegenerationPreparesRunsAndCompletes()
        {
            var steps = new List<string>();
            using var finished = new ManualResetEventSlim();
            var applicator = NewApplicator(steps, finished, source => { });

            applicator.Schedule();

            Assert.True(finished.Wait(Wait));
            Assert.Equal(new[] { "prepare", "main", "complete" }, steps);
        }

        [Fact]
        public void ACancelledRegenerationSkipsCompletionAndRunsTheFailureStep()
        {
            var steps = new List<string>();
            using var finished = new ManualResetEventSlim();
            var applicator = NewApplicator(steps, finished, source => source.Cancel());

            applicator.Schedule();

            Assert.True(finished.Wait(Wait));
            Assert.Equal(new[] { "prepare", "main", "failure" }, steps);
        }

        [Fact]
        public void ABurstOfDelayedRequestsGivesOneRegeneration()
        {
            var steps = new List<string>();
            using var finished = new ManualResetEventSlim();
            var applicator = NewApplicator(steps, finished, source => { });

            // Three edits in quick succession, each asking for a regeneration one second later.
            applicator.Schedule(TimeSpan.FromSeconds(1));
            applicator.Schedule(TimeSpan.FromSeconds(1));
            applicator.Schedule(TimeSpan.FromSeconds(1));

            Assert.True(finished.Wait(Wait));
            Thread.Sleep(1500);
            lock (steps)
            {
                Assert.Equal(new[] { "prepare", "main", "complete" }, steps);
            }
        }

        [Fact]
        public void ATimerWithOnlyAMainStepRunsAgainAfterTheStepThrew()
        {
            // As the route map's image timer is built: a main step only, with a timeout.
            var runs = 0;
            using var ran = new SemaphoreSlim(0);
            var timer = new CoefficientTimer("MapImage", 500, new CoefficientTimer.TimedAction(source =>
            {
                ran.Release();
                if (Interlocked.Increment(ref runs) == 1)
                {
                    throw new InvalidOperationException("no map image");
                }
            }, TimeSpan.FromSeconds(2)));

            timer.Schedule();
            Assert.True(ran.Wait(Wait));
            timer.Schedule();

            Assert.True(ran.Wait(Wait));
        }
    }
}
