// Stand-in for the application server: hosts KSoIntebServicio, one instance per session, at
// net.tcp://localhost:PORT/KSoIntebWCF. Run as: mono KSoIntebServer.exe PORT DATABASE
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using KSoIntebBD.ServiceReference;

namespace KSoIntebServer
{
    class Program
    {
        static void Main(string[] args)
        {
            KSoIntebServicio.Iniciar(args[1]);
            var host = new ServiceHost(typeof(KSoIntebServicio), new Uri("net.tcp://localhost:" + args[0] + "/KSoIntebWCF"));
            var endpoint = host.AddServiceEndpoint(typeof(IKSoIntebWCF), new NetTcpBinding(SecurityMode.None), "");
            foreach (var operacion in endpoint.Contract.Operations)
            {
                operacion.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operacion.Behaviors.Add(new SerializadorArreglos(operacion));
            }
            host.Description.Behaviors.Add(new ManejadorFallas());
            host.Open();
            Console.WriteLine("KSoIntebServer escuchando en " + host.BaseAddresses[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    /// <summary>
    /// Mono ignores [ServiceKnownType] on synchronous operations, so object[] is given to every
    /// serializer here.
    /// </summary>
    class SerializadorArreglos : DataContractSerializerOperationBehavior
    {
        public SerializadorArreglos(OperationDescription operacion) : base(operacion)
        {
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, new List<Type>(knownTypes) { typeof(object[]) });
        }
    }

    /// <summary>
    /// Writes every error as a fault with a code and RelatesTo, which Mono leaves out, so that the
    /// client sees a FaultException carrying the error's message.
    /// </summary>
    class ManejadorFallas : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher despachador in host.ChannelDispatchers)
            {
                despachador.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase host)
        {
        }

        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var falla = MessageFault.CreateFault(new FaultCode("Sender"), new FaultReason(error.Message));
            fault = Message.CreateMessage(version, falla, "http://www.w3.org/2005/08/addressing/soap/fault");
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }
    }
}
