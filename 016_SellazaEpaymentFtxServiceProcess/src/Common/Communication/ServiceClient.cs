/*
 * Gives callers an implementation of the service contract T whose calls travel over a WCF channel
 * to a URL. A transparent proxy routes each call on Methods into Call. Call opens the single
 * channel on first use, adds the UserToken header and invokes the matching method of a synchronous
 * contract, built once per T with Reflection.Emit. Task and Task<> results are rebuilt from the
 * synchronous answer, and exceptions from the channel reach the caller unwrapped. Dispose closes
 * the channel and then the factory.
 */
namespace Sellaza.Epayment.Common.Communication
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Reflection.Emit;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Description;
    using System.Threading.Tasks;

    /// <summary>
    /// A WCF client of the service contract T at a URL (basic HTTP, HTTPS with transport security).
    /// Methods is what the caller calls; each call carries the user token, when there is one, in a
    /// "UserToken" header.
    /// Mono's WCF client never completes an operation that returns a Task, so the calls go through
    /// a copy of T built at run time whose operations have the same names, actions and faults but
    /// answer synchronously; Methods hands their result back as a completed task.
    /// </summary>
    public class ServiceClient<T> : IDisposable where T : class
    {
        /// <summary>
        /// The UserToken header is sent under this namespace.
        /// </summary>
        private const string HeaderNamespace = "urn:Sellaza.Epayment.Common";

        /// <summary>
        /// Built once per closed type T during static initialization, so an error while emitting
        /// surfaces as a TypeInitializationException on the first use of ServiceClient&lt;T&gt;.
        /// </summary>
        private static readonly Type SyncContract = BuildSyncContract();

        private readonly ChannelFactory factory;

        private readonly string userToken;

        /// <summary>
        /// Null until the first call; after that, every call on this client reuses it.
        /// </summary>
        private IContextChannel channel;

        public ServiceClient(string url, string userToken)
        {
            var address = new EndpointAddress(url);
            // An https URL gets transport security, and any other scheme gets none.
            var binding = new BasicHttpBinding(address.Uri.Scheme == Uri.UriSchemeHttps ? BasicHttpSecurityMode.Transport : BasicHttpSecurityMode.None);
            // ChannelFactory<> is closed over the emitted contract through reflection, because
            // that type exists only at run time.
            factory = (ChannelFactory)Activator.CreateInstance(typeof(ChannelFactory<>).MakeGenericType(SyncContract), binding, address);
            this.userToken = userToken;
            // Calls on this T-typed transparent proxy land in CallProxy.Invoke and then in Call.
            Methods = (T)new CallProxy(this).GetTransparentProxy();
        }

        /// <summary>
        /// The endpoint; its binding's timeouts may be set until the first call.
        /// </summary>
        public ServiceEndpoint Endpoint
        {
            get { return factory.Endpoint; }
        }

        public T Methods { get; private set; }

        public void Dispose()
        {
            // The channel is closed before the factory, and a null channel (no call was made) is
            // skipped; a Close that throws is followed by Abort, so Dispose does not throw from
            // Close.
            foreach (var communication in new ICommunicationObject[] { channel, factory }.Where(c => c != null))
            {
                try
                {
                    communication.Close();
                }
                catch
                {
                    communication.Abort();
                }
            }
        }

        private object Call(MethodInfo method, object[] args)
        {
            if (channel == null)
            {
                // CreateChannel is looked up by reflection with no parameters because the
                // factory's generic type is only known at run time.
                channel = (IContextChannel)factory.GetType().GetMethod("CreateChannel", Type.EmptyTypes).Invoke(factory, null);
            }
            // The emitted method is matched by name and parameter types, which are copied from T
            // unchanged, so overloads resolve the same way.
            var syncMethod = SyncContract.GetMethod(method.Name, method.GetParameters().Select(p => p.ParameterType).ToArray());
            object result;
            // The scope makes this channel's OperationContext current, so the header added below
            // goes with this one call only.
            using (new OperationContextScope(channel))
            {
                if (userToken != null)
                {
                    OperationContext.Current.OutgoingMessageHeaders.Add(MessageHeader.CreateHeader("UserToken", HeaderNamespace, userToken));
                }
                try
                {
                    result = syncMethod.Invoke(channel, args);
                }
                catch (TargetInvocationException ex)
                {
                    // Invoke wraps whatever the channel throws, so the inner exception is rethrown
                    // and callers can catch the channel's own exception types directly.
                    throw ex.InnerException;
                }
            }
            // The synchronous answer is fitted to T's return type: Task becomes a completed task,
            // Task<X> becomes Task.FromResult<X>, and anything else is returned as is.
            if (method.ReturnType == typeof(Task))
            {
                return Task.CompletedTask;
            }
            if (method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                // For a Task<int> method, FromResult is closed over int and called with the boxed
                // result.
                return typeof(Task).GetMethod("FromResult").MakeGenericMethod(method.ReturnType.GetGenericArguments()).Invoke(null, new[] { result });
            }
            return result;
        }

        private static Type BuildSyncContract()
        {
            // The emitted interface takes its contract name and namespace from T's own contract
            // description.
            var contract = ContractDescription.GetContract(typeof(T));
            var name = new AssemblyName(typeof(T).FullName + ".Sync");
            var type = AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run).DefineDynamicModule(name.Name)
                .DefineType(name.Name, TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
            type.SetCustomAttribute(Attribute(typeof(ServiceContractAttribute), new object[0], new[] { "Name", "Namespace" }, new object[] { contract.Name, contract.Namespace }));
            // Methods of T and of every interface it inherits are copied as abstract interface
            // methods.
            foreach (var method in new[] { typeof(T) }.Concat(typeof(T).GetInterfaces()).SelectMany(i => i.GetMethods()))
            {
                // For example, Task<decimal> becomes decimal and Task becomes void, while other
                // return types are kept.
                var returnType = method.ReturnType == typeof(Task) ? typeof(void)
                    : method.ReturnType.IsGenericType && method.ReturnType.GetGenericTypeDefinition() == typeof(Task<>) ? method.ReturnType.GetGenericArguments()[0]
                    : method.ReturnType;
                var parameters = method.GetParameters();
                var sync = type.DefineMethod(method.Name, MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                    returnType, parameters.Select(p => p.ParameterType).ToArray());
                foreach (var parameter in parameters)
                {
                    // DefineParameter counts from 1 because position 0 is the return value; the
                    // names are kept for the message parts.
                    sync.DefineParameter(parameter.Position + 1, ParameterAttributes.None, parameter.Name);
                }
                // Each copy becomes an operation with default settings, and only the fault
                // contracts are carried over, by detail type.
                sync.SetCustomAttribute(Attribute(typeof(OperationContractAttribute), new object[0], new string[0], new object[0]));
                foreach (var fault in method.GetCustomAttributes<FaultContractAttribute>())
                {
                    sync.SetCustomAttribute(Attribute(typeof(FaultContractAttribute), new object[] { fault.DetailType }, new string[0], new object[0]));
                }
            }
            return type.CreateType();
        }

        private static CustomAttributeBuilder Attribute(Type attribute, object[] arguments, string[] properties, object[] values)
        {
            // The constructor is chosen by argument types, and a Type argument is matched as
            // typeof(Type) because a run-time type's GetType is not Type itself.
            return new CustomAttributeBuilder(attribute.GetConstructor(arguments.Select(a => a is Type ? typeof(Type) : a.GetType()).ToArray()), arguments,
                properties.Select(p => attribute.GetProperty(p)).ToArray(), values);
        }

        /// <summary>
        /// The transparent proxy behind Methods: every call on it goes to Call.
        /// </summary>
        private class CallProxy : RealProxy
        {
            private readonly ServiceClient<T> client;

            public CallProxy(ServiceClient<T> client)
                : base(typeof(T))
            {
                this.client = client;
            }

            public override IMessage Invoke(IMessage msg)
            {
                // Each call turns into a return message carrying either the result with no out
                // arguments or the thrown exception, which the transparent proxy rethrows to the
                // caller.
                var call = (IMethodCallMessage)msg;
                try
                {
                    return new ReturnMessage(client.Call((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception ex)
                {
                    return new ReturnMessage(ex, call);
                }
            }
        }
    }
}
