using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using BrukerService.Interface;
using BrukerService.Interface.Types;

namespace BrukerService
{
    public static class Program
    {
        /// <summary>
        /// Text over TCP on both sides: the binary encoding of NetTcpBinding does not carry this
        /// contract's faults under Mono.
        /// </summary>
        public static Binding Binding() => new CustomBinding(
            new TextMessageEncodingBindingElement { ReaderQuotas = XmlDictionaryReaderQuotas.Max },
            new TcpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });

        public static ServiceHost Start(string address)
        {
            var host = new ServiceHost(typeof(SpectrometerService));
            host.AddServiceEndpoint(typeof(IBrukerService), Binding(), address);
            host.Description.Behaviors.Add(new FaultReply());
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            var address = args.Length > 0 ? args[0] : "net.tcp://localhost:8731/spectrometer";
            var host = Start(address);
            Console.WriteLine("Listening on " + address + "; press Enter to stop.");
            Console.ReadLine();
            host.Close();
        }
    }

    /// <summary>
    /// Sends a FaultException&lt;ReturnCodes&gt; as the reply of the call that failed, so that a
    /// duplex client under Mono matches it to that call.
    /// </summary>
    public class FaultReply : IServiceBehavior, IErrorHandler
    {
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }

        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (!(error is FaultException<ReturnCodes> failure))
                return;
            var request = OperationContext.Current.IncomingMessageHeaders;
            fault = Message.CreateMessage(version, failure.CreateMessageFault(), request.Action + "Response");
            fault.Headers.RelatesTo = request.MessageId;
        }
    }
}
