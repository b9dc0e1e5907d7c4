/*
 * Hosts the spectrometer contract over TCP with a text-encoded custom binding and quotas and
 * message sizes raised to their maximums. Start builds and opens the host, then adds an error
 * handler to each channel dispatcher so contract faults go back to the caller as replies. Main
 * takes the address from the first argument or a default, and keeps the host open until Enter is
 * read. The tests call Binding and Start too, so client and service use the same settings.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using BrukerService.Interface;
using BrukerService.Interface.Types;

namespace BrukerService
{
    public static class Program
    {
        // Text over TCP: NetTcpBinding's binary encoding does not carry this contract's faults under Mono.
        public static Binding Binding() => new CustomBinding(
            new TextMessageEncodingBindingElement { ReaderQuotas = XmlDictionaryReaderQuotas.Max },
            new TcpTransportBindingElement { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue });

        /// <summary>
        /// ChannelDispatchers is filled when the host opens, so the handler can only be attached
        /// after Open. The caller owns the returned host and closes it.
        /// </summary>
        public static ServiceHost Start(string address)
        {
            var host = new ServiceHost(typeof(SpectrometerService));
            host.AddServiceEndpoint(typeof(IBrukerService), Binding(), address);
            host.Open();
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(new FaultReply());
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

    // Sends a FaultException<ReturnCodes> as the reply of the failed call, which a duplex client under Mono matches to it.
    public class FaultReply : IErrorHandler
    {
        /// <summary>
        /// Returns false, so no handler here claims the error; the reply is shaped only in
        /// ProvideFault.
        /// </summary>
        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Any other exception keeps the fault message the framework built.
            if (!(error is FaultException<ReturnCodes> failure))
                return;
            var request = OperationContext.Current.IncomingMessageHeaders;
            // The reply action is the request's action plus "Response". RelatesTo carries the
            // request's MessageId so the client can tie the fault to the call that raised it.
            fault = Message.CreateMessage(version, failure.CreateMessageFault(), request.Action + "Response");
            fault.Headers.RelatesTo = request.MessageId;
        }
    }
}
