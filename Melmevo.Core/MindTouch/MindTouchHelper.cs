using System;
using System.Diagnostics;

namespace Melmevo.Core.MindTouch
{
    /// <summary>
    /// Support for the online help (wiki) content.
    /// </summary>
    public static class MindTouchHelper
    {
        private static MelmevoCommand mindTouchLaunchCommand;

        /// <summary>Called when a help content download has finished.</summary>
        public delegate void DownloadFileCallback();

        /// <summary>
        /// The help site's address that page names are found under (the program sets it from its
        /// settings); null when the program has none, and page names then open nothing.
        /// </summary>
        public static string HelpSiteAddress { get; set; }

        /// <summary>
        /// Opens a help page in the browser: the parameter is an absolute address, or the name of a
        /// page of the help site (<see cref="HelpSiteAddress"/>).
        /// </summary>
        public static MelmevoCommand MindTouchLaunchCommand => mindTouchLaunchCommand
            ?? (mindTouchLaunchCommand = new MelmevoCommand(
                parameter =>
                {
                    string page = parameter as string;
                    if (string.IsNullOrWhiteSpace(page))
                    {
                        return;
                    }

                    Uri address;
                    if (!Uri.TryCreate(page, UriKind.Absolute, out address))
                    {
                        if (string.IsNullOrWhiteSpace(HelpSiteAddress))
                        {
                            return;
                        }

                        address = new Uri(new Uri(HelpSiteAddress.TrimEnd('/') + "/"), Uri.EscapeDataString(page));
                    }

                    Process.Start(new ProcessStartInfo(address.AbsoluteUri) { UseShellExecute = true });
                }));
    }
}
