using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using Melmevo.LabSat.Plugins.Messages;
using Melmevo.LabSat.Plugins.SerialProxy;
using Melmevo.LabSat.Plugins.SerialProxy.ViewModels;
using Xunit;

namespace Melmevo.Tests.LabSatPlugins
{
    public class SerialProxyTests
    {
        /// <summary>The plug-in with the host's enabled list reduced to a flag, and its port in view.</summary>
        private class Proxy : SerialProxyPlugin
        {
            private bool enabled;

            public Proxy(IMessenger messenger, SerialProxyPluginSettingsViewModel settings, SerialProxyPluginViewModel replay)
                : base(messenger, settings, replay)
            {
            }

            public override bool Enabled { get { return enabled; } set { enabled = value; } }

            public SerialPort Port { get { return SerialPort; } }

            public void OpenNow() { DoOpenComPort(); }
        }

        private static bool WaitFor(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < 5000) Thread.Sleep(20);
            return condition();
        }

        [Fact]
        public void ReplayOnAnEnabledProxy_OpensTheChosenPortAtTheChosenBaudRate()
        {
            var messenger = new Messenger();
            var portName = "/dev/labsat-proxy-" + Guid.NewGuid().ToString("N");
            var settings = new SerialProxyPluginSettingsViewModel { PortName = portName, BaudRate = "57,600" };
            var replay = new SerialProxyPluginViewModel();
            var proxy = new Proxy(messenger, settings, replay) { Enabled = true };

            messenger.Send(new ReplayStarted());

            // No device is there, so the port is set up from the settings and stays closed.
            Assert.True(WaitFor(() => proxy.Port != null && proxy.Port.BaudRate == 57600));
            Assert.Equal(portName, proxy.Port.PortName);
            Assert.False(proxy.Port.IsOpen);
            Assert.False(replay.IsOpen);
            messenger.Send(new SerialDataReceived("$GPGGA,101530.50,3330.500,S,15115.000,E,1,07,0.9,42.5,M,,M,,*4A\r\n"));
            Assert.False(replay.IsSendingData);
        }

        [Fact]
        public void DisabledProxy_OpensNoPortOnReplayAndDropsData()
        {
            var messenger = new Messenger();
            var settings = new SerialProxyPluginSettingsViewModel { PortName = "/dev/null-port", BaudRate = "115,200" };
            var replay = new SerialProxyPluginViewModel();
            var proxy = new Proxy(messenger, settings, replay);

            messenger.Send(new ReplayStarted());
            messenger.Send(new SerialDataReceived("$GPRMC\r\n"));

            Assert.Null(proxy.Port);
            Assert.False(replay.IsSendingData);
        }

        [Fact]
        public void NoPortChosen_NothingIsOpened()
        {
            var settings = new SerialProxyPluginSettingsViewModel { PortName = string.Empty, BaudRate = "115,200" };
            var replay = new SerialProxyPluginViewModel();
            var proxy = new Proxy(new Messenger(), settings, replay) { Enabled = true };

            proxy.OpenNow();

            Assert.False(replay.IsOpen);
            Assert.False(proxy.Port.IsOpen);
        }
    }
}
