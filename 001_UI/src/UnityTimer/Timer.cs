using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityTimer
{
	/// <summary>
	/// One-shot callbacks after a delay in real seconds, so they also run while the game is paused.
	/// SetTimeout gives an id of 0 or more that RemoveTimeout cancels; the object lives across scene
	/// loads.
	/// </summary>
	public class Timer : MonoBehaviour
	{
		struct Timeout
		{
			public int id;
			public float time;
			public Action callback;
		}

		static Timer instance;
		static int nextId;

		readonly List<Timeout> timeouts = new List<Timeout>();
		readonly List<int> due = new List<int>();

		public static void Init()
		{
			var go = new GameObject("UnityTimer");
			instance = go.AddComponent<Timer>();
			DontDestroyOnLoad(go);
		}

		public static int SetTimeout(Action callback, float delay)
		{
			var timeout = new Timeout { id = nextId++, time = Time.realtimeSinceStartup + delay, callback = callback };
			instance.timeouts.Add(timeout);
			return timeout.id;
		}

		public static void RemoveTimeout(int id)
		{
			int index = instance.IndexOf(id);
			if (index >= 0)
			{
				instance.timeouts.RemoveAt(index);
			}
		}

		int IndexOf(int id)
		{
			for (int i = timeouts.Count - 1; i >= 0; i--)
			{
				if (timeouts[i].id == id)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Runs the timeouts due at the start of the frame, one by one, skipping any that an earlier
		/// callback removed.
		/// </summary>
		void Update()
		{
			float now = Time.realtimeSinceStartup;
			for (int i = 0; i < timeouts.Count; i++)
			{
				if (timeouts[i].time <= now)
				{
					due.Add(timeouts[i].id);
				}
			}
			for (int i = 0; i < due.Count; i++)
			{
				int index = IndexOf(due[i]);
				if (index >= 0)
				{
					var callback = timeouts[index].callback;
					timeouts.RemoveAt(index);
					callback();
				}
			}
			due.Clear();
		}
	}
}
