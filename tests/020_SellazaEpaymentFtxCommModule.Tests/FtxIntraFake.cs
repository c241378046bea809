/*
 * Fakes IFtxIntraService with a RealProxy. Every call on Service lands in Invoke, is recorded in
 * Calls with its arguments, and is answered by the function registered under the method name. An
 * operation with no answer returns a message carrying NotImplementedException, so the caller sees
 * that exception thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using Sellaza.Epayment.Ftx.InternalContracts;

namespace Sellaza.Epayment.Ftx.CommModule.Tests
{
    /// <summary>
    /// IFtxIntraService of the tests: each test answers the operations it needs by name and
    /// sees every call in Calls; any other operation throws.
    /// </summary>
    public class FtxIntraFake : RealProxy
    {
        /// <summary>
        /// Keyed by method name only, so overloads share one answer. A later On for the same name
        /// replaces the earlier answer.
        /// </summary>
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        public FtxIntraFake() : base(typeof(IFtxIntraService))
        {
        }

        public IFtxIntraService Service
        {
            get { return (IFtxIntraService)GetTransparentProxy(); }
        }

        public FtxIntraFake On(string operation, Func<object[], object> answer)
        {
            Answers[operation] = answer;
            return this;
        }

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            // Calls are recorded before the answer is looked up, so unanswered calls are listed
            // too.
            Calls.Add(new KeyValuePair<string, object[]>(call.MethodName, call.Args));
            Func<object[], object> answer;
            if (!Answers.TryGetValue(call.MethodName, out answer))
            {
                return new ReturnMessage(new NotImplementedException(call.MethodName), call);
            }
            // The answer's result becomes the method's return value, with no out arguments.
            // Task-returning operations therefore need answers built with Done.
            return new ReturnMessage(answer(call.Args), null, 0, call.LogicalCallContext, call);
        }

        public static Task<T> Done<T>(T value)
        {
            return Task.FromResult(value);
        }

        public static Task Done()
        {
            // A completed Task<int> serves as a finished non-generic Task.
            return Task.FromResult(0);
        }
    }
}
