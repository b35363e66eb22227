/*
 * Kills other processes that share this program's name, then runs a SatGenIPCServer on the port
 * given as the first argument (default 9994) until a key is pressed.
 */
using System;
using System.Linq;
using Melmevo.Utilities;

namespace Melmevo.SatGen.API.ConsoleTest;

internal class Program
{
    private static readonly IRLLogger logger = RLLogger.GetLogger();
    private static void Main(string[] args)
    {
        var portNo = 9994;
        // Runs before the logger and server start, so earlier instances are already gone when the
        // server is created.
        KillAnyExistingIPC();
        logger.Initialize("SatGen_IPCServer", true, 100, false);
        logger.LogUnhandledExceptions();
        if (args.Length > 0)
        {
            // A non-numeric argument such as "abc" keeps portNo at 9994.
            if (Int32.TryParse(args[0], out int j))
            {
                portNo = j;
            }
            else
            {
                Console.WriteLine($"Port no: {args[0]} could not be parsed. Reverting to default: {portNo}");
            }
        }

        using (var server = new SatGenIPCServer(portNo, logger))
        {
            Console.WriteLine("IPC server started. Press any key to terminate.");
            // Blocks until a key press; leaving the using block then disposes the server.
            Console.ReadKey();
        };
    }

    private static void KillAnyExistingIPC()
    {
        var currentprocess = System.Diagnostics.Process.GetCurrentProcess();
        // Matches only by process name and skips this process by its Id.
        System.Diagnostics.Process.GetProcessesByName(currentprocess.ProcessName).ToList().
            Where(p => p.Id != currentprocess.Id).ToList().
                ForEach(p => { p.Kill(); });
    }
}
