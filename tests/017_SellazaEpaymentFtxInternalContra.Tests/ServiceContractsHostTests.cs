using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.ServiceModel;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.InternalContracts;
using Sellaza.Epayment.Ftx.ServiceContracts;
using Xunit;

namespace Sellaza.Epayment.Ftx.InternalContracts.Tests
{
    public class ServiceContractsHostTests
    {
        private static readonly Type[] Contracts =
        {
            typeof(IFtxIntraService), typeof(IFtxBaseService), typeof(IFtxCommService), typeof(IFtxAdminService), typeof(IFtxCallbackService)
        };

        // The FTX services are published through these contracts: a host on 127.0.0.1 opens an
        // endpoint for each, and every operation the interfaces declare (the inherited ones for
        // IFtxIntraService) stands in the description under its own name with the
        // ServiceExceptionDTO fault, so a clash of names or a contract slip fails here.
        [Fact]
        public void HostOpensWithEveryContractAndItsFaults()
        {
            var baseAddress = new Uri("http://127.0.0.1:" + FreePort() + "/Ftx/");
            var host = new ServiceHost(ServiceTypeFor(Contracts), baseAddress);
            try
            {
                foreach (var contract in Contracts)
                {
                    host.AddServiceEndpoint(contract, new BasicHttpBinding(), contract.Name);
                }
                host.Open();
                Assert.Equal(CommunicationState.Opened, host.State);

                foreach (var contract in Contracts)
                {
                    var description = host.Description.Endpoints.Single(e => e.Contract.ContractType == contract).Contract;
                    var declared = new[] { contract }.Concat(contract.GetInterfaces()).SelectMany(t => t.GetMethods()).Select(m => m.Name).OrderBy(n => n);
                    Assert.Equal(declared, description.Operations.Select(o => o.Name).OrderBy(n => n));
                    Assert.All(description.Operations, o => Assert.Contains(o.Faults, f => f.DetailType == typeof(ServiceExceptionDTO)));
                }
            }
            finally
            {
                host.Abort();
            }
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // WCF hosts a class, not an interface: a class that implements every contract, each
        // operation throwing NotSupportedException, is built at run time.
        private static Type ServiceTypeFor(Type[] contracts)
        {
            var module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("FtxContractsHost"), AssemblyBuilderAccess.Run).DefineDynamicModule("FtxContractsHost");
            var type = module.DefineType("FtxContractsService", TypeAttributes.Public | TypeAttributes.Class, typeof(object), contracts);
            foreach (var contract in contracts.SelectMany(c => new[] { c }.Concat(c.GetInterfaces())).Distinct())
            {
                foreach (var method in contract.GetMethods())
                {
                    var body = type.DefineMethod(contract.Name + "." + method.Name,
                        MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                        method.ReturnType, method.GetParameters().Select(p => p.ParameterType).ToArray());
                    var il = body.GetILGenerator();
                    il.Emit(OpCodes.Newobj, typeof(NotSupportedException).GetConstructor(Type.EmptyTypes));
                    il.Emit(OpCodes.Throw);
                    type.DefineMethodOverride(body, method);
                }
            }
            return type.CreateType();
        }
    }
}
