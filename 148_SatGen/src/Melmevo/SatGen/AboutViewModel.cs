/*
 * Backs an about box. It builds the version text from a localised prefix and the running
 * assembly's file version, and it exposes two commands. One opens a fixed web page and the other
 * opens a credits file beside the executable, both through the shell.
 */
namespace Melmevo.SatGen
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Windows.Input;

    using Melmevo.WPF.Utilities;

    public class AboutViewModel : BaseViewModel
    {
        readonly ICommand labsatHyperlinkCommand;
        readonly ICommand creditsHyperlinkCommand;

        internal AboutViewModel()
        {
            this.labsatHyperlinkCommand = new RelayCommand(this.LabSatHyperlink_Command);
            this.creditsHyperlinkCommand = new RelayCommand(this.CreditsHyperlink_Command);
        }

        /// <summary>
        /// If the file version is null, the text is the prefix followed by a trailing space.
        /// </summary>
        public string Version => $"{Properties.Resources.Version} {FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location)?.FileVersion ?? string.Empty}";

        public ICommand LabSatHyperlinkCommand => this.labsatHyperlinkCommand;

        public ICommand CreditsHyperlinkCommand => this.creditsHyperlinkCommand;

        /// <summary>
        /// UseShellExecute lets the system's default handler open either a web address or a local
        /// file.
        /// </summary>
        void Hyperlink(string uri) => Process.Start(new ProcessStartInfo { FileName = uri, UseShellExecute = true });

        void LabSatHyperlink_Command(object param) => this.Hyperlink("http://www.vendor.example");

        /// <summary>
        /// If the assembly directory is null, only the bare file name is passed, relative to the
        /// working directory.
        /// </summary>
        void CreditsHyperlink_Command(object param) => this.Hyperlink(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty, @"Thirdparty.htm"));
    }
}
