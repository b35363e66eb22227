// Stands in for the software update server (the update catalogue and the update files it names),
// which cannot be reached here. It listens on 127.0.0.1 and serves the files of a folder: the
// catalogue Catalogue.xml and the files under it. "{BASE}" in the catalogue is answered as the
// stand-in's own address (http://127.0.0.1:port), so its DownloadUrl entries point back at it.
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UpdateServer
{
    public static class Program
    {
        /// <summary>Usage: UpdateServer [port] [data folder]. Runs until the process is stopped.</summary>
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8643;
            string dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            using (Start(port, dataFolder))
            {
                Console.WriteLine($"Update server stand-in on http://127.0.0.1:{port}/Catalogue.xml serving {dataFolder}");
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

                    Answer(context, dataFolder, port);
                }
            }) { IsBackground = true };
            thread.Start();
            return listener;
        }

        private static void Answer(HttpListenerContext context, string dataFolder, int port)
        {
            string relative = Uri.UnescapeDataString(context.Request.Url.AbsolutePath).TrimStart('/');
            string root = Path.GetFullPath(dataFolder);
            string path = Path.GetFullPath(Path.Combine(root, relative));
            byte[] body;
            if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
            {
                context.Response.StatusCode = 404;
                body = Encoding.ASCII.GetBytes("Not found");
            }
            else if (string.Equals(Path.GetExtension(path), ".xml", StringComparison.OrdinalIgnoreCase))
            {
                body = Encoding.UTF8.GetBytes(File.ReadAllText(path).Replace("{BASE}", $"http://127.0.0.1:{port}"));
            }
            else
            {
                body = File.ReadAllBytes(path);
            }

            Console.WriteLine($"{context.Response.StatusCode} {context.Request.Url.PathAndQuery}");
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
