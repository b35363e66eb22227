/*
 * NUnit tests that feed JSON messages to a fake IPC server on port 2000 and check, through a fake
 * logger, that bad input is logged as an exception. Each test first calls InitializeIPC, which
 * sets the shared logger and server fields. The teardown disposes the server after every test.
 */
using NUnit.Framework;
using Newtonsoft.Json;
using Melmevo.Utilities;
using System.Net.Sockets;
using System.Reflection.Metadata;

namespace Melmevo.SatGen.API
{
    [TestFixture]
    public class IPCTest
    {
        private FakeSatGenIPCServer _ipc;
        private FakeRLLoggerForIntegrationTest _fakelogger;
        static readonly string documentspath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SatGen", "Almanacs");

        /// <summary>
        /// Each test must call this first. It sets both fields that the tests and teardown read,
        /// and it initializes the logger before the server is built with it.
        /// </summary>
        private void InitializeIPC()
        {        
        
            _fakelogger = FakeRLLoggerForIntegrationTest.GetLogger();
            _fakelogger.Initialize("SatGen_IPC_IntegrationTest", true);
            _ipc = new FakeSatGenIPCServer(2000, _fakelogger);       
        }

        [Test]
        public void StartTwiceOnSamePort_GivesAnError()
        {
            //Arrange
            InitializeIPC();

            //Assert
            Assert.Throws<AccessViolationException>(() =>
            {
                // Uses the same port as the fake server that InitializeIPC already created, so the
                // test expects this second construction to throw.
                new SatGenIPCServer(2000, _fakelogger);
            });
        }

        [Test]
        public void Handle_InvalidMessageType_LogsException()
        {

            InitializeIPC();

            // A message type of -1 drives the path for an unrecognised type.
            var data = new {
                MessageType = -1,
                Message = new
                {
                    Data = "bar",
                }
            };

            var message = JsonConvert.SerializeObject(data);

            _ipc.SendFakeMessage(message);

            Assert.True(_fakelogger.CalledLogException);
        }

        [Test]
        public void Handle_InvalidMessage_LogsException()
        {
            InitializeIPC();

            //Act
            var message = JsonConvert.SerializeObject(new
                {
                    MessageType = 1,
                    Message = new
                    {
                        Data = "bar",
                    }
                }
            );

            _ipc.SendFakeMessage(message);

            Assert.True(_fakelogger.CalledLogException);
        }

        [TearDown]
        public void CleanUp()
        {
            // The null-conditional covers a test that failed before InitializeIPC assigned the
            // field.
            _ipc?.Dispose();
        }
    }
}
