// Stand-in for the Unity engine's UnityEvent and UnityAction: the persistent calls that an asset joins to the event
// (serialized, see Resources.cs), then the listeners added at run time, called in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public enum PersistentListenerMode
	{
		EventDefined,
		Void,
		Object,
		Int,
		Float,
		String,
		Bool
	}

	/// <summary>The target's method by name, called with the event's arguments (EventDefined), none (Void) or the mode's fixed argument.</summary>
	[Serializable]
	internal class PersistentCall
	{
#pragma warning disable 0649 // filled by the asset reader
		public Object target;
		public string method;
		public PersistentListenerMode mode;
		public Object objectArgument;
		public int intArgument;
		public float floatArgument;
		public string stringArgument;
		public bool boolArgument;
#pragma warning restore 0649

		internal void Invoke(object[] eventArgs)
		{
			// Every call with a target and a method runs here, since there is no call state; Unity
			// skips persistent calls whose state is Off.
			if (target == null || string.IsNullOrEmpty(method))
			{
				return;
			}
			object[] args;
			switch (mode)
			{
				case PersistentListenerMode.EventDefined: args = eventArgs; break;
				case PersistentListenerMode.Object: args = new object[] { objectArgument }; break;
				case PersistentListenerMode.Int: args = new object[] { intArgument }; break;
				case PersistentListenerMode.Float: args = new object[] { floatArgument }; break;
				case PersistentListenerMode.String: args = new object[] { stringArgument }; break;
				case PersistentListenerMode.Bool: args = new object[] { boolArgument }; break;
				default: args = new object[0]; break;
			}
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == method && Fits(x.GetParameters(), args));
				if (m != null)
				{
					try
					{
						m.Invoke(target, args);
					}
					catch (TargetInvocationException e)
					{
						ExceptionDispatchInfo.Capture(e.InnerException).Throw();
					}
					return;
				}
			}
			Debug.LogError("Invalid method " + target.GetType().Name + "." + method + " for a persistent call of mode " + mode);
		}

		static bool Fits(ParameterInfo[] parameters, object[] args)
		{
			return parameters.Length == args.Length && parameters.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(b => b);
		}
	}

	[Serializable]
	public abstract class UnityEventBase
	{
		List<PersistentCall> calls = new List<PersistentCall>();
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

		/// <summary>Calls the persistent calls, then the run-time listeners.</summary>
		internal void Call(object[] args, Action<Delegate> listener)
		{
			foreach (PersistentCall call in (calls ?? new List<PersistentCall>()).ToArray())
			{
				call.Invoke(args);
			}
			foreach (Delegate d in Listeners.ToArray())
			{
				listener(d);
			}
		}

		internal List<Delegate> Listeners
		{
			get { return listeners ?? (listeners = new List<Delegate>()); }
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call)
		{
			Listeners.Add(call);
		}

		public void RemoveListener(UnityAction call)
		{
			// List.Remove drops only the first matching entry, so a listener added twice is still
			// called once more; Unity removes every entry for the same target and method. The same
			// holds for the other two RemoveListener overloads.
			Listeners.Remove(call);
		}

		public void Invoke()
		{
			Call(new object[0], d => ((UnityAction)d)());
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call)
		{
			Listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0> call)
		{
			Listeners.Remove(call);
		}

		public void Invoke(T0 arg0)
		{
			Call(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call)
		{
			Listeners.Add(call);
		}

		public void RemoveListener(UnityAction<T0, T1> call)
		{
			Listeners.Remove(call);
		}

		public void Invoke(T0 arg0, T1 arg1)
		{
			Call(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
		}
	}
}
