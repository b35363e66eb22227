// Stands in for the almanac download server (the application's own almanac server and the third-party
// almanac sites), which cannot be reached here. It listens on 127.0.0.1 and answers almanac requests with
// files made from the templates in data/, filled in for the requested date.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace AlmanacServer
{
    public static class Program
    {
        private static readonly DateTime GpsEpoch = new DateTime(1980, 1, 6);

        /// <summary>Usage: AlmanacServer [port] [data folder]. Runs until the process is stopped.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8642;
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (Start(port, dataFolder))
            {
                Console.WriteLine($"Almanac server stand-in on http://127.0.0.1:{port}/ serving {dataFolder}");
                Thread.Sleep(Timeout.Infinite);
            }
        }

        /// <summary>Starts answering requests in the background; dispose the result to stop.</summary>
        public static IDisposable Start(int port, string dataFolder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }
                    catch (HttpListenerException)
                    {
                        return;
                    }

                    Answer(context, dataFolder);
                }
            }) { IsBackground = true };
            thread.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string dataFolder)
        {
            Uri url = context.Request.Url;
            string template = TemplateFor(url.AbsolutePath);
            DateTime? date = DateOf(url);
            string path = template == null ? null : Path.Combine(dataFolder, template);
            byte[] body;
            if (path == null || date == null || date.Value > DateTime.UtcNow.Date || !File.Exists(path))
            {
                context.Response.StatusCode = 404;
                body = Encoding.ASCII.GetBytes("Not found");
            }
            else
            {
                body = Encoding.ASCII.GetBytes(Fill(File.ReadAllText(path), date.Value));
            }

            Console.WriteLine($"{context.Response.StatusCode} {url.PathAndQuery}");
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        /// <summary>The template of the constellation that the path names (server API names or third-party folders).</summary>
        private static string TemplateFor(string path)
        {
            string p = path.ToLowerInvariant();
            if (p.EndsWith("/gps") || p.StartsWith("/navcen")) return "gps.alm";
            if (p.EndsWith("/glo") || p.StartsWith("/glonass")) return "glo.agl";
            if (p.EndsWith("/gal") || p.StartsWith("/galileo")) return "gal.xml";
            if (p.EndsWith("/bds") || p.StartsWith("/beidou")) return "bds.alc";
            if (p.EndsWith("/nav")) return "nav.alm";
            return null;
        }

        /// <summary>
        /// The almanac date: date=yyyy-MM-dd, or year and day of year (almanac=DDD&amp;year=YYYY or .../YYYY/Yuma/DDD.alm), or from the file name:
        /// yyyy-MM-dd.xml, xxx_YYMMDD.agl or tarcDDD0.YYalc.
        /// </summary>
        private static DateTime? DateOf(Uri url)
        {
            string query = Uri.UnescapeDataString(url.Query);
            Match m = Regex.Match(query, @"date=(\d{4}-\d{2}-\d{2})");
            if (m.Success) return DateTime.ParseExact(m.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            m = Regex.Match(query, @"almanac=(\d{1,3}).*year=(\d{4})");
            if (m.Success) return new DateTime(int.Parse(m.Groups[2].Value), 1, 1).AddDays(int.Parse(m.Groups[1].Value) - 1);
            m = Regex.Match(url.AbsolutePath, @"/(\d{4})/Yuma/(\d{3})\.alm$", RegexOptions.IgnoreCase);
            if (m.Success) return new DateTime(int.Parse(m.Groups[1].Value), 1, 1).AddDays(int.Parse(m.Groups[2].Value) - 1);
            string file = Path.GetFileName(url.AbsolutePath);
            m = Regex.Match(file, @"^(\d{4}-\d{2}-\d{2})\.xml$");
            if (m.Success) return DateTime.ParseExact(m.Groups[1].Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            m = Regex.Match(file, @"_(\d{6})\.agl$");
            if (m.Success) return DateTime.ParseExact(m.Groups[1].Value, "yyMMdd", CultureInfo.InvariantCulture);
            m = Regex.Match(file, @"^\w{4}(\d{3})0\.(\d{2})alc$");
            if (m.Success) return new DateTime(2000 + int.Parse(m.Groups[2].Value), 1, 1).AddDays(int.Parse(m.Groups[1].Value) - 1);
            return null;
        }

        /// <summary>Fills {DATE}, {DAY}, {MONTH}, {YEAR}, {DOY}, {WEEK} (GPS week mod 1024), {FULLWEEK} and {TOA} (start of the day in the week, a multiple of 4096 s).</summary>
        private static string Fill(string template, DateTime date)
        {
            int days = (int)(date.Date - GpsEpoch).TotalDays;
            int toa = ((days % 7) * 86400) / 4096 * 4096;
            return template
                .Replace("{DATE}", date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture))
                .Replace("{DAY}", date.Day.ToString(CultureInfo.InvariantCulture))
                .Replace("{MONTH}", date.Month.ToString(CultureInfo.InvariantCulture))
                .Replace("{YEAR}", date.Year.ToString(CultureInfo.InvariantCulture))
                .Replace("{DOY}", date.DayOfYear.ToString("000", CultureInfo.InvariantCulture))
                .Replace("{FULLWEEK}", (days / 7).ToString(CultureInfo.InvariantCulture))
                .Replace("{WEEK}", (days / 7 % 1024).ToString(CultureInfo.InvariantCulture))
                .Replace("{TOA}", toa.ToString(CultureInfo.InvariantCulture));
        }
    }
}
