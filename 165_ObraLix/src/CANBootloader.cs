/*
 * Updates a module's flash over the CAN bootloader through a serial port, reporting each stage as
 * status text. Update runs four stages in a fixed order: initialise the CAN interface, erase
 * flash, program flash and start the application. The first failing stage stops the run and its
 * resource message becomes the result. Flash is sent in 256-byte pages, and pages that hold only
 * 0xFF are never sent. All progress goes out through OnProgressChanged with a null sender, so
 * subscribers must not rely on the sender argument.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Melmevo.Core;
using ObraLix.ViewModels;

namespace ObraLix
{
    static class CANBootloader
    {
        /// <summary>
        /// Raised by both ProgressUpdate overloads; status-only updates report 0 for both progress
        /// values, and only ProgramFlashS reports real percentages.
        /// </summary>
        internal static event EventHandler<Update.UpdateProgressChangedEventArgs> OnProgressChanged;
        internal static event EventHandler<Update.ModuleFoundEventArgs> OnModuleFound;


        /// <summary>
        /// Attempts to update the module using the CAN Bootloader protocol.
        /// Returns an empty string on success or an error message on failure.
        /// </summary>
        internal static string Update(UpgradeOptions upgradeOptions, UpgradeUnitInformation upgradeFileInfo, Melmevo.Comms.Serial.ComPort.ComPort port)
        {
            // An empty string means no stage has failed yet; any stage that assigns a message ends
            // the loop on its next check.
            string result = string.Empty;
            Melmevo.DataSource.UnitInformation unitInfo = new Melmevo.DataSource.UnitInformation();
            // The baud rate is set on the port settings before any bootloader request is sent.
            port.Settings.BaudRate = SerialBaudRate.Baud115200;
            bool completed = false;

            // step is post-incremented, so cases 0 to 3 each run once in order, and the fifth pass
            // hits default and ends the loop. For example, if erase fails in case 1, result is set
            // and the loop exits before programming or running.
            int step = 0;
            while (string.IsNullOrEmpty(result) && !completed)
            {
                switch (step++)
                {
                    case 0:
                        ProgressUpdate(Properties.Resources.InitializingProgramming);
                        if (!InitializeCanInterface(port))
                            result = Properties.Resources.FailedToInitializeProgramming;
                        break;

                    case 1:
                        // Erase Flash               
                        ProgressUpdate(Properties.Resources.ErasingFlash);
                        if (!port.CanBootloaderEraseFlash())
                            result = Properties.Resources.FailedToEraseFlash;
                        break;

                    case 2:
                        // Update Flash
                        System.Threading.Thread.Sleep(3000);
                        ProgressUpdate(Properties.Resources.UpdatingFlash);
                        bool success = false;
                        // Unit type 0x3B uses the randomised writer with CanBootloaderProgramData2
                        // and per-page progress; every other unit type is written page by page in
                        // ascending order.
                        if (upgradeFileInfo.Module.UnitType == 0x3B)
                            success = ProgramFlashS(upgradeFileInfo, port);
                        else
                            success = ProgramFlash(upgradeFileInfo, port);
                        if (!success)
                            result = Properties.Resources.FlashFail;
                        break;

                    case 3:
                        // Run Application
                        ProgressUpdate(Properties.Resources.EnterNormalMode);
                        if (!port.CanBootloaderRun())
                            result = Properties.Resources.NormalModeFailed;

                        break;

                    default:
                        completed = true;
                        break;
                }
            }
            return result;
        }


        /// <summary>
        /// Walks all 480 pages at byte offsets i*256. A page is sent only when LoadFlashBuffer
        /// finds a byte other than 0xFF, so blank pages leave success unchanged. After a failed
        /// write the loop breaks at the top of the next pass, and false is returned.
        /// </summary>
        private static bool ProgramFlash(UpgradeUnitInformation upgradeFileInfo, Melmevo.Comms.Serial.ComPort.ComPort port)
        {
            bool success = true;

            // 0x1E0 is 480 pages of 256 bytes, so FlashData must hold at least 122880 bytes or
            // LoadFlashBuffer throws on indexing.
            int numberOfPages = 0x1E0; // This value is the total pages in flash.

            List<byte> pageBuf = new List<byte>();
            for (int i = 0; i < numberOfPages; i++)
            {
                if(success== false)
                {
                    break;
                }

                if (LoadFlashBuffer(i * 256, 256, upgradeFileInfo.FlashData, out pageBuf))
                {
                    success = port.CanBootloaderProgramData(i * 256, pageBuf);
                }
            }
            return success;
        }


        /// <summary>
        /// Writes every page exactly once in random order. It removes one pending page number per
        /// pass until none remain or a write fails, and reports progress after each page.
        /// </summary>
        private static bool ProgramFlashS(UpgradeUnitInformation upgradeFileInfo, Melmevo.Comms.Serial.ComPort.ComPort port)
        {
            bool success = true;
            double progress = 0;
            // The seed is only the current millisecond, 0 to 999, so the order repeats for runs
            // started at the same millisecond value.
            System.Random random = new Random(DateTime.Now.Millisecond);

            int numberOfPages = 0x1E0; // The total pages in flash.
            List<int> randomisedPageNumbers = new List<int>(numberOfPages);
            List<byte> pageBuff = new List<byte>();
            int i, pageIdx, pageNumber;

            for (i = 0; i < numberOfPages; i++)
            {
                randomisedPageNumbers.Add(i);
            }

            i = 0;
            pageIdx = 0;
            pageNumber = 0;

            // Both operands are plain bools, so the non-short-circuit & gives the same result as
            // &&.
            while (randomisedPageNumbers.Count != 0 & success)
            {
                // The chosen entry is removed below, so no page is written twice. When one entry
                // is left, Next(0) returns 0 and picks it.
                pageIdx = random.Next(randomisedPageNumbers.Count - 1);
                pageNumber = randomisedPageNumbers[pageIdx];
                if (LoadFlashBuffer(pageNumber * 256, 256, upgradeFileInfo.FlashData, out pageBuff))
                {
                    success = port.CanBootloaderProgramData2(pageNumber * 256, pageBuff);
                }
                randomisedPageNumbers.RemoveAt(pageIdx);
                i++;
                // i counts pages handled, blank ones included; for example, after 120 of 480 pages
                // progress is 25.0.
                progress = i * 100.0 / numberOfPages;
                ProgressUpdate(Properties.Resources.UpdatingFlash, progress, progress);
            }
            return success;
        }

        /// <summary>
        /// The pageNumber argument is used as a byte offset, since callers pass page*256. It copies
        /// length bytes starting there and returns true only if at least one byte is not 0xFF. An
        /// all-0xFF page returns false and tells the caller to skip it.
        /// </summary>
        private static bool LoadFlashBuffer(int pageNumber, int length, byte[] flashData,out List<byte> data)
        {
            bool operational = false;
            data = new List<byte>();            

            for (int i = 0; i < length; i++)
            {
                data.Add(flashData[i + pageNumber]);
                if (flashData[i + pageNumber] != 0xFF)
                    operational = true;
            }
            
            return operational;
        }

        /// <summary>
        /// Attempts to initialize the CAN Interface.
        /// Returns true if every programming initialization request succeeded, otherwise false.
        /// </summary>
        static bool InitializeCanInterface(Melmevo.Comms.Serial.ComPort.ComPort port)
        {
            bool success = false;

            // Closes the channel before setting the bootloader baud rate. If setting the baud rate
            // fails, success stays false and no initialisation request is sent.
            port.CanBootloaderCloseChannel(true);

            if (port.CanBootloaderSetBaudRate())
            {
                // Attempt to Support upto 20 VIPS per bus.
                for (int i = 0; i < 20; i++)
                {
                    ProgressUpdate(string.Format("{0} ({1}/20)", Properties.Resources.InitializingProgramming, i + 1));
                    success = port.CanBootloaderInitializeProgramming();
                    if (!success)
                    {
                        // We hit an error, so break out.
                        break;
                    }

                    System.Threading.Thread.Sleep(100);
                }
            }
            return success;
        }


        private static void ProgressUpdate(string status)
        {
            ProgressUpdate(status, 0.0, 0.0);
        }

        private static void ProgressUpdate(string status, double currentProgress, double totalProgress)
        {
            OnProgressChanged?.Invoke(null, new Update.UpdateProgressChangedEventArgs(status, currentProgress, totalProgress));
        }
    }
}
