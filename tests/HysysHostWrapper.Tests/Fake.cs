using System;
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace HysysHostWrapper.Tests
{
    /// <summary>
    /// A test double of a contract interface: property getters and methods answer the values given, by member name
    /// (a Func&lt;object[], object&gt; is called with the arguments); a property setter stores the value for its getter.
    /// </summary>
    public class Fake<T> : RealProxy where T : class
    {
        private readonly Dictionary<string, object> _values;

        private Fake(Dictionary<string, object> values)
            : base(typeof(T))
        {
            _values = values;
        }

        public static T With(Dictionary<string, object> values)
        {
            return (T)new Fake<T>(values).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            if (call.MethodName.StartsWith("set_"))
            {
                _values[call.MethodName.Substring(4)] = call.Args[0];
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
            string name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            object value;
            _values.TryGetValue(name, out value);
            Func<object[], object> answer = value as Func<object[], object>;
            if (null != answer)
            {
                value = answer(call.Args);
            }
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
