/*
 * Records samples from a LabSat into a scenario, one 81840-short frame per work item. Setup opens
 * the device read stream, then the scenario write stream, and on an ILabSat2 unit enables both
 * channels and clears its buffer. DoWorkItem reads a frame and passes it to the scenario, retrying
 * or reconnecting when a read fails. Teardown closes the scenario first and then the device
 * stream.
 */
using System;
using System.Threading;
using NLog;

namespace Melmevo.LabSat.Implementation
{
    internal class LabSatRecorder : ActionBase
    {
        public override ILabSat LabSat 
        { 
            get
            {
                return base.LabSat;
            }
            set
            {
                // Only units whose EEPROM model grants record are accepted; reading Record
                // triggers that decoding.
                if (!value.Record)
                {
                    throw new InvalidOperationException("LabSat does not support recording");
                }

                base.LabSat = value;
            }
        }

        public override LabSatMode Mode
        {
            get { return LabSatMode.Record; }
        }

        public override int Progress
        {
            get { return 0; }
        }

        protected override void DoWorkItem()
        {
            short[] buf = new short[0];

            try
            {
                buf = LabSat.ReadShorts(81840);
            }
            catch (HardwareException hex)
            {
                // Code 38 is retried up to five times, 10 ms apart; the first successful read
                // resets the watchdog and ends the loop.
                if (hex.Code == 38)
                {
                    for (int i = 0; i < 5; i++)
                    {
                        try
                        {
                            buf = LabSat.ReadShorts(81840);
                            ResetWatchdog();
                            break;
                        }
                        catch
                        {
                            Thread.Sleep(10);
                        }
                    }
                }

                if (buf.Length == 0)
                {
                    Error = true;
                    
                    // Any nonzero code, including -1 from a zero-byte read, leads to reconnecting.
                    // ReInit is tried until it succeeds or the action is stopped, with the
                    // watchdog extended to ReconnectTimeout on each pass. Afterwards the read
                    // stream is reopened and one frame is read; a failure there propagates.
                    if (hex.Code != 0)
                    {
                        ResetWatchdog(ReconnectTimeout);
                        while (ContinueAction && !LabSat.ReInit())
                        {
                            ResetWatchdog(ReconnectTimeout);
                            Thread.Sleep(ReconnectSleepTimeout);
                        }
                        if (ContinueAction)
                        {
                            ResetWatchdog();
                            LabSat.OpenReadStream();
                            ResetWatchdog();
                            buf = LabSat.ReadShorts(81840);
                            ResetWatchdog();

                            // clear the error
                            Error = false;
                            ErrorMessage = String.Empty;
                            
                        }
                    }
                    else
                    {
                        ErrorMessage = hex.Message;
                    }
                }
            }

            // An empty frame, such as after a code-0 error, writes nothing to the scenario.
            if (ContinueAction && buf.Length > 0)
            {
                Scenario.WriteShorts(buf);
            }
        }

        protected override void Setup()
        {
            LabSat.OpenReadStream();

            Scenario.OpenWriteStream();

            ILabSat2 iQuailV2 = LabSat as ILabSat2;
            if (iQuailV2 != null)
            {
                // connected to a QUAIL v2 or above
                iQuailV2.ChannelAEnabled = true;
                iQuailV2.ChannelBEnabled = true;

                // clear the buffer in QUAIL v2, so we don't record junk data
                iQuailV2.ClearBuffer();
            }
        }
		
        protected override void Teardown()
        {
            Scenario.Close();
            LabSat.CloseStream();
        }
    }
}
