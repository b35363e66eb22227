/*
 * Builds the output object that a simulation run writes its signal data to, picking the type from
 * the scenario's output device. File-based devices get the output path, plus the scenario's signal
 * list and quantization for every model except LabSat1. The real-time devices also switch on the
 * output mode, and for them RealTime and Scheduled differ only in the start epoch: none for
 * RealTime, the given startTime for Scheduled. Device settings, the trajectory length and any
 * active TunnelSat connection come from ViewModelLocator, and a device or mode combination that is
 * not handled throws InvalidOperationException.
 */
using System;
using System.Linq;

using Melmevo.Core;
using Melmevo.Geodetics;
using Melmevo.Gnss;
using Melmevo.Gnss.SatGen;

namespace Melmevo.SatGen.Core
{
   public class OutputFactory : BaseService, IOutputFactory
   {
      public Output GetSimulationOutput(Scenario scenario, GnssTime? startTime = null)
      {
         // Signal slots set to None are dropped, so a scenario with three slots, one of them None,
         // passes a list of two signals.
         var signals = scenario.Signals.Values.Where(x => x != SignalType.None).ToList();
         switch (scenario.OutputDevice)
         {
            case OutputDevice.LabSat1:
               return new LabSat1Output(scenario.OutputFilePath);

            case OutputDevice.LabSat2:
               return new LabSat2Output(scenario.OutputFilePath, signals, scenario.Quantization);

            case OutputDevice.LabSat3:
               return new LabSat3Output(scenario.OutputFilePath, signals, scenario.Quantization);
            
            case OutputDevice.LabSat4:
               return new LabSat4Output(scenario.OutputFilePath, signals, scenario.Quantization);

            case OutputDevice.LabSatRT:
            {
               switch (scenario.OutputMode)
               {
                  case OutputMode.RealTime:
                     // Both LabSatRT modes use OutputLatencyMode.RealTime and the serial number
                     // from the settings; only the start epoch passed differs.
                     return new LabSat2RTOutput(signals, scenario.Quantization, OutputLatencyMode.RealTime, null,
                        OutputHelper.GetLabSat2RTReferenceClock(), ViewModelLocator.Settings.LabSatRTSerialNumber);

                  case OutputMode.Scheduled:
                     return new LabSat2RTOutput(signals, scenario.Quantization, OutputLatencyMode.RealTime, startTime,
                        OutputHelper.GetLabSat2RTReferenceClock(), ViewModelLocator.Settings.LabSatRTSerialNumber);

                  default:
                     throw new InvalidOperationException($"Output Mode : {scenario.OutputMode}");
               }
            }
            case OutputDevice.LabSat4RT:
            {
               switch (scenario.OutputMode)
               {
                  case OutputMode.RealTime:
                  {
                     var ipAddress = ViewModelLocator.Settings.LabSat4RTIPAddress;

                     // The trajectory length is cut to whole seconds, so 90.7 seconds becomes 90.
                     var trajectoryDuration = (int)ViewModelLocator.Get<TrajectoryService>().GetTrajectoryDuration().TotalSeconds;
                     var referenceClock = OutputHelper.GetLabSat4RTReferenceClock();
                     var simulationEpoch = (GnssTime?)null;
                     
                     return new LabSat4RTOutput(ipAddress, signals, scenario.Quantization, ref trajectoryDuration, simulationEpoch, referenceClock);
                  }

                  case OutputMode.Scheduled:
                  {
                     var ipAddress = ViewModelLocator.Settings.LabSat4RTIPAddress;

                     var trajectoryDuration = (int)ViewModelLocator.Get<TrajectoryService>().GetTrajectoryDuration().TotalSeconds;
                     var referenceClock = OutputHelper.GetLabSat4RTReferenceClock();

                     return new LabSat4RTOutput(ipAddress, signals, scenario.Quantization, ref trajectoryDuration, startTime, referenceClock);
                  }

                  default:
                     throw new InvalidOperationException($"Output Mode : {scenario.OutputMode}");
               }
            }
            case OutputDevice.LabSat3W:
               return new LabSat3wOutput(scenario.OutputFilePath, signals, scenario.Quantization);

            // All three fake devices produce the same FakeLabSat1Output, which takes no path,
            // signals or quantization.
            case OutputDevice.FakeLabSat1:
            case OutputDevice.FakeLabSat2:
            case OutputDevice.FakeLabSat3:
               return new FakeLabSat1Output();

            case OutputDevice.TunnelSat:
            {
               switch (scenario.OutputMode)
               {
                  case OutputMode.File:
                     return new Melmevo.Gnss.SatGen.TunnelSatFileOutput(scenario.OutputFilePath);

                  // This case matches only when the output currently active in OutputService is a
                  // TunnelSatOutput; the new output reuses its IP address and port, and in any
                  // other state the default case throws.
                  case OutputMode.RealTime when ViewModelLocator.Get<OutputService>().ActiveOutput is TunnelSatOutput tunnelOutput:
                  {
                     var ipAddress = tunnelOutput.IPAddress;
                     var port = tunnelOutput.Port;
                     var simulationEpoch = (GnssTime?)null;
                     // The new TunnelSat output is created with an elevation mask of zero and no
                     // simulation epoch.
                     var elevationMask = 0.0;

                     return new Melmevo.Gnss.SatGen.TunnelSatOutput(ipAddress, ref port, simulationEpoch, ref elevationMask);
                  }

                  default:
                     throw new InvalidOperationException($"Output Mode : {scenario.OutputMode}");
               }
            }
            default:
               throw new InvalidOperationException($"Output Device : {scenario.OutputDevice}");
         }
      }
   }
}
