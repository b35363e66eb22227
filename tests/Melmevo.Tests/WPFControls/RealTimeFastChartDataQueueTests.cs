using System;
using System.Linq;
using System.Reflection;
using Melmevo.WPF.Controls;
using Xunit;

namespace Melmevo.Tests.WPFControls
{
    public class RealTimeFastChartDataQueueTests
    {
        // The chart makes its queues itself (internal constructor).
        private static RealTimeFastChartDataQueue NewQueue() => (RealTimeFastChartDataQueue)Activator.CreateInstance(
            typeof(RealTimeFastChartDataQueue), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { "speed", 1 }, null);

        [Fact]
        public void QueueKeepsTheValueRangeOfTheSamplesLeft()
        {
            var queue = NewQueue();
            queue.Enqueue((0, 5, "speed"));
            queue.Enqueue((1, -2, "speed"));
            queue.Enqueue((2, 9, "speed"));
            Assert.Equal(-2, queue.MinY());
            Assert.Equal(9, queue.MaxY());

            queue.TryDequeue(out _);
            queue.TryDequeue(out _);
            Assert.Equal(9, queue.MinY());
        }

        [Fact]
        public void QueueEmptiedByDequeuesReportsNoValueRange()
        {
            // Once dequeued to empty, the range reads as that of a queue never filled.
            var queue = NewQueue();
            queue.Enqueue((0, 5, "speed"));
            queue.TryDequeue(out _);
            Assert.Equal(double.MaxValue, queue.MinY());
            Assert.Equal(double.MinValue, queue.MaxY());
        }

        [Fact]
        public void SampleEarlierThanTheLastStartsTheChartAgain()
        {
            var queue = NewQueue();
            queue.Enqueue((10, 1, "speed"));
            queue.Enqueue((11, 2, "speed"));
            queue.Enqueue((3, 4, "speed"));
            Assert.Equal(0, queue.Count);

            queue.Enqueue((4, 7, "speed"));
            Assert.Equal(new[] { 4.0 }, queue.Select(p => p.X));
            Assert.Equal(7, queue.MaxY());
        }
    }
}
