/*
 * Wraps the AIOUSB digital I/O library and runs record or replay actions on a worker thread.
 * AccesUsbDio16 traces each library call and turns an unaccepted return code into a
 * HardwareException that carries the code. ActionFactory checks the device's capability flags
 * before handing out a new recorder or replayer. ActionBase drives an action through two gates:
 * DoWork waits on getReadySemaphore before Setup and on startSemaphore before its DoWorkItem loop.
 * GetReady and Start open those gates, and Stop releases cancelSemaphore to break a pending wait,
 * ends the loop, and then resets the semaphores for the next run.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using LabSat_Library;
using NLog;
using Melmevo.LabSat;
using Thread = System.Threading.Thread;

#endregion

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Builds a new action object on every call and keeps no state of its own, which is why Dispose
    /// and Release have empty bodies.
    /// </summary>
    internal class ActionFactory : IActionFactory
    {
        #region IActionFactory members

        /// <summary>
        /// Releases all resources used by this <see cref="ActionFactory"/>.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Gets an action to record a scenario from the designated <see cref="ILabSat"/> to the specified file.
        /// </summary>
        /// <param name="labSat">The <see cref="ILabSat"/> from which to record the scenario.</param>
        /// <param name="scenario">The the scenario file to which to record.</param>
        /// <returns>An <see cref="ILabSatAction"/> representing the requested record action.</returns>
        /// <exception cref="System.InvalidOperationException"><paramref name="labSat"/> does not support recording.</exception>
        public ILabSatAction GetRecord(ILabSat labSat, IScenario scenario)
        {
            // The capability flag is checked before anything is built, so an unsupported device
            // throws instead of returning an action that cannot run.
            if (labSat.Record)
            {
                return new LabSatRecorder
                {
                    LabSat = labSat,
                    Scenario = scenario,
                };
            }
            throw new InvalidOperationException("This LabSat does not support recording");
        }

        /// <summary>
        /// Gets an action to replay a scenario from the designated <see cref="ILabSat"/> from the specified file.
        /// </summary>
        /// <param name="labSat">The <see cref="ILabSat"/> by which to replay the scenario.</param>
        /// <param name="scenario">The the scenario file from which to replay.</param>
        /// <returns>An <see cref="ILabSatAction"/> representing the requested replay action.</returns>
        /// <exception cref="System.InvalidOperationException"><paramref name="labSat"/> does not support replay.</exception>
        public ILabSatAction GetReplay(ILabSat labSat, IScenario scenario)
        {
            if (labSat.Replay)
            {
                return new LabSatReplayer
                {
                    LabSat = labSat,
                    Scenario = scenario,
                };
            }
            throw new InvalidOperationException("This LabSat does not support replay");
        }

        /// <summary>
        /// Allows the <see cref="IActionFactory"/> to perform post-operation tasks as required.
        /// </summary>
        /// <param name="action">The <see cref="ILabSatAction"/> after being used.</param>
        public void Release(ILabSatAction action)
        {
        }
        #endregion
    }

    /// <summary>
    /// Implements the hardware layer as thin calls into AIOUSB: each method logs a trace, calls the
    /// library, and passes nonzero return codes to ThrowException.
    /// </summary>
    internal class AccesUsbDio16 : IHardwareAbstractionLayer
    {
        #region Static fields and constants

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        #endregion
        #region Properties

        public uint NoDeviceId
        {
            // uint.MaxValue is the value this layer reports as meaning no device.
            get { return uint.MaxValue; }
        }

        #endregion
        #region Methods

        public void ClearDevices()
        {
            Logger.Trace("ClearDevices()");
            var rc = AIOUSB.ClearDevices();
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public uint GetDevices()
        {
            Logger.Trace("GetDevices()");
            // The library's value is returned unchecked; no return code is examined here.
            return AIOUSB.GetDevices();
        }

        public uint GetDeviceBySerialNumber(ulong serialNumber)
        {
            Logger.Trace("GetDeviceBySerialNumber({0})", serialNumber);
            return AIOUSB.GetDeviceBySerialNumber(serialNumber);
        }

        public DeviceInfo QueryDeviceInfo(uint deviceIndex)
        {
            Logger.Trace("QueryDeviceInfo({0})", deviceIndex);
            uint pid = 0;
            uint vid = 0;
            // The device name is written into a 512-character buffer supplied by the caller side.
            var name = new StringBuilder(512);
            uint dioBytes = 0;
            uint counters = 0;
            var rc = AIOUSB.QueryDeviceInfo(deviceIndex, ref pid, ref vid, name, ref dioBytes, ref counters);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            // Only Pid, Name, DioBytes and Counters are copied across, and the unsigned values are
            // cast to int.
            var deviceInfo = new DeviceInfo
                             {
                                 Pid = (int) pid,
                                 Name = name.ToString(),
                                 DioBytes = (int) dioBytes,
                                 Counters = (int) counters
                             };
            return deviceInfo;
        }

        public ulong GetDeviceSerialNumber(uint deviceIndex)
        {
            Logger.Trace("GetDeviceSerialNumber({0})", deviceIndex);
            ulong serialNumber = 0;
            var rc = AIOUSB.GetDeviceSerialNumber(deviceIndex, ref serialNumber);
            // Throws only when the call fails and no serial number came back; a nonzero code
            // together with a nonzero serial still returns that serial.
            if (rc != 0 && serialNumber == 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            return serialNumber;
        }

        public uint ResolveDeviceIndex(uint deviceIndex)
        {
            Logger.Trace("ResolveDeviceIndex({0})", deviceIndex);
            return AIOUSB.ResolveDeviceIndex(deviceIndex);
        }

        public byte[] CustomEepromRead(uint deviceIndex, uint startAddress, uint dataSize)
        {
            Logger.Trace("CustomEepromRead({0}, {1}, {2})", deviceIndex, startAddress, dataSize);
            // The buffer uses the requested size, and dataSize is passed by ref so the library can
            // change it, but the array keeps its original length. A dataSize of 0 makes
            // progData[0] throw IndexOutOfRangeException before the call is made.
            var progData = new byte[dataSize];
            var rc = AIOUSB.CustomEEPROMRead(deviceIndex, startAddress, ref dataSize, ref progData[0]);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);            
            }
            return progData;
        }

        public void CustomEepromWrite(uint deviceIndex, uint startAddress, uint dataSize, byte[] pData)
        {
            Logger.Trace("CustomEepromWrite({0}, {1}, {2}, [])", deviceIndex, startAddress, dataSize);
            // pData is passed by reference to its first element, so it must contain at least one
            // byte.
            var rc = AIOUSB.CustomEEPROMWrite(deviceIndex, startAddress, dataSize, ref pData[0]);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);            
            }
        }

        public void ClearFifo(uint deviceIndex)
        {
            // Uses mode 0.
            ClearFifo(deviceIndex, 0);
        }

        public void ClearFifo(uint deviceIndex, uint mode)
        {
            Logger.Trace("ClearFIFO({0})", deviceIndex);
            var rc = AIOUSB.AIOUSB_ClearFIFO(deviceIndex, mode);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public void DioConfigureEx(uint deviceIndex, byte[] outMask, byte[] data, byte[] tristateMask)
        {
            // The trace packs data[0..3] into one little-endian integer; for example {0x01, 0x02,
            // 0, 0} logs as 513. data needs at least four bytes, and outMask and tristateMask need
            // at least one each, or the trace throws before the library is called.
            Logger.Trace("DioConfigureEx({0}, {1}, {2}, {3})", deviceIndex, outMask[0], data[0] + (data[1] << 8) + (data[2] << 16) + (data[3] << 24), tristateMask[0]);
            var rc = AIOUSB.DIO_ConfigureEx(deviceIndex, ref outMask[0], ref data[0], ref tristateMask[0]);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public DioConfiguration DioConfigurationQuery(uint deviceIndex)
        {
            Logger.Trace("DioConfigurationQuery({0})", deviceIndex);
            // The library fills one byte of output mask and four bytes of tristate mask through
            // the first-element references.
            var configuration = new DioConfiguration
                                {
                                    OutMask = new byte[1],
                                    TristateMask = new byte[4]
                                };
            var rc = AIOUSB.DIO_ConfigurationQuery(deviceIndex, ref configuration.OutMask[0], ref configuration.TristateMask[0]);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            return configuration;
        }

        public bool DioRead1(uint deviceIndex, uint bitIndex)
        {
            Logger.Trace("DIO_Read1({0}, {1})", deviceIndex, bitIndex);
            Byte value = 0;
            var rc = AIOUSB.DIO_Read1(deviceIndex, bitIndex, ref value);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            // Any nonzero byte from the library counts as true.
            return value != 0;
        }

        public byte DioRead8(uint deviceIndex, uint byteIndex)
        {
            Logger.Trace("DIO_Read8({0}, {1})", deviceIndex, byteIndex);
            Byte value = 0;
            var rc = AIOUSB.DIO_Read8(deviceIndex, byteIndex, ref value);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            return value;
        }

        public byte[] DioReadAll(uint deviceIndex)
        {
            Logger.Trace("DIO_ReadAll({0})", deviceIndex);
            // Four bytes are read in a single call, one per DIO byte.
            var value = new Byte[4];
            var rc = AIOUSB.DIO_ReadAll(deviceIndex, ref value[0]);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
            return value;
        }

        public void DioWrite1(uint deviceIndex, uint bitIndex, bool value)
        {
            Logger.Trace("DIO_Write1({0}, {1}, {2})", deviceIndex, bitIndex, value);
            // The bool is mapped to 1 or 0 for the library.
            var rc = AIOUSB.DIO_Write1(deviceIndex, bitIndex, (Byte) (value ? 1 : 0));
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public void DioWrite8(uint deviceIndex, uint byteIndex, byte value)
        {
            Logger.Trace("DIO_Write8({0},{1},{2})", deviceIndex, byteIndex, value);
            var rc = AIOUSB.DIO_Write8(deviceIndex, byteIndex, value);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public void DioSetStreamingBlockSize(uint deviceIndex, int blockSizeIn16BitWords)
        {
            Logger.Trace("DIO_SetStreamingBlockSize({0},{1})", deviceIndex, blockSizeIn16BitWords);
            // The int is cast to uint without a range check.
            var rc = AIOUSB.DIO_SetStreamingBlockSize(deviceIndex, (uint) blockSizeIn16BitWords);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public void DioStreamSetClocks(uint deviceIndex, double readClockHz, double writeClockHz)
        {
            Logger.Trace("DIO_StreamSetClocks({0},{1},{2})", deviceIndex, readClockHz, writeClockHz);
            // The clocks are passed by ref; anything the library writes back stays in these local
            // parameters and is not returned to the caller.
            var rc = AIOUSB.DIO_StreamSetClocks(deviceIndex, ref readClockHz, ref writeClockHz);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }



        public void DioStreamOpen(uint deviceIndex, bool forRead)
        {
            Logger.Trace("DIO_StreamOpen({0},{1})", deviceIndex, forRead);
            // A read stream is opened with 1 and a write stream with 0.
            var rc = AIOUSB.DIO_StreamOpen(deviceIndex, (uint)(forRead ? 1 : 0));
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        public void DioStreamClose(uint deviceIndex)
        {
            Logger.Trace("DIO_StreamClose({0})", deviceIndex);
            var rc = AIOUSB.DIO_StreamClose(deviceIndex);
            if (rc != 0)
            {
                ThrowException("Return code {0} from AIOUSB", rc);
            }
        }

        /// <summary>
        /// The caller owns the unmanaged buffer behind pFrameData and must keep it valid for the
        /// whole call.
        /// </summary>
        public void DioStreamFrame(uint deviceIndex, int framePoints, IntPtr pFrameData, ref int bytesTransferred)
        {
            Logger.Trace("DIO_StreamFrame({0},{1},[],out)", deviceIndex, framePoints);
            var overflow = 0u;
            var rc = AIOUSB.DIO_StreamFrame(deviceIndex, (uint) framePoints, pFrameData, ref overflow);
            switch (rc)
            {
                case 0:
                    break;
                // Return code 38 is accepted in the same way as 0, so the method returns normally
                // instead of throwing.
                case 38:
                    break;
                default:
                    ThrowException("Return code {0} from AIOUSB", rc);
                    break;
            }
            // The value the library reports through its last ref argument is cast to int and
            // returned through bytesTransferred.
            bytesTransferred = (int) overflow;
        }

        public void DioStreamFrame(uint deviceIndex, int framePoints, ref short[] pFrameData, ref int bytesTransferred)
        {
            Logger.Trace("DIO_StreamFrame({0},{1},[],out)", deviceIndex, framePoints);
            var overflow = 0u;
            // Passing a reference to the first element hands the whole array to the library, so
            // pFrameData must not be empty.
            var rc = AIOUSB.DIO_StreamFrame(deviceIndex, (uint) framePoints, ref pFrameData[0], ref overflow);
            switch (rc)
            {
                case 0:
                    break;
                case 38:
                    break;
                default:
                    ThrowException("Return code {0} from AIOUSB", rc);
                    break;
            }
            bytesTransferred = (int) overflow;
        }

        #endregion

        /// <summary>
        /// Goes through the uint constructor of HardwareException, so Code keeps the return code
        /// and the message reads for example "Return code 5 from AIOUSB". The exception and the
        /// current stack trace are logged at Debug level before it is thrown.
        /// </summary>
        private static void ThrowException(string message, uint returnCode)
        {
            var exception = new HardwareException(message, returnCode);
            Logger.Debug(exception);
            Logger.Debug(Environment.StackTrace);
            throw exception;
        }
    }

    /// <summary>
    /// Derives from HardwareException, so catch blocks for HardwareException also catch it; Code
    /// stays 0 through the parameterless constructor.
    /// </summary>
    public class TimeoutExpiredException : HardwareException
    {
        public TimeoutExpiredException()
        {
        }
    }
}

namespace Melmevo.LabSat.Implementation
{
    /// <summary>
    /// Provides a base implementation of the <see cref="ILabSatAction"/> interface.
    /// </summary>
    /// <remarks>This class serves as a base for any custom implementation of <see cref="ILabSatAction"/>.</remarks>
    internal abstract class ActionBase : ILabSatAction
    {
        #region Static fields and constants

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Timing constants are in milliseconds; PauseTimeout is the poll interval used by the
        /// pause loop in DoWork.
        /// </summary>
        protected const int DefaultTimeout = 5000;

        protected const int PauseTimeout = 10;

        protected const int ReconnectSleepTimeout = 500;

        protected const int RecordFileBlockSize = 81840;

        protected const int ReplayFileBlockSize = 81840;

        #endregion
        #region Fields

        private bool channelAEnabled;

        private bool channelBEnabled;

        /// <summary>
        /// Volatile because the worker's loop reads it while Stop writes it from another thread.
        /// </summary>
        private volatile bool continueAction;

        private EventHandler completed;

        /// <summary>
        /// Set by Stop for the duration of a stop so that DoWork skips its own AfterStop call; the
        /// completion sequence then runs once, from Stop or Abort.
        /// </summary>
        private volatile bool stoppingAction;

        /// <summary>
        /// getReadySemaphore gates Setup, startSemaphore gates the work loop, and cancelSemaphore
        /// breaks either wait through WaitForSemaphore.
        /// </summary>
        private readonly SemaphoreSlim getReadySemaphore;
        private readonly SemaphoreSlim startSemaphore;
        private readonly SemaphoreSlim cancelSemaphore;

        #endregion
        #region Abstract properties and methods

        /// <summary>
        /// Gets the <see cref="LabSatMode"/> which the <see cref="LabSat"/> should be in for this action.
        /// </summary>
        public abstract LabSatMode Mode { get; }

        protected abstract void DoWorkItem();

        protected abstract void Setup();

        protected abstract void Teardown();

        #endregion
        #region Protected properties

        protected bool ContinueAction
        {
            get { return continueAction; }
            set { continueAction = value; }
        }

        private bool StoppingAction
        {
            get { return stoppingAction; }
            set { stoppingAction = value; }
        }

        #endregion
        #region Private properties

        private Thread Thread { get; set; }

        #endregion
        #region Public events

        /// <summary>
        /// Add and remove avoid locking: each reads the current delegate, builds the combined or
        /// reduced one, and swaps it in only if the field has not changed. When another thread
        /// changed it first, CompareExchange returns the newer value and the loop retries with it.
        /// </summary>
        public event EventHandler Completed
        {
            add
            {
                EventHandler handler;
                EventHandler prevHandler;
                handler = completed;
                do
                {
                    prevHandler = handler;
                    var newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    handler = Interlocked.CompareExchange(ref completed, newHandler, prevHandler);
                } while (handler != prevHandler);
            }
            remove
            {
                EventHandler handler;
                EventHandler prevHandler;
                handler = completed;
                do
                {
                    prevHandler = handler;
                    var newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    handler = Interlocked.CompareExchange(ref completed, newHandler, prevHandler);
                } while (handler != prevHandler);
            }
        }
        #endregion

        #region Public properties

        public int AbortTimeout { get; set; }

        public bool ChannelAEnabled 
        { 
            get
            { 
                return channelAEnabled; 
            }
            set
            {
                channelAEnabled = value;
                // The value is stored locally and pushed to the device only when LabSat implements
                // ILabSat2. If LabSat is null or lacks that interface, only the local field
                // changes.
                var labSat2 = this.LabSat as ILabSat2;
                if (labSat2 != null)
                {
                    labSat2.ChannelAEnabled = channelAEnabled;
                }
            }
        }

        public bool ChannelBEnabled
        {
            get
            {
                return channelBEnabled;
            }
            set
            {
                channelBEnabled = value;
                var labSat2 = this.LabSat as ILabSat2;
                if (labSat2 != null)
                {
                    labSat2.ChannelBEnabled = channelBEnabled;
                }
            }
        }

        public virtual ChannelMode ChannelMode { get; set; }

        public virtual bool Error { get; set; }

        public virtual string ErrorMessage { get; set; }

        public virtual Exception Exception { get; set; }

        public virtual bool IsAlive
        {
            // False both before a worker exists and after Abort has cleared Thread.
            get { return Thread != null && Thread.IsAlive; }
        }

        public virtual ILabSat LabSat { get; set; }

        public virtual bool Paused { get; set; }

        public virtual int Progress { get; set; }

        public int ReconnectTimeout { get; set; }

        public virtual IScenario Scenario { get; set; }

        public int Timeout { get; set; }

        #endregion
        #region Public methods

        public virtual void Abort()
        {
            Logger.Trace("Abort");
            // Does nothing when there is no live worker, so calling it twice is harmless.
            if (Thread == null || !Thread.IsAlive)
            {
                return;
            }
            // The worker catches the ThreadAbortException in DoWork and returns without AfterStop,
            // so the completion sequence runs here on the caller's thread.
            Thread.Abort();
            Thread = null;
            AfterStop();
            Logger.Trace("Aborted");
        }

        public virtual void AfterStop()
        {
            Logger.Trace("AfterStop started");
            // Teardown failures are logged as warnings and swallowed, so Completed is still
            // raised.
            try
            {
                Teardown();
            }
            catch (Exception e)
            {
                Logger.Warn(e);
            }
            ResetWatchdog(-1);
            Logger.Trace("AfterStop finished, firing completed event");
            OnActionCompleted(new EventArgs());
        }

        public virtual void Pause()
        {
            Paused = true;
        }

        public virtual void GetReady()
        {
            // The release always happens on the application dispatcher thread; from any other
            // thread, Invoke blocks until that has been done.
            if(Application.Current.Dispatcher.CheckAccess())
            {
                getReadySemaphore.Release();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() => getReadySemaphore.Release()), DispatcherPriority.Normal);
            }
        }

        public virtual void Start()
        {
            Logger.Trace("Start");

            // Start also opens the first gate, so the worker gets past Setup even when GetReady
            // was never called. The marshalled call uses Send priority, while GetReady uses
            // Normal.
            if(Application.Current.Dispatcher.CheckAccess())
            {
                getReadySemaphore.Release();
                startSemaphore.Release();
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                          {
                                                              getReadySemaphore.Release();
                                                              startSemaphore.Release();
                                                          }), DispatcherPriority.Send);
            }
        }

        public virtual void Stop()
        { 
            Logger.Trace("Stop");
            // StoppingAction is set before ContinueAction is cleared, so a worker that leaves its
            // loop because of this Stop already sees the flag and does not run AfterStop as well.
            StoppingAction = true;
            ContinueAction = false;
            // Wakes a worker blocked at either gate in WaitForSemaphore.
            cancelSemaphore.Release();
            // Thread must already be set, since it is used here without a null check. AbortTimeout
            // is in milliseconds: 0 checks once, and -1 waits indefinitely.
            Thread.Join(AbortTimeout);
            if (Thread != null && Thread.IsAlive)
            {
                Abort();
            }
            else
            {
                AfterStop();
            }
            // The semaphore reset goes through the dispatcher thread, as GetReady and Start do.
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Takes back any permits that Stop, DoWork or WaitForSemaphore released, so the
                // semaphores are back at their initial counts for the next run.
                getReadySemaphore.Wait(0);
                startSemaphore.Wait(0);
                cancelSemaphore.Wait(0);
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                                                          {
                                                              getReadySemaphore.Wait(0);
                                                              startSemaphore.Wait(0);
                                                              cancelSemaphore.Wait(0);
                                                          }), DispatcherPriority.Normal);
            }
            // Cleared last, so a later run that ends on its own calls AfterStop from DoWork again.
            StoppingAction = false;
            Logger.Trace("Stopped");
        }


        public virtual void Unpause()
        {
            Paused = false;
        }

        #endregion
        #region Protected methods

        protected virtual void DoWork()
        {
            // A cancellation here returns before Setup, leaving Stop to run the completion
            // sequence.
            if(!WaitForSemaphore(getReadySemaphore))
            {
                return;
            }
            ContinueAction = true;
            try
            {
                Setup();

                System.Threading.Timer timer = null;
                // For version 1 devices the attenuation is read once now and once more after 1000
                // ms; a period of -1 makes the timer fire only once.
                if (LabSat.Version == 1)
                {
                    ((  LabSatBase)LabSat).GetAttenuation();
                    timer = new System.Threading.Timer(s => 
                        {
                            ((LabSatBase)LabSat).GetAttenuation();
                        }, null, 1000, -1);
                }

                // Returning here skips the AfterStop call at the end; Stop runs it after joining
                // the worker.
                if(!WaitForSemaphore(startSemaphore))
                {
                    return;
                }
                // The loop ends only when ContinueAction becomes false. While Paused it polls
                // every PauseTimeout milliseconds, so no work item runs until Unpause.
                while (ContinueAction)
                {
                    while (Paused)
                    {
                        Thread.Sleep(PauseTimeout);
                    }
                    DoWorkItem();
                }
                // Gives back permits after a normal end of the loop; Stop's Wait(0) calls later
                // take one permit from each semaphore.
                getReadySemaphore.Release();
                startSemaphore.Release();

                if(timer != null)
                {
                    timer.Dispose();
                }
            }
            catch (ThreadAbortException)
            {
                // ResetAbort lets the thread end normally; Abort runs AfterStop itself, so the
                // worker returns here.
                Thread.ResetAbort();
                Logger.Warn("Thread aborted");
                return;
            }
            catch (Exception e)
            {
                // A failure from Setup or a work item is recorded in Error, Exception and
                // ErrorMessage, and the code falls through so Completed is still raised with these
                // set.
                Logger.Error(e);
                Error = true;
                Exception = e;
                ErrorMessage = e.Message;
            }
            // Skipped while Stop is running, because Stop itself calls AfterStop or Abort.
            if(!StoppingAction)
            {
                 AfterStop();
            }
        }

        private bool WaitForSemaphore(SemaphoreSlim semaphore)
        {
            // WaitAny returns the lowest index among signaled handles, so a waiting permit (index
            // 0) beats a pending cancel (index 1). Any result above 0 means cancellation won.
            if (WaitHandle.WaitAny(new[] {semaphore.AvailableWaitHandle, cancelSemaphore.AvailableWaitHandle}) > 0)
            {
                // On cancellation the cancel permit is taken and given straight back, so
                // cancelSemaphore stays signaled. Both gates are also opened, and the method
                // reports false.
                cancelSemaphore.Wait();
                getReadySemaphore.Release();
                startSemaphore.Release();
                cancelSemaphore.Release();
                return false;
            }
            // AvailableWaitHandle only signals that a permit exists without taking it; this Wait
            // consumes it.
            semaphore.Wait();
            return true;
        }

        protected virtual void OnActionCompleted(EventArgs e)
        {
            if (completed != null)
            {
                // Raised with this action as the sender.
                completed(this, e);
            }
        }

        #endregion
        #region Methods

        protected void ResetWatchdog()
        {
            // Uses the Timeout property as the value.
            ResetWatchdog(Timeout);
        }

        protected void ResetWatchdog(int timeout)
        {
        }

        #endregion

        private void AcquireSemaphores()
        {
            getReadySemaphore.Wait();
            startSemaphore.Wait();
            cancelSemaphore.Wait();
        }
    }

    public class ActionAlreadyInUseException : Exception
    {
        public ActionAlreadyInUseException()
        {
        }
    }
}
