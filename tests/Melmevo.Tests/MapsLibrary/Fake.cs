using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace Melmevo.Tests.MapsLibrary
{
    /// <summary>
    /// An interface whose members do nothing and return default values, or the value given for a property;
    /// for the services a test does not look at.
    /// </summary>
    internal class Fake<T> : RealProxy
    {
        private readonly IDictionary<string, object> properties;

        private Fake(IDictionary<string, object> properties)
            : base(typeof(T))
        {
            this.properties = properties ?? new Dictionary<string, object>();
        }

        public static T Create(IDictionary<string, object> properties = null) => (T)new Fake<T>(properties).GetTransparentProxy();

        public override IMessage Invoke(IMessage msg)
        {
            var call = (IMethodCallMessage)msg;
            Type returnType = ((MethodInfo)call.MethodBase).ReturnType;
            object result = returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            if (call.MethodName.StartsWith("get_") && properties.TryGetValue(call.MethodName.Substring(4), out object value))
            {
                result = value;
            }

            return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
        }
    }
}
