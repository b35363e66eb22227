using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using VTSWifiDataCollector;
using Xunit;

namespace Melmevo.Tests.WifiDataCollector
{
    public class WifiDataCollectorTests : IDisposable
    {
        private const string Message = "JT123/45,x:GPSTIME,10.15.30:GPSDATE,03/14/2024:VDMS,2.1:OPERATOR,Ann:TPMS,PASS,[210,OK],[211,OK],[209,OK],[212,OK]:CLEARVISION,PASS,1.5:CENTRELINE,PASS,3,1,0.2,[5m/s,2m/s],1,2,3,4,5,6:SETTINGS,[1,2],[3],[0,1,2,3,4,0.5m/s,0.6m/s]";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "wifi-" + Guid.NewGuid().ToString("N"));
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;

        public WifiDataCollectorTests()
        {
            Directory.CreateDirectory(folder);
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Directory.Delete(folder, true);
        }

        private static DateTime LocalTestTime => TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(2024, 3, 14, 10, 15, 30));

        private static string Cell(string[] lines, string header)
        {
            var headers = lines[0].Split(',');
            return lines[1].Split(',')[Array.IndexOf(headers, header)];
        }

        [Fact]
        public void CsvFileWriter_StationMessage_WritesOneReportRowNamedAfterVinAndLocalTime()
        {
            var drabetix = new DrabetixData { FactoryCode = "F1", LineCode = "L2" };

            new CsvFileWriter().Save(Message, folder, "{FC}_{VIN}_{YYYY}{MM}{DD}{hh}{mm}{ss}", drabetix);

            var path = Path.Combine(folder, "F1_JT123_45_" + LocalTestTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".CSV");
            var lines = File.ReadAllLines(path, Encoding.UTF8);
            Assert.Equal(2, lines.Length);
            Assert.Equal("JT123/45", Cell(lines, "VinCode"));
            Assert.Equal("10.15.30", Cell(lines, "GPSTIME"));
            Assert.Equal("PASS", Cell(lines, "TPMS (result string)"));
            Assert.Equal("211", Cell(lines, "TPMS (FL)"));
            Assert.Equal("1.5", Cell(lines, "CLEARVISION (average angle)"));
            Assert.Equal("5m/s 2m/s", Cell(lines, "CENTRELINE (distance check0)"));
            Assert.Equal("0.5m/s", Cell(lines, "CENTRELINE (drift limit left)"));
            Assert.Equal(string.Empty, Cell(lines, "CENTRELINE2 (result string)"));
        }

        [Fact]
        public void TsvFileWriter_StationMessage_WritesShiftJisReportWithSpeedsInKmh()
        {
            var drabetix = new DrabetixData { LineNo = "7", DrabetixTestNumber = "01" };

            new TsvFileWriter(Message, folder, "{VIN}_{LN}", drabetix).Save();

            var lines = File.ReadAllText(Path.Combine(folder, "JT123_45_7.tsv"), Encoding.GetEncoding("shift-jis")).Split(new[] { "\r\n" }, StringSplitOptions.None);
            Assert.Equal("データ種別", lines[0]);
            Assert.Equal(drabetix.SelectedFileFormat + "01", lines[1]);
            var headers = lines[3].Split('\t');
            var values = lines[6].Split('\t');
            Assert.Equal(headers.Length, values.Length);
            Assert.Equal("1", values[0]);
            Assert.Equal("210,OK", values[Array.IndexOf(headers, "TMPS(FR)")]);
            Assert.Equal("018.00km/h,007.20km/h", values[Array.IndexOf(headers, "CENTRELINE(distance check0)")]);
            Assert.Equal("0,1,2,3,4,001.80km/h,002.16km/h", values[Array.IndexOf(headers, "SETTINGS(CentreLine Settings)")]);
            Assert.Equal(LocalTestTime.ToString("HH:mm:ss", CultureInfo.InvariantCulture), values[Array.IndexOf(headers, "計測時刻")]);
            Assert.Equal("JT123/45", values[Array.IndexOf(headers, "車台番号")]);
        }

        [Fact]
        public void CsvFileWriter_SameResultTwice_SecondFileMovesOnOneSecond()
        {
            var writer = new CsvFileWriter();
            writer.Save(Message, folder, "{hh}{mm}{ss}", new DrabetixData());
            writer.Save(Message, folder, "{hh}{mm}{ss}", new DrabetixData());

            Assert.True(File.Exists(Path.Combine(folder, LocalTestTime.ToString("HHmmss", CultureInfo.InvariantCulture) + ".CSV")));
            Assert.True(File.Exists(Path.Combine(folder, LocalTestTime.AddSeconds(1).ToString("HHmmss", CultureInfo.InvariantCulture) + ".CSV")));
        }

        [Fact]
        public void ReportsSavedTwiceUnderANameWithoutTime_GetANewNameAndTheSecondNeedsNoCentreline()
        {
            var writer = new CsvFileWriter();
            var saves = System.Threading.Tasks.Task.Run(() =>
            {
                writer.Save(Message, folder, "{VIN}", new DrabetixData());
                writer.Save(Message, folder, "{VIN}", new DrabetixData());
                new TsvFileWriter(Message, folder, "{VIN}", new DrabetixData()).Save();
                new TsvFileWriter(Message.Substring(0, Message.IndexOf(":CENTRELINE")), folder, "{VIN}", new DrabetixData()).Save();
            });

            Assert.True(saves.Wait(10000));
            Assert.Equal(2, Directory.GetFiles(folder, "*.CSV").Length);
            Assert.Equal(2, Directory.GetFiles(folder, "*.tsv").Length);
        }

        [Fact]
        public void CsvFileWriter_GpsSectionsWithoutValues_RefusesWithMessageAndWritesNothing()
        {
            var error = Assert.Throws<ArgumentException>(() => new CsvFileWriter().Save("JT1,x:GPSTIME:GPSDATE:VDMS,2.1", folder, "{VIN}", new DrabetixData()));

            Assert.Equal("The message does not contain a GPS time and date.", error.Message);
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void SerialDataModel_BracketedItems_KeepTheirCommasAndEmptyBracketsKeepTheirSlot()
        {
            var model = new SerialDataModel("JT1:TPMS,FAIL,[],[1,2],3");

            Assert.Equal("FAIL", model.TmpsResult);
            Assert.Equal(string.Empty, model.TmpsFR);
            Assert.Equal("1,2", model.TmpsFL);
            Assert.Equal("3", model.TmpsRR);
            Assert.Null(model.TmpsRL);
        }
    }
}
