using System;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Crea el canal WCF hacia el servidor de aplicaciones: valueA es el host y valueB el puerto.
    /// El contrato exige sesion, por eso se usa net.tcp. Como en .NET, la conexion se abre en la
    /// primera llamada (en Mono CreateChannel ya conecta), asi un servidor caido falla en la llamada.
    /// </summary>
    public class ServiceWrapper<T>
    {
        private T channel;

        public ServiceWrapper(string valueA, string valueB)
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            EndpointAddress address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmDisceWCF");
            channel = (T)new CanalDiferido(new ChannelFactory<T>(binding, address)).GetTransparentProxy();
        }

        public T Channel
        {
            get { return channel; }
        }

        private class CanalDiferido : RealProxy, IRemotingTypeInfo
        {
            private ChannelFactory<T> factory;
            private T canal;

            public CanalDiferido(ChannelFactory<T> factory) : base(typeof(T))
            {
                this.factory = factory;
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return fromType.IsAssignableFrom(typeof(T)) || fromType.IsAssignableFrom(typeof(IClientChannel));
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object[] args = call.Args;
                try
                {
                    // Antes de la primera llamada del contrato el canal sigue en estado Created.
                    if (canal == null && call.MethodBase.DeclaringType != typeof(T))
                        return new ReturnMessage(call.MethodName == "get_State" ? (object)CommunicationState.Created : null, args, args.Length, call.LogicalCallContext, call);
                    if (canal == null)
                        canal = factory.CreateChannel();
                    return new ReturnMessage(call.MethodBase.Invoke(canal, args), args, args.Length, call.LogicalCallContext, call);
                }
                catch (SocketException ex)
                {
                    return new ReturnMessage(new EndpointNotFoundException(ex.Message, ex), call);
                }
                catch (TargetInvocationException ex)
                {
                    return new ReturnMessage(ex.InnerException, call);
                }
            }
        }
    }
}
