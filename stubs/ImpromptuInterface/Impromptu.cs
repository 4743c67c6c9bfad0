// Stand-in for ImpromptuInterface's Impromptu.ActLike (ImpromptuInterface, not served; its
// dependency Dynamitey is). ActLike returns an object that implements the given interface and
// passes every call on to the wrapped object by member name, as C# `dynamic` would: property
// reads and writes, indexers, methods and event subscriptions. The late-bound calls are made
// with Dynamitey; the interface is implemented by a .NET remoting transparent proxy. A member the
// wrapped object lacks throws Microsoft.CSharp.RuntimeBinder.RuntimeBinderException when called.
using System;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using Dynamitey;

namespace ImpromptuInterface
{
    public static class Impromptu
    {
        /// <summary>Makes <paramref name="originalDynamic"/> act as <typeparamref name="TInterface"/>.</summary>
        public static TInterface ActLike<TInterface>(object originalDynamic) where TInterface : class
        {
            if (!typeof(TInterface).IsInterface)
            {
                throw new ArgumentException(typeof(TInterface).FullName + " is not an interface.");
            }
            if (originalDynamic == null)
            {
                return null;
            }
            return (TInterface)new ActLikeProxy(typeof(TInterface), originalDynamic).GetTransparentProxy();
        }

        private sealed class ActLikeProxy : RealProxy
        {
            private readonly object target;

            public ActLikeProxy(Type interfaceType, object target) : base(interfaceType)
            {
                this.target = target;
            }

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    var result = Forward((MethodInfo)call.MethodBase, call.Args);
                    return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    return new ReturnMessage(e.InnerException, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            private object Forward(MethodInfo method, object[] args)
            {
                if (method.DeclaringType == typeof(object))
                {
                    // ToString, Equals, GetHashCode: those of the wrapped object.
                    return method.Invoke(target, args);
                }
                var name = method.Name;
                if (method.IsSpecialName)
                {
                    if (name == "get_Item" && args.Length > 0)
                    {
                        return Convert(Dynamic.InvokeGetIndex(target, args), method.ReturnType);
                    }
                    if (name == "set_Item" && args.Length > 1)
                    {
                        Dynamic.InvokeSetIndex(target, args);
                        return null;
                    }
                    if (name.StartsWith("get_") && args.Length == 0)
                    {
                        return Convert(Dynamic.InvokeGet(target, name.Substring(4)), method.ReturnType);
                    }
                    if (name.StartsWith("set_") && args.Length == 1)
                    {
                        Dynamic.InvokeSet(target, name.Substring(4), args[0]);
                        return null;
                    }
                    if (name.StartsWith("add_") && args.Length == 1)
                    {
                        Dynamic.InvokeAddAssignMember(target, name.Substring(4), args[0]);
                        return null;
                    }
                    if (name.StartsWith("remove_") && args.Length == 1)
                    {
                        Dynamic.InvokeSubtractAssignMember(target, name.Substring(7), args[0]);
                        return null;
                    }
                }
                if (method.ReturnType == typeof(void))
                {
                    Dynamic.InvokeMemberAction(target, name, args);
                    return null;
                }
                return Convert(Dynamic.InvokeMember(target, name, args), method.ReturnType);
            }

            /// <summary>The result as the interface member's type, by C#'s implicit conversions.</summary>
            private static object Convert(object value, Type type)
            {
                if (value == null)
                {
                    return type.IsValueType ? Activator.CreateInstance(type) : null;
                }
                if (type.IsInstanceOfType(value))
                {
                    return value;
                }
                return Dynamic.InvokeConvert(value, type, false);
            }
        }
    }
}
