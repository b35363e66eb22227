/*
 * Starts the app either normally or, when a file path is passed on the command line, as a single
 * conversion of that file to LabSat3 into the file's own folder. With a -Q or /Q flag the
 * conversion runs without a window; otherwise a simple view shows it and the app closes once
 * progress reaches 100.
 */
using System.Linq;
using System.Windows;
using Melmevo.LabSatScenarioConverter.ViewModels;
using Caliburn.Micro;
using System.IO;
using Melmevo.LabSatScenarioConverter.Views;

namespace Melmevo.LabSatScenarioConverter
{
    public class Bootstrapper : Bootstrapper<ShellViewModel>
    {
        private static readonly string[] commandLineArguments = { "-Q", "/Q" };

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            if (args.Length >= 2)
            {
                // Leading flags are skipped case-insensitively, so "app /q data.bin" yields
                // "data.bin"; giving only flags yields null.
                string file = args.Skip(1).SkipWhile(a => commandLineArguments.Contains(a.ToUpperInvariant())).FirstOrDefault();
                // A missing path or null fails this check and ends the app.
                if (!File.Exists(file))
                {
                    Application.Shutdown();
                    return;
                }
                ShellViewModel viewModelt = new ShellViewModel();
                viewModelt.Quiet = true;
                viewModelt.SelectedFiles.Add(file);
                viewModelt.DestinationPath = Path.GetDirectoryName(file);
                viewModelt.DestinationType = ScenarioType.LabSat3;

                if (args.Any(a => a.ToUpperInvariant() == commandLineArguments[0] || a.ToUpperInvariant() == commandLineArguments[1]))
                {
                    viewModelt.Convert(true);
                    Application.Shutdown();
                    return;
                }
                else
                {
                    viewModelt.PropertyChanged += (s, a) 
                        => { if (a.PropertyName == nameof(viewModelt.Progress) && viewModelt.Progress >= 100) Application.Shutdown(); };
                    SimpleView view = new SimpleView()
                    {
                        DataContext = viewModelt
                    };
                    view.Show();
                    viewModelt.Convert(false);
                }

                return;
            }
            // Only the executable path is present, so the normal shell starts.
            base.OnStartup(sender, e);
        }
    }
}
