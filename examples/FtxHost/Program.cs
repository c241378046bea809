// Example: does WCF's part for the FTX services in process. WCF created FtxAdminService,
// FtxCommService and FtxIntraService per call with their parameterless constructors and the
// configuration (FtxHost.exe.config: store, file folder); this program does the same and runs one
// operation.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Sellaza.Epayment.Common.DataContracts;
using Sellaza.Epayment.Ftx.DataContracts;
using Sellaza.Epayment.Ftx.Implementation.ProcessLogic;
using Sellaza.Epayment.Ftx.Service.ProcessLogic;
using Sellaza.Epayment.Ftx.ServiceContracts;

namespace FtxHost
{
    public static class Program
    {
        /// <summary>
        /// FtxHost Admin|Comm|Intra Operation [argument ...]: runs the operation of that service and
        /// prints its result as XML; then it waits for the batches the operation started and prints each
        /// batch log as it ended. Arguments: text as it is ("null" for none), Guid, number, bool,
        /// date, enum name; a list of Guids comma-separated; byte[] and data contracts as the path of
        /// a file (the bytes, or the object as DataContract XML).
        /// FtxHost Callbacks port: serves IFtxCallbackService at http://127.0.0.1:port/FtxCallback/
        /// and prints each callback until Enter is pressed.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length == 2 && args[0] == "Callbacks")
            {
                return ServeCallbacks(int.Parse(args[1]));
            }
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: FtxHost Admin|Comm|Intra Operation [argument ...] | FtxHost Callbacks port");
                return 2;
            }
            object service;
            switch (args[0])
            {
                case "Admin": service = new FtxAdminService(); break;
                case "Comm": service = new FtxCommService(); break;
                case "Intra": service = new FtxIntraService(); break;
                default: Console.Error.WriteLine("unknown service " + args[0]); return 2;
            }
            var values = args.Skip(2).ToArray();
            var method = service.GetType().GetMethods().FirstOrDefault(m => m.Name == args[1] && m.GetParameters().Length == values.Length);
            if (method == null)
            {
                Console.Error.WriteLine("{0} has no operation {1} with {2} arguments", args[0], args[1], values.Length);
                return 2;
            }
            try
            {
                var parameters = method.GetParameters();
                var result = method.Invoke(service, parameters.Select((p, i) => Convert(values[i], p.ParameterType)).ToArray());
                var task = result as Task;
                if (task != null)
                {
                    task.Wait();
                    var type = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : null;
                    Print(type == null ? null : method.ReturnType.GetProperty("Result").GetValue(task), type);
                }
                else
                {
                    Print(result, method.ReturnType == typeof(void) ? null : method.ReturnType);
                }
                // A service host lived on after the call: wait for the batches it started, then
                // show how each ended.
                foreach (var worker in FtxCommImpl.Workers)
                {
                    worker.Value.Wait();
                    Print(new FtxCommService().GetBatchLogById(worker.Key).Result, typeof(BatchLogDTO));
                }
                return 0;
            }
            catch (Exception ex)
            {
                while ((ex is AggregateException || ex is TargetInvocationException) && ex.InnerException != null)
                {
                    ex = ex.InnerException;
                }
                var fault = ex as FaultException<ServiceExceptionDTO>;
                Console.WriteLine("Fault: " + (fault != null ? fault.Detail.Message : ex.GetType().Name + ": " + ex.Message));
                return 1;
            }
        }

        private static object Convert(string value, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            if (value == "null" && (!type.IsValueType || underlying != type))
            {
                return null;
            }
            if (underlying == typeof(string)) return value;
            if (underlying == typeof(Guid)) return Guid.Parse(value);
            if (underlying.IsEnum) return Enum.Parse(underlying, value);
            if (underlying == typeof(DateTime)) return DateTime.Parse(value, CultureInfo.InvariantCulture);
            if (underlying.IsPrimitive || underlying == typeof(decimal)) return System.Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
            if (type == typeof(byte[])) return File.ReadAllBytes(value);
            if (type.IsAssignableFrom(typeof(List<Guid>)))
            {
                return value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToList();
            }
            if (type.IsInterface && type.IsGenericType)
            {
                type = typeof(List<>).MakeGenericType(type.GetGenericArguments());
            }
            using (var reader = XmlReader.Create(value))
            {
                return new DataContractSerializer(type).ReadObject(reader);
            }
        }

        private static void Print(object value, Type type)
        {
            if (type == null)
            {
                Console.WriteLine("OK");
            }
            else if (value == null)
            {
                Console.WriteLine("null");
            }
            else if (type.IsPrimitive || type == typeof(string) || type == typeof(Guid) || type.IsEnum)
            {
                Console.WriteLine(value);
            }
            else
            {
                using (var writer = XmlWriter.Create(Console.Out, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
                {
                    new DataContractSerializer(type).WriteObject(writer, value);
                }
                Console.WriteLine();
            }
        }

        private static int ServeCallbacks(int port)
        {
            using (var host = new ServiceHost(typeof(CallbackPrinter), new Uri(string.Format("http://127.0.0.1:{0}/FtxCallback/", port))))
            {
                host.AddServiceEndpoint(typeof(IFtxCallbackService), new BasicHttpBinding(), string.Empty);
                host.Open();
                Console.WriteLine("Callbacks at " + host.BaseAddresses[0]);
                if (Console.ReadLine() == null)
                    Thread.Sleep(Timeout.Infinite);
            }
            return 0;
        }

        /// <summary>The caller's callback service: prints what the FTX service reports.</summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class CallbackPrinter : IFtxCallbackService
        {
            public Task BatchLogStateChanged(BatchLogDTO batch, IEnumerable<BatchLogItemDTO> items)
            {
                Console.WriteLine("BatchLogStateChanged {0} {1} items[{2}]", batch.Id, batch.State, items == null ? 0 : items.Count());
                return Task.CompletedTask;
            }

            public Task BatchStillRunning(Guid batchId, IEnumerable<Guid> items)
            {
                Console.WriteLine("BatchStillRunning {0} items[{1}]", batchId, items == null ? 0 : items.Count());
                return Task.CompletedTask;
            }
        }
    }
}
