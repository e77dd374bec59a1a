// Stand-in for the Unity engine's UnityEvent and UnityAction: listeners added at run time, called in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	[Serializable]
	public abstract class UnityEventBase
	{
		[NonSerialized] internal List<Delegate> listeners = new List<Delegate>();

		internal List<Delegate> Listeners
		{
			get { return listeners ?? (listeners = new List<Delegate>()); }
		}

		public void RemoveAllListeners()
		{
			Listeners.Clear();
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
			Listeners.Remove(call);
		}

		public void Invoke()
		{
			foreach (Delegate d in Listeners.ToArray())
			{
				((UnityAction)d)();
			}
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
			foreach (Delegate d in Listeners.ToArray())
			{
				((UnityAction<T0>)d)(arg0);
			}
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
			foreach (Delegate d in Listeners.ToArray())
			{
				((UnityAction<T0, T1>)d)(arg0, arg1);
			}
		}
	}
}
