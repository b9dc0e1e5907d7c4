using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using BrukerService.Interface;
using BrukerService.Interface.Types;
using Xunit;

namespace BrukerService
{
    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class Log : ILogCallback
    {
        public readonly List<string> Info = new List<string>(), Warn = new List<string>(), Error = new List<string>();

        public void OnInfo(string message, string originator) { lock (this) Info.Add(message); }
        public void OnWarn(string message, Exception exception, string originator) { lock (this) Warn.Add(message); }
        public void OnError(string message, Exception exception, string originator) { lock (this) Error.Add(exception.Message); }

        public bool Saw(List<string> messages, string text) =>
            SpinWait.SpinUntil(() => { lock (this) return messages.Any(m => m.Contains(text)); }, 5000);
    }

    /// <summary>
    /// Hosts the service as Program.Main does and calls it as a client; one class, so the tests
    /// run one at a time against the one stand-in device.
    /// </summary>
    public class ServiceTests
    {
        const string Address = "net.tcp://localhost:8739/tests";
        static readonly ServiceHost Host = Program.Start(Address);
        readonly Log log = new Log();
        readonly IBrukerService service;

        public ServiceTests()
        {
            GC.KeepAlive(Host);
            service = new DuplexChannelFactory<IBrukerService>(new InstanceContext(log), Program.Binding(), Address).CreateChannel();
        }

        void Open() => service.OpenClient("localhost", "user", "password", false, false);

        static ReturnCodes Fault(Action call) => Assert.Throws<FaultException<ReturnCodes>>(call).Detail;

        [Fact]
        public void SessionOpensTestsAndClosesTheClient()
        {
            Assert.Equal("localhost", service.QueryServers());
            Open();
            service.TestConnection();
            Assert.Equal("SDD", service.GetDetectorType());
            service.CloseClient();
            foreach (var operation in new[] { "QueryServers", "OpenClient", "TestConnection", "GetDetectorType", "CloseClient" })
                Assert.True(log.Saw(log.Info, operation + ": Success"), operation);
        }

        [Fact]
        public void SessionFailuresAreFaultsWithTheCode()
        {
            Assert.Equal(ReturnCodes.ConnErrorNoConnectionToServer, Fault(() => service.OpenClient("elsewhere", "", "", false, false)));
            Assert.True(log.Saw(log.Error, "OpenClient: ConnErrorNoConnectionToServer"));
            Assert.Equal(ReturnCodes.ConnErrorInterfaceNotConnected, Fault(service.TestConnection));
            Open();
            Assert.Equal(ReturnCodes.ConnErrorAlreadyOpen, Fault(Open));
            service.TestConnection();
        }
    }
}
