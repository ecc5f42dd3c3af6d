// Stand-in for the IDE (DevEnv): not the real host. It plays the host's part for the add-in over
// in-memory text documents and implements only the interface members the add-in and its
// generated commands call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace DevEnv
{
	/// <summary>
	/// Base of every object the stand-in hands to the add-in: the add-in sees it through the host
	/// interfaces it plays, as a transparent proxy that forwards each call to the member of the same
	/// name on this plain class.
	/// </summary>
	public abstract class HostObject
	{
		private readonly Type[] _interfaces;
		private object _proxy;

		protected HostObject(params Type[] interfaces)
		{
			_interfaces = interfaces;
		}

		/// <summary>The object as the add-in sees it.</summary>
		public object Proxy
		{
			get
			{
				if (_proxy == null) _proxy = new HostProxy(this, _interfaces).GetTransparentProxy();
				return _proxy;
			}
		}

		public T As<T>()
		{
			return (T)Proxy;
		}

		internal bool Plays(Type type)
		{
			return _interfaces.Any(type.IsAssignableFrom);
		}

		/// <summary>The plain object behind a proxy, or the value itself.</summary>
		public static object Unwrap(object value)
		{
			if (value != null && RemotingServices.IsTransparentProxy(value))
			{
				HostProxy proxy = RemotingServices.GetRealProxy(value) as HostProxy;
				if (proxy != null) return proxy.Target;
			}
			return value;
		}

		/// <summary>The proxy of a plain object, or the value itself.</summary>
		public static object Wrap(object value)
		{
			HostObject host = value as HostObject;
			return host != null ? host.Proxy : value;
		}
	}

	/// <summary>
	/// Forwards interface calls to the same-named member of the target; any other member throws
	/// NotImplementedException.
	/// </summary>
	internal class HostProxy : RealProxy, IRemotingTypeInfo
	{
		private readonly HostObject _target;

		public HostProxy(HostObject target, Type[] interfaces)
			: base(interfaces[0])
		{
			_target = target;
		}

		public HostObject Target
		{
			get { return _target; }
		}

		public string TypeName
		{
			get { return _target.GetType().FullName; }
			set { }
		}

		public bool CanCastTo(Type fromType, object o)
		{
			return fromType == typeof(object) || _target.Plays(fromType);
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args.Select(HostObject.Unwrap).ToArray();
			try
			{
				MethodInfo method = FindMethod(call.MethodName, args);
				if (method == null)
				{
					throw new NotImplementedException(string.Format("The IDE stand-in does not implement {0}.{1}.", call.MethodBase.DeclaringType.Name, call.MethodName));
				}
				object result = method.Invoke(_target, args);
				object[] outArgs = args.Select(HostObject.Wrap).ToArray();
				return new ReturnMessage(HostObject.Wrap(result), outArgs, outArgs.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException exception)
			{
				return new ReturnMessage(exception.InnerException, call);
			}
			catch (Exception exception)
			{
				return new ReturnMessage(exception, call);
			}
		}

		private MethodInfo FindMethod(string name, object[] args)
		{
			foreach (MethodInfo method in _target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
			{
				ParameterInfo[] parameters = method.GetParameters();
				if (method.Name == name && parameters.Length == args.Length && Enumerable.Range(0, args.Length).All(i => Accepts(parameters[i].ParameterType, args[i])))
				{
					return method;
				}
			}
			return null;
		}

		private static bool Accepts(Type type, object arg)
		{
			if (type.IsByRef) type = type.GetElementType();
			return arg == null ? !type.IsValueType : type.IsInstanceOfType(arg);
		}
	}

	/// <summary>
	/// A host collection: enumerates its items as the add-in sees them.
	/// </summary>
	public class HostCollection<T> : HostObject, IEnumerable
	{
		public HostCollection(params Type[] interfaces)
			: base(interfaces)
		{
			Items = new List<T>();
		}

		public List<T> Items { get; private set; }

		public IEnumerator GetEnumerator()
		{
			return Items.Cast<object>().Select(HostObject.Wrap).ToList().GetEnumerator();
		}
	}
}
