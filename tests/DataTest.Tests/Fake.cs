using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DataTest.Tests
{
    /// <summary>
    /// A test double of a contract interface: property getters answer the values given, by property name.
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
            object value = null;
            if (call.MethodName.StartsWith("get_"))
            {
                // Stripping the four-character "get_" prefix leaves the property name. TryGetValue
                // leaves value null when that name has no entry.
                _values.TryGetValue(call.MethodName.Substring(4), out value);
            }
            // The null and 0 mean the call returns no out arguments.
            return new ReturnMessage(value, null, 0, call.LogicalCallContext, call);
        }
    }
}
