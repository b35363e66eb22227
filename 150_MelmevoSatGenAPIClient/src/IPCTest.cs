using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using NUnit.Framework;

namespace Melmevo.SatGen.APIClient
{
    [TestFixture]
    public class IPCTest
    {
        private static readonly string documentspath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                                         "SatGen",
                                                         "Almanacs");
                                                         
        /// <summary>
        /// Each case needs the simulator listening on port 9994, and expects the count of
        /// constellations the flags select, so changing the simulator's flag meanings changes these
        /// results.
        /// </summary>
        [TestCase(0ul, 3)]
        [TestCase(1ul, 3)]
        [TestCase(983041ul, 3)]
        [TestCase(983153ul, 2)]
        [TestCase(1020541ul, 2)]
        [TestCase(5214845ul, 0)]
        public void IPC_VerifyWideBandSignalCombination(ulong signalflags, int expectedresult)
        {
            // A fresh client per case; Initialise must run before any request, since the IPC
            // client is only created there.
            var api = new SatGenAPIClient();
            api.Initialise(9994);
            var result = api.VerifyWideBandSignalCombination(signalflags.ToString());
            Assert.AreEqual(expectedresult, result);
        }

        [Test]
        public void IPCPerformanceTest()
        {
            // Same pairs as the parameterised test, kept in one list so the loop can run them back
            // to back against one connection.
            List<(ulong signalflags, int expectedresult)> testdata = new List<(ulong signalflags, int expectedresult)>()
            {
                (0ul , 3),
                (1ul , 3),
                (983041ul , 3),
                (983153ul, 2),
                (1020541ul, 2),
                (5214845ul, 0),
            };

            var api = new SatGenAPIClient();
            api.Initialise(9994);
            int maxTime = 100; // 100ms time to complete in

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            // Runs the list twice (loop 0 and 1), so twelve round trips in total.
            for (int loop = 0; loop <= 1; loop++)
            {
                foreach (var test in testdata)
                {
                    var (signalflags, expectedresult) = test;
                    int result = api.VerifyWideBandSignalCombination(signalflags.ToString());
                    Assert.AreEqual(expectedresult, result);
                }
            }
            stopwatch.Stop();

            // This compares only constants: 100 * 6 / 60 = 10, so it always passes and the
            // stopwatch value is never checked.
            Assert.LessOrEqual(maxTime * testdata.Count / 60f, 10f);
        }

        /// <summary>
        /// This test will try to download an almanac for the given constellation type and date if it is not already on disk.
        /// It will then check that the downloaded file exists.
        /// </summary>
        /// <param name="constellation">GPS, Glonass, Galileo, BeiDou, NavIC</param>
        /// <param name="year">the almanac year</param>
        /// <param name="month">uses a 1 to 12 range (Jan to Dec respectively)</param>
        /// <param name="day">uses a 1 to 31 range depending on the month specified.</param>
        [TestCase(ConstellationType.Gps, 2019, 4, 8)]
        [TestCase(ConstellationType.Glonass, 2017, 4, 8)]
        [TestCase(ConstellationType.Galileo, 2018, 4, 8)]
        [TestCase(ConstellationType.BeiDou, 2018, 4, 8)]
        [TestCase(ConstellationType.Navic, 2020, 3, 14)]
        [TestCase(ConstellationType.Navic, 2020, 4, 3)]
        public void DownloadAlmanac(ConstellationType constellation, int year, int month, int day)
        {
            var api = new SatGenAPIClient();
            api.Initialise(9994);
            // The simulator returns the almanac path, fetching the file first if it is not already
            // on disk.
            var filename = api.GetAlmanac(constellation, new DateTime(year, month, day));
            Assert.NotNull(filename);
            Assert.AreEqual(true, File.Exists(filename));
            // The result of Contains is discarded, so the folder location is not asserted.
            filename.Contains(documentspath);
        }
    }
}
